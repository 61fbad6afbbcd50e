"""Stand-in for the ASN portal the web part sends to: a token for the configured credentials, and ASN
creation answering one output line per request with an ASN number.

Run: /usr/bin/python3 stubs/asn-portal/asn.py [port]   (default 8083)
"""
import json, secrets, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

CREDENTIALS = {"username": "asn-user", "password": "asn-password"}
tokens = set()
asn_numbers = []


class AsnPortal(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        try:
            request = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        except ValueError:
            return self.reply(400, [{"Message": "The request is not JSON"}])
        if self.path == "/api/token":
            if {k: request.get(k) for k in CREDENTIALS} != CREDENTIALS:
                return self.reply(401, {"Message": "Invalid credentials"})
            token = secrets.token_urlsafe(24)
            tokens.add(token)
            return self.reply(200, {"token": token})
        if self.path != "/api/asn/create":
            return self.reply(404, {"Message": "Not found"})
        if self.headers.get("Authorization", "")[7:] not in tokens:
            return self.reply(401, {"Message": "Authorization has been denied for this request."})
        missing = [name + " is required" for name in ("PORefr", "Qty") if not request.get(name)]
        if missing:
            return self.reply(400, [{"Message": message} for message in missing])
        asn_numbers.append(request.get("Inv_No"))
        self.reply(200, {"Output": [{"POREFR": request["PORefr"], "SLNO": request.get("SlNo"), "INV_NO": request.get("Inv_No"),
                                     "ASNNO": "ASN%08d" % len(asn_numbers), "QTY": request["Qty"], "ERROR": "~"}],
                         "Digital_signature_verification": {"Message": "Signature verified" if request.get("file") else "No signed file"},
                         "Error": None})


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8083), AsnPortal).serve_forever()
