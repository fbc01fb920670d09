// Stand-in for the desktop XAML preview server that the SDK (parts 002 and 003) connects to.
// It previews the XAML files of one folder: the most recently saved .xaml file is the target; its
// sample data is NAME.json ({"bindingContext": ...}) and its options NAME.options.json beside it;
// images are served from the folder's images/ subfolder.
//   socket.io: provideInformation -> playerInformationReport -> connectionReady; then
//   targetChanged / targetUpdated when files are saved, issuesOccurred for XAML that is not
//   well-formed XML.
//   HTTP: GET /api/target/output, GET /image/{platform}/{screen}/{project}/{name},
//   POST /api/log/exceptions (printed).
//   UDP: answers the player's discovery request with the server's name and port.
// Usage: node server.js FOLDER [--port 9014] [--name NAME] [--discovery-port 14578]
//        [--server-version 0.9.1.2] [--no-sdk]
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const dgram = require('dgram');
const { XMLValidator } = require('fast-xml-parser');

const args = process.argv.slice(2);
function option(name, fallback) {
  const i = args.indexOf(name);
  return i >= 0 ? args[i + 1] : fallback;
}
const folder = path.resolve(args[0] && !args[0].startsWith('--') ? args[0] : '.');
const port = parseInt(option('--port', '9014'), 10);
const serverName = option('--name', 'preview-server');
const discoveryPort = parseInt(option('--discovery-port', '14578'), 10);
const serverVersion = option('--server-version', '0.9.1.2');
const sdkEnabled = !args.includes('--no-sdk');
const discoveryRequest = 'xaml-preview-discovery-request';

const serverStartTime = String(Date.now());
let targetId = 1;
let sampleDataId = 1;
let target = newestXaml();

function newestXaml() {
  const files = fs.readdirSync(folder).filter(f => f.endsWith('.xaml'))
    .map(f => path.join(folder, f))
    .sort((a, b) => fs.statSync(b).mtimeMs - fs.statSync(a).mtimeMs);
  return files[0] || null;
}

function read(file) {
  try { return fs.readFileSync(file, 'utf8'); } catch (e) { return null; }
}

function base() {
  return {
    errors: [], warnings: [], processedFiles: target ? [target] : [], serverStartTime,
    targetId, sampleDataId, issuesCount: 0, statusOk: true
  };
}

// The issues of the target's XAML: one error when it is not well-formed.
function issues(xaml) {
  const valid = xaml === null ? { err: { msg: 'file not found', line: 0 } } : XMLValidator.validate(xaml);
  if (valid === true) return [];
  return [{
    summary: `XAML: ${valid.err.msg} (${path.basename(target)})`,
    message: `Line ${valid.err.line}: ${valid.err.msg}`,
    area: 'Xaml', scope: 'Req', targetId, sampleDataId, serverStartTime, position: { file: target }
  }];
}

function withIssues(payload, errors) {
  return Object.assign(payload, { errors, issuesCount: errors.length, statusOk: errors.length === 0 });
}

function change() {
  return Object.assign(base(), { name: path.basename(target), path: target, project: path.basename(folder) });
}

function update() {
  const stem = target.replace(/\.xaml$/, '');
  const xaml = read(target);
  return withIssues(Object.assign(base(), {
    xaml, data: read(stem + '.json'), dataAffected: true,
    options: read(stem + '.options.json'), optionsAffected: true, pre: null
  }), issues(xaml));
}

const server = http.createServer((req, res) => {
  const url = new URL(req.url, 'http://localhost');
  let body = '';
  req.on('data', chunk => { body += chunk; });
  req.on('end', () => {
    if (req.method === 'GET' && url.pathname === '/api/target/output') {
      const payload = target ? Object.assign(update(), change()) : null;
      res.writeHead(200, { 'Content-Type': 'application/json' });
      res.end(JSON.stringify(payload));
    } else if (req.method === 'GET' && url.pathname.startsWith('/image/')) {
      const parts = url.pathname.split('/').map(decodeURIComponent);
      const file = path.join(folder, 'images', path.basename(parts[parts.length - 1]));
      console.log(`image ${url.pathname} -> ${fs.existsSync(file) ? 'found' : 'missing'}`);
      if (!fs.existsSync(file)) { res.writeHead(404); res.end(); return; }
      res.writeHead(200, { 'Content-Type': 'image/png' });
      res.end(fs.readFileSync(file));
    } else if (req.method === 'POST' && url.pathname === '/api/log/exceptions') {
      console.log(`exception report: ${body}`);
      res.writeHead(200, { 'Content-Type': 'application/json' });
      res.end('{}');
    } else {
      res.writeHead(404);
      res.end();
    }
  });
});

// The player's report describes whole assemblies: allow large messages.
const io = require('socket.io')(server, { maxHttpBufferSize: 1e8 });
io.on('connection', socket => {
  console.log('player connected');
  socket.emit('provideInformation', {
    serverVersion, compatibleSdkVersions: [serverVersion], ignoreSdkCompatibilityCheck: false,
    serverName, sdk: sdkEnabled, knownAssemblies: []
  });
  socket.on('playerInformationReport', report => {
    const info = JSON.parse(report);
    const described = (info.assembliesTypes || []).filter(t => t).length;
    console.log(`player information: ${info.platform} ${info.osVersion}, ${info.deviceModel}, ${info.screenType}, ` +
      `sdk ${info.sdkVersion} (${info.sdkUsage}), assemblies ${info.assemblies.map(a => a.name).join(', ')}, ${described} described`);
    socket.emit('connectionReady', {});
  });
  socket.on('disconnect', () => console.log('player disconnected'));
});

let pending = null;
fs.watch(folder, (event, file) => {
  if (!file || file.startsWith('.')) return;
  clearTimeout(pending);
  pending = setTimeout(() => saved(path.join(folder, file)), 150);
});

function saved(file) {
  if (file.endsWith('.xaml') && file !== target && fs.existsSync(file)) {
    target = file;
    targetId++;
    console.log(`target changed: ${path.basename(target)}`);
    io.emit('targetChanged', JSON.stringify(change()));
  } else if (target && file.startsWith(target.replace(/\.xaml$/, ''))) {
    if (file === target) targetId++; else sampleDataId++;
  } else {
    return;
  }
  const payload = update();
  if (payload.errors.length > 0) {
    console.log(`issues: ${payload.errors[0].summary}`);
    io.emit('issuesOccurred', JSON.stringify(withIssues(base(), payload.errors)));
  } else {
    console.log(`target updated: ${path.basename(target)}`);
    io.emit('targetUpdated', JSON.stringify(payload));
  }
}

const discovery = dgram.createSocket({ type: 'udp4', reuseAddr: true });
discovery.on('message', (message, remote) => {
  if (message.toString() !== discoveryRequest) return;
  console.log(`discovery request from ${remote.address}`);
  const reply = Buffer.from(JSON.stringify({ Name: serverName, Port: port }));
  discovery.send(reply, remote.port, remote.address);
});
discovery.on('error', e => console.log(`discovery off: ${e.message}`));
discovery.bind(discoveryPort);

server.listen(port, () => console.log(`preview server ${serverName} listening on port ${port}, folder ${folder}`));
