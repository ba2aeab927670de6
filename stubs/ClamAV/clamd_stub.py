#!/usr/bin/env python3
# Stand-in for ClamAV's clamd (Debian's clamav-daemon needs signature databases that can't be downloaded here).
# Speaks the clamd TCP protocol (commands plain, "n"-prefixed or "z"-prefixed): PING, VERSION, SCAN/CONTSCAN/MULTISCAN <path>,
# INSTREAM (<4-byte length><data> chunks, 0 ends). It finds the EICAR test signature in the data or in any MIME part
# (base64 / quoted-printable decoded), answering "<name>: Eicar-Signature FOUND" or "<name>: OK".
# Galranex.MailServer.ClamAntiVirus.ClamAV checks that clamd listens on localhost:3310 and runs clamdscan (see clamdscan.exe here).
# Usage: python3 clamd_stub.py [port]   (default 3310)
import email
import os
import re
import socketserver
import struct
import sys

EICAR = re.compile(rb"X5O!P%@AP\[4\\PZX54\(P\^\)7CC\)7\}\$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!\$H\+H\*")
MAX_STREAM = 25 * 1024 * 1024


def infected(data):
    if EICAR.search(data):
        return True
    try:
        msg = email.message_from_bytes(data)
        for part in msg.walk():
            if not part.is_multipart():
                payload = part.get_payload(decode=True)
                if payload and EICAR.search(payload):
                    return True
    except Exception:
        pass
    return False


def verdict(name, data):
    return "%s: %s" % (name, "Eicar-Signature FOUND" if infected(data) else "OK")


class Handler(socketserver.StreamRequestHandler):
    def read_command(self):
        first = self.rfile.read(1)
        if not first:
            return None, b"\n"
        if first in (b"z", b"n"):
            term = b"\0" if first == b"z" else b"\n"
            buf = b""
        else:
            term, buf = b"\n", first
        while True:
            c = self.rfile.read(1)
            if not c or c == term:
                break
            buf += c
        return buf.decode("utf-8", "replace").strip(), term

    def reply(self, text, term):
        self.wfile.write(text.encode("utf-8") + term)
        self.wfile.flush()

    def handle(self):
        cmd, term = self.read_command()
        if cmd is None:
            return
        name, _, arg = cmd.partition(" ")
        name = name.upper()
        if name == "PING":
            self.reply("PONG", term)
        elif name == "VERSION":
            self.reply("ClamAV 1.4.6/stand-in", term)
        elif name in ("SCAN", "CONTSCAN", "MULTISCAN"):
            paths = [arg]
            if os.path.isdir(arg):
                paths = [os.path.join(d, f) for d, _, fs in os.walk(arg) for f in fs]
            for p in paths:
                try:
                    with open(p, "rb") as f:
                        self.reply(verdict(p, f.read()), term)
                except OSError as e:
                    self.reply("%s: %s ERROR" % (p, e.strerror), term)
        elif name == "INSTREAM":
            data = b""
            while True:
                size = self.rfile.read(4)
                if len(size) < 4:
                    return
                n = struct.unpack(">I", size)[0]
                if n == 0:
                    break
                data += self.rfile.read(n)
                if len(data) > MAX_STREAM:
                    self.reply("INSTREAM size limit exceeded. ERROR", term)
                    return
            self.reply(verdict("stream", data), term)
        else:
            self.reply("UNKNOWN COMMAND", term)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    Server(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 3310), Handler).serve_forever()
