#!/usr/bin/env bash
# Builds Electroid, starts it on a fresh database, runs the xunit tests in tests/ against it
# over HTTP on 127.0.0.1, and stops what it started.
set -eo pipefail
cd "$(dirname "$0")"
./stop.sh
trap ./stop.sh EXIT
FRESH_DB=1 ./start.sh
dotnet test tests/Electroid.Tests --nologo -v q | tee /tmp/electroid-test.log
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' /tmp/electroid-test.log
