#!/usr/bin/env python3
"""Stands in for the RF4000 tag reader on its serial line.

It opens a pseudo-terminal, links its slave to a path (by default /dev/ttyUSB-rf4000) and answers
the frames that the program sends, STX "?NRF" nn data ETX, from its own state, with
STX "?NRF" nn "OK" data ETX or STX "?NRF" nn "ERROR" message ETX:
00 version; 01 ddMMyyHHmmss + weekday sets the clock; 02 the clock; 03 how many readings it holds;
04nnnn reading nnnn (nnnn, its ddMMyyHHmmss, the tag's 16 hex digits); 05 forgets the readings;
07 keeps the white label; 08 the serial number in hex; 09 sets it from decimal.
The readings come from a file: per line a tag code as the reader reports it and, optionally, the
reading's ddMMyyHHmmss. Each line on standard input is a live reading, sent as STX "?NRF99OK" code ETX.

    python3 rf4000.py [--link PATH] [--readings FILE] [--serial N]
"""
import argparse
import datetime
import os
import signal
import sys
import threading
import tty

STX, ETX = b"\x02", b"\x03"
STAMP = "%d%m%y%H%M%S"


class Reader:
    def __init__(self, readings, serial):
        self.clock_offset = datetime.timedelta(0)
        self.readings = readings
        self.serial = serial
        self.white_label = ""

    def now(self):
        return datetime.datetime.now() + self.clock_offset

    def answer(self, function, data):
        """The reply text (OK + data, or ERROR + message) to one command."""
        if function == "00":
            return "OK", "RF4000 stand-in 1.0"
        if function == "01":
            try:
                when = datetime.datetime.strptime(data[:12], STAMP)
            except ValueError:
                return "ERROR", "bad date"
            self.clock_offset = when - datetime.datetime.now()
            return "OK", ""
        if function == "02":
            return "OK", self.now().strftime(STAMP)
        if function == "03":
            return "OK", "%04d" % len(self.readings)
        if function == "04":
            if not data.isdigit() or int(data) >= len(self.readings):
                return "ERROR", "no such record"
            code, when = self.readings[int(data)]
            return "OK", "%04d%s%s" % (int(data), when, code)
        if function == "05":
            self.readings = []
            return "OK", ""
        if function == "07":
            self.white_label = data
            return "OK", ""
        if function == "08":
            return "OK", "%X" % self.serial
        if function == "09":
            if not data.isdigit():
                return "ERROR", "bad serial"
            self.serial = int(data)
            return "OK", ""
        return "ERROR", "unknown function"


def load_readings(path):
    readings = []
    if path:
        with open(path) as f:
            for line in f:
                parts = line.split()
                if parts:
                    when = parts[1] if len(parts) > 1 else datetime.datetime.now().strftime(STAMP)
                    readings.append((parts[0], when))
    return readings


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the RF4000 tag reader.")
    parser.add_argument("--link", default="/dev/ttyUSB-rf4000")
    parser.add_argument("--readings")
    parser.add_argument("--serial", type=int, default=40001)
    args = parser.parse_args()

    reader = Reader(load_readings(args.readings), args.serial)
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    lock = threading.Lock()
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))

    def send(text):
        with lock:
            os.write(master, STX + text.encode("ascii") + ETX)

    def serve():
        buffer = b""
        while True:
            try:
                buffer += os.read(master, 1024)
            except OSError:
                return
            while STX in buffer and ETX in buffer[buffer.index(STX):]:
                start = buffer.index(STX)
                stop = buffer.index(ETX, start)
                frame, buffer = buffer[start + 1:stop].decode("ascii", "replace"), buffer[stop + 1:]
                if frame.startswith("?NRF") and len(frame) >= 6:
                    status, data = reader.answer(frame[4:6], frame[6:])
                    send("?NRF" + frame[4:6] + status + data)

    threading.Thread(target=serve, daemon=True).start()
    print("RF4000 stand-in on " + args.link, flush=True)
    try:
        for line in sys.stdin:
            if line.strip():
                send("?NRF99OK" + line.strip())
        threading.Event().wait()
    except KeyboardInterrupt:
        pass
    finally:
        if os.path.islink(args.link):
            os.remove(args.link)


if __name__ == "__main__":
    main()
