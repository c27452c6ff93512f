#!/usr/bin/env bash
# Stops the stand-in chain started by start.sh (its chain is in memory and goes with it).
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
pidfile="$dir/ganache.pid"
[ -f "$dir/miner.pid" ] && kill "$(cat "$dir/miner.pid")" 2>/dev/null; rm -f "$dir/miner.pid"
[ -f "$pidfile" ] || exit 0
pid="$(cat "$pidfile")"
if kill -0 "$pid" 2>/dev/null; then
  kill "$pid"
  while kill -0 "$pid" 2>/dev/null; do sleep 0.1; done
fi
rm -f "$pidfile"
