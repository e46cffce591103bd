#!/bin/bash
# Builds the program and the stand-ins in stubs/, starts the camera stand-in linked as COM40 in
# this folder, then the program with the serial-line stand-in preloaded.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/modemlines.so stubs/modemlines.c -ldl
dotnet build stubs/Camera.csproj
dotnet build src/ZalreRia.csproj
rm -f COM40
mono stubs/bin/Debug/net48/Camera.exe COM40 stubs/sample.png &
trap "kill $!" EXIT
while [ ! -e COM40 ]; do sleep 0.2; done
LD_PRELOAD=$PWD/stubs/modemlines.so mono src/bin/Debug/net48/ZalreRia.exe
