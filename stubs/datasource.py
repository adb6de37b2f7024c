#!/usr/bin/env python3
"""Stand-in for the datasource server, which cannot be had here: a small HTTP server on loopback.

Usage: datasource.py PORT ACCESS_TOKEN FACTORIES_JSON
POST /api/factory/get/all with "Authorization: Bearer ACCESS_TOKEN" answers 200 and the factories
read from FACTORIES_JSON at each request; another or no token answers 401, any other path 404, both
as {"message": ..., "success": false}. The path is read from relative and absolute (proxy) request lines.
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

port, token, factories_path = int(sys.argv[1]), sys.argv[2], sys.argv[3]


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        path = urlsplit(self.path).path
        if path != "/api/factory/get/all":
            status, body = 404, {"message": "No such resource: " + path, "success": False}
        elif self.headers.get("Authorization") != "Bearer " + token:
            status, body = 401, {"message": "Invalid access token", "success": False}
        else:
            with open(factories_path) as f:
                status, body = 200, json.load(f)
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
print(f"datasource stand-in listening on 127.0.0.1:{port}", flush=True)
server.serve_forever()
