"""Stand-in for the insurance registry's pages/api.php, which can't be reached here.
`python3 stubs/insurance_registry.py RECORDS_FILE PORT` listens on 127.0.0.1 and answers a GET with date_from and
date_to by {"records": [...]}: the file's records whose transactionDate (its yyyy-MM-dd part) lies between the two
dates, both included."""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

with open(sys.argv[1]) as f:
    RECORDS = json.load(f)


class Registry(BaseHTTPRequestHandler):
    # HTTP/1.1 with Content-Length, so that the client knows where each answer ends.
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        query = parse_qs(urlparse(self.path).query)
        first, last = query["date_from"][0], query["date_to"][0]
        records = [r for r in RECORDS if first <= r["transactionDate"][:10] <= last]
        body = json.dumps({"records": records}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2])), Registry).serve_forever()
