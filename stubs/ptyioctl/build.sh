#!/usr/bin/env bash
# Builds libptyioctl.so beside this script if missing and prints its path (for LD_PRELOAD).
set -eu
d=$(cd "$(dirname "$0")" && pwd)
[ -e "$d/libptyioctl.so" ] || gcc -shared -fPIC -O2 -o "$d/libptyioctl.so" "$d/ptyioctl.c" -ldl
echo "$d/libptyioctl.so"
