# Loopback FTPS server for the S11 tests (Debian's python3-pyftpdlib, explicit TLS).
# Usage: ftps_server.py <workDir> <port>. Makes a fresh test CA (workDir/ca.pem) and a server
# certificate for localhost/127.0.0.1 signed by it, then serves workDir/root to user bax/baxpwd.
import datetime, ipaddress, os, sys
from cryptography import x509
from cryptography.x509.oid import NameOID
from cryptography.hazmat.primitives import hashes, serialization
from cryptography.hazmat.primitives.asymmetric import rsa
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import TLS_FTPHandler
from pyftpdlib.servers import FTPServer

work, port = sys.argv[1], int(sys.argv[2])
now = datetime.datetime.utcnow()
ca_name = "BaxNet test CA %d" % os.getpid()

def cert(subject, issuer, key, sign_key, ca, sans=None):
    b = (x509.CertificateBuilder().subject_name(x509.Name([x509.NameAttribute(NameOID.COMMON_NAME, subject)]))
         .issuer_name(x509.Name([x509.NameAttribute(NameOID.COMMON_NAME, issuer)]))
         .public_key(key.public_key()).serial_number(x509.random_serial_number())
         .not_valid_before(now - datetime.timedelta(days=1)).not_valid_after(now + datetime.timedelta(days=2))
         .add_extension(x509.BasicConstraints(ca=ca, path_length=None), critical=True))
    if sans:
        b = b.add_extension(x509.SubjectAlternativeName(sans), critical=False)
    return b.sign(sign_key, hashes.SHA256())

pem = lambda c: c.public_bytes(serialization.Encoding.PEM)
ca_key = rsa.generate_private_key(public_exponent=65537, key_size=2048)
ca = cert(ca_name, ca_name, ca_key, ca_key, True)
key = rsa.generate_private_key(public_exponent=65537, key_size=2048)
srv = cert("localhost", ca_name, key, ca_key, False,
           [x509.DNSName("localhost"), x509.IPAddress(ipaddress.ip_address("127.0.0.1"))])
with open(os.path.join(work, "server.pem"), "wb") as f:
    f.write(pem(srv) + key.private_bytes(serialization.Encoding.PEM, serialization.PrivateFormat.TraditionalOpenSSL,
                                        serialization.NoEncryption()))
with open(os.path.join(work, "ca.pem"), "wb") as f:
    f.write(pem(ca))

root = os.path.join(work, "root")
os.makedirs(root, exist_ok=True)
auth = DummyAuthorizer()
auth.add_user("bax", "baxpwd", root, perm="elradfmw")
TLS_FTPHandler.certfile = os.path.join(work, "server.pem")
TLS_FTPHandler.authorizer = auth
FTPServer(("127.0.0.1", port), TLS_FTPHandler).serve_forever()
