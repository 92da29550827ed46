#!/usr/bin/env python3
"""Stand-in for the phone's GPS receiver, a device on a serial port.

Usage: python3 gps_receiver.py <link path> <nmea file>

Opens a pseudo-terminal, links <link path> to its slave side (the "serial port"
the program opens) and writes the lines of <nmea file> to it, each ended with
CRLF, one line a second, over and over until killed. When nobody reads and the
pty buffer is full, lines are dropped rather than blocking. The link is removed
on exit (SIGTERM, SIGINT).
"""
import errno
import os
import pty
import signal
import sys
import time
import tty


def main():
    if len(sys.argv) != 3:
        sys.exit("usage: gps_receiver.py <link path> <nmea file>")
    link, nmea = sys.argv[1], sys.argv[2]
    with open(nmea, "rb") as f:
        lines = [l.rstrip(b"\r\n") + b"\r\n" for l in f if l.strip()]
    if not lines:
        sys.exit("no lines in " + nmea)

    master, slave = pty.openpty()   # slave stays open so the pty lives
    tty.setraw(slave)
    os.set_blocking(master, False)
    if os.path.lexists(link):
        os.unlink(link)
    os.symlink(os.ttyname(slave), link)

    def stop(signum, frame):
        raise SystemExit(0)
    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)

    rest = b""   # unwritten tail of a line the buffer took only in part
    try:
        while True:
            for line in lines:
                try:
                    if rest:
                        rest = rest[os.write(master, rest):]
                    if not rest:
                        rest = line[os.write(master, line):]
                except OSError as e:
                    if e.errno not in (errno.EAGAIN, errno.EWOULDBLOCK):
                        raise
                    # the buffer is full, nobody is reading: drop the line
                time.sleep(1)
    finally:
        if os.path.islink(link) and os.readlink(link) == os.ttyname(slave):
            os.unlink(link)


if __name__ == "__main__":
    main()
