#!/usr/bin/env python3
"""Stand-in for the remote KNX bridge devices, which cannot be had here. For each device in
engineers.json that has a version it consumes "<uid>.down" on the broker named by
servercfg.json and answers on "<uid>.up" (Base64, '=' written as '?'): the test command
[b0, 0xE1, seq, 1] gets [b0, 0xE1, seq, 1, v2, v1, v0]; a KNX frame (lead byte, cEMI L_Data.req
0x11) comes back as L_Data.ind (0x29), as the bus would confirm it."""
import base64, json, os
import pika

HERE = os.path.dirname(os.path.abspath(__file__))
with open(os.path.join(HERE, "..", "002_ProjectManager", "src", "servercfg.json")) as f:
    cfg = json.load(f)
with open(os.path.join(HERE, "engineers.json"), encoding="utf-8") as f:
    devices = [d for e in json.load(f)["engineers"] for d in e["devices"] if "version" in d]

conn = pika.BlockingConnection(pika.ConnectionParameters(
    cfg["serverUrl"], virtual_host=cfg["path"], credentials=pika.PlainCredentials(cfg["user"], cfg["password"])))
channel = conn.channel()


def answer(uid, version):
    def on_message(ch, method, props, body):
        frame = bytearray(base64.b64decode(body.decode("ascii").replace("?", "=")))
        if len(frame) >= 4 and frame[1] == 0xE1 and frame[3] == 1:
            reply = frame[:4] + version
        elif len(frame) >= 2 and frame[1] == 0x11:
            reply = frame[:1] + b"\x29" + frame[2:]
        else:
            return
        ch.basic_publish("", uid + ".up", base64.b64encode(bytes(reply)).decode("ascii").replace("=", "?"))
    return on_message


for d in devices:
    for q in (d["uid"] + ".down", d["uid"] + ".up"):
        channel.queue_declare(q, durable=False, exclusive=False, auto_delete=False)
    channel.basic_consume(d["uid"] + ".down", answer(d["uid"], bytes.fromhex(d["version"])), auto_ack=True)
print("device stand-in serving", ", ".join(d["uid"] for d in devices), flush=True)
channel.start_consuming()
