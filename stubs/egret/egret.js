#!/usr/bin/env node
// Stand-in for the Egret engine's command line (egret): a plain script written
// from what GarriDex's EgretHost calls and parses; not the engine.
// Commands: info, versions, create, build, publish, upgrade, startserver.
'use strict';
const fs = require('fs');
const path = require('path');
const http = require('http');

const root = __dirname;
const version = JSON.parse(fs.readFileSync(path.join(root, 'package.json'), 'utf8')).version;

// Split arguments into positional values and flags (flags may appear anywhere).
const args = process.argv.slice(2).filter((a) => a.trim() !== '');
const command = args.shift();
const positional = [];
const flags = {};
for (let i = 0; i < args.length; i++) {
  const a = args[i];
  if (a === '--type' || a === '--runtime' || a === '--egretversion' || a === '--port') {
    flags[a.slice(2)] = args[++i];
  } else if (a.startsWith('-')) {
    flags[a.replace(/^-+/, '')] = true;
  } else {
    positional.push(a);
  }
}

function folderArg() {
  const f = (positional[0] || '').replace(/[\\/]+$/, '');
  return path.resolve(f || '.');
}

function fail(message) {
  process.stderr.write(message + '\n');
  process.exit(1);
}

function write(file, text) {
  fs.mkdirSync(path.dirname(file), { recursive: true });
  fs.writeFileSync(file, text);
  console.log('Wrote ' + file);
}

function requireProject(folder) {
  const props = path.join(folder, 'egretProperties.json');
  if (!fs.existsSync(props)) fail('Error: ' + props + ' not found; not an Egret project');
  return props;
}

// All .ts files under dir, as paths relative to dir with "/" separators.
function listTs(dir, prefix = '') {
  if (!fs.existsSync(dir)) return [];
  let out = [];
  for (const entry of fs.readdirSync(dir, { withFileTypes: true }).sort((a, b) => a.name.localeCompare(b.name))) {
    const rel = prefix ? prefix + '/' + entry.name : entry.name;
    if (entry.isDirectory()) out = out.concat(listTs(path.join(dir, entry.name), rel));
    else if (entry.name.endsWith('.ts')) out.push(rel);
  }
  return out;
}

function create(folder) {
  fs.mkdirSync(folder, { recursive: true });
  const props = {
    egret_version: flags.egretversion || version,
    type: flags.type || 'core',
    runtime: flags.runtime || 'html5',
  };
  write(path.join(folder, 'egretProperties.json'), JSON.stringify(props, null, 2) + '\n');
  write(path.join(folder, 'index.html'),
    '<!DOCTYPE html>\n<html>\n<head><meta charset="utf-8"><title>Egret</title></head>\n<body>\n' +
    '<script src="libs/modules/egret/egret.js"></script>\n<script src="bin-debug/Main.js"></script>\n' +
    '</body>\n</html>\n');
  write(path.join(folder, 'src', 'Main.ts'),
    'class Main {\n    constructor() {\n        console.log("Hello from Main");\n    }\n}\n');
  console.log('Created project in ' + folder);
}

function build(folder) {
  requireProject(folder);
  const binDebug = path.join(folder, 'bin-debug');
  fs.rmSync(binDebug, { recursive: true, force: true });
  fs.mkdirSync(binDebug, { recursive: true });
  for (const rel of listTs(path.join(folder, 'src'))) {
    const jsRel = rel.replace(/\.ts$/, '.js');
    const source = fs.readFileSync(path.join(folder, 'src', rel), 'utf8');
    write(path.join(binDebug, jsRel), '// built by the egret stand-in from src/' + rel + '\n' + source);
    if (flags.sourcemap) {
      const map = { version: 3, file: path.basename(jsRel), sources: ['../src/' + rel], mappings: '' };
      write(path.join(binDebug, jsRel + '.map'), JSON.stringify(map) + '\n');
    }
  }
  if (flags.e) {
    write(path.join(folder, 'libs', 'modules', 'egret', 'egret.js'),
      '// egret library of the Egret engine stand-in, version ' + version + '\nvar egret = { version: "' + version + '" };\n');
  }
  console.log('Build finished');
}

function publish(folder) {
  requireProject(folder);
  const release = path.join(folder, 'bin-release');
  const index = path.join(folder, 'index.html');
  if (fs.existsSync(index)) write(path.join(release, 'index.html'), fs.readFileSync(index, 'utf8'));
  const sources = listTs(path.join(folder, 'src')).map((rel) => fs.readFileSync(path.join(folder, 'src', rel), 'utf8'));
  write(path.join(release, 'main.min.js'), sources.join('\n'));
  console.log('Publish finished: ' + release);
}

function upgrade(folder) {
  const propsFile = requireProject(folder);
  const props = JSON.parse(fs.readFileSync(propsFile, 'utf8'));
  props.egret_version = version;
  fs.writeFileSync(propsFile, JSON.stringify(props, null, 2) + '\n');
  console.log('Upgraded to ' + version);
}

const contentTypes = { '.html': 'text/html', '.js': 'application/javascript', '.json': 'application/json', '.css': 'text/css' };

function startServer() {
  const base = process.cwd();
  const port = Number(flags.port) || 3000;
  const server = http.createServer((req, res) => {
    let urlPath;
    try {
      urlPath = decodeURIComponent(req.url.split('?')[0]);
    } catch (e) {
      urlPath = '/';
    }
    if (urlPath.endsWith('/')) urlPath += 'index.html';
    const file = path.resolve(base, '.' + urlPath);
    if (file !== base && !file.startsWith(base + path.sep)) {
      res.writeHead(403);
      return res.end('Forbidden');
    }
    fs.readFile(file, (err, data) => {
      if (err) {
        res.writeHead(404, { 'Content-Type': 'text/plain' });
        return res.end('Not found');
      }
      res.writeHead(200, { 'Content-Type': contentTypes[path.extname(file)] || 'application/octet-stream' });
      res.end(data);
    });
  });
  server.listen(port, '127.0.0.1', () => console.log('Server started on http://127.0.0.1:' + port));
}

switch (command) {
  case 'info':
    console.log('Egret Engine ' + version);
    console.log('Egret installation path: ' + root);
    break;
  case 'versions': console.log('Egret Engine ' + version + ' ' + root); break;
  case 'create': create(folderArg()); break;
  case 'build': build(folderArg()); break;
  case 'publish': publish(folderArg()); break;
  case 'upgrade': upgrade(folderArg()); break;
  case 'startserver': startServer(); break;
  default:
    fail('Usage: egret <info|versions|create|build|publish|upgrade|startserver> [folder] [options]');
}
