#!/usr/bin/env bash
# Starts a private OpenSSH server on 127.0.0.1:22 for the stand-in unit's firmware upload: the unit
# reports this machine's loopback address and the login k9j/k9j, and looks for FOLDER/mainApp.fmd.
# The login k9j is made if missing; its SFTP session starts in FOLDER. Needs Debian's openssh-server.
# Prints the sshd PID. usage: sftp.sh FOLDER
set -eu
folder=$(cd "$1" && pwd)
id k9j >/dev/null 2>&1 || useradd -M -d "$folder" -s /usr/sbin/nologin k9j
echo k9j:k9j | chpasswd
chgrp k9j "$folder" && chmod g+w "$folder"
dir=$(mktemp -d)
ssh-keygen -q -t ed25519 -N "" -f "$dir/host_key"
cat >"$dir/sshd_config" <<EOF
ListenAddress 127.0.0.1
Port 22
HostKey $dir/host_key
PidFile $dir/sshd.pid
UsePAM no
PasswordAuthentication yes
KbdInteractiveAuthentication no
AuthorizedKeysFile none
StrictModes no
AllowUsers k9j
Subsystem sftp internal-sftp
ForceCommand internal-sftp -d $folder
EOF
mkdir -p /run/sshd
/usr/sbin/sshd -D -f "$dir/sshd_config" -E "$dir/sshd.log" </dev/null >/dev/null 2>&1 & pid=$!
for i in $(seq 50); do (echo >/dev/tcp/127.0.0.1/22) 2>/dev/null && break; sleep 0.1; done
echo "$pid"
