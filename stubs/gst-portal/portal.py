"""Stand-in for the GST e-invoice portal (sandbox and lookup hosts): auth, IRN registration and
lookup, e-way bill generation and lookup, speaking the portal's encrypted protocol.

Run: /usr/bin/python3 stubs/gst-portal/portal.py [port]   (default 8081)
Its credentials are the ones below; its private key is private_key.pem beside this file, whose
public half ships with the job as Content/PublicKey/einv_sandbox.pem.
"""
import base64, datetime, hashlib, json, os, random, secrets, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from cryptography.hazmat.primitives import hashes, padding as sympadding, serialization
from cryptography.hazmat.primitives.asymmetric import padding
from cryptography.hazmat.primitives.ciphers import Cipher, algorithms, modes

CLIENT_ID, CLIENT_SECRET = "sandbox-client-id", "sandbox-client-secret"
USERS = {"29AAACE1234F1Z5": ("sandbox-user", "sandbox-password")}  # GSTIN: (user name, password)
KEY = serialization.load_pem_private_key(
    open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "private_key.pem"), "rb").read(), None)

sessions = {}  # auth token -> (gstin, session key, expiry)
invoices = {}  # irn -> registration result
ewaybills = {}  # irn -> e-way bill


def aes(key, data, encrypt):
    cipher = Cipher(algorithms.AES(key), modes.ECB())
    if encrypt:
        padder = sympadding.PKCS7(128).padder()
        op = cipher.encryptor()
        return op.update(padder.update(data) + padder.finalize()) + op.finalize()
    op = cipher.decryptor()
    unpadder = sympadding.PKCS7(128).unpadder()
    return unpadder.update(op.update(data) + op.finalize()) + unpadder.finalize()


def now(hours=0):
    return (datetime.datetime.now() + datetime.timedelta(hours=hours)).strftime("%Y-%m-%d %H:%M:%S")


def bad_vehicle_type(transport):
    """The vehicle type is R (regular) or O (over-dimensional cargo), when one is given."""
    return (transport or {}).get("VehType") not in (None, "", "R", "O")


def error(code, message, info=None):
    body = {"Status": 0, "ErrorDetails": [{"ErrorCode": code, "ErrorMessage": message}]}
    if info:
        body["InfoDtls"] = info
    return body


def sign(payload):
    """A JWT signed with the portal's key (RS256), as the signed invoice and signed QR code are."""
    enc = lambda b: base64.urlsafe_b64encode(b).rstrip(b"=").decode()
    head = enc(json.dumps({"alg": "RS256", "typ": "JWT"}).encode()) + "." + enc(json.dumps(payload).encode())
    return head + "." + enc(KEY.sign(head.encode(), padding.PKCS1v15(), hashes.SHA256()))


def issue_ewaybill(irn, distance):
    ewaybills[irn] = {"EwbNo": random.randint(100000000000, 999999999999), "EwbDt": now(),
                      "EwbValidTill": now(24 * max(1, -(-int(distance or 0) // 200))), "Remarks": None}
    return ewaybills[irn]


class Portal(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, body):
        data = json.dumps(body, separators=(",", ":")).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def session(self):
        token = self.headers.get("AuthToken")
        session = sessions.get(token)
        if not session or session[2] < datetime.datetime.now() or self.headers.get("client_id") != CLIENT_ID \
                or self.headers.get("client_secret") != CLIENT_SECRET or self.headers.get("Gstin") != session[0]:
            return None
        return session

    def encrypted(self, session, payload):
        return {"Status": 1, "Data": base64.b64encode(aes(session[1], json.dumps(payload).encode(), True)).decode()}

    def do_POST(self):
        request = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        path = self.path.lower()
        if path.endswith("/eivital/v1.04/auth"):
            return self.reply(self.auth(request))
        session = self.session()
        if not session:
            return self.reply(error("1005", "Invalid Token"))
        try:
            data = json.loads(aes(session[1], base64.b64decode(request["Data"]), False))
        except Exception:
            return self.reply(error("5001", "Invalid encryption or payload"))
        if path.endswith("/eicore/v1.03/invoice"):
            return self.reply(self.register(session, data))
        if path.endswith("/eiewb/v1.03/ewaybill"):
            if bad_vehicle_type(data):
                return self.reply(error("5002", "Invalid JSON: VehType must be R or O"))
            irn = data.get("Irn")
            if irn not in invoices:
                return self.reply(error("4003", "Requested IRN is not yet generated"))
            if irn in ewaybills:
                return self.reply(error("4002", "EwayBill is already generated for this IRN"))
            return self.reply(self.encrypted(session, issue_ewaybill(irn, data.get("Distance"))))
        self.send_error(404)

    def do_GET(self):
        session = self.session()
        if not session:
            return self.reply(error("1005", "Invalid Token"))
        irn = self.path.rstrip("/").split("/")[-1]
        path = self.path.lower()
        if "/eicore/v1.03/invoice/irn/" in path and irn in invoices:
            return self.reply(self.encrypted(session, invoices[irn]))
        if "/eiewb/v1.03/ewaybill/irn/" in path and irn in ewaybills:
            return self.reply(self.encrypted(session, ewaybills[irn]))
        self.reply(error("2283", "IRN details cannot be provided as it is generated more than 2 days ago or not found"))

    def auth(self, request):
        gstin = self.headers.get("gstin")
        if self.headers.get("client-id") != CLIENT_ID or self.headers.get("client-secret") != CLIENT_SECRET:
            return error("1004", "Invalid Client-ID/Client-Secret")
        try:
            text = KEY.decrypt(base64.b64decode(request["Data"]), padding.PKCS1v15())
            login = json.loads(base64.b64decode(text))
            app_key = base64.b64decode(login["AppKey"])
        except Exception:
            return error("1003", "Invalid encrypted payload")
        if USERS.get(gstin) != (login.get("UserName"), login.get("Password")):
            return error("3001", "Invalid UserName/Password")
        token, sek = secrets.token_urlsafe(24), secrets.token_bytes(32)
        sessions[token] = (gstin, sek, datetime.datetime.now() + datetime.timedelta(hours=6))
        return {"Status": 1, "Data": {"ClientId": CLIENT_ID, "UserName": login["UserName"], "AuthToken": token,
                                      "Sek": base64.b64encode(aes(app_key, sek, True)).decode(), "TokenExpiry": now(6)}}

    def register(self, session, invoice):
        missing = [name for name, value in [
            ("Version", invoice.get("Version")), ("TranDtls.SupTyp", (invoice.get("TranDtls") or {}).get("SupTyp")),
            ("DocDtls.No", (invoice.get("DocDtls") or {}).get("No")), ("DocDtls.Dt", (invoice.get("DocDtls") or {}).get("Dt")),
            ("SellerDtls.Gstin", (invoice.get("SellerDtls") or {}).get("Gstin")),
            ("BuyerDtls.Gstin", (invoice.get("BuyerDtls") or {}).get("Gstin")), ("ItemList", invoice.get("ItemList")),
            ("ValDtls", invoice.get("ValDtls"))] if not value]
        if missing:
            return error("5002", "Invalid JSON: " + ", ".join(missing) + " required")
        if bad_vehicle_type(invoice.get("EwbDtls")):
            return error("5002", "Invalid JSON: EwbDtls.VehType must be R or O")
        if invoice["SellerDtls"]["Gstin"] != session[0]:
            return error("2143", "GSTIN - " + invoice["SellerDtls"]["Gstin"] + " does not belong to the logged-in user")
        doc = invoice["DocDtls"]
        year = int(doc["Dt"][-4:]) - (1 if int(doc["Dt"][3:5]) < 4 else 0)
        irn = hashlib.sha256("|".join([session[0], "%d-%02d" % (year, (year + 1) % 100), doc.get("Typ") or "",
                                       doc["No"].upper()]).encode()).hexdigest()
        if irn in invoices:
            found = invoices[irn]
            return error("2150", "Duplicate IRN", [{"InfCd": "DUPIRN", "Desc": {
                "AckNo": found["AckNo"], "AckDt": found["AckDt"], "Irn": irn}}])
        result = {"AckNo": int("1120" + str(len(invoices) + 1).zfill(11)), "AckDt": now(), "Irn": irn}
        value = invoice["ValDtls"]
        result["SignedInvoice"] = sign({"data": json.dumps(invoice), "iss": "NIC Sandbox"})
        result["SignedQRCode"] = sign({"data": json.dumps({
            "SellerGstin": session[0], "BuyerGstin": invoice["BuyerDtls"]["Gstin"], "DocNo": doc["No"],
            "DocTyp": doc.get("Typ"), "DocDt": doc["Dt"], "TotInvVal": value.get("TotInvVal"),
            "ItemCnt": len(invoice["ItemList"]), "MainHsnCode": invoice["ItemList"][0].get("HsnCd"),
            "Irn": irn, "IrnDt": result["AckDt"]}), "iss": "NIC Sandbox"})
        result["Status"] = "ACT"
        invoices[irn] = dict(result)
        if invoice.get("EwbDtls"):
            result.update(issue_ewaybill(irn, invoice["EwbDtls"].get("Distance")))
        return self.encrypted(session, result)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8081), Portal).serve_forever()
