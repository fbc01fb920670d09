// Stand-in for the municipal web API that part 001's DataManager calls at
// http://api.example:8080/api/. It serves the JSON data files in data/ (one per type, each with
// the fields that list rows leave out) and answers plain or proxy-form requests, so the app can
// reach it through the http_proxy setting. Usage: node server.js [port] (default 8080).
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');

const dataDir = path.join(__dirname, 'data');

function load(type) {
  const file = path.join(dataDir, type + '.json');
  if (!/^[A-Za-z]+$/.test(type) || !fs.existsSync(file)) return null;
  return JSON.parse(fs.readFileSync(file, 'utf8'));
}

function listRow(item, omit) {
  const row = Object.assign({}, item);
  for (const name of omit) delete row[name];
  return row;
}

// Returns [status, body] for one API path such as News, News/2, News/2/fields?names=Title or
// News/parameters?limit=2&offset=0.
function answer(url) {
  const parts = url.pathname.replace(/^\/api\/?/, '').split('/').filter(p => p);
  const data = parts.length ? load(parts[0]) : null;
  if (!data) return [404, { error: 'unknown type' }];
  const items = data.items;
  if (parts.length === 1) return [200, items.map(i => listRow(i, data.omitInList))];
  if (parts[1] === 'parameters') {
    const limit = parseInt(url.searchParams.get('limit'), 10);
    const offset = parseInt(url.searchParams.get('offset'), 10) || 0;
    const page = items.slice(offset, isNaN(limit) ? undefined : offset + limit);
    return [200, page.map(i => listRow(i, data.omitInList))];
  }
  const id = parseInt(parts[1], 10);
  if (parts[0] === 'FirmAuth') return [200, items.filter(i => i.FirmId === id)];
  const item = items.find(i => i.Id === id);
  if (!item) return [404, { error: 'not found' }];
  if (parts.length === 2) return [200, item];
  if (parts[2] === 'fields') {
    const picked = {};
    for (const name of (url.searchParams.get('names') || '').split(',')) {
      if (name in item) picked[name] = item[name];
    }
    return [200, picked];
  }
  return [404, { error: 'unknown request' }];
}

const port = parseInt(process.argv[2] || process.env.PORT || '8080', 10);
const server = http.createServer((req, res) => {
  const url = new URL(req.url, 'http://api.example:8080');
  const [status, body] = req.method === 'GET' ? answer(url) : [405, { error: 'GET only' }];
  console.log(`${req.method} ${url.pathname}${url.search} -> ${status}`);
  res.writeHead(status, { 'Content-Type': 'application/json; charset=utf-8' });
  res.end(JSON.stringify(body));
});
server.listen(port, '127.0.0.1', () => console.log(`api stand-in listening on 127.0.0.1:${server.address().port}`));
