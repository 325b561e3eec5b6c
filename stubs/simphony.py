#!/usr/bin/env python3
"""Stand-in for the Oracle Hospitality Simphony POS SOAP service, on 127.0.0.1.

Usage: stubs/simphony.py <port> <checks.json>   (port 0 picks a free one)
Prints the service URL (the ServiceHost for directives.json) once it listens.

It answers the two SOAP actions the worker calls, GetChecks and GetCheckDetail, from the checks
file, read again on each request. The file is a JSON list of checks:
  [{"CheckNum": 101, "CheckSeq": 1, "CheckOpenTime": "2025-01-01T10:00:00Z",
    "CheckCloseTime": "2025-01-01T10:40:00Z"}, ...]
A check without CheckCloseTime (or with null) is open. Times without an offset are UTC.
"""
import json
import sys
import xml.etree.ElementTree as ET
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
CHECKS_FILE = None


def parse_time(text):
    t = datetime.fromisoformat(text)
    return t if t.tzinfo else t.replace(tzinfo=timezone.utc)


def format_time(t):
    return t.astimezone(timezone.utc).isoformat().replace("+00:00", "Z")


def load_checks():
    with open(CHECKS_FILE, encoding="utf-8") as f:
        checks = json.load(f)
    for c in checks:
        c["open"] = parse_time(c["CheckOpenTime"])
        c["close"] = parse_time(c["CheckCloseTime"]) if c.get("CheckCloseTime") else None
    return checks


def get_checks(request, checks):
    # Filter fields of SimphonyPosApi_CheckRequest: which checks, since when, open only or not.
    numbers = [int(x.text) for x in request.findall("CheckNumbers/int")]
    since = request.findtext("LookUpStartDate")
    include_closed = request.findtext("IncludeClosedCheck", "false") == "true"
    found = [c for c in checks
             if (not numbers or c["CheckNum"] in numbers)
             and (since is None or c["open"] >= parse_time(since))
             and (include_closed or c["close"] is None)]
    items = "".join("<SimphonyPosApi_CheckSummaryEx><CheckSeq>%d</CheckSeq><CheckNum>%d</CheckNum>"
                    "<CheckOpenTime>%s</CheckOpenTime></SimphonyPosApi_CheckSummaryEx>"
                    % (c["CheckSeq"], c["CheckNum"], format_time(c["open"])) for c in found)
    return "<Checks>%s</Checks>" % items


def get_check_detail(request, checks):
    number = int(request.findtext("CheckNumber", "0"))
    seq = int(request.findtext("CheckSeqNumber", "0"))
    found = [c for c in checks if c["CheckNum"] == number and (seq == 0 or c["CheckSeq"] == seq)]
    if not found:
        raise LookupError("Check %d not found" % number)
    c = found[0]
    close = "<CheckCloseTime>%s</CheckCloseTime>" % format_time(c["close"]) if c["close"] else ""
    detail = ("<Check><Summary><CheckNumber>%d</CheckNumber><CheckOpenTime>%s</CheckOpenTime>%s"
              "</Summary></Check>" % (number, format_time(c["open"]), close))
    return "<CheckDetail>%s</CheckDetail>" % escape(detail)


ACTIONS = {
    "GetChecks": ("ppCheckFilter", "ppChecksResponse", get_checks),
    "GetCheckDetail": ("ppCheckDetailFilter", "ppCheckDetailResponse", get_check_detail),
}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        action = self.headers.get("SOAPAction", "")
        if action not in ACTIONS:
            self.send_error(400, "Unknown SOAPAction")
            return
        filter_name, response_name, handle = ACTIONS[action]
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        request = ET.fromstring(body).find("{%s}Body/%s/%s" % (SOAP, action, filter_name))
        try:
            result, payload = "<Success>true</Success>", handle(request, load_checks())
        except (OSError, ValueError, LookupError) as e:
            result, payload = "<Success>false</Success><ErrorMessage>%s</ErrorMessage>" % escape(str(e)), ""
        reply = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>'
                 "<%sResponse><%s><OperationalResult>%s</OperationalResult>%s</%s></%sResponse>"
                 "</soap:Body></soap:Envelope>"
                 % (SOAP, action, response_name, result, payload, response_name, action))
        data = reply.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    CHECKS_FILE = sys.argv[2]
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print("http://127.0.0.1:%d/" % server.server_port, flush=True)
    server.serve_forever()
