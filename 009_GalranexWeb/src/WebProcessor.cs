/*
 * Serves the webmail and admin web interface for one accepted connection. RunService calls
 * RunWebService, which reads requests in a keep-alive loop and passes each one to ProcessRequest.
 * ProcessRequest routes on the lower-cased resource path to the calendar, admin, login/logout,
 * authenticated or public branch, and resolves Session from the session-id cookie or a remember-me
 * token. SendPageResponse then either runs an /auth/ action or serves a file from the web root.
 * HTML answers come from templates whose ##macro## placeholders are filled in; data answers are
 * JSON from DataContractJsonSerializer. Per-user state such as current folder, page, message
 * index, cached email items and one-shot status/error messages lives on Session and is shared by
 * all handlers across requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net;
using System.Runtime.Serialization.Json;
using Galranex.AbstractServices;
using Galranex.Internet;
using Galranex.MailServer.Data;
using Galranex.Imap;
using Galranex.MailServer.Interfaces;
using System.Reflection;
using Galranex.MailServer.Utils;
using Galranex.MailServer.DKIM;
using Galranex.Delivery;

namespace Galranex.Web
{
  /// <summary>
  /// One instance handles one client connection for its whole lifetime, so Session and WebRequest
  /// carry over between keep-alive requests on that socket.
  /// </summary>
  public class WebProcessor:AbstractProcessor
  {
    /// <summary>
    /// Created once in RunWebService and cleared after each request rather than recreated, so every
    /// handler reads the request currently being processed.
    /// </summary>
    private WebRequest WebRequest { get; set; }
    private readonly string masterPage = "master.html";
    private readonly Sessions Sessions;
    private readonly ResourceStrings ResourceStrings;
    public List<string> Headers { get; set; } = new List<string>();
    /// <summary>
    /// Each string is sent as one Set-Cookie header by SendReply. The strings are built as
    /// "name=value; expires=..." by ProcessRequest.
    /// </summary>
    public List<string> OutCookies { get; set; } = new List<string>();
    /// <summary>
    /// Stays null until ProcessRequest matches the request to a valid session, a remember-me token
    /// or a fresh login. SendError, GetPageText, GetPagination and GenerateCalendarTable branch on
    /// null.
    /// </summary>
    public Session Session { get; set; } = null;
    private readonly ImapServer ImapServer;
    private readonly ImapServer SecureImapServer;
    private readonly string userAgent;
    /// <summary>
    /// Controls the mail server's Windows service. It backs the ##serverstatus## and start/stop
    /// macros on admin pages and the /admin/start and /admin/stop routes.
    /// </summary>
    private readonly System.ServiceProcess.ServiceController mailServiceController = new System.ServiceProcess.ServiceController("GalraNexMailServerNet");
    /// <summary>
    /// The server argument must be a WebServer, because the `as` casts below are dereferenced right
    /// away. Any other type would raise NullReferenceException while the object is being built.
    /// </summary>
    public WebProcessor(IServerSettings serverSettings, IServerOptions serverOptions, AbstractServer server, ImapServer imapServer, ImapServer secureImapServer, bool isSecure)
    {
      ServerSettings = serverSettings;
      ServerOptions = serverOptions;
      // The idle timeout reuses the SMTP/POP timeout option; the TLS version flags come from the
      // inbound options.
      Timeout = serverOptions.SmtpPopTimeout;
      Server = server;
      ImapServer = imapServer;
      SecureImapServer = secureImapServer;

      IsSecure = isSecure;
      Tls1 = serverOptions.InTls1;
      Tls11 = serverOptions.InTls11;
      Tls12 = serverOptions.InTls12;
      Tls13 = serverOptions.InTls13;
      // The prefix tells plain and TLS connections apart in the shared log.
      if (!IsSecure)
      {
        logStr = "WEB";
      }
      else
      {
        logStr = "SWEB";
      }

      Sessions = (server as WebServer).Sessions;
      ResourceStrings = (server as WebServer).ResourceStrings;
      // The greeting string is passed to every WebResponse this processor builds.
      userAgent = ServerGreetings.GetGreeting(ServerSettings.ConnectionString, "WEB", GetLocalHost());
    }
    /// <summary>
    /// Writes even when LogWeb is off, for events that must always appear, such as logins and
    /// connection start and end. {1:d6} zero-pads the connection id, so Id 42 prints as 000042.
    /// </summary>
    public override void ForceWriteToLog(string msg)
    {
      var m = string.Format("[{0} {1:d6} {2}] {3}", logStr, Id, DateTime.Now.ToString(ServerOptions.LogDateTimeFormat), msg);
      base.WriteToLog(m);
    }

    /// <summary>
    /// Same format as ForceWriteToLog, but writes only when the LogWeb option is enabled.
    /// </summary>
    public override void WriteToLog(string msg)
    {
      if (ServerOptions.LogWeb)
      {
        var m = string.Format("[{0} {1:d6} {2}] {3}", logStr, Id, DateTime.Now.ToString(ServerOptions.LogDateTimeFormat), msg);
        base.WriteToLog(m);
      }
    }
    #region Support Routines

    /// <summary>
    /// With a session, the authenticated error template is used so the logged-in navigation stays;
    /// without one, the public error page is used. Either is wrapped in the master page, and then
    /// the message and version are substituted.
    /// </summary>
    private void SendError(string msg, int code = 400)
    {
      try
      {
        string page = "";
        string fileName = this.ServerSettings.WebPath + "error.html";
        if (Session != null)
        {
          // GetPageInsideOfMaster reads the master page and navbar from disk, so a missing file
          // throws and drops into the minimal fallback below.
          page = GetPageInsideOfMaster(this.ServerSettings.WebPath + "auth/error.html");
        }
        else
        {
          page = GetPageInsideOfMaster(this.ServerSettings.WebPath + "error.html");
        }
        page = page.Replace("##errormessage##", msg);
        ReplaceIfContains("##version##", GetVersionNumber(), ref page);
        SendReply(Encoding.UTF8.GetBytes(page), "text/html", code);
      }
      catch
      {
        // Perhaps the master page is missing
        WebResponse result = new WebResponse(this, WebRequest.KeepAlive, userAgent);
        // The fallback sends a bare paragraph containing the message; its reason phrase is "Bad
        // Request" whatever the code is.
        result.Data = Encoding.UTF8.GetBytes($"<p>Error: {msg}</p>");
        result.SendResponse(code, "Bad Request", "text/html");
      }
    }
    /// <summary>
    /// Keep-alive is honoured only when a request exists and asked for it. Every queued cookie is
    /// attached. The reason phrase is "OK" for 200 and "Bad Request" for any other code, so a 404
    /// also goes out as "404 Bad Request".
    /// </summary>
    private void SendReply(byte[] data, string contentType, int code = 200)
    {
      WebResponse result = new WebResponse(this, (WebRequest != null && WebRequest.KeepAlive), userAgent);
      result.Data = data;
      foreach (string header in OutCookies)
      {
        result.Headers.Add("Set-Cookie", header);
      }
      if (code == 200)
      {
        result.SendResponse(code, "OK", contentType);
      }
      else
      {
        result.SendResponse(code, "Bad Request", contentType);
      }
    }
    private string LoadMasterPage()
    {
      // The master template is read from disk on every call, so edits to master.html show up
      // without a restart.
      return LoadPage(ServerSettings.WebPath + masterPage);
    }
    /// <summary>
    /// Reads the whole file as text. A missing file throws FileNotFoundException to the caller.
    /// </summary>
    private string LoadPage(string pageName)
    {
      using StreamReader sr = new StreamReader(pageName);
      string content = sr.ReadToEnd();
      sr.Close();
      return content;
    }
    /// <summary>
    /// objectType must be the data-contract type of reply, because the serializer is built for that
    /// type. The stream is rewound to position 0 before copying, otherwise Read would return no
    /// bytes. The reply is always sent as application/json with status 200, including error
    /// replies.
    /// </summary>
    private void SendJSONReply(object reply, Type objectType)
    {
      DataContractJsonSerializer ser = new DataContractJsonSerializer(objectType);
      using (MemoryStream ms = new MemoryStream())
      {
        ser.WriteObject(ms, reply);
        ms.Position = 0;
        byte[] data = new byte[ms.Length];
        int i = ms.Read(data, 0, data.Length);
        SendReply(data, "application/json", 200);
      }
    }
    /// <summary>
    /// Builds a page navigation bar for the message list. It returns an empty string with no
    /// session, with a page size of 0 (everything on one page), or when all items fit on one page.
    /// The page count is rounded up: 45 items at 10 per page give 45/10 = 4, and the remainder 5
    /// adds one page, so 5 pages.
    /// </summary>
    private string GetPagination()
    {
      if (Session == null || Session.UserRecord.PageSize == 0 || Session.EmailItems.Count <= Session.UserRecord.PageSize)
      {
        return "";
      }
      // At most seven numbered page links are shown around the current page.
      int itemsToPrint = 7;
      int count = Session.EmailItems.Count / Session.UserRecord.PageSize;
      if (Session.EmailItems.Count % Session.UserRecord.PageSize != 0)
      {
        count++;
      }
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("<nav aria-label=\"...\">");
      sb.AppendLine("<ul class=\"pagination\">");
      // A "[1]" jump to the first page appears only when the user is past page 0 and there are
      // more pages than the window can show.
      if (Session.CurrentPage > 0 && count > itemsToPrint)
      {
        sb.AppendLine("<li class='page-item'><a class='page-link' href='javascript: loadMessages(0)'>[1]</a></li>");
      }
      int j;
      if (Session.CurrentPage > 0)
      {
        sb.AppendLine($"<li class='page-item'><a class='page-link' href='javascript: loadMessages({Session.CurrentPage - 1})'>&laquo;</a></li>");
        // itemsToPrint / 2 is 3 in integer division. With 20 pages and CurrentPage 10: 10 is not
        // below 3, and 10 + 3 = 13 does not exceed 20, so the window starts at 7 and shows pages 8
        // to 14. With CurrentPage 18, 18 + 3 = 21 > 20 gives j = 20 - 7 + 1 = 14, so pages 15 to
        // 20 are shown.
        if (Session.CurrentPage < itemsToPrint / 2)
        {
          j = 0;
        }
        else if (Session.CurrentPage + itemsToPrint / 2 > count)
        {
          j = count - itemsToPrint + 1;
        }
        else
        {
          j = Session.CurrentPage - itemsToPrint / 2;
        }
        // Clamps the start for small page counts, where count - itemsToPrint + 1 can be negative.
        if (j < 0)
        {
          j = 0;
        }
      }
      else
      {
        // On the first page, the window always starts at page 0.
        j = 0;
      }
      // Links use zero-based indices for loadMessages, but the visible labels are one-based.
      for (int i = j; i < count && i < j + itemsToPrint; i++)
      {
        if (i == Session.CurrentPage)
        {
          sb.AppendLine($"<li class='page-item active'><a class='page-link' href='javascript: loadMessages({i})'>{i + 1}</a></li>");
        }
        else
        {
          sb.AppendLine($"<li class='page-item'><a class='page-link' href='javascript: loadMessages({i})'>{i + 1}</a></li>");
        }
      }
      // The "next" arrow appears whenever the current page is not the last.
      if (Session.CurrentPage < count - 1)
      {
        sb.AppendLine($"<li class='page-item'><a class='page-link' href='javascript: loadMessages({Session.CurrentPage + 1})'>&raquo;</a></li>");
      }
      // The "[count]" jump to the last page mirrors the first-page jump: it needs more pages than
      // the window and must not already be on the last page.
      if (Session.CurrentPage < count - 1 && count > itemsToPrint)
      {
        sb.AppendLine($"<li class='page-item'><a class='page-link' onclick='javascript: loadMessages({count - 1})'>[{count}]</a></li>");
      }
      sb.AppendLine("</ul>");
      sb.AppendLine("</nav>");
      return sb.ToString();
    }

    /// <summary>
    /// Replace would leave data unchanged when macro is absent anyway. Note that info is always
    /// computed by the caller before this check runs.
    /// </summary>
    private void ReplaceIfContains(string macro, string info, ref string data)
    {
      if (data.Contains(macro))
      {
        data = data.Replace(macro, info);
      }
    }
    /// <summary>
    /// Counts cached items whose Deleted flag is set, for the message-list reply. It requires a
    /// non-null Session.
    /// </summary>
    private int DeletedCount()
    {
      int count = 0;
      foreach (EmailItem item in Session.EmailItems)
      {
        if (item.Deleted)
        {
          count++;
        }
      }
      return count;
    }
    /// <summary>
    /// The page body is inserted at ##bodycontent## first, so a ##navbar## token in either the
    /// master or the page gets replaced. LoadNavbar is called for every wrapped page, public or
    /// not, so auth/navbar.html must exist or every master-wrapped page throws.
    /// </summary>
    private string GetPageInsideOfMaster(string pageName)
    {
      string masterPage = LoadMasterPage();
      string page = LoadPage(pageName);
      string final = masterPage.Replace("##bodycontent##", page);
      ReplaceIfContains("##navbar##", LoadNavbar(), ref final);

      return final;
    }
    /// <summary>
    /// Sends the user's Contacts.json bytes exactly as stored. A read failure, such as a missing
    /// file, becomes a JSON error carrying the exception text.
    /// </summary>
    private void SendContacts()
    {
      try
      {
        byte[] data = File.ReadAllBytes(Path.Combine(Session.UserRoot, "Contacts.json"));
        SendReply(data, "application/json", 200);
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }


    }
    /// <summary>
    /// Values come from the in-memory Session.UserRecord, not a fresh database read. Changes made
    /// by UpdateUser show up here because it edits that same record.
    /// </summary>
    private void SendUserSettings()
    {
      try
      {
        var reply = new JSONUserSettings()
        {
          Status = "success",
          Name = Session.UserRecord.RealName,
          Email = Session.UserRecord.ReturnAddress,
          SentItemsFolder = Session.UserRecord.SentItemsFolder,
          DeletedItemsFolder = Session.UserRecord.DeletedItemsFolder,
          ArchiveFolder = Session.UserRecord.ArchiveFolder,
          PageSize = Session.UserRecord.PageSize,
          FolderList = GetFolderList()
        };
        SendJSONReply(reply, typeof(JSONUserSettings));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Same pattern as SendUserSettings: the autoresponder fields are read from the cached user
    /// record.
    /// </summary>
    private void SendAutoresponderSettings()
    {
      try
      {
        var reply = new JSONAutoresponderSettings()
        {
          Status = "success",
          Enabled = Session.UserRecord.AutoresponderEnabled,
          Subject = Session.UserRecord.AutoresponderSubject,
          Body = Session.UserRecord.AutoresponderBody,
          Hours = Session.UserRecord.AutoResponderHours
        };
        SendJSONReply(reply, typeof(JSONAutoresponderSettings));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// The version is always included. User name and the pending messages are added only with a
    /// session.
    /// </summary>
    private void SendPageInfo()
    {
      try
      {
        var reply = new JSONPageInfo()
        {
          Status = "success",
          Version = GetVersionNumber()
        };
        if (Session != null)
        {
          reply.UserName = Session.UserName;
          reply.ErrorMessage = Session.ErrorMessage;
          reply.InfoMessage = Session.StatusMessage;
        }
        SendJSONReply(reply, typeof(JSONPageInfo));
        // Status and error messages are one-shot. They are cleared only after the reply has been
        // sent, so the next page load does not show them again.
        if (Session != null)
        {
          Session.ErrorMessage = "";
          Session.StatusMessage = "";
        }
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// The month and year query values are stored on the session, so later calls without parameters
    /// keep showing the last month the user moved to. A non-numeric value makes Convert throw, and
    /// the catch turns that into a JSON error reply.
    /// </summary>
    private void SendCalendarData()
    {
      try
      {
        if (!string.IsNullOrEmpty(WebRequest.QueryData["month"]))
        {
          Session.CurrentMonth = Convert.ToInt32(WebRequest.QueryData["month"]);
        }
        if (!string.IsNullOrEmpty(WebRequest.QueryData["year"]))
        {
          Session.CurrentYear = Convert.ToInt32(WebRequest.QueryData["year"]);
        }

        var reply = new JSONCalendarReply()
        {
          CalendarUrl = GetCalendarUrl(),
          Data = GenerateCalendarTable(),
          CurrentMonth = GetCurrentMonth(),
          CurMonth = Session.CurrentMonth,
          CurYear = Session.CurrentYear
        };
        SendJSONReply(reply, typeof(JSONCalendarReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Formats as the full month name followed by the four-digit year, using the current culture.
    /// </summary>
    private string GetCurrentMonth()
    {
      var curr = new DateTime(Session.CurrentYear, Session.CurrentMonth, 1);
      return curr.ToString("MMMM yyyy");
    }
    /// <summary>
    /// Counts calendar rows needed for the month containing fom, which must be the first of the
    /// month. With Sunday as column 0, a 31-day month starting on a Saturday (DayOfWeek 6) needs
    /// ceil((6 + 31) / 7.0) = ceil(5.29) = 6 rows. A 28-day month starting on a Sunday needs
    /// exactly 4.
    /// </summary>
    internal static int GetWeekCount(DateTime fom)
    {
      int dim = DateTime.DaysInMonth(fom.Year, fom.Month);
      int dayOfWeek = (int)fom.DayOfWeek;
      return (int)Math.Ceiling((dayOfWeek + dim) / 7.0);
    }
    /// <summary>
    /// Renders HTML table rows for the session's current month. The grid starts on the Sunday on or
    /// before the first of the month, so leading and trailing cells belong to the neighbouring
    /// months and are muted.
    /// </summary>
    private string GenerateCalendarTable()
    {
      if (Session == null)
      {
        return "";
      }
      StringBuilder sb = new StringBuilder();
      DateTime d = new DateTime(Session.CurrentYear, Session.CurrentMonth, 1);
      int increment = GetWeekCount(d);
      // DayOfWeek.Sunday is 0, so subtracting the weekday number steps back to the start of the
      // first row.
      DateTime d2 = d.AddDays(-(int)d.DayOfWeek);
      for (int i = 0; i < increment; i++)
      {
        sb.Append("<tr>");
        for (int j = 0; j < 7; j++)
        {
          // d2 always has a midnight time component, so equality with DateTime.Today means "same
          // day". Today's cell gets the highlighted badge even when it lies in a neighbouring
          // month's padding.
          if (d2 == DateTime.Today)
          {
            // The format after the colon is " dd", including the leading space, so each cell
            // prints a space followed by a two-digit day such as " 05".
            sb.Append($"<td class='text-primary font-weight-bold text-right'><span class='text-white bg-primary p-1'>{d2: dd}</span></td>");
          }
          else
          {
            if (d2.Month == Session.CurrentMonth)
            {
              sb.Append($"<td class='text-primary font-weight-bold text-right'>{d2: dd}</td>");
            }
            else
            {
              sb.Append($"<td class='text-muted text-right'>{d2: dd}</td>");
            }
          }
          d2 = d2.AddDays(1);
        }
        sb.Append("</tr>");
      }

      return sb.ToString();
    }
    /// <summary>
    /// Reads Contacts.json afresh and renders one table row per contact. An empty list gets a
    /// single placeholder row spanning the four columns.
    /// </summary>
    private string GenerateContactsTable()
    {
      StringBuilder sb = new StringBuilder();
      string fileName = Path.Combine(Session.UserRoot, "Contacts.json");
      WebContacts contacts = WebContacts.FromFile(fileName);
      if (contacts.Count == 0)
      {
        sb.AppendLine("<tr>");
        sb.AppendLine("<td colspan=\"4\" class=\"text-danger\">" + ResourceStrings.NoContacts + "</td>");
        sb.AppendLine("</tr>");
      }
      foreach (WebContact contact in contacts)
      {
        sb.AppendLine("<tr>");
        // Visible cell text is HTML-encoded; the JavaScript arguments in the buttons go through
        // EncodeJsAttribute instead.
        sb.AppendLine("<td>" + WebUtility.HtmlEncode(contact.Name) + "</td>");
        sb.AppendLine("<td>" + WebUtility.HtmlEncode(contact.Email) + "</td>");
        sb.AppendLine("<td>" + WebUtility.HtmlEncode(contact.Notes) + "</td>");
        sb.AppendLine("<td style=\"width:150px\"><button class=\"btn btn-link btn-sm\" onclick=\"editContact('" + contact.Uid + "','" + EncodeJsAttribute(contact.Name) + "','" + EncodeJsAttribute(contact.Email) + "','" + EncodeJsAttribute(contact.Notes) + "')\">" + ResourceStrings.EditContact + "</button>&nbsp;&nbsp;<button class=\"btn btn-link btn-sm\" onclick=\"confirmDeleteContact('" + EncodeJsAttribute(contact.Name) + "','" + contact.Uid + "')\">" + ResourceStrings.DeleteContact + "</button></td>");
        sb.AppendLine("</tr>");
      }
      return sb.ToString();
    }
    /// <summary>
    /// Prepares text for a single-quoted JavaScript string literal inside a double-quoted HTML
    /// attribute. Backslashes are escaped first, so the backslashes added for quotes and line
    /// breaks are not doubled again. The result is then HTML-encoded because the browser decodes
    /// the attribute before running the script. For example, O'Neil becomes O\'Neil and then
    /// O\&amp;#39;Neil. Null becomes an empty string.
    /// </summary>
    private string EncodeJsAttribute(string s)
    {
      return WebUtility.HtmlEncode((s ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n"));
    }

    private void SendContactsTable()
    {
      try
      {
        var reply = new JSONReply()
        {
          Status = "success",
          Data = GenerateContactsTable()
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Lists the user's mailbox folders for display. Backslash separators are shown as "/", and
    /// each name passes through MUTF7ToUTF8 for display. The list is sorted, and then "Inbox" is
    /// put first.
    /// </summary>
    private List<string> GetFolderList()
    {
      List<string> folders = new List<string>();
      var outline = new FolderOutline(Session.UserRoot);
      foreach (string folder in outline)
      {
        var f = MimeUtils.MUTF7ToUTF8(folder.Replace("\\", "/"));
        folders.Add(f);
      }
      // Remove is case-sensitive and drops only the first exact "Inbox". Insert adds "Inbox" even
      // if the outline had no such folder.
      folders.Remove("Inbox");
      folders.Sort();
      folders.Insert(0, "Inbox");
      return folders;
    }
    /// <summary>
    /// Returns the service status name, for example "Running" or "Stopped", or "Error: " plus the
    /// message when the service cannot be queried. GetPageText relies on these exact names to
    /// choose the start/stop link.
    /// </summary>
    private string GetServerStatus()
    {
      try
      {
        return mailServiceController.Status.ToString();
      }
      catch (Exception e)
      {
        return "Error: " + e.Message;
      }
    }
    /// <summary>
    /// ServiceController.Start and Stop return once the request is issued, without waiting for the
    /// new state. A page rendered right afterwards can still show the old or a pending status.
    /// </summary>
    private void StartService()
    {
      mailServiceController.Start();
    }
    private void StopService()
    {
      mailServiceController.Stop();
    }
    private int GetMessageCount()
    {
      if (Session != null && Session.EmailItems.Count == 0)
      {
        EmailLogic.GetEmailItems(ServerSettings, Session);
        return Session.EmailItems.Count;
      }

      return 0;
    }
    /// <summary>
    /// The version of the executing assembly, shown through ##version## and the page-info JSON.
    /// </summary>
    private string GetVersionNumber()
    {
      Assembly assembly = Assembly.GetExecutingAssembly();
      AssemblyName info = assembly.GetName();
      return info.Version.ToString();
    }
    /// <summary>
    /// Paths containing "session" are served as-is, outside the master template; these are the
    /// per-session message renderings. The server status macros are filled in only when a session
    /// exists.
    /// </summary>
    private string GetPageText(string pageName)
    {
      if (pageName.Contains("session"))
      {
        // Sessions does not use master page
        return LoadPage(pageName);
      }
      string result = GetPageInsideOfMaster(pageName);

      if (Session != null)
      {
        string status = GetServerStatus();

        if (result.Contains("##serverstatus##"))
        {
          result = result.Replace("##serverstatus##", status);
        }
        if (result.Contains("##startstop##"))
        {
          // The compare is case-insensitive. "Running" offers Stop and "Stopped" offers Start,
          // both as relative links that resolve to /admin/stop or /admin/start from an admin page.
          // Any pending or error status gets a "???" label that links back to home.html.
          if (string.Compare(status, "Running", true) == 0)
          {
            result = result.Replace("##startstop##", "Stop");
            result = result.Replace("##startstophref##", "stop");
          }
          else
          if (string.Compare(status, "Stopped", true) == 0)
          {
            result = result.Replace("##startstop##", "Start");
            result = result.Replace("##startstophref##", "start");
          }
          else
          {
            result = result.Replace("##startstop##", "???");
            result = result.Replace("##startstophref##", "home.html");
          }
        }

      }
      return result;
    }
    /// <summary>
    /// Renders the page through GetPageText and encodes it as UTF-8 bytes for sending.
    /// </summary>
    private byte[] GetPageBytes(string pageName)
    {
      string result = GetPageText(pageName);
      return Encoding.UTF8.GetBytes(result);
    }
    private string LoadNavbar()
    {
      return File.ReadAllText(ServerSettings.WebPath + "auth/navbar.html");
    }
    /// <summary>
    /// Shifting right by 10 is integer division by 1024, rounding down. Anything under 1024 bytes
    /// shows as 1 instead of 0. For example, 5000 bytes shows as 4 and 500 bytes as 1. {0:n0} adds
    /// the culture's group separators, so 2,048,000 bytes shows as 2,000 followed by the KB string.
    /// </summary>
    private string GetSizeString(int size)
    {
      size >>= 10;
      if (size == 0)
      {
        size = 1;
      }
      return string.Format("{0:n0}{1}", size, ResourceStrings.KB);
    }
    /// <summary>
    /// GenerateMessageList runs first and reloads Session.EmailItems. The initializer below then
    /// reads TotalMessages, DeletedCount and pagination from that fresh list. MoreInfo carries the
    /// number of rows rendered, or -1 for an empty folder.
    /// </summary>
    private void SendMessageList()
    {
      try
      {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine(GenerateMessageList(out int count));
        var reply = new JSONMessageListReply()
        {
          Status = "success",
          MoreInfo = count.ToString(),
          Data = sb.ToString(),
          TotalMessages = Session.EmailItems.Count,
          CurrentFolder = Session.CurrentFolder.Replace('\\', '/'),
          NumDeleted = DeletedCount(),
          Pagination = GetPagination(),
          FolderList = GetFolderList(),
          DeletedItemsFolder = string.Compare(Session.UserRecord.DeletedItemsFolder, Session.CurrentFolder.Replace('\\', '/'), true) == 0,
          ArchiveFolder = string.Compare(Session.UserRecord.ArchiveFolder, Session.CurrentFolder.Replace('\\', '/'), true) == 0
        };
        SendJSONReply(reply, typeof(JSONMessageListReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Rows come from a fresh folder read. Only the slice for the current page is emitted: page 2
    /// with 20 per page covers items 40 to 59. With PageSize 0, i is CurrentPage * 0 = 0 and len is
    /// the item count, so every message is listed.
    /// </summary>
    private string GenerateMessageList(out int count)
    {
      count = 0;
      // In the Sent Items folder the sender is always the user, so rows show the recipients
      // instead.
      bool sentItems = string.Compare(Session.CurrentFolder, Session.UserRecord.SentItemsFolder, true) == 0;
      EmailLogic.GetEmailItems(ServerSettings, Session);
      if (Session.EmailItems.Count == 0)
      {
        // count -1 marks an empty folder, as distinct from a page that rendered zero rows.
        count = -1;
        return "<p class=\"text-warning\">\"" + Session.CurrentFolder + "\" is empty.</p>";
      }
      StringBuilder sb = new StringBuilder();
      int i = Session.CurrentPage * Session.UserRecord.PageSize;
      int len = i + Session.UserRecord.PageSize;
      if (Session.UserRecord.PageSize == 0)
      {
        len = i + Session.EmailItems.Count;
      }
      for (int j = i; j < len && j < Session.EmailItems.Count; j++)
      {
        EmailItem item = Session.EmailItems[j];
        sb.AppendLine("<tr>");
        // The checkbox name "Uid_<uid>" is the format GetUids parses back when the client posts
        // the selected messages.
        sb.AppendLine("<td class=\"align-middle\" style=\"width:20px\"><input type=\"checkbox\" name=\"Uid_" + item.Uid.ToString() + "\"></td>"); // checkbox

        if (item.Flagged)
        {
          sb.AppendLine($"<td class=\"align-middle\" style=\"width:15px\"><span onclick=\"toggleFlagged('{item.Uid}')\" id=\"fl_{item.Uid}\" title=\"Toggle flag\">&#128681;</span></td>");
        }
        else
        {
          sb.AppendLine($"<td class=\"align-middle\" style=\"width:15px\"><span onclick=\"toggleFlagged('{item.Uid}')\" id=\"fl_{item.Uid}\" title=\"Toggle flag\">&#10240;</span></td>");
        }
        string datePrefix;
        // Today's messages show a 12-hour time, messages from this year show month and day, and
        // older ones also show the year.
        if (item.Date.Date == DateTime.Today)
        {
          datePrefix = item.Date.ToString("hh:mm tt");
        }
        else
        {
          if (item.Date.Year == DateTime.Today.Year)
          {
            datePrefix = item.Date.ToString("MMM dd");
          }

          else
          {
            datePrefix = item.Date.ToString("MMM dd yyyy");
          }
        }
        string s = "";
        // A multipart/mixed header is used as the sign of an attachment and adds a paperclip
        // marker. ToLower makes the check case-insensitive.
        if (item.Headers.ToLower().Contains("multipart/mixed"))
        {
          s += "&nbsp;&nbsp;&#128206;";
        }
        if (item.Answered)
        {
          s += "&nbsp;&nbsp;<span style=\"color:navy; font-weight: bold\">&#8617;</span>";
        }

        string fromOrTo;
        if (sentItems)
        {
          try
          {
            // Only the stored headers are parsed to get the To list, which is cut to 50 characters
            // before HTML encoding. Any parse failure shows "???" instead of failing the whole
            // list.
            MimeMessage msg = new MimeMessage();
            msg.Content.ReadOnlyHeaders = true;
            msg.Read(new StringReader(item.Headers));
            fromOrTo = ResourceStrings.To  + WebUtility.HtmlEncode(GetToList(msg.To, 50));
          }
          catch
          {
            fromOrTo = "???";
          }
        }
        else
        {
          fromOrTo = WebUtility.HtmlEncode(item.From);
        }

        string size = GetSizeString(item.Size);


        string link = $"/auth/displaymessage?uid={ item.Uid}";
        string subject = WebUtility.HtmlEncode(item.Subject);

        // Deleted messages are struck through, unread ones are bold, and read ones are plain.
        // Deleted takes priority over unread.
        if (item.Deleted)
        {
          sb.Append( "<td><del>" + fromOrTo + ", <span class=\"text-muted small\">" + datePrefix + ", " + size + "</span>" + s + "<br/><a href=\"" + link + "\">" + subject + "</a></del></td>");
        }
        else if (!item.Read)
        {
          sb.Append("<td class=\"font-weight-bold\">" + fromOrTo + ", <span class=\"text-muted small\">" + datePrefix + ", " + size + "</span>" + s + "<br/><a href=\"" + link + "\">" + subject + "</a></td>");
        }
        else
        {
          sb.Append("<td>" + fromOrTo + ", <span class=\"text-muted small\">" + datePrefix + ", " + size + "</span>" + s + "<br/><a href=\"" + link + "\">" + subject + "</a></td>");
        }
        sb.AppendLine("</tr>");
        count++;
      }
      return sb.ToString();
    }
    /// <summary>
    /// HTML files go through the template pipeline (master page and macros). All other types, such
    /// as images, scripts and attachments, are sent as raw bytes with the MIME type MimeInfo gives
    /// for the file name.
    /// </summary>
    private void SendFinalPage(string fileName, int code = 200)
    {
      var mime = MimeInfo.GetContentType(fileName);
      byte[] final;
      if (mime == "text/html")
      {
        final = GetPageBytes(fileName);
      }
      else
      {
        final = File.ReadAllBytes(fileName);
      }
      SendReply(final, mime, code);
    }
    /// <summary>
    /// Each entry is expected as "folder|filename", as filled in by SaveAsHtml; entries that do not
    /// split into exactly two parts are skipped. Links are relative and point into this session's
    /// Sessions folder.
    /// </summary>
    private string GetAttachmentsMarkup(List<string> attachments)
    {
      if (attachments.Count == 0)
      {
        return "";
      }
      StringBuilder sb = new StringBuilder();
      foreach (string s in attachments)
      {
        string[] ss = s.Split('|');
        if (ss.Length == 2)
        {
          string link = "Sessions/" + Session.SessionId + "/" + ss[0] + "/" + ss[1];
          string fileName = ss[1];
          sb.AppendFormat("<a class=\"btn btn-link\" href=\"{0}\" target=\"_blank\"><b>{1}</b></a>&nbsp", link, fileName);
        }
      }
      return sb.ToString();
    }
    /// <summary>
    /// 32 hex digits from a new GUID give every message view its own rendered file.
    /// </summary>
    private string MakeRandomFileName()
    {
      return Guid.NewGuid().ToString("N") + ".html";
    }
    /// <summary>
    /// Joins recipients with ";", which is the separator SendMail splits on, so the result can be
    /// put straight into a compose field. An address equal to exclude (case-sensitive) is left out;
    /// reply data passes the user's own address here. Two addresses a and b with no exclusion give
    /// "a;b", because the trailing ";" is trimmed.
    /// </summary>
    private string GetToList(EmailAddresses emailAddresses, string exclude = "")
    {
      StringBuilder b = new StringBuilder();
      for (int i = 0; i < emailAddresses.Count; i++)
      {
        EmailAddress e = emailAddresses[i];
        if (exclude == "" || string.Compare(exclude, e.Email) != 0)
        {
          b.Append(MimeUtils.InlineDecode(e.ToString()) + ";");
        }
      }
      string result = b.ToString();
      if (result.EndsWith(";"))
      {
        result = result.Substring(0, result.Length - 1);
      }
      return result;
    }
    /// <summary>
    /// Comma-separated form for display. The result is cut to maxLength and "..." is appended, so a
    /// 60-character list with a maximum of 50 becomes 53 characters.
    /// </summary>
    private string GetToList(EmailAddresses emailAddresses, int maxLength)
    {
      StringBuilder b = new StringBuilder();
      for (int i = 0; i < emailAddresses.Count; i++)
      {
        EmailAddress e = emailAddresses[i];
        b.Append(MimeUtils.InlineDecode(e.ToString()));
        if (i < emailAddresses.Count - 1)
        {
          b.Append(", ");
        }
      }
      string result = b.ToString();
      if (result.Length > maxLength)
      {
        result = result.Substring(0, maxLength) + "...";
      }
      return result;
    }
    /// <summary>
    /// Renders the session's current message, chosen earlier by SelectEmailByUid or the
    /// previous/next handlers, to an HTML file in the session web folder. Saved attachments are
    /// listed through the ref list. The client loads the file from FrameSource.
    /// </summary>
    private void SendMsg()
    {
      try
      {
        var attachments = new List<string>();
        MimeMessage msg;
        msg = EmailLogic.GetMessage(ServerSettings, Session, out bool DeletedStatus);

        string folder = Session.WebFolder;
        // The session web folder is created on the first message view.
        if (!Directory.Exists(folder))
        {
          Directory.CreateDirectory(folder);
        }
        string fileName = MakeRandomFileName();
        msg.SaveAsHtml(StringUtils.NormalizePath(folder + fileName, true), ref attachments);
        var reply = new JSONEmail()
        {
          Status = "success",
          From = MimeUtils.InlineDecode(msg.From.ToString()),
          To = GetToList(msg.To),
          CC = GetToList(msg.CC),
          Subject = MimeUtils.InlineDecode(msg.Subject),
          Received = Session.CurrentEmailItem.Date.ToString("MMM dd yyyy, hh:mm tt"),
          Attachments = GetAttachmentsMarkup(attachments),
          FrameSource = "/auth/sessions/" + Session.SessionId + "/" + fileName,
          DeletedStatus = DeletedStatus,
          Position = $"{Session.Index + 1}/{Session.EmailItems.Count}",
          DeletedItemsFolder = string.Compare(Session.UserRecord.DeletedItemsFolder, Session.CurrentFolder.Replace('\\', '/'), true) == 0,
          ArchiveFolder = string.Compare(Session.UserRecord.ArchiveFolder, Session.CurrentFolder.Replace('\\', '/'), true) == 0
        };
        SendJSONReply(reply, typeof(JSONEmail));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    private void DisplayMessage()
    {
      byte[] page = Encoding.UTF8.GetBytes(GetPageText(ServerSettings.WebPath + "auth/displaymessage.html"));
      SendReply(page, "text/html", 200);
    }

    /// <summary>
    /// Passes delivery log lines straight to the base logger, without the WEB prefix and regardless
    /// of the LogWeb option.
    /// </summary>
    private void LDWriteToLog(object sender, string msg)
    {
      base.WriteToLog(msg);
    }

    /// <summary>
    /// Sends a composed message by grouping every To, CC and BCC recipient by domain. Domains
    /// hosted here are delivered locally; other domains are appended to the outbound queue. Domains
    /// are handled in dictionary order, so an exception part-way through leaves earlier domains
    /// already delivered or queued.
    /// </summary>
    private void RelayEmail(MimeMessage mimeMessage)
    {
      // The case-insensitive key makes differently cased spellings of one domain share a single
      // delivery item.
      var domainNodes = new Dictionary<string, DomainDeliveryItem>(StringComparer.OrdinalIgnoreCase);
      var recipients = new List<EmailAddress>();
      foreach (EmailAddress e in mimeMessage.To) recipients.Add(e);
      foreach (EmailAddress e in mimeMessage.CC) recipients.Add(e);
      foreach (EmailAddress e in mimeMessage.BCC) recipients.Add(e);
      foreach (EmailAddress recipient in recipients)
      {
        // Addresses that parsed to an empty email, such as the empty entry after a trailing ";" in
        // a compose field, are skipped.
        if (string.IsNullOrEmpty(recipient.Email))
        {
          continue;
        }
        string recipientDomain = StringUtils.PickDomain(recipient.Email);
        if (!domainNodes.ContainsKey(recipientDomain))
        {
          domainNodes[recipientDomain] = new DomainDeliveryItem(recipientDomain);
        }
        domainNodes[recipientDomain].Recipients.Add(new DsnRecipient(recipient.Email));
      }
      string ipsLocal = "";
      string ipsRemote = "";
      string hdrs = "";
      int timeout = 3;
      string from = mimeMessage.From.Email;
      foreach (var pair in domainNodes)
      {
        string domain = pair.Key;
        var domainNode = pair.Value;
        // The body is serialized again for each domain, so a DKIM signature added for one remote
        // domain never reaches another domain's copy.
        string body = mimeMessage.ToString();
        // A non-empty domain group name means the recipient domain is hosted by this server.
        if (DomainsAndGroups.GetDomainGroupByDomainName(ServerSettings.ConnectionString, domain) != "")
        {
          var ld = new LocalDeliveryHandler(Id, ServerSettings, ServerOptions, ImapServer, SecureImapServer);
          ld.OnLogCommands += LDWriteToLog;
          ld.DeliverLocally(domainNode, from, hdrs, body, mimeMessage.Subject, Peer, Session.UserName, false, LocalPeer, ipsLocal, ipsRemote);
        }
        else
        {
          // When remote delivery is disabled, the first external domain throws and processing
          // stops; SendMail reports the message to the user.
          if (!ServerOptions.AllowRemoteDelivery)
          {
            throw new Exception("This server does not allow mail delivery to remote servers.");
          }
          // DKIM support
          string pickedDomain = StringUtils.PickDomain(mimeMessage.From.Email);
          // The signing key is looked up by the sender's domain, not the recipient's, and used
          // only when a record exists and is enabled.
          var rec = DomainsAndGroups.GetDomainKeysRec(ServerSettings.ConnectionString, pickedDomain);
          if (rec is not null && rec.Enabled)
          {
            body = DKIMUtils.InsertDKIMSignature(body, pickedDomain, rec, ServerOptions, new AddToDKIMLogDelegate(WriteToLog));
          }
          int result = DeliveryQueue.Append(ServerSettings.ConnectionString, ServerSettings.ProgramPath, from, hdrs, domainNode.Domain, domainNode.Recipients, body, mimeMessage.Subject, timeout, Peer, Session.UserName, false, Mailbags.GetDomainByAlias(ServerSettings.ConnectionString, domainNode.Domain), false, LocalPeer, ipsLocal, ipsRemote);
          // -1 means the queue append failed; any other value is the queue id written to the log.
          if (result == -1) throw new Exception("Unknown error when appending to delivery queue");
          if (domainNode.Recipients.Count == 1)
          {
            ForceWriteToLog($"Appended to delivery queue (From: {from}, To: {domainNode.Recipients[0].Address} with id {result}).");
          }
          else
          {
            ForceWriteToLog($"Appended to delivery queue (From: {from}, To: {domainNode.Recipients.Count} recipients at domain {domainNode.Domain}, with id {result}).");
          }
        }
      }

    }
    /// <summary>
    /// Each contact change is a read-modify-write of the whole Contacts.json: load, change, sort by
    /// name ascending, save. The reply then carries the re-rendered table for the client to swap
    /// in. Values are trimmed, and an empty email is rejected before the file is touched.
    /// </summary>
    private void AddContact()
    {
      try
      {
        string name = WebRequest.PostData["name"].Trim();
        string email = WebRequest.PostData["email"].Trim();
        if (email == "")
        {
          throw new Exception(ResourceStrings.ContactEmailIsRequired);
        }

        string notes = WebRequest.PostData["notes"].Trim();
        string fileName = Path.Combine(Session.UserRoot, "Contacts.json");
        WebContacts contacts = WebContacts.FromFile(fileName);
        contacts.AddContact(name, email, notes);
        contacts.SortContacts(ContactSortBy.Name, ContactSortOrder.Ascending);
        contacts.Save(fileName);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = GenerateContactsTable()
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = ResourceStrings.ContactAddedError + ": "  + e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Adds a sender from the message view. Notes are left empty, and the reply is a success text
    /// rather than the table, because that page shows no contact list.
    /// </summary>
    private void AddContactFromDisplay()
    {
      try
      {
        string name = WebRequest.PostData["name"].Trim();
        string email = WebRequest.PostData["email"].Trim();
        if (email == "")
        {
          throw new Exception(ResourceStrings.ContactEmailIsRequired);
        }

        string fileName = Path.Combine(Session.UserRoot, "Contacts.json");
        WebContacts contacts = WebContacts.FromFile(fileName);
        contacts.AddContact(name, email, "");
        contacts.SortContacts(ContactSortBy.Name, ContactSortOrder.Ascending);
        contacts.Save(fileName);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = ResourceStrings.ContactAddedSuccess
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// The contact is identified by the uid from the edit button. Name, email and notes replace the
    /// stored values, with the same email requirement as adding.
    /// </summary>
    private void UpdateContact()
    {
      try
      {
        string uid = WebRequest.PostData["uid"].Trim();
        if (uid == "")
        {
          throw new Exception("UID is required");
        }


        string name = WebRequest.PostData["name"].Trim();
        string email = WebRequest.PostData["email"].Trim();
        if (email == "")
        {
          throw new Exception(ResourceStrings.ContactEmailIsRequired);
        }

        string notes = WebRequest.PostData["notes"].Trim();
        string fileName = Path.Combine(Session.UserRoot, "Contacts.json");
        WebContacts contacts = WebContacts.FromFile(fileName);
        contacts.UpdateContact(uid, name, email, notes);
        contacts.SortContacts(ContactSortBy.Name, ContactSortOrder.Ascending);
        contacts.Save(fileName);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = GenerateContactsTable()
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = ResourceStrings.ContactUpdateError + ": " + e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }

    /// <summary>
    /// The uid comes from the query string here, unlike add and update, which read posted form
    /// data.
    /// </summary>
    private void DeleteContact()
    {
      try
      {
        string uid = WebRequest.QueryData["uid"].Trim();
        string fileName = Path.Combine(Session.UserRoot, "Contacts.json");
        WebContacts contacts = WebContacts.FromFile(fileName);
        contacts.DeleteContact(uid);
        contacts.SortContacts(ContactSortBy.Name, ContactSortOrder.Ascending);
        contacts.Save(fileName);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = GenerateContactsTable()
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = ResourceStrings.ContactDeleteError + ": " + e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
        SendPageResponse("/auth/contacts.html");
      }
    }
    /// <summary>
    /// Returns up to five suggestions for the text typed in a recipient field. Any failure produces
    /// a generic "ERROR" reply instead of the exception text.
    /// </summary>
    private void SendSuggestion()
    {
      try
      {
        string src = WebRequest.PostData["src"].Trim();
        WebContacts contacts = WebContacts.FromFile(Path.Combine(Session.UserRoot, "Contacts.json"));
        string suggestions = contacts.GetSuggestions(src, 5);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = suggestions
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = "ERROR"
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Parses a selection such as "Uid_3;Uid_7;" into [3, 7]. Empty pieces, such as the one after a
    /// trailing ";", are skipped. A non-numeric piece makes Convert.ToInt32 throw, and the whole
    /// operation fails.
    /// </summary>
    private List<int> GetUids(string selected)
    {
      List<int> list = new List<int>();
      string[] values = selected.Split(';');
      foreach (string s in values)
      {
        if (s != "")
        {
          list.Add(Convert.ToInt32(s.Replace("Uid_", "")));
        }
      }
      return list;
    }
    /// <summary>
    /// The returned number is how many uids were requested, not how many messages actually changed.
    /// </summary>
    private int UpdateFlags(string action, string selected)
    {
      List<int> list = GetUids(selected);
      EmailLogic.SetFlags(ServerSettings, Session, PickFlagsAction(action), list);
      return list.Count;
    }
    /// <summary>
    /// The reply text repeats the action string exactly as posted.
    /// </summary>
    private void SetFlags()
    {
      try
      {
        string action = WebRequest.PostData["action"].Trim();
        string selected = WebRequest.PostData["selected"].Trim();
        int count = UpdateFlags(action, selected);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = $"{count} messages have been marked as \"{action}\""
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Builds a MIME message from the compose form and relays it. keepContent is read before
    /// validation, because validation sets KeepMessageContent to true to keep the form content on
    /// the error path.
    /// </summary>
    private void SendMail()
    {
      bool keepContent = Session.KeepMessageContent;
      StringBuilder error = new StringBuilder();
      string to = WebRequest.FormData["to"].ContentAsString;

      // Both checks add to one message, so the user sees every missing field at once.
      if (string.IsNullOrEmpty(to))
      {
        error.Append("At least one To receipient is required. ");
      }

      string cc = WebRequest.FormData["cc"].ContentAsString;

      string bcc = WebRequest.FormData["bcc"].ContentAsString;

      string subject = WebRequest.FormData["subject"].ContentAsString;

      string body = WebRequest.FormData["body"].ContentAsString.Trim();
      if (string.IsNullOrEmpty(body))
      {
        error.Append("Message body is required.");
      }
      // On validation failure, the error is stored on the session and the compose page is served
      // again; nothing is sent.
      if (error.Length > 0)
      {
        Session.ErrorMessage = error.ToString();
        Session.KeepMessageContent = true;
        SendPageResponse("/auth/compose.html");
      }
      else
      {

        MimeMessage msg = new MimeMessage();
        // The display name and subject go through MimeUtils.InlineEncode; the list view and
        // message view reverse this with InlineDecode.
        msg.From.Name = MimeUtils.InlineEncode(Session.UserRecord.RealName);
        msg.From.Email = Session.UserRecord.ReturnAddress;
        // Recipient fields are ";"-separated, matching the format GetToList builds for replies.
        string[] toList = to.Split(';');
        foreach (string s in toList)
        {
          EmailAddress e = new EmailAddress();
          e.Parse(s);
          msg.To.Add(e);
        }
        if (cc != "")
        {
          string[] ccList = cc.Split(';');
          foreach (string s in ccList)
          {
            EmailAddress e = new EmailAddress();
            e.Parse(s);
            msg.CC.Add(e);
          }
        }
        if (bcc != "")
        {
          string[] bccList = bcc.Split(';');
          foreach (string s in bccList)
          {
            EmailAddress e = new EmailAddress();
            e.Parse(s);
            msg.BCC.Add(e);
          }
        }

        msg.Subject = MimeUtils.InlineEncode(subject);

        // Every non-empty form part named "attach" is an attachment; file inputs left empty arrive
        // with zero-length content and are skipped.
        List<FormDataItem> attachmentList = new List<FormDataItem>();
        foreach (FormDataItem i in WebRequest.FormData.AllValues)
        {
          if (i.Name == "attach" && i.Content.Length != 0)
          {
            attachmentList.Add(i);
          }
        }
        // Without attachments, the message is a single UTF-8 quoted-printable text/plain part.
        // With attachments, it becomes multipart/mixed, with the text part first and each file as
        // a base64 part read from memory.
        if (attachmentList.Count == 0)
        {
          msg.Content.ContentType = "text/plain";
          msg.Content.CharSet = "UTF-8";
          msg.Content.ItemEncoding = MimeEncoding.QuotedPrintable;
          msg.Content.Text = body;
        }
        else // there are attachments
        {
          string tmpPath = Session.WebFolder + @"attachments/";
          if (!Directory.Exists(tmpPath))
          {
            Directory.CreateDirectory(tmpPath);
          }

          msg.Content.ContentType = "multipart/mixed";
          MimeItem mi = new MimeItem()
          {
            ContentType = "text/plain",
            CharSet = "UTF-8",
            ItemEncoding = MimeEncoding.QuotedPrintable,
            Text = body
          };
          msg.Content.SubItems.Add(mi);

          foreach (FormDataItem i in attachmentList)
          {
            MemoryStream ms = new MemoryStream(i.Content);
            MimeItem subItem = new MimeItem()
            {
              ContentType = i.ContentType,
              FileName = i.FileName,
              ItemEncoding = MimeEncoding.Base64,
              ContentStream = ms
            };
            msg.Content.SubItems.Add(subItem);
          }
        }

        // The new Message-ID is generated once and used both as the header and in References.
        string msgId = StringUtils.GenerateMessageId();
        msg.Headers.Add("Message-ID", msgId);
        msg.Headers.Add("Date", MimeUtils.DateTimeToRfc822DateTime(DateTime.Now));


        // In-Reply-To takes the original's Message-ID when it has one. References becomes the
        // original's References with the new id appended, or just the new id when the original had
        // none.
        if (keepContent) // request is a reply
        {
          MimeMessage mi = EmailLogic.GetMessage(ServerSettings, Session, out bool d);
          string inReplyTo = mi.Headers.GetFieldValue("Message-ID");
          if (inReplyTo != "")
          {
            msg.Headers.Add("In-Reply-To", inReplyTo);
          }
          string refs = mi.Headers.GetFieldValue("References");
          if (refs != "")
          {
            refs += " " + msgId;
            msg.Headers.Add("References", refs);
          }
          else
          {
            msg.Headers.Add("References", msgId);
          }
        }
        // Order matters: the Answered flag is set and the Sent Items copy is made only after
        // RelayEmail returns, so a relay failure leaves neither. Success and failure both return
        // to the home page, with the outcome in the session messages.
        try
        {
          RelayEmail(msg);
          if (keepContent) // request is a reply
          {
            EmailLogic.SetAnsweredFlag(ServerSettings, Session);
          }
          EmailLogic.CopyToSentItems(ServerSettings, Session, msg);
          Session.StatusMessage = "Message has been successfully sent.";
          SendPageResponse("/auth/home.html");
        }
        catch (Exception e)
        {
          Session.ErrorMessage = "Error sending mail: " + e.Message;
          SendPageResponse("/auth/home.html");
          return;
        }
      }
    }
    /// <summary>
    /// Marks the session's current message as deleted, and the undelete handler below clears the
    /// mark. The message stays in the folder until a purge.
    /// </summary>
    private void DeleteMessage()
    {
      try
      {
        EmailLogic.DeleteMessage(ServerSettings, Session);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = "Messag has been marked as \"deleted\""
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    private void UndeleteMessage()
    {
      try
      {
        EmailLogic.UndeleteMessage(ServerSettings, Session);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = "Messag has been marked as \"undeleted\""
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Copies the posted profile values onto the cached user record and then persists it. A
    /// non-numeric page size makes Convert throw, and the outcome is shown on the settings page
    /// through the session messages.
    /// </summary>
    private void UpdateUser()
    {
      try
      {
        Session.UserRecord.RealName = WebRequest.PostData["realname"];
        Session.UserRecord.ReturnAddress = WebRequest.PostData["replyto"];
        Session.UserRecord.SentItemsFolder = WebRequest.PostData["sentitems"];
        Session.UserRecord.DeletedItemsFolder = WebRequest.PostData["deleteditems"];
        Session.UserRecord.ArchiveFolder = WebRequest.PostData["archiveitems"];
        Session.UserRecord.PageSize = Convert.ToInt32(WebRequest.PostData["pagesize"]);
        EmailLogic.UpdateUser(ServerSettings, Session);
        Session.StatusMessage = ResourceStrings.UserProfileUpdateSuccess;
        SendPageResponse("/auth/usersettings.html");
      }
      catch (Exception e)
      {
        Session.ErrorMessage = ResourceStrings.UserProfileUpdateError + e.Message;
        SendPageResponse("/auth/usersettings.html");
      }
    }
    /// <summary>
    /// Checks run in this order: all three fields present, the old password verified against the
    /// stored account, new and confirm equal, then the server password policy. Only then is the new
    /// password turned into its stored form with MakePassword and written by record number. Any
    /// failure shows its message on the change-password page.
    /// </summary>
    private void UpdatePassword()
    {
      try
      {

        string oldPassword = WebRequest.PostData["oldpassword"];
        string newPassword = WebRequest.PostData["newpassword"];
        string confirmPassword = WebRequest.PostData["confirmpassword"];
        if (oldPassword == "")
        {
          throw new Exception("Old Password is required.");
        }
        if (newPassword == "")
        {
          throw new Exception("New Password is required.");
        }
        if (confirmPassword == "")
        {
          throw new Exception("Confirm Password is required.");
        }
        if (!Users.Authenticate(ServerSettings.ConnectionString, Session.UserName, oldPassword))
        {
          throw new Exception("Invalid Old Password.");
        }
        if (WebRequest.PostData["newpassword"] != WebRequest.PostData["confirmpassword"])
        {
          throw new Exception("New Password and Confirm Password do not match.");
        }


        Users.ValidatePassword(ServerSettings.ConnectionString, newPassword, ServerOptions);
        string pwd = Users.MakePassword(ServerSettings.ConnectionString, newPassword, ServerOptions);
        EmailLogic.UpdatePassword(ServerSettings, pwd, Session.UserRecord.RecNo);
        Session.StatusMessage = ResourceStrings.PasswordChangeSuccess;
        SendPageResponse("/auth/changepassword.html");
      }
      catch (Exception e)
      {
        Session.ErrorMessage = ResourceStrings.PasswordChangeError + e.Message;
        SendPageResponse("/auth/changepassword.html");
      }
    }
    /// <summary>
    /// Refused whenever the user has no return address, even when the request only disables the
    /// autoresponder. Subject and body are required only when enabling.
    /// </summary>
    private void UpdateAutoResponder()
    {
      try
      {
        if (Session.UserRecord.ReturnAddress == "")
        {
          throw new Exception(ResourceStrings.AutoresponderCannotBeEnabled);
        }
        // An HTML checkbox posts "on" when it is ticked and nothing at all when it is not.
        bool enableAutoresponder = WebRequest.PostData["enableAutoresponder"] == "on";
        string subject = WebRequest.PostData["subject"];
        string body = WebRequest.PostData["body"];
        // Hours must be numeric, otherwise Convert throws and the update is reported as an error.
        int hours = Convert.ToInt32(WebRequest.PostData["hours"]);

        if (enableAutoresponder)
        {
          if (subject == "")
          {
            throw new Exception("Subject is required.");
          }
          if (body == "")
          {
            throw new Exception("Body is required.");
          }
        }
        // The database is updated first. The cached record is updated only after that succeeds, so
        // the settings JSON matches what was stored.
        EmailLogic.UpdateAutoResponder(ServerSettings, Session, enableAutoresponder, subject, body, hours);
        Session.UserRecord.AutoresponderEnabled = enableAutoresponder;
        Session.UserRecord.AutoresponderSubject = subject;
        Session.UserRecord.AutoresponderBody = body;
        Session.UserRecord.AutoresponderCharset = "utf-8";
        Session.UserRecord.AutoresponderEncoding = 4;
        Session.UserRecord.AutoResponderHours = hours;
        Session.StatusMessage = ResourceStrings.AutoresponderUpdateSuccess;
        SendPageResponse("/auth/autoresponder.html");
      }
      catch (Exception e)
      {
        Session.ErrorMessage = ResourceStrings.AutoresponderUpdateError + e.Message;
        SendPageResponse("/auth/autoresponder.html");
      }
    }
    /// <summary>
    /// Serves only the compose page. The form's content is fetched separately by the client through
    /// getreplydata.
    /// </summary>
    private void ComposeMessage()
    {
      string page = GetPageText(ServerSettings.WebPath + "auth/compose.html");
      byte[] pageData = Encoding.UTF8.GetBytes(page);
      SendReply(pageData, "text/html", 200);
    }
    /// <summary>
    /// Sets the reply flags before serving the compose page, so the following getreplydata request
    /// returns pre-filled reply content. Reply-all below differs only in also setting ReplyAll.
    /// </summary>
    private void SendEmailReply()
    {
      Session.KeepMessageContent = true;
      Session.ReplyAll = false;
      ComposeMessage();
    }

    private void SendEmailReplyAll()
    {
      Session.KeepMessageContent = true;
      Session.ReplyAll = true;
      ComposeMessage();
    }

    /// <summary>
    /// With no pending reply, answers "NotReply" so the client leaves the form empty. Otherwise it
    /// loads the session's current message and builds the reply recipients, subject and quoted
    /// body.
    /// </summary>
    private void SendReplyData()
    {
      if (Session.KeepMessageContent)
      {
        try
        {
          MimeMessage m = EmailLogic.GetMessage(ServerSettings, Session, out bool d);
          string fromName = m.From.Name;
          string fromEmail = m.From.Email;
          EmailAddresses a = new EmailAddresses();
          string hh = m.Headers.GetFieldValue("Reply-To");
          // A Reply-To header takes priority over From as the reply recipient.
          if (hh != "")
          {
            EmailAddress temp = new EmailAddress(hh);
            a.Add(new EmailAddress(hh));
          }
          else
          {
            a.Add(new EmailAddress(fromName, fromEmail));
          }

          // Reply-all adds every original To recipient; the user's own address is removed by
          // GetToList. CC is filled only for reply-all.
          if (Session.ReplyAll)
          {
            foreach (EmailAddress e in m.To)
            {
              a.Add(new EmailAddress(e.Name, e.Email));
            }
          }

          string h = m.Subject;
          // "Re: " is added only when the subject does not already start with "re:" in any case,
          // so replies to replies do not stack prefixes.
          if (!h.ToLower().StartsWith("re:"))
          {
            h = "Re: " + h;
          }
          string txt = m.GetTextPlainPart();
          // The plain-text part is quoted below an attribution line with leading blank lines for
          // typing. When the message has no plain-text part, the body stays empty.
          if (!string.IsNullOrEmpty(txt))
          {
            StringBuilder prefix = new StringBuilder("\r\n\r\n");
            prefix.Append("\r\n");
            prefix.AppendFormat("On {0:MMM dd yyyy, hh:mm} {1} ({2}) wrote:\r\n\r\n", m.Date, fromName, fromEmail);
            prefix.Append(txt);
            txt = prefix.ToString();
          }
          var reply = new JSONMessageReply()
          {
            Status = "success",
            To = GetToList(a, Session.UserRecord.ReturnAddress),
            CC = Session.ReplyAll ? GetToList(m.CC, Session.UserRecord.ReturnAddress) : "",
            Subject = h,
            Body = txt
          };
          SendJSONReply(reply, typeof(JSONMessageReply));
          // The flags are cleared only after a successful reply, so reloading compose afterwards
          // yields an empty form.
          Session.KeepMessageContent = false;
          Session.ReplyAll = false;

        }
        catch (Exception e)
        {
          var reply = new JSONReply()
          {
            Status = "error",
            Data = e.Message
          };
          SendJSONReply(reply, typeof(JSONReply));
        }

      }
      else
      {
        var reply = new JSONReply()
        {
          Status = "success",
          Data = "NotReply"
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Maps an action name to a flag change, ignoring case and surrounding spaces. Null or any
    /// unknown text gives Flags.Undefined.
    /// </summary>
    private Flags PickFlagsAction(string actionStr)
    {

      switch (actionStr?.Trim().ToLower())
      {
        case "seen":
          return Flags.Seen;

        case "unseen":
          return Flags.Unseen;

        case "flagged":
          return Flags.Flagged;

        case "unflagged":
          return Flags.Unflagged;

        case "deleted":
          return Flags.Deleted;

        case "undeleted":
          return Flags.Undeleted;

        default:
          return Flags.Undefined;
      }
    }
    /// <summary>
    /// The folder is stored with backslashes, the form used for Session.CurrentFolder, while the
    /// reply repeats the slash form. Nothing is read here; the next message-list request loads the
    /// new folder.
    /// </summary>
    private void ChangeFolder()
    {
      try
      {
        string folder = WebRequest.PostData["folder"].Trim();
        Session.CurrentFolder = folder.Replace("/", "\\");

        var reply = new JSONReply()
        {
          Status = "success",
          Data = "Folder has been changed to " + folder
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// "copy" copies the selected messages. "move" copies and then deletes from the current folder,
    /// so if the copy throws, the originals are kept.
    /// </summary>
    private void ProcessFolderOperation()
    {
      try
      {
        string operation = WebRequest.PostData["operation"].Trim();
        string folder = WebRequest.PostData["folder"].Trim();
        string selected = WebRequest.PostData["selected"].Trim();
        List<int> uids = GetUids(selected);
        if (operation == "copy")
        {
          EmailLogic.CopyMessages(ServerSettings, Session, folder.Replace('/', '\\').ToString(), uids);
          var reply = new JSONReply()
          {
            Status = "success",
            Data = $"{uids.Count} messages have been copied to {folder}"
          };
          SendJSONReply(reply, typeof(JSONReply));
        }
        else
        if (operation == "move")
        {
          EmailLogic.CopyMessages(ServerSettings, Session, folder.Replace('/', '\\'), uids);
          EmailLogic.DeleteMessages(ServerSettings, Session, uids);
          var reply = new JSONReply()
          {
            Status = "success",
            Data = $"{uids.Count} messages have been moved to {folder}"
          };
          SendJSONReply(reply, typeof(JSONReply));
        }
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Decides per action. "delete" outside Deleted Items copies to Deleted Items and then deletes.
    /// "delete" inside Deleted Items only deletes, which is the permanent removal. Any other action
    /// is an archive: copy to Archive, then delete, whatever the current folder.
    /// </summary>
    private void DeleteMessages()
    {
      try
      {
        bool isDeletedItems = string.Compare(Session.UserRecord.DeletedItemsFolder, Session.CurrentFolder, true) == 0;
        string action = WebRequest.QueryData["action"].Trim();
        string selected = WebRequest.QueryData["selected"].Trim();
        string dest = action == "delete" ? Session.UserRecord.DeletedItemsFolder : Session.UserRecord.ArchiveFolder;
        List<int> uids = GetUids(selected);
        if (action == "archive" || !isDeletedItems)
        {
          EmailLogic.CopyMessages(ServerSettings, Session, StringUtils.NormalizePath(dest, false), uids);
        }
        EmailLogic.DeleteMessages(ServerSettings, Session, uids);
        string msg = isDeletedItems && action == "delete" ? $"{uids.Count} message(s) have been permanently deleted" : $"{uids.Count} message(s) have been moved to \"{dest}\"";
        var reply = new JSONReply()
        {
          Status = "success",
          Data = msg
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Permanently removes every message in the current folder that is marked Deleted.
    /// </summary>
    private void PurgeMessages()
    {
      try
      {
        EmailLogic.PurgeMessages(ServerSettings, Session);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = "All messages, marked as \"Deleted\" have been permanently deleted"
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Permanently removes every message in the current folder, whether marked or not.
    /// </summary>
    private void EmptyFolder()
    {
      try
      {
        EmailLogic.EmptyFolder(ServerSettings, Session);
        var reply = new JSONReply()
        {
          Status = "success",
          Data = "All messages have been permanently deleted"
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Steps back through the cached list and wraps from the first message to the last. With 12
    /// items, index 0 becomes -1 and then 11.
    /// </summary>
    private void PreviousMessage()
    {
      try
      {
        Session.Index = Session.Index - 1;
        if (Session.Index == -1)
        {
          Session.Index = Session.EmailItems.Count - 1;
        }
        SendMsg();
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }

    }
    /// <summary>
    /// Steps forward and wraps from the last message to the first. With 12 items, index 11 becomes
    /// 12, equal to the count, and is reset to 0.
    /// </summary>
    private void NextMessage()
    {
      try
      {
        Session.Index = Session.Index + 1;
        if (Session.Index == Session.EmailItems.Count)
        {
          Session.Index = 0;
        }
        SendMsg();
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Same archive/delete rules as DeleteMessages, applied to the single message currently being
    /// viewed.
    /// </summary>
    private void ArchiveDeleteCurrentMessage()
    {
      try
      {
        string action = WebRequest.QueryData["action"];
        string dest = action == "delete" ? Session.UserRecord.DeletedItemsFolder : Session.UserRecord.ArchiveFolder;
        bool isDeletedItems = string.Compare(Session.UserRecord.DeletedItemsFolder, Session.CurrentFolder, true) == 0;

        var uids = new List<int>() { Session.CurrentEmailItem.Uid };
        if (action == "archive" || !isDeletedItems)
        {
          EmailLogic.CopyMessages(ServerSettings, Session, dest.Replace("/", "\\"), uids);
        }
        EmailLogic.DeleteMessages(ServerSettings, Session, uids);
        string msg = isDeletedItems && action == "delete" ? $"The messages has been permanently deleted" : $"The message have been moved to \"{dest}\"";
        var reply = new JSONReply()
        {
          Status = "success",
          Data = msg
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// The new state is the inverse of the cached item's flag. The cache is updated after the store
    /// succeeds, so the next toggle reads the new value. The reply "on" or "off" lets the client
    /// update the marker.
    /// </summary>
    private void ToggleFlag()
    {
      try
      {
        int uid = Convert.ToInt32(WebRequest.QueryData["uid"]);
        EmailItem item = EmailLogic.GetEmailItemByUid(uid, Session);
        if (item == null)
        {
          throw new Exception($"Unable to find the message with uid {uid}");
        }
        bool val = !item.Flagged;

        EmailLogic.SetFlaggedFlag(ServerSettings, Session, item, val);
        string msg = val ? "on" : "off";
        item.Flagged = val;
        var reply = new JSONReply()
        {
          Status = "success",
          Data = msg
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
      catch (Exception e)
      {
        var reply = new JSONReply()
        {
          Status = "error",
          Data = e.Message
        };
        SendJSONReply(reply, typeof(JSONReply));
      }
    }
    /// <summary>
    /// Returns the raw source of the current message as plain text.
    /// </summary>
    private void GetSource()
    {
      byte[] data = Encoding.UTF8.GetBytes(EmailLogic.GetMessageSource(ServerSettings, Session));
      SendReply(data, "text/plain", 200);
    }
    /// <summary>
    /// A missing page number means page 0. A non-numeric value throws out of DisplayPage, which has
    /// no catch, and reaches RunWebService's handler.
    /// </summary>
    private int GetPageNo()
    {
      string r = WebRequest.QueryData["pageno"];
      if (string.IsNullOrEmpty(r))
      {
        return 0;
      }
      return Convert.ToInt32(r);
    }
    private void DisplayPage()
    {
      Session.CurrentPage = GetPageNo();
      SendMessageList();
    }
    /// <summary>
    /// Message display cannot go on without a uid, so its absence throws.
    /// </summary>
    private int GetUid()
    {
      string r = WebRequest.QueryData["uid"];
      if (string.IsNullOrEmpty(r))
      {
        throw new Exception("Cannot determine Uid");
      }

      return Convert.ToInt32(r);
    }


    #endregion


    #region Process Requests

    /// <summary>
    /// Dispatches authenticated actions by exact path, ignoring case. Anything that matches no
    /// action falls through to static file serving from the web root. Several handlers call back
    /// into this method with a page name such as "/auth/home.html" to render their result page.
    /// </summary>
    private void SendPageResponse(string resource)
    {
      // The path here is already lower-cased by ProcessRequest. The folder comes from the query
      // string and is stored as given before the home page is rendered.
      if (string.Compare(resource, "/auth/home") == 0)
      {
        string folder = WebRequest.QueryData["folder"];
        Session.CurrentFolder = folder;
        SendPageResponse("/auth/home.html");
      }
      else
      if (string.Compare(resource, "/auth/displaymessage", true) == 0)
      {
        // Loads the folder list if it is not cached, selects the message by uid and serves the
        // viewer page. The message body arrives later through /auth/sendmsg.
        int uid = GetUid();
        if (Session.EmailItems.Count == 0)
        {
          EmailLogic.GetEmailItems(ServerSettings, Session);
        }
        EmailLogic.SelectEmailByUid(uid, Session);
        DisplayMessage();
      }
      else
     if (string.Compare(resource, "/auth/sendmsg", true) == 0)
      {
        SendMsg();
      }
      else
      if (string.Compare(resource, "/auth/sendmail", true) == 0)
      {
        SendMail();
      }
      else
     if (string.Compare(resource, "/auth/undelete", true) == 0)
      {
        UndeleteMessage();
      }
      else
     if (string.Compare(resource, "/auth/delete", true) == 0)
      {
        DeleteMessage();
      }
      else
     if (string.Compare(resource, "/auth/deletemessages", true) == 0)
      {
        DeleteMessages();
      }
      else
     if (string.Compare(resource, "/auth/archivedelete", true) == 0)
      {
        ArchiveDeleteCurrentMessage();
      }
      else
      if (string.Compare(resource, "/auth/toggleflag", true) == 0)
      {
        ToggleFlag();
      }
      else
      if (string.Compare(resource, "/auth/updateuser", true) == 0)
      {
        UpdateUser();
      }
      else
      if (string.Compare(resource, "/auth/updatepassword", true) == 0)
      {
        UpdatePassword();
      }
      else
      if (string.Compare(resource, "/auth/updateautoresponder", true) == 0)
      {
        UpdateAutoResponder();
      }
      else
      if (string.Compare(resource, "/auth/compose.html", true) == 0)
      {
        ComposeMessage();
      }
      else
      if (string.Compare(resource, "/auth/reply", true) == 0)
      {
        SendEmailReply();
      }
      else
      if (string.Compare(resource, "/auth/replyall", true) == 0)
      {
        SendEmailReplyAll();
      }
      else
      if (string.Compare(resource, "/auth/performpurge", true) == 0)
      {
        PurgeMessages();
      }
      else
     if (string.Compare(resource, "/auth/emptyfolder", true) == 0)
      {
        EmptyFolder();
      }
      else
     if (string.Compare(resource, "/auth/previous", true) == 0)
      {
        PreviousMessage();
      }
      else
     if (string.Compare(resource, "/auth/next", true) == 0)
      {
        NextMessage();
      }
      else
     if (string.Compare(resource, "/auth/displaypage", true) == 0)
      {
        DisplayPage();
      }
      else
        if (string.Compare(resource, "/auth/getsource", true) == 0)
      {
        GetSource();
      }
      else
      if (string.Compare(resource, "/auth/updatecontact", true) == 0)
      {
        UpdateContact();
      }
      else
      if (string.Compare(resource, "/auth/addcontact", true) == 0)
      {
        AddContact();
      }
      else
      if (string.Compare(resource, "/auth/addcontactdispl", true) == 0)
      {
        AddContactFromDisplay();
      }
      else
      if (string.Compare(resource, "/auth/deletecontact", true) == 0)
      {
        DeleteContact();
      }
      else
      if (string.Compare(resource, "/auth/suggest", true) == 0)
      {
        SendSuggestion();
      }
      else
      if (string.Compare(resource, "/auth/setflag", true) == 0)
      {
        SetFlags();
      }
      else
      if (string.Compare(resource, "/auth/changefolder", true) == 0)
      {
        ChangeFolder();
      }
      else
     if (string.Compare(resource, "/auth/folderoperation", true) == 0)
      {
        ProcessFolderOperation();
      }
      else
      if (string.Compare(resource, "/auth/sendcontacts", true) == 0)
      {
        SendContacts();
      }
      else
      if (string.Compare(resource, "/auth/contactstable", true) == 0)
      {
        SendContactsTable();
      }
      else
      if (string.Compare(resource, "/auth/loadusersettings", true) == 0)
      {
        SendUserSettings();
      }
      else
      if (string.Compare(resource, "/auth/autoresponder", true) == 0)
      {
        SendAutoresponderSettings();
      }
      else
      if (string.Compare(resource, "/auth/pageinfo", true) == 0)
      {
        SendPageInfo();
      }
      else
      if (string.Compare(resource, "/auth/calendardata", true) == 0)
      {
        SendCalendarData();
      }
      else
      if (string.Compare(resource, "/auth/getreplydata", true) == 0)
      {
        SendReplyData();
      }
      else
      {
        if (string.Compare(resource, "/auth/home", true) == 0)
        {
          Session.CurrentFolder = "INBOX";
          SendPageResponse("/auth/home.html");
        }
        else
        {
          // The path is percent-decoded, its slashes are turned into backslashes and it is
          // appended to the web root; both sides are then compared as full paths.
          string fileName = ServerSettings.WebPath + Uri.UnescapeDataString(resource).Replace("/", "\\");
          fileName = StringUtils.NormalizePath(fileName, true);
          string webRoot = Path.GetFullPath(ServerSettings.WebPath);
          string fullName = Path.GetFullPath(fileName);
          // The resolved file must lie under the web root, and without a session the auth and
          // admin subfolders are refused. A path such as "/../x" resolves outside the root and
          // gets the not-found error.
          if (!fullName.StartsWith(webRoot, StringComparison.OrdinalIgnoreCase) ||
            (Session == null && (fullName.StartsWith(Path.Combine(webRoot, "auth") + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ||
            fullName.StartsWith(Path.Combine(webRoot, "admin") + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))))
          {
            SendError("Page you have requested was not found.", 400);
            return;
          }
          if (!File.Exists(fileName) && Directory.Exists(Path.GetDirectoryName(fileName)))
          {
            // the request is lowercased: find a file saved under its own name (attachments, SaveParts) as Windows would
            fileName = Array.Find(Directory.GetFiles(Path.GetDirectoryName(fileName)), f => string.Compare(f, fileName, true) == 0) ?? fileName;
          }
          // A missing file gets the error page with status 400.
          if (File.Exists(fileName))
          {
            SendFinalPage(fileName, 200);
          }
          else
          {
            SendError("Page you have requested was not found.", 400);
          }
        }
      }
    }
    /// <summary>
    /// Returns the remember-me token from the Cookie header, or an empty string when the header or
    /// that cookie is absent; it never returns null.
    /// </summary>
    private string GetLoginTokenFromCookie()
    {
      var hd = WebRequest.Headers["Cookie"];
      if (hd is not null)
      {
        string cookie = hd.Attributes["Argo-Credentials"];
        if (!string.IsNullOrEmpty(cookie))
        {
          return cookie;
        }
      }
      return "";
    }
    /// <summary>
    /// Only the first web-admin record is checked. The login is compared ignoring case, the
    /// password with case.
    /// </summary>
    private bool AuthenticateAdminLogin(string userName, string password)
    {
      var wa = new WebAdministration(ServerSettings.ConnectionString);
      var wa1 = wa.GetFirstWebAdminRec();
      return wa1 != null && string.Compare(userName, wa1.Login, true) == 0 && string.Compare(password, wa1.Password) == 0;
    }
    /// <summary>
    /// A minimal empty iCalendar body, written when a user has no calendar file yet so that a GET
    /// still returns a valid calendar.
    /// </summary>
    private string EmptyCalendar()
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine("BEGIN:VCALENDAR");
      sb.AppendLine("PRODID:-//galranex.com/MS GalraNex Calendar V1.1//EN");
      sb.AppendLine("VERSION:2.0");
      sb.AppendLine("METHOD:PUBLISH");
      sb.AppendLine("END:VCALENDAR");
      return sb.ToString();
    }
    /// <summary>
    /// Builds the subscription address from the connection's scheme, the request's Host header and
    /// the user's calendar id. Without a session or user record it returns "ERROR".
    /// </summary>
    private string GetCalendarUrl()
    {
      if (Session == null || Session.UserRecord == null)
      {
        return "ERROR";
      }
      string path = Session.UserRecord.CalendarId;
      string server = WebRequest.Headers["Host"].HeaderValue;
      string prefix = IsSecure ? "https://" : "http://";
      return prefix + server + "/calendar=" + path;
    }
    /// <summary>
    /// The calendar id is whatever follows "/calendar=". Because ProcessRequest lower-cases the
    /// resource, the lookup receives the id in lower case. An unknown id throws.
    /// </summary>
    private string GetCalendarFileName(string resource)
    {
      string path = resource.Replace("/calendar=", "");
      int recNo = Users.GetUserRecNoByCalendarId(ServerSettings.ConnectionString, path);
      if (recNo == -1)
      {
        throw new Exception("Calendar was not found");
      }
      string userFolder = Users.GetUserFolder(ServerSettings, recNo);
      return Path.Combine(userFolder, "Calendar.ics");
    }
    /// <summary>
    /// Appends only when the log file already exists, so calendar logging is switched on by
    /// creating that file.
    /// </summary>
    private void AddToCalendarLog(string str)
    {

      string p = @"c:\temp\calendarlog.txt";
      if (File.Exists(p))
      {
        using (var sw = new StreamWriter(p, true))
        {
          sw.WriteLine($"{DateTime.Now} - Method {WebRequest.Method}, - {str}");
        }
      }
    }
    /// <summary>
    /// The calendar is found only from the id in the path. PUT and POST replace the whole file with
    /// the raw request body, PROPFIND is answered with 404, and every other method returns the
    /// stored file as text/calendar.
    /// </summary>
    private void ProcessCalendar(string resource)
    {
      AddToCalendarLog(resource);
      string fileName = GetCalendarFileName(resource);
      if (!File.Exists(fileName))
      {
        File.WriteAllText(fileName, EmptyCalendar());
      }

      if (WebRequest.Method == "PUT" || WebRequest.Method == "POST")
      {
        byte[] data = WebRequest.RawPostData;
        File.WriteAllBytes(fileName, data);
        SendReply(Encoding.UTF8.GetBytes("OK"), "text/plain", 200);
      }
      else
      if (WebRequest.Method == "PROPFIND")
      {
        SendError("Resource not found.", 404);
      }
      else
      {
        string text = File.ReadAllText(fileName);
        SendReply(Encoding.UTF8.GetBytes(text), "text/calendar", 200);

      }
    }
    /// <summary>
    /// A locked-out peer gets the locked-out page before anything else is looked at. All later
    /// comparisons use the lower-cased resource; "/adminauthenticate" and "/adminlogout" also start
    /// with "/admin", so they are handled inside the admin branch.
    /// </summary>
    private void ProcessRequest()
    {
      if (LockedOut())
      {
        SendPageResponse("lockedout.html");
        return;
      }
      string resource = WebRequest.Resource.ToLower();
      if (resource.StartsWith("/calendar"))
      {
        ProcessCalendar(resource);
        return;
      }
      else
      if (resource.StartsWith("/admin"))
      {
        if (resource == "/admin")
        {
          SendPageResponse("admin.html");
        }
        else
        if (resource == "/adminauthenticate")
        {
          string userName = WebRequest.PostData["userName"];
          string password = WebRequest.PostData["password"];
          if (AuthenticateAdminLogin(userName, password))
          {
            // The session cookie expires WebSessionLength minutes from now in UTC, labelled GMT.
            Session = Sessions.RegisterSession(userName, false, true);
            OutCookies.Add("Argo-Sessionid=" + Session.SessionId + "; expires=" + DateTime.UtcNow.AddMinutes(ServerOptions.WebSessionLength).ToString("ddd| dd MMM yyyy HH:mm:ss", cultureInfo) + " GMT");
            ForceWriteToLog("User " + Session.UserName + " (Administrator) has been logged in.");
            StatsManager.IncrementWebSessions(ServerSettings.ConnectionString);
            SendPageResponse("admin/home.html");
          }
          else
          {
            StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
            if (ServerOptions.ShowFailedPasswords)
            {
              WriteToLog("Invalid password used (administration): " + password);
            }
            if (!ServerOptions.NoEventLog)
            {
              ServiceUtils.AddWarningToEventLog("Attempt of unathorized login. Protocol: Web, IP address: " + Peer, "GalraNexMailServerWeb");
            }
            // A true result from RegisterWithLockout means this failure triggered a lockout, so
            // the locked-out page replaces the failure page.
            if (RegisterWithLockout(false, ""))
            {
              SendPageResponse("lockedout.html");
            }
            else
            {
              SendPageResponse("adminfailed.html");
            }
          }
        }
        else
        if (resource == "/adminlogout")
        {
          // Admin logout removes the server-side session and expires the cookie by dating it to
          // DateTime.MinValue.
          Session = Sessions[WebRequest.SessionId];
          if (Session != null)
          {
            Sessions.Remove(Session.SessionId);
          }
          string cookieStr = DateTime.MinValue.ToString("ddd| dd MMM yyyy HH:mm:ss", cultureInfo);
          OutCookies.Add("Argo-Sessionid=DELETE; expires=" + cookieStr + " GMT");
          SendPageResponse("admin.html");
        }
        else
        if (resource.StartsWith("/admin/"))
        {
          // Admin pages need a session id that exists, has not expired and belongs to an
          // administrator session.
          bool sessionIdValid = WebRequest.SessionId != "" && Sessions[WebRequest.SessionId] != null && Sessions[WebRequest.SessionId].Expires > DateTime.Now && Sessions[WebRequest.SessionId].IsAdmin;
          if (sessionIdValid)
          {
            Session = Sessions[WebRequest.SessionId];
            if (resource == "/admin/start")
            {
              // After a start or stop request, the admin home page is rendered again so its status
              // macros show the service state.
              StartService();
              SendPageResponse("admin/home.html");
            }
            else
           if (resource == "/admin/stop")
            {
              StopService();
              SendPageResponse("admin/home.html");
            }
            else
            {
              SendPageResponse(resource);
            }
          }
          else
          {
            SendPageResponse("adminfailed.html");
          }
        }
        else
        {
          SendError("Page you have requested was not found.", 400);
        }
      }
      else
      if (resource == "/authenticate")
      {
        string userName = WebRequest.PostData["userName"];
        string password = WebRequest.PostData["password"];
        // When "remember me" is ticked, a random token is stored against the user and sent as a
        // 30-day cookie. Later requests without a valid session can log in again with it.
        bool remember = WebRequest.PostData["rememberme"] == "on";
        if (Users.Authenticate(ServerSettings.ConnectionString, userName, password))
        {
          Session = Sessions.RegisterSession(userName, false, false);
          OutCookies.Add("Argo-Sessionid=" + Session.SessionId + "; expires=" + DateTime.UtcNow.AddMinutes(ServerOptions.WebSessionLength).ToString("ddd| dd MMM yyyy HH:mm:ss", cultureInfo) + " GMT");
          if (remember)
          {
            string token = Guid.NewGuid().ToString("N");
            LoginTokens.RegisterToken(ServerSettings.ConnectionString, token, userName, Session.UserRecord.RecNo);
            OutCookies.Add("Argo-Credentials=" + token + "; expires=" + DateTime.UtcNow.AddDays(30).ToString("ddd| dd MMM yyyy HH:mm:ss", cultureInfo) + " GMT");
          }
          // The login time and peer address are recorded under the "WEB" protocol tag.
          Users.UpdateLoginInfo(ServerSettings.ConnectionString, Session.UserRecord.RecNo, "WEB", Peer);
          ForceWriteToLog("User " + Session.UserName + " has been logged in.");
          StatsManager.IncrementWebSessions(ServerSettings.ConnectionString);
          SendPageResponse("auth/home.html");
        }
        else
        {
          StatsManager.IncrementAuthErrors(ServerSettings.ConnectionString);
          if (ServerOptions.ShowFailedPasswords)
          {
            WriteToLog("Invalid password used: " + password);
          }
          if (!ServerOptions.NoEventLog)
          {
            ServiceUtils.AddWarningToEventLog("Attempt of unathorized login. Protocol: Web, IP address: " + Peer, "GalraNexMailServerWeb");
          }
          if (RegisterWithLockout(false, ""))
          {
            SendPageResponse("lockedout.html");
          }
          else
          {
            SendPageResponse("authfailed.html");
          }
        }
      }
      else
      if (resource == "/logout")
      {
        // Logout deletes the remember-me token and the session, then expires both cookies, so the
        // next visit is not logged in again automatically.
        Session = Sessions[WebRequest.SessionId];
        if (Session != null)
        {
          string cookieValue = GetLoginTokenFromCookie();
          if (cookieValue is not null)
          {
            LoginTokens.DeleteToken(ServerSettings.ConnectionString, cookieValue);
          }
          Sessions.Remove(Session.SessionId);
        }
        string cookieStr = DateTime.MinValue.ToString("ddd| dd MMM yyyy HH:mm:ss", cultureInfo);
        OutCookies.Add("Argo-Sessionid=DELETE; expires=" + cookieStr + " GMT");
        OutCookies.Add("Argo-Credentials=DELETE; expires=" + cookieStr + " GMT");
        SendPageResponse("home.html");
      }
      else
      if (resource.StartsWith("/auth/"))
      {
        // A valid, unexpired session serves the request directly. Otherwise a remember-me token
        // creates a new session and issues a new session cookie. When neither works, the user gets
        // the failure page.
        bool sessionIdValid = WebRequest.SessionId != "" && Sessions[WebRequest.SessionId] != null && Sessions[WebRequest.SessionId].Expires > DateTime.Now;
        string cookieValue = GetLoginTokenFromCookie();
        if (sessionIdValid)
        {
          Session = Sessions[WebRequest.SessionId];
          SendPageResponse(resource);
        }
        else
        if (cookieValue != "")
        {
          // A null result means the token was not recognised.
          Session = Sessions.RegisterSession(cookieValue, true, false);
          if (Session != null)
          {
            OutCookies.Add("Argo-Sessionid=" + Session.SessionId + "; expires=" + DateTime.UtcNow.AddMinutes(ServerOptions.WebSessionLength).ToString("ddd| dd MMM yyyy HH:mm:ss", cultureInfo) + " GMT");
            StatsManager.IncrementWebSessions(ServerSettings.ConnectionString);
            Users.UpdateLoginInfo(ServerSettings.ConnectionString, Session.UserRecord.RecNo, "WEB", Peer);
            ForceWriteToLog("User " + Session.UserName + " has been logged in using cookie.");
            SendPageResponse(resource);
          }
          else
          {
            SendPageResponse("failed.html");
          }
        }
        else
        {
          SendPageResponse("failed.html");
        }
      }
      else
      if (resource == "/")
      {
        // The root page sends users with a known session to the mailbox home page. Otherwise it
        // tries the remember-me token the same way as /auth/, and falls back to the public home
        // page.
        bool sessionIdValid = WebRequest.SessionId != "" && Sessions[WebRequest.SessionId] != null;
        if (sessionIdValid)
        {
          Session = Sessions[WebRequest.SessionId];
          SendPageResponse("/auth/home.html");
        }
        else
        {
          string cookieValue = GetLoginTokenFromCookie();
          if (!string.IsNullOrEmpty(cookieValue))
          {
            Session = Sessions.RegisterSession(cookieValue, true, false);
            if (Session != null)
            {
              OutCookies.Add("Argo-Sessionid=" + Session.SessionId + "; expires=" + DateTime.UtcNow.AddMinutes(ServerOptions.WebSessionLength).ToString("ddd| dd MMM yyyy HH:mm:ss", cultureInfo) + " GMT");
              StatsManager.IncrementWebSessions(ServerSettings.ConnectionString);
              Users.UpdateLoginInfo(ServerSettings.ConnectionString, Session.UserRecord.RecNo, "WEB", Peer);
              ForceWriteToLog("User " + Session.UserName + " has been logged in using cookie.");
              SendPageResponse("auth/home.html");
            }
            else
            {
              SendPageResponse("home.html");
            }
          }
          else
          {
            SendPageResponse("home.html");
          }
        }
      }
      else // Root: respond with actually requested resource
      {
        // Every other path is served as a public file; SendPageResponse refuses auth and admin
        // files when there is no session.
        SendPageResponse(resource);
      }
    }
    /// <summary>
    /// Registers the connection and then loops receive, process, clear until the client stops
    /// asking for keep-alive. The finally block always closes the streams and socket and
    /// unregisters the connection.
    /// </summary>
    private void RunWebService()
    {
      try
      {
        ForceWriteToLog($"Received Web connection on {LocalPeer} ({LocalPort}) from {Peer} ({RemotePort})");

        Connections.Web.SafeAdd(this);
        ForceWriteToLog($"Number of current secure Web connections: {Connections.Web.Count}");
        WebRequest = new WebRequest(this, Sessions);
        do
        {
          // ReceiveData reads the next request into the same WebRequest object; Clear resets it
          // before the loop checks KeepAlive again.
          WebRequest.ReceiveData();
          ProcessRequest();
          WebRequest.Clear();
        } while (WebRequest.KeepAlive);

      }

      catch (Exception e)
      {
        try
        {
          // An error reply is attempted first, and a failure to send it is ignored. The exception
          // is then rethrown so RunService can log it and count a connection error.
          SendError(e.Message, 400);
        }
        catch { }
        throw;
      }
      finally
      {
        try
        {
          networkStream.Close();
        }
        catch { }
        // The TLS stream exists only on secure connections.
        if (IsSecure)
        {
          try
          {
            sslStream.Close();
          }
          catch { }
        }
        try
        {
          ASocket.Shutdown(SocketShutdown.Both);
        }
        catch { }
        try
        {
          ASocket.Close();
        }
        catch (Exception ex)
        {
          ForceWriteToLog("Error closing the socket: " + ex.Message);
        }
        ForceWriteToLog($"WEB Connection {Id:d6} on {LocalPeer} ({LocalPort}) with {Peer} ({RemotePort}) ended");
        // The Contains check keeps the removal from running for a connection that is not in the
        // list.
        if (Connections.Web.Contains(this))
        {
          Connections.Web.SafeRemove(this);
        }
        ForceWriteToLog($"Number of current Web connections: {Connections.Web.Count}");
      }
    }
    #endregion


    /// <summary>
    /// Entry point for the connection. Errors from the request loop are logged with their inner
    /// message when present and counted as connection errors; they do not propagate further.
    /// </summary>
    public override void RunService()
    {
      try
      {
        RunWebService();
      }
      catch (Exception e)
      {
        if (e.InnerException != null)
        {
          this.WriteToLog("Error: " + e.Message + " - " + e.InnerException.Message);
        }
        else
        {
          this.WriteToLog("Error: " + e.Message);
        }


        StatsManager.IncrementConnectionErrors(ServerSettings.ConnectionString);
      }
    }

  }
}
