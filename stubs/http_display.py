#!/usr/bin/env python3
# http_display.py - a stand-in for an HTTP (wifi/android) customer display, not
# part of the product. Used to run and test QrDisplayFree here.
#
#   python3 stubs/http_display.py [PORT] --out DIR      (default port 8080)
#
# Listens on 127.0.0.1 only. Every request is logged to DIR/requests.log
# (method, path, query, body). POSTed bodies are kept: multipart file parts
# (setSplashScreen "file", upload.php "file"/"imageFiledata", add_image "file",
# qdisplay/upload "qdisplay") as their own files, other bodies raw. Every
# request gets 200 with a short plain body, except the volume calls:
#   a path/query containing "vol" and ending in digits  -> set: stores the level,
#                                                          answers it as plain digits
#   a path/query containing "vol" without trailing digits -> get: answers the level
#                                                          as plain digits (e.g. "7")
import argparse
import os
import re
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

state = {"volume": 10, "seq": 0, "out": ".", "lock": threading.Lock()}


def next_name(suffix):
    with state["lock"]:
        state["seq"] += 1
        return "%04d-%s" % (state["seq"], re.sub(r"[^A-Za-z0-9._-]", "_", suffix))


def log(line):
    line = time.strftime("%H:%M:%S ") + line
    print(line, flush=True)
    with state["lock"], open(os.path.join(state["out"], "requests.log"), "a") as f:
        f.write(line + "\n")


def multipart_parts(ctype, body):
    """Yields (headers_text, content) for each part of a multipart body."""
    m = re.search(r'boundary="?([^";]+)"?', ctype)
    if not m:
        return
    for part in body.split(b"--" + m.group(1).encode())[1:]:
        if part.startswith(b"--"):
            break
        head, _, content = part.partition(b"\r\n\r\n")
        if content.endswith(b"\r\n"):
            content = content[:-2]
        yield head.decode("latin-1").strip(), content


class Handler(BaseHTTPRequestHandler):
    def handle_any(self):
        url = urlsplit(self.path)
        path = re.sub(r"/+", "/", url.path)
        length = int(self.headers.get("Content-Length") or 0)
        body = self.rfile.read(length) if length else b""
        ctype = self.headers.get("Content-Type", "")
        log("%s %s query=%r body=%d bytes %s" % (self.command, path, url.query, len(body), ctype))

        if body and ctype.lower().startswith("multipart/"):
            for head, content in multipart_parts(ctype, body):
                field = re.search(r'\bname="([^"]*)"', head)
                fname = re.search(r'filename="([^"]*)"', head)
                field = field.group(1) if field else ""
                if fname:
                    name = next_name(field + "-" + fname.group(1))
                    with open(os.path.join(state["out"], name), "wb") as f:
                        f.write(content)
                    log("  file part %r (%d bytes) -> %s" % (field, len(content), name))
                else:
                    log("  field %r = %r" % (field, content[:500].decode("utf-8", "replace")))
        elif body:
            text = body[:500].decode("utf-8", "replace")
            if self.command == "POST":
                name = next_name("body.bin")
                with open(os.path.join(state["out"], name), "wb") as f:
                    f.write(body)
                log("  body -> %s: %r" % (name, text))
            else:
                log("  body: %r" % text)

        reply = "OK"
        key = (path + ("?" + url.query if url.query else "")).lower()
        if "vol" in key:
            m = re.search(r"(\d+)$", key)
            if m:
                state["volume"] = int(m.group(1))
                log("  volume set to %d" % state["volume"])
            reply = str(state["volume"])
        data = reply.encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)
        log("  -> 200 %r" % reply)

    do_GET = do_POST = do_PUT = do_DELETE = handle_any

    def log_message(self, *args):
        pass


def main():
    ap = argparse.ArgumentParser(description="HTTP display stand-in")
    ap.add_argument("port", nargs="?", type=int, default=8080)
    ap.add_argument("--out", default="http_display_out", help="folder for received data")
    ap.add_argument("--volume", type=int, default=10, help="starting volume level")
    args = ap.parse_args()
    os.makedirs(args.out, exist_ok=True)
    state["out"], state["volume"] = args.out, args.volume
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    log("listening on 127.0.0.1:%d" % args.port)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
