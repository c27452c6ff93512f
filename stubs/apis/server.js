// Stand-in for the outside web APIs the program calls, for tests and local runs: football-data.org v2,
// Sofascore, CoinMarketCap quotes, and an IPFS API with its gateway. It is not those services. It answers
// from the JSON files of the data folder named on its command line, re-read on each request:
//   footballdata.json  {"matches": [football-data.org v2 match objects]}
//   sofascore.json     {"events": [Sofascore event objects]}
//   rates.json         {"ETH": 1500.25, ...}   (USD per coin)
// Content added through /api/v0/add is kept in memory and served by /ipfs/{hash}.
// Usage: node server.js [--port 8546] [--data <folder>]   (defaults: 8546, the data folder beside this file)
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');

const args = process.argv.slice(2);
const arg = (name, def) => (args.indexOf(name) >= 0 ? args[args.indexOf(name) + 1] : def);
const port = Number(arg('--port', 8546));
const dataDir = path.resolve(arg('--data', path.join(__dirname, 'data')));
const added = new Map();

function read(file, empty) {
  const p = path.join(dataDir, file);
  return fs.existsSync(p) ? JSON.parse(fs.readFileSync(p, 'utf8')) : empty;
}

function send(res, status, body, type) {
  res.writeHead(status, { 'Content-Type': type || 'application/json' });
  res.end(typeof body === 'string' || Buffer.isBuffer(body) ? body : JSON.stringify(body));
}

const list = (value) => (value ? value.split(',').map((s) => s.trim()) : null);

// football-data.org v2
function footballMatches(q) {
  const competitions = list(q.get('competitions'));
  const status = list(q.get('status'));
  const dateFrom = q.get('dateFrom');
  const dateTo = q.get('dateTo');
  const matches = read('footballdata.json', { matches: [] }).matches
    .filter((m) => !competitions || competitions.includes(String(m.competition.id)))
    .filter((m) => !status || status.includes(m.status))
    .filter((m) => !dateFrom || m.utcDate.slice(0, 10) >= dateFrom)
    .filter((m) => !dateTo || m.utcDate.slice(0, 10) <= dateTo)
    .sort((a, b) => a.utcDate.localeCompare(b.utcDate));
  return { count: matches.length, filters: { competitions: competitions, dateFrom: dateFrom, dateTo: dateTo, status: status }, matches: matches };
}

function footballMatch(res, id) {
  const matches = read('footballdata.json', { matches: [] }).matches;
  const match = matches.find((m) => String(m.id) === id);
  if (!match) return send(res, 404, { message: 'The resource you are looking for does not exist.', errorCode: 404 });
  const sameTeams = (m) => [m.homeTeam.id, m.awayTeam.id].sort().join() === [match.homeTeam.id, match.awayTeam.id].sort().join();
  send(res, 200, { head2head: { numberOfMatches: matches.filter(sameTeams).length }, match: match });
}

// Sofascore
const sofaEvents = () => read('sofascore.json', { events: [] }).events;
const notFound = { error: { code: 404, message: 'Not Found' } };

function sofaEvent(res, id) {
  const event = sofaEvents().find((e) => String(e.id) === id);
  if (!event) return send(res, 404, notFound);
  send(res, 200, { event: event });
}

// Upcoming (not started) events of one season of a unique tournament, 30 a page, page 0 first.
function sofaNextEvents(res, tournament, season, page) {
  const events = sofaEvents()
    .filter((e) => String(e.tournament.uniqueTournament.id) === tournament && String(e.season.id) === season && e.status.type === 'notstarted')
    .sort((a, b) => a.startTimestamp - b.startTimestamp);
  const pageEvents = events.slice(page * 30, page * 30 + 30);
  if (pageEvents.length === 0) return send(res, 404, notFound);
  send(res, 200, { events: pageEvents, hasNextPage: events.length > page * 30 + 30 });
}

// CoinMarketCap
function quotes(res, q) {
  const rates = read('rates.json', {});
  const data = {};
  for (const symbol of list(q.get('symbol')) || []) {
    const key = Object.keys(rates).find((k) => k.toUpperCase() === symbol.toUpperCase());
    if (!key) return send(res, 400, { status: { error_code: 400, error_message: 'Invalid value for "symbol": "' + symbol + '"' } });
    data[key.toUpperCase()] = { symbol: key.toUpperCase(), quote: { USD: { price: rates[key] } } };
  }
  send(res, 200, { status: { error_code: 0, error_message: null }, data: data });
}

// IPFS: each multipart part is stored under a base58 sha2-256 multihash of its bytes (a "Qm..." id).
const ALPHABET = '123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz';
function base58(buf) {
  let n = BigInt('0x' + buf.toString('hex'));
  let s = '';
  while (n > 0n) {
    s = ALPHABET[Number(n % 58n)] + s;
    n /= 58n;
  }
  return s;
}

function ipfsAdd(res, body, contentType) {
  const boundary = '--' + /boundary="?([^";]+)"?/.exec(contentType)[1];
  const lines = [];
  let start = body.indexOf(boundary);
  let next;
  while (start >= 0 && (next = body.indexOf(boundary, start + boundary.length)) >= 0) {
    const part = body.subarray(start + boundary.length + 2, next - 2);
    const headerEnd = part.indexOf('\r\n\r\n');
    const headers = part.subarray(0, headerEnd).toString();
    const data = part.subarray(headerEnd + 4);
    const hash = base58(Buffer.concat([Buffer.from([0x12, 0x20]), crypto.createHash('sha256').update(data).digest()]));
    added.set(hash, data);
    lines.push(JSON.stringify({ Name: (/filename="?([^";\r\n]*)"?/.exec(headers) || [])[1] || hash, Hash: hash, Size: String(data.length) }));
    start = next;
  }
  send(res, 200, lines.join('\n') + '\n');
}

http.createServer((req, res) => {
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => {
    try {
      const url = new URL(req.url, 'http://127.0.0.1');
      const p = url.pathname;
      let m;
      if (req.method === 'GET' && p === '/v2/matches') send(res, 200, footballMatches(url.searchParams));
      else if (req.method === 'GET' && (m = /^\/v2\/matches\/(\d+)$/.exec(p))) footballMatch(res, m[1]);
      else if (req.method === 'GET' && (m = /^\/api\/v1\/event\/(\d+)$/.exec(p))) sofaEvent(res, m[1]);
      else if (req.method === 'GET' && (m = /^\/api\/v1\/unique-tournament\/(\d+)\/season\/(\d+)\/events\/next\/(\d+)$/.exec(p))) sofaNextEvents(res, m[1], m[2], Number(m[3]));
      else if (req.method === 'GET' && p === '/v1/cryptocurrency/quotes/latest') quotes(res, url.searchParams);
      else if (req.method === 'POST' && p === '/api/v0/add') ipfsAdd(res, Buffer.concat(chunks), req.headers['content-type'] || '');
      else if (req.method === 'GET' && (m = /^\/ipfs\/([^/]+)\/?$/.exec(p)) && added.has(m[1])) send(res, 200, added.get(m[1]), 'text/html; charset=utf-8');
      else send(res, 404, { error: 'not found: ' + req.method + ' ' + p });
    } catch (e) {
      send(res, 500, { error: String(e) });
    }
  });
}).listen(port, '127.0.0.1', () => console.log('apis stand-in on http://127.0.0.1:' + port + ', data ' + dataDir));
