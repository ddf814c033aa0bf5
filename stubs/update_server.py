#!/usr/bin/env python3
"""Stand-in for the suite vendor's update and download servers, for running DrameNia here.

DrameNia reaches it as its HTTP proxy (proxy.xml beside DrameNia.exe), so requests arrive with the
vendor's absolute URLs; nothing leaves the machine.

  POST .../updates/win2016/{x86|x64}/?lang=xx   form: license, locale, osversion, username,
        osgenuine and one field per installed file (version for .dll/.exe/.wll/.pln, size otherwise)
  GET  .../win2016/{x86|x64}/[xx/]name          a file of the catalogue

The catalogue is a folder per platform (CATALOGUE/x86, CATALOGUE/x64), localizable files in a
language subfolder (CATALOGUE/x86/ru). It reads no serial and holds no keys.
"""
import argparse
import os
import re
import struct
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit
from xml.sax.saxutils import quoteattr

VERSIONED = (".dll", ".exe", ".wll", ".pln")


def file_version(path):
    """The file version of a PE image, from its VS_FIXEDFILEINFO, as "a.b.c.d"; "0" without one."""
    with open(path, "rb") as f:
        data = f.read()
    i = data.find(b"\xbd\x04\xef\xfe")
    if i < 0:
        return "0"
    ms, ls = struct.unpack_from("<II", data, i + 8)
    return "%d.%d.%d.%d" % (ms >> 16, ms & 0xFFFF, ls >> 16, ls & 0xFFFF)


def parse_version(text):
    parts = []
    for p in text.split("."):
        m = re.match(r"\d+", p.strip())
        parts.append(int(m.group()) if m else 0)
    return parts


def catalogue_files(platform_dir, lang):
    """name (lower case) -> path; the language subfolder's files override the common ones."""
    files = {}
    for folder in (platform_dir, os.path.join(platform_dir, lang)):
        if os.path.isdir(folder):
            for name in os.listdir(folder):
                path = os.path.join(folder, name)
                if os.path.isfile(path):
                    files[name.lower()] = path
    return files


def answer_check(catalogue, version, platform, lang, form):
    platform_dir = os.path.join(catalogue, platform)
    if not os.path.isdir(platform_dir):
        return ('<update status="NoPlatform"><message header="Update server" '
                'text=%s/></update>' % quoteattr("No updates are published for the %s version." % platform))
    offered = catalogue_files(platform_dir, lang)
    installed = {}
    for key, value in form:
        # DrameNia posts each file under what follows the last backslash of its path.
        installed[re.split(r"[\\/]", key)[-1].lower()] = value
    updates, size, new_release = [], 0, False
    for name, path in sorted(offered.items()):
        if name not in installed:
            continue
        if name.endswith(VERSIONED):
            have, ours = parse_version(installed[name]), parse_version(file_version(path))
            if ours[0] > have[0]:
                new_release = True
            differs = ours != have
        else:
            differs = str(os.path.getsize(path)) != installed[name].strip()
        if differs:
            updates.append(os.path.basename(path))
            size += os.path.getsize(path)
    if new_release:
        return '<update status="BuyNewKey"/>'
    files = "".join("<file name=%s/>" % quoteattr(n) for n in updates)
    return '<update status="OK" version=%s size="%d">%s</update>' % (quoteattr(version), size, files)


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body, ctype="text/xml; charset=utf-8"):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        url = urlsplit(self.path)
        m = re.search(r"/updates/win2016/(x86|x64)/?$", url.path)
        if not m:
            return self.reply(404, b"")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8", "replace")
        lang = dict(parse_qsl(url.query)).get("lang", "en")
        xml = answer_check(self.server.catalogue, self.server.version, m.group(1), lang,
                           parse_qsl(body, keep_blank_values=True))
        self.log_message("check %s %s -> %s", m.group(1), lang, xml)
        self.reply(200, xml.encode("utf-8"))

    def do_GET(self):
        m = re.search(r"/win2016/(x86|x64)/(?:([a-z]{2})/)?([^/]+)$", urlsplit(self.path).path)
        if not m:
            return self.reply(404, b"")
        folder = os.path.join(self.server.catalogue, m.group(1), m.group(2) or "")
        path = os.path.join(folder, m.group(3))
        if not os.path.isfile(path):
            return self.reply(404, b"")
        with open(path, "rb") as f:
            self.reply(200, f.read(), "application/octet-stream")


def main():
    ap = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    ap.add_argument("--port", type=int, default=8931)
    ap.add_argument("--catalogue", required=True)
    ap.add_argument("--version", default="2016.2")
    args = ap.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.catalogue, server.version = args.catalogue, args.version
    print("update server on 127.0.0.1:%d, catalogue %s" % (args.port, args.catalogue), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
