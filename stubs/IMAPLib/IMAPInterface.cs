// Stand-in for the outside IMAPLib client, which no package registry serves. It holds only what
// the LCD gadget calls and hands the work on to MailKit's IMAP client.
using System;
using MailKit.Net.Imap;

namespace IMAPLib
{
    public class IMAPInterface
    {
        /// <summary>
        /// Connects to the IMAP server (port 993 with SSL, else 143), signs in and disconnects.
        /// Returns 0 when the sign-in succeeds and -1 when any step fails.
        /// </summary>
        public int Login(string server, bool ssl, string email, string password)
        {
            try
            {
                using (ImapClient client = new ImapClient())
                {
                    client.Connect(server, 0, ssl);
                    client.Authenticate(email, password);
                    client.Disconnect(true);
                }
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
