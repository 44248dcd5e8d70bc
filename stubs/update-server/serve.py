#!/usr/bin/env python3
"""Stand-in update host: serves this folder on 127.0.0.1 over HTTP on port 80 (CalnoRel's
version check) and over HTTPS on port 443 (updater.exe's setup download).

Usage: sudo python3 serve.py CERT.pem KEY.pem   (a certificate for updates.example; see README.md)
"""
import functools
import http.server
import os
import ssl
import sys
import threading

handler = functools.partial(http.server.SimpleHTTPRequestHandler,
                            directory=os.path.dirname(os.path.abspath(__file__)))
plain = http.server.ThreadingHTTPServer(("127.0.0.1", 80), handler)
secure = http.server.ThreadingHTTPServer(("127.0.0.1", 443), handler)
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(sys.argv[1], sys.argv[2])
secure.socket = context.wrap_socket(secure.socket, server_side=True)
threading.Thread(target=plain.serve_forever, daemon=True).start()
secure.serve_forever()
