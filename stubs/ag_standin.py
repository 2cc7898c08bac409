#!/usr/bin/env python3
# Plain stand-in for the 4O3A Antenna Genius device. Usage: ag_standin.py [PORT] (default 9007)
import socket, sys

server = socket.create_server(("127.0.0.1", int(sys.argv[1]) if sys.argv[1:] else 9007))
while True:
    client, address = server.accept()
    print("connection from", address, flush=True)
    try:
        with client, client.makefile("rw") as stream:
            stream.write("V4.0.0 AG\n")
            stream.flush()
            for line in stream:
                print(line.strip(), flush=True)
                if line[0] == "C" and "|" in line:
                    stream.write("R%s|0|\n" % line[1:line.index("|")])
                    stream.flush()
    except OSError as error:
        print(error, flush=True)
