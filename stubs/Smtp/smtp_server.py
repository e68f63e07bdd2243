#!/usr/bin/python3
"""Stand-in for a mail server, for testing the library's EasyTrackerSMTPClient.

NOT a real mail server: it listens on 127.0.0.1 only, offers STARTTLS with a
throwaway self-signed certificate, requires AUTH (LOGIN/PLAIN) with the one
user/password given on the command line, and delivers nothing. Each message
received is appended to --out and printed to stdout.

Usage: /usr/bin/python3 smtp_server.py --port 2525 --user U --password P --out mail.txt
"""
import argparse, logging, os, signal, ssl, subprocess, sys, tempfile, warnings
from email import policy
from email.parser import BytesParser
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

warnings.filterwarnings("ignore", category=DeprecationWarning)  # TLSv1 below
logging.getLogger("mail.log").setLevel(logging.ERROR)  # aiosmtpd's own login_data nag

args = argparse.ArgumentParser()
args.add_argument("--port", type=int, required=True)
args.add_argument("--user", required=True)
args.add_argument("--password", required=True)
args.add_argument("--out", required=True)
args = args.parse_args()
sys.stdout.reconfigure(encoding="utf-8", errors="replace")

# Self-signed certificate, made fresh for this run (files deleted once loaded).
tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
with tempfile.TemporaryDirectory() as tmp:
    cert, key = os.path.join(tmp, "cert.pem"), os.path.join(tmp, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes",
                    "-subj", "/CN=localhost", "-days", "2", "-keyout", key, "-out", cert],
                   check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    tls.load_cert_chain(cert, key)
tls.minimum_version = ssl.TLSVersion.TLSv1     # Mono's SmtpClient speaks TLS 1.0
tls.set_ciphers("DEFAULT:@SECLEVEL=0")         # ... without signature algorithms


def authenticate(server, session, envelope, mechanism, auth_data):
    ok = (mechanism in ("LOGIN", "PLAIN")
          and auth_data.login == args.user.encode()
          and auth_data.password == args.password.encode())
    return AuthResult(success=ok, handled=False)  # handled=False: send 535 on failure


class Handler:
    async def handle_DATA(self, server, session, envelope):
        msg = BytesParser(policy=policy.default).parsebytes(envelope.content)
        part = msg.get_body(preferencelist=("plain", "html")) or msg
        raw = part.get_payload(decode=True) or b""
        charset = part.get_content_charset("utf-8")
        # Mono labels 8-bit UTF-8 bodies "us-ascii"; UTF-8 is a superset anyway.
        body = raw.decode("utf-8" if charset in ("us-ascii", "ascii") else charset, "replace")
        body = body.replace("\r\n", "\n")
        text = ("=== MESSAGE ===\n"
                f"Envelope-From: {envelope.mail_from}\n"
                f"Envelope-To: {', '.join(envelope.rcpt_tos)}\n"
                f"From: {msg['from']}\nTo: {msg['to']}\nSubject: {msg['subject']}\n\n"
                f"{body.rstrip()}\n=== END ===\n")
        with open(args.out, "a", encoding="utf-8") as f:
            f.write(text)
        print(text, end="", flush=True)
        return "250 OK"


controller = Controller(Handler(), hostname="127.0.0.1", port=args.port,
                        tls_context=tls, require_starttls=True, authenticator=authenticate,
                        auth_required=True, auth_require_tls=True)
controller.start()
print(f"SMTP stand-in listening on 127.0.0.1:{args.port}", flush=True)
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
try:
    signal.pause()
finally:
    controller.stop()
