# Stand-in for the SMTP server that the program sends through: a small local server on
# aiosmtpd that requires STARTTLS and AUTH, and stores each accepted message as received.
# Usage: /usr/bin/python3 stubs/smtp_server.py PORT USER PASSWORD FOLDER CERT.pem KEY.pem
import os
import ssl
import sys
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult

port, user, password, folder, cert, key = sys.argv[1:7]


class Store:
    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(folder, "%d.eml" % len(os.listdir(folder)))
        with open(name, "wb") as f:
            f.write(envelope.original_content)
        return "250 OK"


def login(server, session, envelope, mechanism, auth_data):
    ok = auth_data.login == user.encode() and auth_data.password == password.encode()
    return AuthResult(success=ok, handled=False)  # handled=False: the server answers 235 or 535


context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.load_cert_chain(cert, key)
Controller(Store(), hostname="127.0.0.1", port=int(port), tls_context=context, require_starttls=True,
           authenticator=login, auth_required=True).start()
print("listening on 127.0.0.1:%s" % port, flush=True)
threading.Event().wait()
