#!/usr/bin/env python3
# serial_display.py - a stand-in for a serial customer display, not part of the
# product. Used to run and test QrDisplayFree here: it opens the far end of a
# socat pty pair, keeps everything the program sends, and answers the image
# handshakes the program waits for.
#
#   socat pty,raw,echo=0,link=./ttyQR pty,raw,echo=0,link=./ttyQRdev &
#   python3 stubs/serial_display.py ./ttyQRdev --out DIR
#
# In DIR: log.txt (text commands, handshakes, replies) and one file per image
# body or raw byte burst (NNNN-<kind>.jpg/.png/.bmp/.bin by its first bytes).
#
# Handshakes (header -> first reply; after the announced byte count -> second):
#   <$>TICKS<@>LEN<###>                       -> "#####"          -> "$$$$$"
#   payload:TICKS,LEN + newline               -> "downloaded"     -> "installed"
#   3104QRC TICKS:LEN + CR                    -> "fived"          -> "img_done"
#   console://start?photo=received:TICKS&length=LEN
#                                             -> "photoreceived." -> "photo_eof!"
#   Data_jpg(TICKS,LEN),                      -> "startdata"      -> "endgetdata"
# Anything else is kept as it comes: text is logged, binary is saved.
import argparse
import os
import re
import select
import sys
import time
import tty

HANDSHAKES = [
    ("ready_v2", re.compile(rb"<\$>(\d+)<@>(\d+)<###>"), b"#####", b"$$$$$"),
    ("payload", re.compile(rb"payload:(\d+),(\d+)\r?\n"), b"downloaded", b"installed"),
    ("3104qrc", re.compile(rb"3104QRC(\d+):(\d+)\r"), b"fived", b"img_done"),
    ("console_photo", re.compile(rb"console://start\?photo=received:(\d+)&length=(\d+)"),
     b"photoreceived.", b"photo_eof!"),
    ("data_jpg", re.compile(rb"Data_jpg\((\d+),(\d+)\),"), b"startdata", b"endgetdata"),
]


def ext_for(data):
    if data[:2] == b"\xff\xd8":
        return "jpg"
    if data[:8] == b"\x89PNG\r\n\x1a\n":
        return "png"
    if data[:2] == b"BM":
        return "bmp"
    return "bin"


def is_text(data):
    return all(b in (9, 10, 13) or 32 <= b < 127 for b in data)


class Display:
    def __init__(self, port, out, gap):
        self.port, self.out, self.gap = port, out, gap
        self.seq = 0
        self.fd = None
        os.makedirs(out, exist_ok=True)
        self.logf = open(os.path.join(out, "log.txt"), "a", buffering=1)

    def log(self, msg):
        line = time.strftime("%H:%M:%S ") + msg
        self.logf.write(line + "\n")
        print(line, flush=True)

    def save(self, kind, data):
        self.seq += 1
        name = "%04d-%s.%s" % (self.seq, kind, ext_for(data))
        with open(os.path.join(self.out, name), "wb") as f:
            f.write(data)
        return name

    def open(self):
        while True:
            try:
                self.fd = os.open(self.port, os.O_RDWR | os.O_NOCTTY)
                tty.setraw(self.fd)
                self.log("opened %s" % self.port)
                return
            except OSError as e:
                self.log("cannot open %s (%s), retrying" % (self.port, e))
                time.sleep(1)

    def reply(self, text):
        os.write(self.fd, text + b"\r\n")
        self.log("TX %r" % text)

    def read(self, timeout):
        """Bytes that arrive within timeout seconds (b"" when quiet)."""
        r, _, _ = select.select([self.fd], [], [], timeout)
        if not r:
            return b""
        try:
            data = os.read(self.fd, 65536)
        except OSError:
            data = b""
        if not data:  # the other side went away: reopen
            os.close(self.fd)
            time.sleep(0.5)
            self.open()
        return data

    def read_burst(self, first):
        """Everything up to a quiet gap: one command, header or raw burst."""
        buf = bytearray(first)
        while True:
            data = self.read(self.gap)
            if not data:
                return bytes(buf)
            buf += data

    def read_body(self, buf, n):
        """Collect n bytes (buf holds those already here); gives up after 10 s of quiet."""
        buf = bytearray(buf)
        while len(buf) < n:
            data = self.read(10)
            if not data:
                break
            buf += data
        return bytes(buf[:n]), bytes(buf[n:])

    def handle(self, burst):
        while burst:
            for kind, rx, first, second in HANDSHAKES:
                m = rx.search(burst)
                if m:
                    break
            else:
                self.keep("raw", burst)
                return
            self.keep("raw", burst[:m.start()])
            n = int(m.group(2))
            self.log("RX header %r (%d bytes announced)" % (m.group(0), n))
            self.reply(first)
            body, burst = self.read_body(burst[m.end():], n)
            name = self.save(kind, body)
            if len(body) == n:
                self.log("RX body %d bytes -> %s" % (n, name))
                self.reply(second)
            else:
                self.log("RX body incomplete: %d of %d bytes -> %s (no reply)" % (len(body), n, name))

    def keep(self, kind, data):
        if not data:
            return
        if is_text(data) and len(data) < 4096:
            self.log("RX text %r" % data.decode("ascii"))
        else:
            self.log("RX %d bytes -> %s" % (len(data), self.save(kind, data)))

    def run(self):
        self.open()
        while True:
            data = self.read(1.0)
            if data:
                self.handle(self.read_burst(data))


def main():
    ap = argparse.ArgumentParser(description="serial display stand-in")
    ap.add_argument("port", help="pty path, e.g. ./ttyQRdev")
    ap.add_argument("--out", default="serial_display_out", help="folder for received data")
    ap.add_argument("--gap", type=float, default=0.2,
                    help="seconds of quiet that end a command or raw burst")
    args = ap.parse_args()
    try:
        Display(args.port, args.out, args.gap).run()
    except KeyboardInterrupt:
        sys.exit(0)


if __name__ == "__main__":
    main()
