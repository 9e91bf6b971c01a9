#!/usr/bin/env bash
# Builds Electroid, starts it on a fresh database, runs the xunit tests in tests/ against it
# over HTTP on 127.0.0.1, and stops what it started.
set -e
cd "$(dirname "$0")"
./stop.sh
trap ./stop.sh EXIT
FRESH_DB=1 ./start.sh
dotnet test tests/Electroid.Tests --nologo -v q
