#!/usr/bin/env python3
"""Stand-in for the management web server (domain look-up and engineer login), which cannot be
had here. It serves engineers.json beside it on 127.0.0.1 only, and also answers requests in proxy
form, so the program reaches it through http_proxy=http://127.0.0.1:<port> with its host names as
they are."""
import hashlib, json, os, sys, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 18080
DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "engineers.json")


def login(form):
    with open(DATA, encoding="utf-8") as f:
        engineers = json.load(f)["engineers"]
    for e in engineers:
        if e["company"] == form.get("company") and e["user"] == form.get("user"):
            if hashlib.md5(e["password"].encode()).hexdigest() != form.get("pwd"):
                return "0;密码错误"
            items = ["1", "登陆成功", str(int(time.time()))]
            items += [",".join([d["uid"], d["desc"], d["project"], d["company"], str(d["alive"]), d["ip"]])
                      for d in e["devices"]]
            return ";".join(items) + ";"
    return "0;用户不存在"


class Handler(BaseHTTPRequestHandler):
    def reply(self, body, ctype="text/plain; charset=utf-8"):
        data = body.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path == "/domain/getdm":
            ok = parse_qs(url.query).get("urltype") == ["ip2mgm"]
            self.reply(json.dumps({"success": ok, "traceNo": str(int(time.time() * 1000)),
                                   "statusCode": 200 if ok else 404,
                                   "result": "127.0.0.1:%d" % PORT if ok else ""}), "application/json")
        elif url.path == "/ips/upgrade_2.php":
            self.reply("<html><body>No newer version.</body></html>", "text/html; charset=utf-8")
        else:
            self.send_error(404)

    def do_POST(self):
        if urlsplit(self.path).path != "/bridge/manage.php":
            return self.send_error(404)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        form = {k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()}
        self.reply(login(form) if form.get("action") == "engineer_login" else "0;未知操作")


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
