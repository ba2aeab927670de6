/*
 * Drives the webmail and web administration server end to end over raw TCP on the loopback
 * address. Each test builds a fresh install with CreateInstall (a domain, two users, a copy of the
 * page tree and a free port), starts a WebServer with Start, sends hand-built HTTP/1.1 requests
 * through Http, and stops the server in a finally block. SignIn posts the login form and pulls the
 * session cookie from the response, and later requests send it back as a Cookie header. Mailboxes
 * are seeded and read directly through the data layer, so results are checked both on the HTTP
 * side and in storage.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Galranex.MailServer.Data;
using Galranex.MailServer.Utils;
using Galranex.Web;
using Xunit;

namespace Galranex.Tests
{
    /// <summary>Webmail over HTTP against a running WebServer on 127.0.0.1, with the pages of 009_GalranexWeb/www.</summary>
    [Collection("StaticObjects")]
    public class WebTests
    {
        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused port. The listener is then
        /// stopped, so the port is only known to be free at this moment.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Copies the tree recursively and overwrites files that already exist in the target.
        /// </summary>
        private static void CopyPages(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                CopyPages(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>An install with the domain web.test (users john and mary) and its pages in WebPath.</summary>
        private static TestServer CreateInstall()
        {
            TestServer s = TestDb.CreateServer();
            // The group name "_Default" must match the segment that Inbox puts into each mailbox
            // path.
            DomainsAndGroups.InsertDomainGroup(s.ConnectionString, s.Settings.UsersPath, "_Default", "", "", 0, 0, 0, "mx.web.test", "Any Available", "postmaster@web.test");
            DomainsAndGroups.InsertDomain(s.ConnectionString, "web.test", "_Default");
            foreach (string name in new[] { "john", "mary" })
                Users.InsertUser(s.ConnectionString, s.Settings.UsersPath,
                    new UserRecord { UserName = name, Password = "S3cret!pw", DomainGroup = "_Default", RealName = name, ReturnAddress = name + "@web.test" }, s.Options);
            // Walks up from the test binary's directory until a folder containing
            // 009_GalranexWeb/www appears. If none exists, www becomes null and the loop throws.
            var www = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(www.FullName, "009_GalranexWeb", "www")))
                www = www.Parent;
            CopyPages(Path.Combine(www.FullName, "009_GalranexWeb", "www"), s.Settings.WebPath);
            s.Options.EnableLockout = false;
            s.Options.NoEventLog = true;
            s.Options.SmtpPopTimeout = 30;
            // The chosen port is stored in Options because both Start and Http read it from there.
            s.Options.WebPort = FreePort();
            return s;
        }

        private static WebServer Start(TestServer s)
        {
            var server = new WebServer(s.Settings, s.Options, null, null, false) { Port = s.Options.WebPort };
            server.Start(IPAddress.Loopback);
            return server;
        }

        private static string Inbox(TestServer s, string user)
        {
            // For example, user john maps to UsersPath + "/_Default/john/INBOX/" before
            // normalization.
            return StringUtils.NormalizePath(s.Settings.UsersPath + "/_Default/" + user + "/INBOX/", false);
        }

        /// <summary>One request on its own connection; the whole response (status line, headers, body) as text.</summary>
        private static string Http(TestServer s, string method, string path, string cookie = null, string contentType = null, string body = null)
        {
            // Each call opens a new connection. Because the request sends "Connection: close", the
            // server ends the stream after its response and ReadToEnd can return.
            using (var tcp = new TcpClient())
            {
                tcp.Connect(IPAddress.Loopback, s.Options.WebPort);
                // A 20-second read timeout makes a hung server fail the test instead of blocking
                // it.
                tcp.ReceiveTimeout = 20000;
                NetworkStream stream = tcp.GetStream();
                // Content-Length counts the UTF-8 bytes, not the characters, so "é" counts as 2.
                byte[] data = Encoding.UTF8.GetBytes(body ?? "");
                var head = new StringBuilder($"{method} {path} HTTP/1.1\r\nHost: 127.0.0.1:{s.Options.WebPort}\r\nConnection: close\r\n");
                if (cookie != null)
                    head.Append("Cookie: " + cookie + "\r\n");
                // Content-Type and Content-Length are sent only with a body. If a body is given
                // without a contentType, the header value is left empty.
                if (body != null)
                    head.Append($"Content-Type: {contentType}\r\nContent-Length: {data.Length}\r\n");
                // The empty line appended here ends the header block. The body bytes follow
                // directly after it.
                byte[] headBytes = Encoding.ASCII.GetBytes(head.Append("\r\n").ToString());
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(data, 0, data.Length);
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        private static string SignIn(TestServer s, string user, string password, out string response)
        {
            // Only the password is URL-encoded, so "S3cret!pw" becomes "S3cret%21pw". The user
            // name is sent as given.
            response = Http(s, "POST", "/authenticate", null, "application/x-www-form-urlencoded", "userName=" + user + "&password=" + WebUtility.UrlEncode(password));
            // Matches the cookie name with 32 lowercase hex digits, so the returned text can be
            // passed straight back as a Cookie value. Null means no session was issued.
            Match m = Regex.Match(response, @"Set-Cookie: (Argo-Sessionid=[0-9a-f]{32})");
            return m.Success ? m.Groups[1].Value : null;
        }

        [Fact]
        public void SignInSetsCookieAndListsMessages()
        {
            TestServer s = CreateInstall();
            // A multipart message with a text body and four attachments. Each attachment's content
            // is its own saved name, which the download check at the end of the test relies on.
            Mailboxes.PutToMailbox(s.ConnectionString, Inbox(s, "john"), "uidl-web-1", DateTime.Now,
                "From: mary@web.test\r\nTo: john@web.test\r\nSubject: Webmail list test\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
                "--b1\r\nContent-Type: text/plain\r\n\r\nHello John\r\n" +
                "--b1\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"notes.txt\"\r\n\r\nnotes.txt\r\n" +
                "--b1\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"Report.TXT\"\r\n\r\nReport.TXT\r\n" +
                "--b1\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"Weekly plan.txt\"\r\n\r\nWeekly plan.txt\r\n" +
                "--b1\r\nContent-Type: text/plain\r\nContent-Disposition: attachment; filename=\"NOTES.txt\"\r\n\r\nNOTES(1).txt\r\n--b1--\r\n"); // notes.txt again but for case: saved beside it as NOTES(1).txt
            WebServer server = Start(s);
            try
            {
                string cookie = SignIn(s, "john", "S3cret!pw", out string page);
                Assert.StartsWith("HTTP/1.1 200", page);
                Assert.NotNull(cookie);
                string list = Http(s, "GET", "/auth/displaypage?pageno=0", cookie);
                Assert.Contains("application/json", list);
                Assert.Contains("\"status\":\"success\"", list);
                Assert.Contains("\"totalmessages\":1", list);
                Assert.Contains("Webmail list test", list);

                // every attachment the message page links downloads (the request path is lowercased; a browser sends a space as %20)
                string uid = Regex.Match(list, @"displaymessage\?uid=(\d+)").Groups[1].Value;
                Assert.StartsWith("HTTP/1.1 200", Http(s, "GET", "/auth/displaymessage?uid=" + uid, cookie));
                // The page arrives JSON-escaped. Undoing \/ and \" restores plain href="..."
                // attributes for the regex that follows.
                string msg = Http(s, "GET", "/auth/sendmsg", cookie).Replace("\\/", "/").Replace("\\\"", "\"");
                MatchCollection links = Regex.Matches(msg, "href=\"(Sessions/[^\"]+)\"");
                // There must be exactly four links, one per attachment, including the two names
                // that differ only in case.
                Assert.Equal(4, links.Count);
                foreach (Match link in links)
                {
                    string file = Http(s, "GET", "/auth/" + link.Groups[1].Value.Replace(" ", "%20"), cookie);
                    Assert.StartsWith("HTTP/1.1 200", file);
                    // TrimEnd drops trailing line breaks, so the body after the blank header line
                    // must equal the file name, for example "NOTES(1).txt".
                    Assert.EndsWith("\r\n\r\n" + Path.GetFileName(link.Groups[1].Value), file.TrimEnd()); // each attachment holds its own name
                }
            }
            finally
            {
                // Stopping in finally releases the port even when an assertion fails.
                server.Stop();
            }
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            TestServer s = CreateInstall();
            WebServer server = Start(s);
            try
            {
                Assert.Null(SignIn(s, "john", "wrong", out string page));
                Assert.Contains("Invalid user name or password", page);
                // A random session id that was never issued must get a not-signed-in reply and no
                // JSON status.
                string list = Http(s, "GET", "/auth/displaypage?pageno=0", "Argo-Sessionid=" + Guid.NewGuid().ToString("N"));
                Assert.DoesNotContain("\"status\"", list);
                Assert.Contains("not signed in", list);
                // %2e%2e is an encoded "..", which asks for a file one level above the web root.
                Assert.StartsWith("HTTP/1.1 400", Http(s, "GET", "/%2e%2e/MailServerData.db")); // outside the web root
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void AdminSignInNeedsTheStoredAdministrator()
        {
            TestServer s = CreateInstall();
            WebServer server = Start(s);
            try
            {
                // The same form is used for the attempt before any administrator exists and for
                // the final successful sign-in.
                string form = "userName=webadmin&password=" + WebUtility.UrlEncode("Adm1n!pw");
                string page = Http(s, "POST", "/adminauthenticate", null, "application/x-www-form-urlencoded", form);
                Assert.Contains("Invalid login or password", page); // no administrator yet: adminfailed.html
                Assert.DoesNotContain("Argo-Sessionid=", page);
                string userCookie = SignIn(s, "john", "S3cret!pw", out _); // a webmail session opens no administration page
                // The cookie from a webmail session must not open an administration page.
                Assert.Contains("Invalid login or password", Http(s, "GET", "/admin/home.html", userCookie));

                // The administrator record is written straight to the database, without using the
                // web interface.
                new WebAdministration(s.ConnectionString).SaveWebAdminRec(new WebAdminRecord { Login = "webadmin", Password = "Adm1n!pw", CanAdminister = true });
                page = Http(s, "POST", "/adminauthenticate", null, "application/x-www-form-urlencoded", "userName=webadmin&password=wrong");
                Assert.Contains("Invalid login or password", page);
                Assert.DoesNotContain("Argo-Sessionid=", page);

                page = Http(s, "POST", "/adminauthenticate", null, "application/x-www-form-urlencoded", form);
                Assert.StartsWith("HTTP/1.1 200", page);
                Assert.Contains("Argo-Sessionid=", page);
                string status; // admin/home.html shows the mail service's status as its ServiceController gives it
                // The expected status is computed here the same way the page computes it. Where
                // the service is not installed, the controller throws and the page is expected to
                // show "Error: " followed by the same message.
                try { status = new System.ServiceProcess.ServiceController("GalraNexMailServerNet").Status.ToString(); }
                catch (Exception e) { status = "Error: " + e.Message; }
                Assert.Contains("Server status: " + status, page);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ComposeAndSendDeliversToTheRecipient()
        {
            TestServer s = CreateInstall();
            WebServer server = Start(s);
            try
            {
                string cookie = SignIn(s, "john", "S3cret!pw", out _);
                // A random boundary keeps the delimiter from appearing inside any field value.
                string boundary = "b" + Guid.NewGuid().ToString("N");
                var form = new StringBuilder();
                // Sends all five compose fields, with bcc left empty.
                foreach (var field in new[] { ("to", "mary@web.test"), ("cc", "john@web.test"), ("bcc", ""), ("subject", "Sent from webmail"), ("body", "Hello Mary") })
                    form.Append($"--{boundary}\r\nContent-Disposition: form-data; name=\"{field.Item1}\"\r\n\r\n{field.Item2}\r\n");
                form.Append($"--{boundary}--\r\n");
                // The multipart body carries its boundary in the Content-Type header, so the
                // server can split the fields.
                string reply = Http(s, "POST", "/auth/sendmail", cookie, "multipart/form-data; boundary=" + boundary, form.ToString());
                Assert.StartsWith("HTTP/1.1 200", reply);
                // Delivery is checked directly in storage. Mary's inbox was empty, so exactly one
                // message is expected.
                var items = Mailboxes.FillPopItems(s.ConnectionString, Inbox(s, "mary"));
                Assert.Single(items);
                string message = Mailboxes.GetMessageBody(s.ConnectionString, Inbox(s, "mary"), items[0].Uid);
                Assert.Contains("Subject: Sent from webmail", message);
                Assert.Contains("Hello Mary", message);
                // John's inbox starts empty in this install, so a single message there is the Cc
                // copy.
                Assert.Single(Mailboxes.FillPopItems(s.ConnectionString, Inbox(s, "john"))); // the Cc recipient too
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
