"""Stand-in for the Keygen licensing server, for local runs only.

It answers the one request a start makes, validate-key, and refuses every key:
a key gets 200 with meta.valid false and code NOT_FOUND, a body without a key gets
a 400 error document, and every other path 404. There is no way to make it say valid.

Usage: python3 stubs/keygen_stub.py [PORT]   (listens on 127.0.0.1, port 8089 by default)
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, document):
        body = json.dumps(document).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/vnd.api+json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def error(self, status, title, detail):
        self.answer(status, {"errors": [{"title": title, "detail": detail}]})

    def do_POST(self):
        if not self.path.endswith("/licenses/actions/validate-key"):
            return self.error(404, "Not found", "The requested endpoint was not found")
        try:
            length = int(self.headers.get("Content-Length") or 0)
            key = json.loads(self.rfile.read(length) or b"{}").get("meta", {}).get("key")
        except (ValueError, AttributeError):
            key = None
        if not isinstance(key, str) or not key:
            return self.error(400, "Bad request", "meta.key is missing")
        self.answer(200, {"data": None, "meta": {"valid": False, "detail": "does not exist", "code": "NOT_FOUND"}})

    def do_GET(self):
        self.error(404, "Not found", "The requested endpoint was not found")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8089
    print(f"Keygen stand-in on http://127.0.0.1:{port}", flush=True)
    HTTPServer(("127.0.0.1", port), Handler).serve_forever()
