#!/usr/bin/env bash
# Stops the stand-ins started by start.sh.
cd "$(dirname "$0")"
bash apis/stop.sh || true
bash chain/stop.sh || true
