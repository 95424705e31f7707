#!/bin/bash
# Builds the stubs, the library, the tests and the example, then runs the tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
	apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete xvfb xauth libxtst6
fi
dotnet build stubs/Renvaren.Stubs.csproj -c Release
dotnet build src/Renvaren.UIElements.csproj -c Release
dotnet build example/Example.csproj -c Release
dotnet build tests/Renvaren.UIElements.Tests.csproj -c Release
RUNNER="$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
set +e
MONO_IOMAP=all xvfb-run -a mono "$RUNNER" tests/bin/Release/net48/Renvaren.UIElements.Tests.dll -parallel none -xml tests/bin/results.xml
rc=$?
set -e
python3 -c "import xml.etree.ElementTree as E; a=E.parse('tests/bin/results.xml').getroot().find('assembly'); print('tests: %s passed, %s failed' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors'))))"
exit $rc
