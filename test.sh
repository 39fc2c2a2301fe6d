#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono on a virtual X display, with the
# xunit console runner beside the tests so that Application.StartupPath is their folder.
set -e
cd "$(dirname "$0")"
dotnet build tests/QrDisplayFree.Tests/QrDisplayFree.Tests.csproj -v q -nologo
gcc -shared -fPIC -o stubs/monofix.so stubs/monofix.c -ldl
out=tests/QrDisplayFree.Tests/bin/Debug/net48
cp "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/* "$out"/
cd "$out"
xvfb-run -a env LD_PRELOAD="$OLDPWD/stubs/monofix.so" MONO_IOMAP=all mono xunit.console.exe QrDisplayFree.Tests.dll "$@"
