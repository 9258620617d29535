#!/usr/bin/env bash
# Builds the solution, runs the tests under Mono and Xvfb, and ends with one line
# "tests: N passed, N failed" read from the TRX counters; exits non-zero on a failure or no test.
set -uo pipefail
cd "$(dirname "$0")/.."
export VSTEST_CONNECTION_TIMEOUT=60 MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
rm -rf TestResults
dotnet build PropertyTools.slnx -nologo -v q || { echo "tests: 0 passed, 1 failed"; exit 1; }
# The tests get a HOME of their own: Mono reads the user's registry (~/.mono/registry) from it at
# start, so runs neither use nor change this machine's, nor see each other's.
real_home="$HOME"
test_home=$(mktemp -d)
HOME="$test_home" DOTNET_CLI_HOME="$real_home" NUGET_PACKAGES="${NUGET_PACKAGES:-$real_home/.nuget/packages}" \
  xvfb-run -a dotnet test tests/Tests.csproj --no-build --logger "trx;LogFileName=results.trx" --results-directory TestResults
status=$?
rm -rf "$test_home"
trx=$(ls TestResults/*.trx 2>/dev/null | head -1)
if [ -z "$trx" ]; then echo "tests: 0 passed, 1 failed"; exit 1; fi
passed=$(grep -o 'passed="[0-9]*"' "$trx" | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$trx" | head -1 | tr -dc 0-9)
echo "tests: ${passed:-0} passed, ${failed:-0} failed"
if [ "$status" -ne 0 ] || [ "${failed:-0}" -ne 0 ] || [ "${passed:-0}" -eq 0 ]; then exit 1; fi
