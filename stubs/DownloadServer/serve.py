#!/usr/bin/env python3
"""Stand-in for the vendor's download server: serves a folder (the version files actualversion.xml and the
stand-in setups) over http and, given a certificate, https. start.sh maps the server names to this machine
and starts it; see there."""
import argparse
import functools
import http.server
import os
import ssl
import threading

p = argparse.ArgumentParser(description=__doc__)
p.add_argument("--root", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "www"))
p.add_argument("--bind", default="localhost")
p.add_argument("--http-port", type=int, default=80)
p.add_argument("--https-port", type=int, default=443)
p.add_argument("--cert", help="PEM file holding the certificate and its key (https is left off without it)")
a = p.parse_args()

handler = functools.partial(http.server.SimpleHTTPRequestHandler, directory=a.root)
servers = [http.server.ThreadingHTTPServer((a.bind, a.http_port), handler)]
if a.cert:
    tls = http.server.ThreadingHTTPServer((a.bind, a.https_port), handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(a.cert)
    tls.socket = ctx.wrap_socket(tls.socket, server_side=True)
    servers.append(tls)
for s in servers[1:]:
    threading.Thread(target=s.serve_forever, daemon=True).start()
print("serving %s on %s" % (a.root, ", ".join("%s:%d" % s.server_address[:2] for s in servers)), flush=True)
servers[0].serve_forever()
