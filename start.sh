#!/usr/bin/env bash
# Starts the program with its stand-ins (see README): socat's pty pair as the serial cable, the cooker stand-in on
# /tmp/ttyRevisit1 reading "name value" lines from the fifo /tmp/revisit-cooker, and the program on /tmp/ttyRevisit0
# with the IO card stand-in reading the operator's lines ("DI 0 1") from this terminal.
# Usage: ./start.sh [task.ini]   (after the README's build; under Xvfb: xvfb-run -a ./start.sh)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
[ -f "$here/stubs/ptyshim.so" ] || gcc -shared -fPIC -O2 -o "$here/stubs/ptyshim.so" "$here/stubs/ptyshim.c" -ldl
socat pty,raw,echo=0,link=/tmp/ttyRevisit0 pty,raw,echo=0,link=/tmp/ttyRevisit1 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
while [ ! -e /tmp/ttyRevisit1 ]; do sleep 0.1; done
rm -f /tmp/revisit-cooker && mkfifo /tmp/revisit-cooker
exec 3<>/tmp/revisit-cooker
mono "$here/stubs/CookerSim/bin/Debug/net48/CookerSim.exe" /tmp/ttyRevisit1 <&3 2>/tmp/revisit-cooker.log &
cd "$here/src/bin/Debug/net48"
LD_PRELOAD="$here/stubs/ptyshim.so" REVISIT_NFC_TAG="${REVISIT_NFC_TAG:-$here/stubs/nfc-tag.txt}" mono RevisitTest.exe "$@"
