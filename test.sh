#!/usr/bin/env bash
# Builds the agent and runs all tests against moto and the command-server stand-in.
set -e
source "$(dirname "$0")/stubs/services.sh"
dotnet build "$ROOT/tests/AcombaService.Tests" -o "$LOGS/tests" >/dev/null
write_config "$LOGS/tests"
dotnet test "$LOGS/tests/AcombaService.Tests.dll"
