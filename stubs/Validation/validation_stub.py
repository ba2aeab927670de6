#!/usr/bin/env python3
# Stand-in for the maker's licence/validation web service (Validation.asmx: RegisterStartupWithDbEngine,
# RegisterStopWithDbEngine, SubmitInstall, SubmitUninstall for the mail service; SubmitTrialWithVersion, RegisterWithVersion
# for MailServerUI) and its version-check service (VersionCheckService.asmx: GetMailServerDotNetVersionNumber/Date).
# The real servers can't be had; this one reads each SOAP 1.1 request and refuses it with a SOAP fault.
# Usage: python3 validation_stub.py [port]   (default 8093; the clients' addresses are in Galranex.Service.Mail.exe.config
# and MailServerUI.exe.config)
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/"
SVC_NS = "http://www.galranex.com/"
VERSION_NS = "http://www.mailvendor.example/"
# operations of each service, by the namespace of its requests
OPERATIONS = {
    SVC_NS: ("RegisterStartupWithDbEngine", "RegisterStopWithDbEngine", "SubmitInstall", "SubmitUninstall",
             "SubmitTrialWithVersion", "RegisterWithVersion"),
    VERSION_NS: ("GetMailServerDotNetVersionNumber", "GetMailServerDotNetVersionDate"),
}


def fault(code, text):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body><soap:Fault>'
            '<faultcode>soap:%s</faultcode><faultstring>%s</faultstring></soap:Fault></soap:Body></soap:Envelope>'
            % (SOAP_NS, code, escape(text))).encode("utf-8")


def refusal(body):
    """Works out the operation and the licence of a request and says why it is refused."""
    try:
        root = ET.fromstring(body)
        call = root.find("{%s}Body" % SOAP_NS)[0]
    except Exception as ex:
        return "Client", "Malformed SOAP request: %s" % ex
    ns, op = call.tag[1:].split("}") if call.tag.startswith("{") else ("", call.tag)
    if op not in OPERATIONS.get(ns, ()):
        return "Client", "Unknown operation %s" % op
    if ns == VERSION_NS:
        return "Server", "%s refused: this version-check server is a local stand-in and knows no released version" % op
    lic = (call.findtext("{%s}license" % SVC_NS) or "").strip()
    who = "no licence" if not lic else "licence %s..." % lic[:8]
    if op == "SubmitTrialWithVersion":
        who = "machine %s" % (call.findtext("{%s}machineModifier" % SVC_NS) or "").strip()
    return "Server", "%s refused (%s): this validation server is a local stand-in and validates no licence" % (op, who)


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", "0") or 0))
        code, text = refusal(body)
        data = fault(code, text)
        self.send_response(500)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        sys.stderr.write("refused: %s\n" % text)

    def do_GET(self):
        data = fault("Client", "Only SOAP POST requests are served")
        self.send_response(405)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8093
    ThreadingHTTPServer(("localhost", port), Handler).serve_forever()
