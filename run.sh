#!/usr/bin/env bash
# Builds QrDisplayFree and starts it under Mono, on $DISPLAY or else on a virtual X display.
set -e
cd "$(dirname "$0")"
dotnet build src/QrDisplayFree.csproj -v q -nologo
gcc -shared -fPIC -o stubs/monofix.so stubs/monofix.c -ldl
cd src/bin/Debug/net48
run="env LD_PRELOAD=$OLDPWD/stubs/monofix.so MONO_IOMAP=all mono QrDisplayFree.exe"
if [ -n "$DISPLAY" ]; then exec $run; else exec xvfb-run -a $run; fi
