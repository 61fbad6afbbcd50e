"""Stand-in for Infor ION Mingle: the SSO password-grant token endpoint and the LN SOAP service
EinvoiceAPI (List, UpdateIRN, UpdateStatus) over the records of an XML data file.

Run: /usr/bin/python3 stubs/mingle/mingle.py DATA_FILE [port]   (default port 8082)
The data file holds <EinvoiceAPI> records (see records.xml beside this file); it is read on every
call and the updates are written back to it.
"""
import secrets, sys, threading, time
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

CLIENT = {"username": "mingle-user", "password": "mingle-password",
          "client_id": "TENANT_ID~mingle-client", "client_secret": "mingle-secret"}
NS = "http://www.infor.com/businessinterface/EinvoiceAPI"
tokens = {}
lock = threading.Lock()


def envelope(tag, inner):
    return ('<soapenv:Envelope xmlns:soapenv="http://schemas.xmlsoap.org/soap/envelope/" xmlns:ein="%s">'
            '<soapenv:Body><ein:%s>%s</ein:%s></soapenv:Body></soapenv:Envelope>' % (NS, tag, inner, tag))


class Mingle(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, status, body, content_type="text/xml"):
        data = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        url = urlparse(self.path)
        if url.path.endswith("/as/token.oauth2"):
            query = {k: v[0] for k, v in parse_qs(url.query).items()}
            if query.get("grant_type") != "password" or any(query.get(k) != v for k, v in CLIENT.items()):
                return self.reply(401, '{"error":"invalid_client"}', "application/json")
            token = secrets.token_urlsafe(24)
            tokens[token] = time.time() + 7200
            return self.reply(200, '{"access_token":"%s","token_type":"Bearer","expires_in":7200}' % token,
                              "application/json")
        if not url.path.endswith("/LN/c4ws/services/EinvoiceAPI"):
            return self.reply(404, "")
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("Bearer ") or tokens.get(auth[7:], 0) < time.time():
            return self.reply(401, "")
        request = ET.fromstring(body)
        with lock:
            tree = ET.parse(DATA_FILE)
            records = tree.getroot().findall("EinvoiceAPI")
            operation = next(e for e in request.iter() if e.tag.startswith("{%s}" % NS) and e.tag != "{%s}Activation" % NS)
            name = operation.tag.split("}")[1]
            if name == "List":
                wanted = {c.findtext("attributeName"): c.findtext("instanceValue")
                          for c in operation.iter("ComparisonExpression")}
                limit = int(operation.findtext(".//maxNumberOfObjects") or 0) or len(records)
                found = [r for r in records if all(r.findtext(a.split(".")[-1]) == v for a, v in wanted.items())][:limit]
                return self.reply(200, envelope("ListResponse", "<ListResponse><DataArea>%s</DataArea></ListResponse>"
                                                % "".join(ET.tostring(r, encoding="unicode") for r in found)))
            if name not in ("UpdateIRN", "UpdateStatus"):
                return self.reply(500, envelope("Fault", "Unknown operation " + name))
            updated = []
            for change in operation.iter("EinvoiceAPI"):
                record = next((r for r in records if r.findtext("InvoiceNo") == change.findtext("InvoiceNo")), None)
                if record is None:
                    continue
                for field in change:
                    target = record.find(field.tag)
                    if target is None:
                        target = ET.SubElement(record, field.tag)
                    target.text = field.text
                if name == "UpdateIRN":
                    record.find("RecordStatus").text = "S"
                updated.append("<InvoiceNo>%s</InvoiceNo>" % change.findtext("InvoiceNo"))
            tree.write(DATA_FILE, encoding="unicode")
            return self.reply(200, envelope(name + "Response", "<%sResponse><DataArea>%s</DataArea></%sResponse>"
                                            % (name, "".join(updated), name)))


if __name__ == "__main__":
    DATA_FILE = sys.argv[1]
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 8082), Mingle).serve_forever()
