"""Stand-in for the agent's command server -- NOT the real thing.

The real server is a cloud service that cannot be had here; this local one
answers the same requests well enough for the tests and for someone trying
the agent:

  GET  /QueueUrl       create the agent's SQS queue (once) and return its URL
  POST /<anything>     remember the path, JSON body and version headers; answer {}
  GET  /posted         list what was remembered (optional ?path=PREFIX filter)

Every request needs HTTP Basic auth with the --user/--password given at start.
The SQS client honours AWS_ENDPOINT_URL etc., so point it at a local moto_server.

Usage: python3 stubs/server.py --port 8765 --user USER --password PASS [--queue NAME]
"""
import argparse
import base64
import json
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

import boto3

ARGS = None
POSTED = []
LOCK = threading.Lock()
QUEUE_URL = None


class Handler(BaseHTTPRequestHandler):
    def log_message(self, fmt, *args):
        pass  # keep quiet

    def reply(self, code, body=b"", ctype="application/json", headers=None):
        self.send_response(code)
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def authorized(self):
        expected = base64.b64encode(f"{ARGS.user}:{ARGS.password}".encode()).decode()
        if self.headers.get("Authorization", "") == "Basic " + expected:
            return True
        self.reply(401, b"unauthorized", "text/plain",
                   {"WWW-Authenticate": 'Basic realm="command-server-stub"'})
        return False

    def do_GET(self):
        global QUEUE_URL
        if not self.authorized():
            return
        url = urlsplit(self.path)
        if url.path == "/QueueUrl":
            with LOCK:
                if QUEUE_URL is None:
                    QUEUE_URL = boto3.client("sqs").create_queue(QueueName=ARGS.queue)["QueueUrl"]
            self.reply(200, QUEUE_URL.encode(), "text/plain")
        elif url.path == "/posted":
            prefix = parse_qs(url.query).get("path", [""])[0]
            with LOCK:
                items = [p for p in POSTED if p["path"].startswith(prefix)]
            self.reply(200, json.dumps(items).encode())
        else:
            self.reply(404, b"not found", "text/plain")

    def do_POST(self):
        if not self.authorized():
            return
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8", "replace")
        try:
            body = json.loads(raw)
        except ValueError:
            body = raw
        headers = {h: self.headers[h] for h in ("AcombaVersion", "AgentVersion") if h in self.headers}
        with LOCK:
            POSTED.append({"path": urlsplit(self.path).path, "body": body, "headers": headers})
        self.reply(200, b"{}")


def main():
    global ARGS
    parser = argparse.ArgumentParser(description="Stand-in for the agent's command server.")
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--user", required=True)
    parser.add_argument("--password", required=True)
    parser.add_argument("--queue", default="acomba-agent")
    ARGS = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", ARGS.port), Handler)
    print(f"listening on http://127.0.0.1:{ARGS.port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
