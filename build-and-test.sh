#!/usr/bin/env bash
# Builds every part into bin/ and the tests into tests/bin/, then runs the tests under Mono.
# The test log goes to tests/bin/test-output.log; the last line reads "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Brilavel.slnx -c Release -nologo -v q
cd tests/bin
set +e
MONO_IOMAP=all mono xunit.console.exe Tests.dll -noappdomain -parallel none > test-output.log 2>&1
status=$?
set -e
grep -E "\[FAIL\]" -A6 test-output.log | grep -vE "^\s+at " || true
summary=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" test-output.log | tail -1)
if [ -z "$summary" ]; then
    tail -20 test-output.log
    echo "0 passed, 1 failed"
    exit 1
fi
count() { echo "$summary" | sed -E "s/.*$1: ([0-9]+).*/\1/"; }
echo "$summary"
echo "$(( $(count Total) - $(count Failed) - $(count Errors) - $(count Skipped) )) passed, $(( $(count Failed) + $(count Errors) )) failed"
exit $status
