#!/usr/bin/env python3
# Stand-in for the AbuseIPDB web API v2 (api.abuseipdb.com/api/v2/) that Galranex.MailServer.AbuseIPDB.AbuseIPDBAPI calls.
# The real service can't be had; this one keeps the reports it receives in a JSON file and answers from them:
#   GET  /api/v2/check?ipAddress=..&maxAgeInDays=..[&verbose]   GET /api/v2/blacklist?confidenceMinimum=..
#   POST /api/v2/report?ip=..&categories=..[&comment=..]        (every call needs a "Key" header)
# Confidence score: 25 per distinct reporting key within maxAgeInDays, at most 100; private addresses score 0.
# Usage: python3 abuseipdb_stub.py REPORTS_FILE [port]   (default 8096; point appSettings AbuseIPDBApiUrl at
#        http://localhost:8096/api/v2/)
import ipaddress
import json
import os
import sys
import threading
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

lock = threading.Lock()


def now():
    return datetime.now(timezone.utc)


def iso(dt):
    return dt.strftime("%Y-%m-%dT%H:%M:%S+00:00")


class Store:
    def __init__(self, path):
        self.path = path
        self.reports = json.load(open(path)) if os.path.exists(path) else []

    def add(self, ip, categories, comment, key):
        with lock:
            self.reports.append({"ip": ip, "categories": categories, "comment": comment, "key": key, "at": iso(now())})
            with open(self.path, "w") as f:
                json.dump(self.reports, f)

    def for_ip(self, ip, max_age_days):
        since = now() - timedelta(days=max_age_days)
        return [r for r in self.reports if r["ip"] == ip and datetime.fromisoformat(r["at"]) >= since]

    def score(self, ip, max_age_days=30):
        if not ipaddress.ip_address(ip).is_global:
            return 0
        return min(100, 25 * len({r["key"] for r in self.for_ip(ip, max_age_days)}))


class Handler(BaseHTTPRequestHandler):
    store = None

    def answer(self, status, obj):
        body = json.dumps(obj).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def error(self, status, detail):
        self.answer(status, {"errors": [{"detail": detail, "status": status}]})

    def handle_call(self, method):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        key = self.headers.get("Key", "")
        if not key:
            return self.error(401, "Authentication failed. Your API key is either missing, incorrect, or revoked.")
        name = url.path.rstrip("/").split("/")[-1]
        try:
            if method == "GET" and name == "check":
                return self.check(q)
            if method == "GET" and name == "blacklist":
                return self.blacklist(q)
            if method == "POST" and name == "report":
                return self.report(q, key)
        except ValueError as e:
            return self.error(422, str(e))
        self.error(404, "Unknown endpoint " + url.path)

    def check(self, q):
        ip = str(ipaddress.ip_address(q.get("ipAddress", "")))
        days = int(q.get("maxAgeInDays", "30") or 30)
        reports = self.store.for_ip(ip, days)
        last = max((r["at"] for r in reports), default=None)
        data = {"ipAddress": ip, "isPublic": ipaddress.ip_address(ip).is_global,
                "ipVersion": str(ipaddress.ip_address(ip).version), "isWhitelisted": False,
                "abuseConfidenceScore": self.store.score(ip, days), "countryCode": None, "usageType": None,
                "isp": None, "domain": None, "hostnames": [], "countryName": None, "totalReports": len(reports),
                "numDistinctUsers": len({r["key"] for r in reports}), "lastReportedAt": last}
        if "verbose" in q:
            data["reports"] = [{"reportedAt": r["at"], "comment": r["comment"], "categories": r["categories"],
                                "reported": 0, "reporterCountryCode": None, "reporterCountryName": None} for r in reports]
        self.answer(200, {"data": data})

    def blacklist(self, q):
        minimum = int(q.get("confidenceMinimum", "100") or 100)
        items = []
        for ip in sorted({r["ip"] for r in self.store.reports}):
            score = self.store.score(ip)
            if score >= minimum:
                last = max(r["at"] for r in self.store.reports if r["ip"] == ip)
                items.append({"ipAddress": ip, "abuseConfidenceScore": score, "lastReportedAt": last})
        self.answer(200, {"meta": {"generatedAt": iso(now())}, "data": items})

    def report(self, q, key):
        ip = str(ipaddress.ip_address(q.get("ip", "")))
        categories = [int(c) for c in q.get("categories", "").split(",") if c.strip()]
        if not categories:
            raise ValueError("The categories field is required.")
        self.store.add(ip, categories, q.get("comment", ""), key)
        self.answer(200, {"data": {"ipAddress": ip, "abuseConfidenceScore": self.store.score(ip)}})

    def do_GET(self):
        self.handle_call("GET")

    def do_POST(self):
        length = int(self.headers.get("Content-Length", "0") or 0)
        if length:
            self.rfile.read(length)
        self.handle_call("POST")

    def log_message(self, fmt, *args):
        pass


if __name__ == "__main__":
    Handler.store = Store(sys.argv[1] if len(sys.argv) > 1 else "abuseipdb_reports.json")
    port = int(sys.argv[2]) if len(sys.argv) > 2 else 8096
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
