#!/usr/bin/env bash
# Builds every part and runs all tests under Mono (under Xvfb where there is no screen).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build POSPacKey.slnx -v q -nologo
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/nunit.consolerunner/3.16.3" -name nunit3-console.exe | head -n 1)
screen=()
[ -n "${DISPLAY:-}" ] || screen=(xvfb-run -a)
set +e
"${screen[@]}" mono "$runner" bin/Tests.dll --inprocess --noheader --result=bin/TestResult.xml | tee bin/test.log
status=${PIPESTATUS[0]}
set -e
sed -n 's/.*Test Count: [0-9]*, Passed: \([0-9]*\), Failed: \([0-9]*\).*/\1 passed, \2 failed/p' bin/test.log | tail -n 1
exit "$status"
