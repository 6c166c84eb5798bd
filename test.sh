#!/bin/bash
# Builds the solution (with the native stand-in in stubs/) and runs every test under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
dotnet build Dratavex.sln -c Release
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=Dratavex.Biometric.Tests/bin/Release/net48
LD_LIBRARY_PATH="$PWD/$out" xvfb-run -a mono "$runner" "$out/Dratavex.Biometric.Tests.dll"
