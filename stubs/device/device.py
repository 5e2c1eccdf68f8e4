#!/usr/bin/env python3
"""Stand-in for a printer (a device): its embedded web server and its raw print port.

HTTP/1.1 on 127.0.0.1:PORT serves the files under --pages by URL path (GET and HEAD, with
Content-Length), saves each POST body under --spool/post and answers 200, and answers 404 for
unknown pages. A raw print sink on 127.0.0.1:9100 saves each job as --spool/job-N.prn.
--https makes plain HTTP answer 301 to https://127.0.0.1/<same path> and serves the same pages
with TLS on 127.0.0.1:443 (a self-signed certificate made with openssl at start, written to
--spool/cert.pem so that a client can trust it). --chunked PATH
sends that page with a chunked body. --ipv6 also listens on [::1]:PORT.
"""
import argparse
import http.server
import os
import socket
import socketserver
import ssl
import subprocess
import sys
import threading


def make_handler(args, secure):
    class Handler(http.server.BaseHTTPRequestHandler):
        protocol_version = "HTTP/1.1"

        def log_message(self, fmt, *values):
            sys.stderr.write("device: " + (fmt % values) + "\n")

        def page(self):
            path = os.path.normpath(self.path.split("?")[0]).lstrip("/")
            name = os.path.join(args.pages, path)
            return name if path and not path.startswith("..") and os.path.isfile(name) else None

        def answer(self, code, body, headers=()):
            self.send_response(code)
            for key, value in headers:
                self.send_header(key, value)
            if self.path.split("?")[0] in args.chunked and code == 200:
                self.send_header("Transfer-Encoding", "chunked")
                self.end_headers()
                if self.command != "HEAD":
                    for start in range(0, len(body), 64):
                        part = body[start:start + 64]
                        self.wfile.write(b"%x\r\n%s\r\n" % (len(part), part))
                    self.wfile.write(b"0\r\n\r\n")
                return
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            if self.command != "HEAD":
                self.wfile.write(body)

        def redirected(self):
            if args.https and not secure:
                self.answer(301, b"", [("Location", "https://127.0.0.1" + self.path)])
                return True
            return False

        def do_GET(self):
            if self.redirected():
                return
            name = self.page()
            if name is None:
                self.answer(404, b"Not Found")
            else:
                with open(name, "rb") as f:
                    self.answer(200, f.read(), [("Content-Type", "text/xml")])

        do_HEAD = do_GET

        def do_POST(self):
            body = self.rfile.read(int(self.headers.get("Content-Length", "0")))
            if self.redirected():
                return
            folder = os.path.join(args.spool, "post")
            os.makedirs(folder, exist_ok=True)
            name = self.path.split("?")[0].strip("/").replace("/", "_") or "root"
            with open(os.path.join(folder, name), "wb") as f:
                f.write(body)
            self.answer(200, b"OK")

    return Handler


class Server(http.server.ThreadingHTTPServer):
    daemon_threads = True


class Server6(Server):
    address_family = socket.AF_INET6


class PrintSink(socketserver.StreamRequestHandler):
    jobs = 0
    lock = threading.Lock()

    def handle(self):
        data = self.rfile.read()
        with PrintSink.lock:
            PrintSink.jobs += 1
            name = os.path.join(self.server.spool, "job-%d.prn" % PrintSink.jobs)
        with open(name + ".part", "wb") as f:
            f.write(data)
        os.replace(name + ".part", name)


class PrintServer(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def serve(server):
    threading.Thread(target=server.serve_forever, daemon=True).start()


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--pages", required=True)
    parser.add_argument("--spool", required=True)
    parser.add_argument("--print-port", type=int, default=9100, help="0 for no print sink")
    parser.add_argument("--https", action="store_true")
    parser.add_argument("--chunked", action="append", default=[])
    parser.add_argument("--ipv6", action="store_true")
    args = parser.parse_args()
    os.makedirs(args.spool, exist_ok=True)

    serve(Server(("127.0.0.1", args.port), make_handler(args, False)))
    if args.ipv6:
        serve(Server6(("::1", args.port), make_handler(args, False)))
    if args.print_port:
        sink = PrintServer(("127.0.0.1", args.print_port), PrintSink)
        sink.spool = args.spool
        serve(sink)
    if args.https:
        key, cert = os.path.join(args.spool, "key.pem"), os.path.join(args.spool, "cert.pem")
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", key,
                        "-out", cert, "-days", "2", "-subj", "/CN=127.0.0.1"],
                       check=True, capture_output=True)
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(cert, key)
        secure = Server(("127.0.0.1", 443), make_handler(args, True))
        # The handshake runs in each connection's thread, so one client that stops halfway does
        # not hold up the others.
        secure.socket = context.wrap_socket(secure.socket, server_side=True, do_handshake_on_connect=False)
        serve(secure)
    print("device ready on port %d" % args.port, flush=True)
    threading.Event().wait()


if __name__ == "__main__":
    main()
