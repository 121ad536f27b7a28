# A local FTP server for the tests that refuses what some real servers refuse: passive data
# connections, as behind a firewall that lets only active ones through, and a STOR of a file
# whose name starts with "full", with 552 as for a full quota.
# Arguments: user, password, root folder, port.
import os
import sys

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class RefusingHandler(FTPHandler):
    def ftp_PASV(self, line):
        self.respond("502 Passive mode refused.")

    ftp_EPSV = ftp_PASV

    def ftp_STOR(self, file, mode="w"):
        if os.path.basename(file).startswith("full"):
            self.respond("552 Exceeded storage allocation.")
            return None
        return FTPHandler.ftp_STOR(self, file, mode)


user, password, root, port = sys.argv[1:5]
RefusingHandler.authorizer = DummyAuthorizer()
RefusingHandler.authorizer.add_user(user, password, root, perm="elradfmw")
FTPServer(("127.0.0.1", int(port)), RefusingHandler).serve_forever()
