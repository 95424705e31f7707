#!/bin/bash
# Builds and starts the example program; under Xvfb when there is no display.
set -e
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -c Release
if [ -z "$DISPLAY" ]; then XVFB="xvfb-run -a"; fi
MONO_IOMAP=all $XVFB mono example/bin/Release/net48/Example.exe "$@"
