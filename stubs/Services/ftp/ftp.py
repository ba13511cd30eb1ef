# The FTP host behind ftp.imagehost.example and ftp.storage.example: Debian's pyftpdlib on 127.0.0.1:21,
# its root the services' files folder, with the inspector's FTP accounts (CloudImagesManager.ftpUser/ftpPass).
import os
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

authorizer = DummyAuthorizer()
for user in ("your_ftp_username", "ftpuser"):
    authorizer.add_user(user, "your_ftp_password", sys.argv[1], perm="elradfmwMT")


class Handler(FTPHandler):
    # .NET's FtpWebRequest reports a 550 without the server's text, so the app's "No such file or directory"
    # check never creates the folder: a STOR creates the missing folders of its path itself.
    def ftp_STOR(self, file, mode="w"):
        os.makedirs(os.path.dirname(file), exist_ok=True)
        return super().ftp_STOR(file, mode)


Handler.authorizer = authorizer
Handler.passive_ports = range(30000, 30100)
FTPServer(("127.0.0.1", 21), Handler).serve_forever()
