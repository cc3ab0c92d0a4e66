#!/usr/bin/env bash
# Starts the agent against the stand-ins with the sample company and config.
set -e
source "$(dirname "$0")/stubs/services.sh"
dotnet build "$ROOT/src/AcombaService.csproj" -c Release -o "$LOGS/agent" >/dev/null
write_config "$LOGS/agent"
echo "moto: $AWS_ENDPOINT_URL  command server: http://127.0.0.1:$SERVER_PORT  agent: $LOGS/agent"
mono "$LOGS/agent/AcombaService.exe"
