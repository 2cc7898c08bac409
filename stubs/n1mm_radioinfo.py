#!/usr/bin/env python3
# Plain stand-in for N1MM Logger+: sends one RadioInfo datagram.
# Usage: n1mm_radioinfo.py RADIONR KHZ [HOST [PORT]] (default 127.0.0.1 12060)
import socket, sys

host, port = (sys.argv[3:] + ["127.0.0.1", "12060"][len(sys.argv[3:]):])[:2]
xml = "<RadioInfo><RadioNr>%s</RadioNr><Freq>%d</Freq></RadioInfo>" % (sys.argv[1], round(float(sys.argv[2]) * 100))
socket.socket(socket.AF_INET, socket.SOCK_DGRAM).sendto(xml.encode(), (host, int(port)))
