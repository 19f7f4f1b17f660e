#!/usr/bin/env bash
# Builds the program and the tests, then runs the xunit tests under Mono and Xvfb.
set -eu
cd "$(dirname "$0")/.."
dotnet build tests/Tests.csproj -c Release -nologo -v q -clp:ErrorsOnly
export LD_PRELOAD=$(bash stubs/ptyioctl/build.sh)
runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
cd tests/bin/Release/net48
export MONO_IOMAP=all
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" Tests.dll -parallel none -noshadow -xml results.xml "$@" && rc=0 || rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('results.xml').getroot().find('assembly')
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $rc
