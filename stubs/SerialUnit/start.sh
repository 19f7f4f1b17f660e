#!/usr/bin/env bash
# Starts a stand-in K9J unit on COM port NAME in FOLDER: a socat pty pair FOLDER/NAME (opened by the
# program as SerialPort("NAME")) <-> FOLDER/NAME.dev (served by SerialUnit.exe). Upgrades are
# expected as FOLDER/mainApp.fmd; in test mode the unit sends the bytes of FOLDER/card.txt.
# Prints the LD_PRELOAD library the program needs and the two PIDs; the unit logs to FOLDER/NAME.log.
# usage: start.sh FOLDER [NAME=COM5] [HWID=1C241001]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
folder=$(cd "$1" && pwd); name=${2:-COM5}; hwid=${3:-1C241001}
lib=$(bash "$here/../ptyioctl/build.sh")
exe=$here/bin/Release/net48/SerialUnit.exe
dotnet build "$here/SerialUnit.csproj" -c Release -nologo -v q >/dev/null
cd "$folder"
socat pty,raw,echo=0,link="$name" pty,raw,echo=0,link="$name.dev" >/dev/null 2>&1 & socat_pid=$!
for i in $(seq 50); do [ -e "$name.dev" ] && break; sleep 0.1; done
mono "$exe" "$name.dev" "$folder" "$hwid" >"$name.log" 2>&1 & unit_pid=$!
echo "LD_PRELOAD=$lib socat=$socat_pid unit=$unit_pid"
