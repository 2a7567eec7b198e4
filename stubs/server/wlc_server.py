#!/usr/bin/env python3
"""STAND-IN for the WLAN controller's management server, which can't be had here.

Serves HTTPS on 127.0.0.1 and answers each POSTed Data document with the client's own Header,
a Response (Status, Details, Message) and, when command files wait in the commands folder, Action
execute with their Command elements in Body/CommandContainer (each file is removed once sent).
A wrong ProfileID or ProfileKey gets Status failed; an output post (Action output) gets Status
success and no Action. Each request and answer is printed.

    wlc_server.py PORT PROFILEID PKEY COMMANDS_DIR CERTFILE KEYFILE
start.sh makes and trusts the certificate, then runs this.
"""
import os
import ssl
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer

PORT, PROFILE_ID, PKEY, COMMANDS, CERT, KEY = sys.argv[1:7]


def answer(request_xml):
    header = ET.fromstring(request_xml).find("Header")
    if header is None:
        header = ET.Element("Header")
    action = header.findtext("Action", "")
    for old in header.findall("Action") + header.findall("Response"):
        header.remove(old)
    response = ET.SubElement(header, "Response")
    data = ET.Element("Data")
    data.append(header)
    if header.findtext("ProfileID") != PROFILE_ID or header.findtext("ProfileKey") != PKEY:
        ET.SubElement(response, "Status").text = "failed"
        ET.SubElement(response, "Details").text = "Login failed."
        ET.SubElement(response, "Message").text = "Invalid profile ID or key."
        return ET.tostring(data, encoding="unicode")
    ET.SubElement(response, "Status").text = "success"
    ET.SubElement(response, "Details").text = "Output received." if action == "output" else "Status received."
    waiting = [] if action == "output" else sorted(os.listdir(COMMANDS))
    if waiting:
        ET.SubElement(header, "Action").text = "execute"
        container = ET.SubElement(ET.SubElement(data, "Body"), "CommandContainer")
        for name in waiting:
            path = os.path.join(COMMANDS, name)
            with open(path) as f:
                container.extend(ET.fromstring("<Commands>" + f.read() + "</Commands>"))
            os.remove(path)
    return ET.tostring(data, encoding="unicode")


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        print("REQUEST:", body, flush=True)
        try:
            reply = answer(body)
        except ET.ParseError as e:
            reply = "<Data><Header><Response><Status>failed</Status><Message>Bad document: %s</Message></Response></Header></Data>" % e
        print("ANSWER:", reply, flush=True)
        out = reply.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(out)))
        self.end_headers()
        self.wfile.write(out)


context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.load_cert_chain(CERT, KEY)
server = HTTPServer(("127.0.0.1", int(PORT)), Handler)
server.socket = context.wrap_socket(server.socket, server_side=True)
print("WLC management server stand-in on https://127.0.0.1:%s/" % PORT, flush=True)
server.serve_forever()
