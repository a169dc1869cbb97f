#!/usr/bin/env bash
# Builds the program and the tests, then runs every test under mono (in Xvfb when no display is set).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/DeviceSimulator/DeviceSimulator.csproj -c Release -nologo -v q
dotnet build stubs/FirmwareProgrammer/FirmwareProgrammer.csproj -c Release -nologo -v q
gcc -shared -fPIC -o stubs/ptyshim/libptyshim.so stubs/ptyshim/ptyshim.c -ldl
export LD_PRELOAD="$PWD/stubs/ptyshim/libptyshim.so"
dotnet build tests/GARDENIA.Tests/GARDENIA.Tests.csproj -c Release -nologo -v q
export MONO_IOMAP=all
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
cd tests/GARDENIA.Tests/bin/Release/net48
run=(mono "$runner" GARDENIA.Tests.dll -parallel none "$@")
if [ -z "${DISPLAY:-}" ]; then run=(xvfb-run -a "${run[@]}"); fi
status=0
"${run[@]}" 2>&1 | tee /tmp/gardenia-tests.out || status=$?
# The plain closing line: passed = total - failed - errors - skipped.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/gardenia-tests.out |
  awk '{t+=$1; e+=$2; f+=$3; s+=$4} END {printf "tests: %d passed, %d failed, %d skipped\n", t-e-f-s, f+e, s}'
exit $status
