#!/usr/bin/env python3
"""Stand-in for a KNX tool on the PC (a host program): connects to the tunnel on 127.0.0.1:3671,
sends one group write (cEMI L_Data.req, 1/0/1 = 1), prints the ACK and the frame that comes back
from the device, and disconnects."""
import socket, struct, sys

sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
sock.bind(("127.0.0.1", 0))
sock.settimeout(5)
server = ("127.0.0.1", 3671)
host, port = sock.getsockname()
hpai = struct.pack(">BB4sH", 8, 1, socket.inet_aton(host), port)


def send(service, body):
    sock.sendto(struct.pack(">BBHH", 6, 0x10, service, 6 + len(body)) + body, server)


def receive():
    frame = sock.recv(512)
    print("<-", frame.hex(" "))
    return frame


send(0x0205, hpai + hpai + bytes([4, 4, 2, 0]))
response = receive()
channel, status = response[6], response[7]
if status != 0:
    sys.exit("connect refused, status 0x%02x" % status)
send(0x0420, bytes([4, channel, 0, 0]) + bytes.fromhex("1100bce011ff0801010081"))
receive()                                   # TUNNELLING_ACK
request = receive()                         # L_Data.ind from the device
send(0x0421, bytes([4, channel, request[8], 0]))
send(0x0209, bytes([channel, 0]) + hpai)
receive()                                   # DISCONNECT_RESPONSE
