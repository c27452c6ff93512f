#!/usr/bin/env bash
# Starts the apis stand-in (server.js: football-data.org, Sofascore, CoinMarketCap, IPFS) in the
# background and waits until it answers.
# Usage: start.sh [data folder (default: stubs/apis/data)] [port (default: 8546)]
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
data="$(cd "${1:-$dir/data}" && pwd)"
port="${2:-8546}"
pidfile="$dir/server.pid"
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
  echo "apis stand-in already running (pid $(cat "$pidfile")); stop.sh first to restart it"
  exit 0
fi
nohup node "$dir/server.js" --port "$port" --data "$data" >"$dir/server.log" 2>&1 &
echo $! >"$pidfile"
for _ in $(seq 1 50); do
  if node -e "require('http').get('http://127.0.0.1:$port/', () => process.exit(0)).on('error', () => process.exit(1))"; then
    echo "apis stand-in on http://127.0.0.1:$port (pid $(cat "$pidfile"), data $data)"
    exit 0
  fi
  kill -0 "$(cat "$pidfile")" 2>/dev/null || break
  sleep 0.2
done
echo "apis stand-in did not start:" >&2
cat "$dir/server.log" >&2
exit 1
