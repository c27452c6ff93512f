#!/usr/bin/env bash
# Starts the stand-in chain: ganache (npm, see package.json) on 127.0.0.1:8545, chain id 1337, a
# fresh in-memory chain with ganache's deterministic funded accounts (1000 ETH each; account 0
# key 0x4f3edf983ac636a65a842ce7c78d9aa706d3b113bce9c46f30d7d21715b23b1d), mining each
# transaction at once, in the background. It waits until the node answers, then mines 3 blocks
# (EthLib.getLastBlock reads the head minus 3). evm_mine and evm_increaseTime are available to tests.
# Usage: start.sh [N: 0 (default) mines per transaction only; N > 0 also mines an empty block every N s
# (by evm_mine: ganache's own --miner.blockTime leaves some eth_estimateGas calls unanswered)]
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
pidfile="$dir/ganache.pid"
url="http://127.0.0.1:8545"
if [ -f "$pidfile" ] && kill -0 "$(cat "$pidfile")" 2>/dev/null; then
  echo "chain stand-in already running (pid $(cat "$pidfile")); stop.sh first to restart it"
  exit 0
fi
[ -x "$dir/node_modules/.bin/ganache" ] || (cd "$dir" && npm ci --no-audit --no-fund)
nohup "$dir/node_modules/.bin/ganache" --server.host 127.0.0.1 --server.port 8545 --chain.chainId 1337 \
  --wallet.deterministic >"$dir/ganache.log" 2>&1 &
echo $! >"$pidfile"
rpc() {
  node -e "
    const req = require('http').request('$url', { method: 'POST', headers: { 'Content-Type': 'application/json' } }, res => {
      let body = ''; res.on('data', d => body += d); res.on('end', () => { console.log(JSON.parse(body).result); process.exit(0); });
    });
    req.on('error', () => process.exit(1));
    req.end(JSON.stringify({ jsonrpc: '2.0', id: 1, method: '$1', params: [] }));"
}
for _ in $(seq 1 100); do
  if rpc eth_blockNumber >/dev/null; then
    for _ in 1 2 3; do rpc evm_mine >/dev/null; done
    if [ "${1:-0}" != 0 ]; then
      nohup node -e "setInterval(() => require('http').request('$url', { method: 'POST', headers: { 'Content-Type': 'application/json' } })
        .on('error', () => {}).end(JSON.stringify({ jsonrpc: '2.0', id: 1, method: 'evm_mine', params: [] })), ${1} * 1000)" >/dev/null 2>&1 &
      echo $! >"$dir/miner.pid"
    fi
    echo "chain stand-in on $url (pid $(cat "$pidfile"), chain id 1337, head block $(rpc eth_blockNumber))"
    exit 0
  fi
  kill -0 "$(cat "$pidfile")" 2>/dev/null || break
  sleep 0.2
done
echo "chain stand-in did not start:" >&2
cat "$dir/ganache.log" >&2
exit 1
