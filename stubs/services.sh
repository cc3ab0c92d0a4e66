# Sourced by start.sh and test.sh: installs Mono when missing, points the AWS SDK at a local
# moto_server, and starts moto_server and the command-server stand-in on 127.0.0.1. Only the
# processes started here are stopped on exit, by their id.
ROOT=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
command -v mono >/dev/null || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel >/dev/null; } || exit 1
export MOTO_PORT=${MOTO_PORT:-4566} SERVER_PORT=${SERVER_PORT:-8765} MONO_IOMAP=all
export AWS_ENDPOINT_URL=http://127.0.0.1:$MOTO_PORT AWS_REGION=us-east-1 AWS_DEFAULT_REGION=us-east-1
export AWS_ACCESS_KEY_ID=test AWS_SECRET_ACCESS_KEY=test
LOGS=$(mktemp -d)
moto_server -H 127.0.0.1 -p "$MOTO_PORT" >"$LOGS/moto.log" 2>&1 & MOTO_PID=$!
python3 "$ROOT/stubs/server.py" --port "$SERVER_PORT" --user agent --password agent-secret >"$LOGS/server.log" 2>&1 & SERVER_PID=$!
trap 'kill $MOTO_PID $SERVER_PID 2>/dev/null' EXIT
for _ in $(seq 50); do
  curl -s "$AWS_ENDPOINT_URL" >/dev/null && grep -q listening "$LOGS/server.log" && break
  sleep 0.2
done
kill -0 $MOTO_PID $SERVER_PID || { echo "moto_server or the command-server stand-in did not start (ports $MOTO_PORT, $SERVER_PORT in use?)"; cat "$LOGS"/*.log; exit 1; }

# Writes the sample config, filled in for this checkout, into the folder given.
write_config() {
  sed -e "s|@ROOT@|$ROOT|g" -e "s|@SERVER_PORT@|$SERVER_PORT|g" "$ROOT/stubs/acomba.config" >"$1/acomba.config"
}
