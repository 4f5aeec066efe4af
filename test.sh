#!/bin/bash
# Starts everything (./start.sh), runs the tests, stops, and exits with the tests' result.
cd "$(dirname "$0")"
./start.sh || exit 1
dotnet test tests/Tests.csproj --nologo
result=$?
./start.sh stop
exit $result
