#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests, then runs the tests under Xvfb over socat's serial cable.
set -eu
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -o stubs/ptyshim.so stubs/ptyshim.c -ldl
dotnet build src
dotnet build stubs/CookerSim
LD_PRELOAD="$PWD/stubs/ptyshim.so" xvfb-run -a dotnet test tests
