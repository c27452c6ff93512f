#!/usr/bin/env bash
# Starts the stand-ins (chain on 127.0.0.1:8545, outside APIs and IPFS on 127.0.0.1:8546) in the background.
set -euo pipefail
cd "$(dirname "$0")"
[ -d chain/node_modules ] || (cd chain && npm ci --no-audit --no-fund)
# a block every second, so the sync (which reads the head minus 3) sees each transaction soon
bash chain/start.sh 1
# the apis stand-in serves a copy of apis/data, so tests can write their fixtures into it
rm -rf /tmp/brivaro-apis && cp -r apis/data /tmp/brivaro-apis
bash apis/start.sh /tmp/brivaro-apis
