using System;
using System.Collections.Generic;
using System.IO;
using Galranex.MailServer.Data;
using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Utils;

namespace Galranex.Web
{
    /// <summary>
    /// The web server's sessions by session id. A session lasts sessionLength minutes from its last request.
    /// </summary>
    public class Sessions
    {
        private readonly Dictionary<string, Session> items = new Dictionary<string, Session>();
        private readonly object theLock = new object();
        private readonly IServerSettings serverSettings;
        private readonly int sessionLength;

        public Sessions(IServerSettings serverSettings, int sessionLength)
        {
            this.serverSettings = serverSettings;
            this.sessionLength = sessionLength;
        }

        /// <summary>The session with this id, null when there is none</summary>
        public Session this[string sessionId]
        {
            get
            {
                lock (theLock)
                {
                    return sessionId != null && items.TryGetValue(sessionId, out Session session) ? session : null;
                }
            }
        }

        public List<Session> AllValues
        {
            get { lock (theLock) return new List<Session>(items.Values); }
        }

        /// <summary>
        /// Opens a session for a user who has just signed in (userName), or for the owner of a remember-me token (byToken),
        /// or for a web administrator (isAdmin: no mailbox). Null when the token or the user is not found.
        /// </summary>
        public Session RegisterSession(string userNameOrToken, bool byToken, bool isAdmin)
        {
            var session = new Session() { SessionId = Guid.NewGuid().ToString("N"), UserName = userNameOrToken, IsAdmin = isAdmin };
            if (!isAdmin)
            {
                UserRecord userRecord;
                if (byToken)
                {
                    string loginName = "";
                    int recNo = LoginTokens.GetUserRecNoByToken(serverSettings.ConnectionString, userNameOrToken, ref loginName);
                    if (recNo == -1)
                        return null;
                    userRecord = Users.GetUserRecord(serverSettings.ConnectionString, recNo);
                    session.UserName = loginName;
                }
                else
                {
                    userRecord = Users.GetUserRecordByAddress(serverSettings.ConnectionString, userNameOrToken);
                }
                if (userRecord == null)
                    return null;
                session.UserRecord = userRecord;
                session.UserRoot = Users.GetUserFolder(serverSettings, userRecord.RecNo);
            }
            session.WebFolder = StringUtils.NormalizePath(serverSettings.WebPath + "auth/sessions/" + session.SessionId + "/", false);
            session.Expires = DateTime.Now.AddMinutes(sessionLength);
            lock (theLock)
            {
                items[session.SessionId] = session;
            }
            return session;
        }

        /// <summary>Extends the session by the session length from now</summary>
        public void Renew(string sessionId)
        {
            Session session = this[sessionId];
            if (session != null)
                session.Expires = DateTime.Now.AddMinutes(sessionLength);
        }

        /// <summary>Ends the session and deletes its web folder</summary>
        public void Remove(string sessionId)
        {
            Session session;
            lock (theLock)
            {
                session = this[sessionId];
                if (session == null)
                    return;
                items.Remove(sessionId);
            }
            DeleteWebFolder(session);
        }

        public void Clear()
        {
            foreach (Session session in AllValues)
                Remove(session.SessionId);
        }

        private static void DeleteWebFolder(Session session)
        {
            try
            {
                if (session.WebFolder != "" && Directory.Exists(session.WebFolder))
                    Directory.Delete(session.WebFolder, true);
            }
            catch
            {
                // files still open by a request: WebServer.Start wipes the sessions folder
            }
        }
    }
}
