#!/usr/bin/env python3
# Stand-in for the IP geolocation web API (ipgeolocation.io "ipgeo") that Galranex.MailServer.Data.CountrylookupGeoLocation
# calls for GeoIP country checks. The real service can't be had; this one answers GET /ipgeo?apiKey=..&ip=..[&fields=..]
# with the country of the longest matching range in a ranges file (lines "CIDR CC", e.g. "192.0.2.0/24 NL"; # comments).
# Usage: python3 geolocation_stub.py RANGES_FILE [port]   (default 8095; point appSettings GeolocationApiUrl at localhost:8095/ipgeo)
import ipaddress
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse


def load_ranges(path):
    ranges = []
    with open(path) as f:
        for line in f:
            line = line.split("#", 1)[0].strip()
            if line:
                cidr, cc = line.split()
                ranges.append((ipaddress.ip_network(cidr, strict=False), cc.upper()))
    return ranges


class Handler(BaseHTTPRequestHandler):
    ranges = []

    def answer(self, status, obj):
        body = json.dumps(obj).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path.rstrip("/") != "/ipgeo":
            return self.answer(404, {"message": "Unknown endpoint " + url.path})
        if not q.get("apiKey"):
            return self.answer(401, {"message": "Provided API key is not valid."})
        try:
            ip = ipaddress.ip_address(q.get("ip", "").strip())
        except ValueError:
            return self.answer(400, {"message": "'%s' is not a valid IP address." % q.get("ip", "")})
        if ip.version == 6 and ip.ipv4_mapped:
            ip = ip.ipv4_mapped
        found = [(net.prefixlen, cc) for net, cc in self.ranges if ip.version == net.version and ip in net]
        if not found:
            return self.answer(404, {"message": "No location is known for %s." % ip})
        self.answer(200, {"ip": str(ip), "country_code2": max(found)[1]})

    def log_message(self, fmt, *args):
        sys.stderr.write("geolocation stub: " + fmt % args + "\n")


if __name__ == "__main__":
    if len(sys.argv) < 2:
        sys.exit("usage: geolocation_stub.py RANGES_FILE [port]")
    Handler.ranges = load_ranges(sys.argv[1])
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8095
    print("Geolocation API stand-in on port %d, %d ranges" % (port, len(Handler.ranges)))
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
