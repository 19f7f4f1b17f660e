#!/usr/bin/env bash
# Starts a stand-in M2RW reader on COM port NAME in FOLDER: a socat pty pair FOLDER/NAME (opened by
# the program as SerialPort("NAME")) <-> FOLDER/NAME.dev (served by M2RWReader.exe). Prints the
# LD_PRELOAD library the program needs and the two PIDs.
# usage: start.sh FOLDER [NAME=COM6]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
folder=$(cd "$1" && pwd); name=${2:-COM6}
lib=$(bash "$here/../ptyioctl/build.sh")
exe=$here/bin/Release/net48/M2RWReader.exe
[ -e "$exe" ] || dotnet build "$here/M2RWReader.csproj" -c Release -nologo -v q >/dev/null
cd "$folder"
socat pty,raw,echo=0,link="$name" pty,raw,echo=0,link="$name.dev" & socat_pid=$!
for i in $(seq 50); do [ -e "$name.dev" ] && break; sleep 0.1; done
mono "$exe" "$name.dev" & reader_pid=$!
echo "LD_PRELOAD=$lib socat=$socat_pid reader=$reader_pid"
