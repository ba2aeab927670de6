/*
 * Exposes mail-server administration over .NET Remoting: user accounts, distribution lists, domain
 * groups, domain names and mailbags, all stored through the data layer under the configured
 * connection string. A client first calls Authenticate (domain-group admin) or
 * ServerWideAuthenticate (server admin) and gets a fresh GUID token, which is registered against
 * its address. Every later call passes that address and token. Unprefixed methods check them with
 * TokenIsValid and then act only inside the caller's own domain group, found from the address.
 * SA-prefixed methods check with SATokenIsValid and take the domain group as an argument, or work
 * across all groups. Records cross the boundary as interface types (the Rec classes) and are
 * copied field by field to and from the data-layer types (the Record classes).
 */
using System;
using System.Collections.Generic;
using System.Net;
using Galranex.MailServer.RAdminInterface;

using Galranex.MailServer.Interfaces;
using Galranex.MailServer.Settings;
using Galranex.MailServer.Data;
using Galranex.MailServer.Data.Records;


namespace Galranex.MailServer.RAdmin
{
  /// <summary>
  /// Remotable admin endpoint. Because it derives from MarshalByRefObject, clients call it through
  /// a proxy and each call runs on the server. Each instance reads its connection string and users
  /// path from its own settings field. Authorization failures are reported by throwing a plain
  /// Exception, with "Invalid validation token" for a bad token and "Access denied" for a request
  /// outside the caller's group.
  /// </summary>
  public class RAdminAccess : MarshalByRefObject, IRAdmin
  {
    /// <summary>
    /// Built once per instance. Every data call in this class takes ConnectionString from here, and
    /// the user and domain-group deletes and inserts also take UsersPath from here.
    /// </summary>
    private IServerSettings serverSettings = new XmlServerSettings(true);

    #region Helpers
    /// <summary>
    /// Liveness probe. It always returns true, so a client that gets an answer knows the remote
    /// object is reachable and that nothing else was checked.
    /// </summary>
    public bool StatusOk()
    {
      return true;
    }

    /// <summary>
    /// Issues a group-admin token. The password is checked first, then the GroupAdmin flag. Only
    /// when both pass is a new GUID string registered and returned. Every failure returns an empty
    /// string instead of throwing, so callers must test for empty rather than catch.
    /// </summary>
    public string Authenticate(string address, string password)
    {
      if (Users.Authenticate(this.serverSettings.ConnectionString, address, password))
      {
        if (HasDomainAdminRights(address))
        {
          // A new GUID per login means that two successive logins by the same address get
          // different tokens. What happens to the older token is up to RemotingTokensHandler.
          string newToken = Guid.NewGuid().ToString();
          RegisterToken(address, newToken);
          return newToken;
        }
        else
          return "";
      }
      else
        return "";
    }

    /// <summary>
    /// Same flow as Authenticate, but it requires the ServerAdmin flag instead of GroupAdmin. A
    /// user who has only GroupAdmin gets an empty string here even with the right password.
    /// </summary>
    public string ServerWideAuthenticate(string address, string password)
    {
      if (Users.Authenticate(this.serverSettings.ConnectionString, address, password))
      {
        if (HasServerAdminRights(address))
        {
          string newToken = Guid.NewGuid().ToString();
          RegisterToken(address, newToken);
          return newToken;
        }
        else
          return "";
      }
      else
        return "";
    }

    /// <summary>
    /// Splits the address into user name and domain group through the data layer, loads that user's
    /// record, and reports its GroupAdmin flag. This runs on every token check, so clearing the
    /// flag in storage takes effect on the next call without reissuing tokens.
    /// </summary>
    private bool HasDomainAdminRights(string address)
    {
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      UserRecord userRecord = Galranex.MailServer.Data.Users.GetUserRecord(this.serverSettings.ConnectionString, userName, domainGroup);
      return userRecord.GroupAdmin;
    }

    /// <summary>
    /// Mirror of HasDomainAdminRights that reads ServerAdmin instead. It is used both for SA token
    /// checks and inside the group-admin insert and update paths to decide whether ServerAdmin may
    /// be granted.
    /// </summary>
    private bool HasServerAdminRights(string address)
    {
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      UserRecord userRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, userName, domainGroup);
      return userRecord.ServerAdmin;
    }

    /// <summary>
    /// Stores the address/token pair in the database behind the connection string, so tokens are
    /// not held in this object's memory.
    /// </summary>
    private void RegisterToken(string address, string token)
    {
      RemotingTokensHandler.RegisterToken(address, token, this.serverSettings.ConnectionString);
    }
    /// <summary>
    /// A token passes only if RemotingTokensHandler accepts it for this address and the address
    /// still has GroupAdmin. The &amp;&amp; short-circuits, so the user record is read only for a
    /// token that is already accepted.
    /// </summary>
    private bool TokenIsValid(string address, string token)
    {
      return (RemotingTokensHandler.TokenIsValid(address, token, serverSettings.ConnectionString) && HasDomainAdminRights(address));
    }

    /// <summary>
    /// Same two-part test as TokenIsValid, but it demands ServerAdmin. A token issued by
    /// Authenticate therefore also works for SA methods if the same user holds ServerAdmin, because
    /// the check is on the user, not on how the token was obtained.
    /// </summary>
    private bool SATokenIsValid(string address, string token)
    {
      return (RemotingTokensHandler.TokenIsValid(address, token, serverSettings.ConnectionString) && HasServerAdminRights(address));
    }

    /// <summary>
    /// Resolves an address into its user name and domain group by writing through the ref
    /// parameters. Callers seed both with empty strings, which stay as they are only if the data
    /// layer leaves them unset.
    /// </summary>
    private void GetUserNameAndDomainGroup(string address, ref string userName, ref string domainGroup)
    {
      // The record number is required by the data-layer call but is not passed back to callers of
      // this helper.
      int recNo = -1;
      Users.GetUserNameDomainGroupAndRecNo(this.serverSettings.ConnectionString, address, ref userName, ref domainGroup, ref recNo);
    }

    /// <summary>
    /// Domain-group comparison used for every scoping check. Null on either side fails, and the
    /// match is ordinal but ignores case. Example: "Sales" vs "SALES" is true; "Sales" vs null is
    /// false, so a record with no group is treated as foreign.
    /// </summary>
    private bool SameGroup(string a, string b)
    {
      return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
    #endregion

    #region User Methods

    /// <summary>
    /// Copies every field of the data-layer user record into the remotable UserRec, including the
    /// password fields and the ServerAdmin/GroupAdmin flags. Whenever a field is added to either
    /// type, it has to be added here and in UserRecToUserRec, or it will be silently dropped in one
    /// direction.
    /// </summary>
    private UserRec UserRecordToUserRec(UserRecord userRecord)
    {
      UserRec userRec = new UserRec();
      userRec.RecNo = userRecord.RecNo;
      userRec.UserName = userRecord.UserName;
      userRec.RealName = userRecord.RealName;
      userRec.DomainGroup = userRecord.DomainGroup;
      userRec.AliasOf = userRecord.AliasOf;
      // Password and ConfirmPassword travel to the client as stored, so whatever form the data
      // layer keeps them in is what admins receive.
      userRec.Password = userRecord.Password;
      userRec.ConfirmPassword = userRecord.ConfirmPassword;
      userRec.Disabled = userRecord.Disabled;
      userRec.MailboxSize = userRecord.MailboxSize;
      userRec.MailboxUsage = userRecord.MailboxUsage;
      userRec.ForwardAddress = userRecord.ForwardAddress;
      userRec.KeepCopies = userRecord.KeepCopies;
      userRec.RemoveAttachments = userRecord.RemoveAttachments;
      userRec.SameAsLogin = userRecord.SameAsLogin;
      userRec.ReturnAddress = userRecord.ReturnAddress;
      userRec.SentItemsFolder = userRecord.SentItemsFolder;

      userRec.DummyAccount = userRecord.DummyAccount;
      userRec.NoPop3 = userRecord.NoPop3;
      userRec.NoWeb = userRecord.NoWeb;
      userRec.NoImap = userRecord.NoImap;
      userRec.NoSmtp = userRecord.NoSmtp;
      userRec.NoRss = userRecord.NoRss;
      userRec.LastLoginDateTime = userRecord.LastLoginDateTime;
      userRec.LastLoginProtocol = userRecord.LastLoginProtocol;
      userRec.LastLoginIPAddress = userRecord.LastLoginIPAddress;
      userRec.AutoresponderEnabled = userRecord.AutoresponderEnabled;
      userRec.AutoresponderSubject = userRecord.AutoresponderSubject;
      userRec.AutoresponderBody = userRecord.AutoresponderBody;
      userRec.AutoresponderEncoding = userRecord.AutoresponderEncoding;
      userRec.AutoresponderCharset = userRecord.AutoresponderCharset;
      userRec.AutoResponderHours = userRecord.AutoResponderHours;

      userRec.WhiteList = userRecord.WhiteList;
      userRec.ProviderUserKey = userRecord.ProviderUserKey;
      userRec.LastActivityDate = userRecord.LastActivityDate;
      userRec.LastPasswordChangedDate = userRecord.LastPasswordChangedDate;
      userRec.CreationDate = userRecord.CreationDate;
      userRec.AlternateEmail = userRecord.AlternateEmail;
      userRec.PageSize = userRecord.PageSize;
      userRec.DefaultContentType = userRecord.DefaultContentType;
      userRec.DefaultCharset = userRecord.DefaultCharset;
      userRec.DefaultEncoding = userRecord.DefaultEncoding;
      userRec.UseIFrame = userRecord.UseIFrame;
      userRec.UseTrashFolder = userRecord.UseTrashFolder;
      userRec.DisplayMsgCount = userRecord.DisplayMsgCount;

      userRec.TextFiltersDisabled = userRecord.TextFiltersDisabled;
      userRec.TextFilters = userRecord.TextFilters;
      userRec.TextFiltersCaseSensitive = userRecord.TextFiltersCaseSensitive;
      userRec.TextFiltersScanBodies = userRecord.TextFiltersScanBodies;
      userRec.AttFiltersDisabled = userRecord.AttFiltersDisabled;
      userRec.AttFilters = userRecord.AttFilters;

      userRec.UseJunkFolder = userRecord.UseJunkFolder;
      userRec.JunkFolderName = userRecord.JunkFolderName;

      // The two privilege flags are read back by HasServerAdminRights and HasDomainAdminRights, so
      // values written through the reverse copy change who can authenticate.
      userRec.ServerAdmin = userRecord.ServerAdmin;
      userRec.GroupAdmin = userRecord.GroupAdmin;

      userRec.NoGreylisting = userRecord.NoGreylisting;
      userRec.NoGlobalFiltering = userRecord.NoGlobalFiltering;
      userRec.InboxFolderName = userRecord.InboxFolderName;
      userRec.MaxRcptTo = userRecord.MaxRcptTo;
      userRec.ActualRcptTo = userRecord.ActualRcptTo;

      userRec.GlobalTextFilters = userRecord.GlobalTextFilters;
      userRec.GlobalAttachmentFilters = userRecord.GlobalAttachmentFilters;

      userRec.ClamAntivirus = userRecord.ClamAntivirus;
      userRec.Spf = userRecord.Spf;
      userRec.Greylisting = userRecord.Greylisting;
      userRec.ReversePtr = userRecord.ReversePtr;
      userRec.Dnsbl = userRecord.Dnsbl;
      userRec.AddressVerification = userRecord.AddressVerification;
      userRec.GeoIp = userRecord.GeoIp;

      return userRec;
    }

    /// <summary>
    /// Reverse of UserRecordToUserRec, with the same field set. It builds a brand-new UserRecord,
    /// so any field the client leaves at its default is written as that default on update.
    /// </summary>
    private UserRecord UserRecToUserRecord(UserRec userRec)
    {
      UserRecord userRecord = new UserRecord();
      userRecord.RecNo = userRec.RecNo;
      userRecord.UserName = userRec.UserName;
      userRecord.RealName = userRec.RealName;
      userRecord.DomainGroup = userRec.DomainGroup;
      userRecord.AliasOf = userRec.AliasOf;
      userRecord.Password = userRec.Password;
      userRecord.ConfirmPassword = userRec.ConfirmPassword;
      userRecord.Disabled = userRec.Disabled;
      userRecord.MailboxSize = userRec.MailboxSize;
      userRecord.MailboxUsage = userRec.MailboxUsage;
      userRecord.ForwardAddress = userRec.ForwardAddress;
      userRecord.KeepCopies = userRec.KeepCopies;
      userRecord.RemoveAttachments = userRec.RemoveAttachments;
      userRecord.SameAsLogin = userRec.SameAsLogin;
      userRecord.ReturnAddress = userRec.ReturnAddress;
      userRecord.SentItemsFolder = userRec.SentItemsFolder;

      userRecord.DummyAccount = userRec.DummyAccount;
      userRecord.NoPop3 = userRec.NoPop3;
      userRecord.NoWeb = userRec.NoWeb;
      userRecord.NoImap = userRec.NoImap;
      userRecord.NoSmtp = userRec.NoSmtp;
      userRecord.NoRss = userRec.NoRss;
      userRecord.LastLoginDateTime = userRec.LastLoginDateTime;
      userRecord.LastLoginProtocol = userRec.LastLoginProtocol;
      userRecord.LastLoginIPAddress = userRec.LastLoginIPAddress;
      userRecord.AutoresponderEnabled = userRec.AutoresponderEnabled;
      userRecord.AutoresponderSubject = userRec.AutoresponderSubject;
      userRecord.AutoresponderBody = userRec.AutoresponderBody;
      userRecord.AutoresponderEncoding = userRec.AutoresponderEncoding;
      userRecord.AutoresponderCharset = userRec.AutoresponderCharset;
      userRecord.AutoResponderHours = userRec.AutoResponderHours;

      userRecord.WhiteList = userRec.WhiteList;
      userRecord.ProviderUserKey = userRec.ProviderUserKey;
      userRecord.LastActivityDate = userRec.LastActivityDate;
      userRecord.LastPasswordChangedDate = userRec.LastPasswordChangedDate;
      userRecord.CreationDate = userRec.CreationDate;
      userRecord.AlternateEmail = userRec.AlternateEmail;
      userRecord.PageSize = userRec.PageSize;
      userRecord.DefaultContentType = userRec.DefaultContentType;
      userRecord.DefaultCharset = userRec.DefaultCharset;
      userRecord.DefaultEncoding = userRec.DefaultEncoding;
      userRecord.UseIFrame = userRec.UseIFrame;
      userRecord.UseTrashFolder = userRec.UseTrashFolder;
      userRecord.DisplayMsgCount = userRec.DisplayMsgCount;

      userRecord.TextFiltersDisabled = userRec.TextFiltersDisabled;
      userRecord.TextFilters = userRec.TextFilters;
      userRecord.TextFiltersCaseSensitive = userRec.TextFiltersCaseSensitive;
      userRecord.TextFiltersScanBodies = userRec.TextFiltersScanBodies;
      userRecord.AttFiltersDisabled = userRec.AttFiltersDisabled;
      userRecord.AttFilters = userRec.AttFilters;

      userRecord.UseJunkFolder = userRec.UseJunkFolder;
      userRecord.JunkFolderName = userRec.JunkFolderName;

      // Because the client's flags are copied verbatim, the update and insert methods check
      // ServerAdmin against the caller's rights before this copy is saved.
      userRecord.ServerAdmin = userRec.ServerAdmin;
      userRecord.GroupAdmin = userRec.GroupAdmin;

      userRecord.NoGreylisting = userRec.NoGreylisting;
      userRecord.NoGlobalFiltering = userRec.NoGlobalFiltering;
      userRecord.InboxFolderName = userRec.InboxFolderName;
      userRecord.MaxRcptTo = userRec.MaxRcptTo;
      userRecord.ActualRcptTo = userRec.ActualRcptTo;

      userRecord.GlobalTextFilters = userRec.GlobalTextFilters;
      userRecord.GlobalAttachmentFilters = userRec.GlobalAttachmentFilters;

      userRecord.ClamAntivirus = userRec.ClamAntivirus;
      userRecord.Spf = userRec.Spf;
      userRecord.Greylisting = userRec.Greylisting;
      userRecord.ReversePtr = userRec.ReversePtr;
      userRecord.Dnsbl = userRec.Dnsbl;
      userRecord.AddressVerification = userRec.AddressVerification;
      userRecord.GeoIp = userRec.GeoIp;

      return userRecord;
    }



    /// <summary>
    /// Lets a server admin test another user's password in any domain group, using the
    /// three-argument Authenticate overload. No token is issued, and the result is just the boolean
    /// from the data layer.
    /// </summary>
    public bool SAAuthenticateUser(string address, string token, string userName, string domainGroup, string password)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      return Users.Authenticate(this.serverSettings.ConnectionString, userName, domainGroup, password);

    }

    /// <summary>
    /// Returns the caller's own domain group. Unlike the address split in
    /// GetUserNameAndDomainGroup, it runs only after a valid group-admin token.
    /// </summary>
    public string GetDomainGroup(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      return domainGroup;
    }

    /// <summary>
    /// Lists the user names in the caller's domain group. The group always comes from the caller's
    /// address, never from an argument, so a group admin cannot list another group.
    /// </summary>
    public List<string> GetUserListForDomainGroup(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      return Galranex.MailServer.Data.Users.GetUserNamesForDomainGroup(this.serverSettings.ConnectionString, domainGroup);
    }

    /// <summary>
    /// Same scoping as GetUserListForDomainGroup. Which users count as principal is decided by
    /// Users.GetPrincipalUsers.
    /// </summary>
    public List<string> GetPrincipalUsersForDomainGroup(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      return Galranex.MailServer.Data.Users.GetPrincipalUsers(this.serverSettings.ConnectionString, domainGroup);
    }

    /// <summary>
    /// Returns the server-wide default user settings as a DefaultUserRec. The defaults are read
    /// without any group argument, so every group admin sees the same values.
    /// </summary>
    public DefaultUserRec GetDefaultUserRec(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);

      Galranex.MailServer.Data.DefaultUserRecord defaultUserRecord = Galranex.MailServer.Data.Users.GetDefaultUserRecord(this.serverSettings.ConnectionString);

      // Only the listed subset of defaults is exposed. Fields of DefaultUserRecord not copied here
      // stay at DefaultUserRec's own initial values on the client.
      DefaultUserRec defaultUserRec = new DefaultUserRec();
      defaultUserRec.SameAsLogin = defaultUserRecord.SameAsLogin;
      defaultUserRec.MailboxSize = defaultUserRecord.MailboxSize;
      defaultUserRec.NoPop3 = defaultUserRecord.NoPop3;
      defaultUserRec.NoWeb = defaultUserRecord.NoWeb;
      defaultUserRec.NoImap = defaultUserRecord.NoImap;
      defaultUserRec.NoSmtp = defaultUserRecord.NoSmtp;
      defaultUserRec.NoRss = defaultUserRecord.NoRss;
      defaultUserRec.AutoresponderEnabled = defaultUserRecord.AutoresponderEnabled;
      defaultUserRec.AutoresponderSubject = defaultUserRecord.AutoresponderSubject;
      defaultUserRec.AutoresponderBody = defaultUserRecord.AutoresponderBody;
      defaultUserRec.AutoresponderEncoding = defaultUserRecord.AutoresponderEncoding;
      defaultUserRec.AutoresponderCharset = defaultUserRecord.AutoresponderCharset;
      defaultUserRec.AutoresponderHours = defaultUserRecord.AutoresponderHours;
      defaultUserRec.PageSize = defaultUserRecord.PageSize;
      defaultUserRec.DefaultContentType = defaultUserRecord.DefaultContentType;
      defaultUserRec.DefaultCharset = defaultUserRecord.DefaultCharset;
      defaultUserRec.DefaultEncoding = defaultUserRecord.DefaultEncoding;
      defaultUserRec.UseIFrame = defaultUserRecord.UseIFrame;
      defaultUserRec.UseTrashFolder = defaultUserRecord.UseTrashFolder;
      defaultUserRec.DisplayMsgCount = defaultUserRecord.DisplayMsgCount;
      defaultUserRec.NoGreylisting = defaultUserRecord.NoGreylisting;
      defaultUserRec.InboxFolderName = defaultUserRecord.InboxFolderName;
      defaultUserRec.MaxRcptTo = defaultUserRecord.MaxRcptTo;

      return defaultUserRec;
    }

    /// <summary>
    /// Loads full user records for the caller's group. It costs one query for the name list plus
    /// one per user.
    /// </summary>
    public List<UserRec> GetUserRecListForDomainGroup(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);

      List<UserRec> userRecs = new List<UserRec>();
      List<string> userNames = Galranex.MailServer.Data.Users.GetUserNamesForDomainGroup(this.serverSettings.ConnectionString, domainGroup);
      foreach (string name in userNames)
      {
        UserRecord userRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, name, domainGroup);
        // A name whose record cannot be loaded is skipped, so the result can be shorter than the
        // name list, for example 5 names with 1 missing gives 4 records.
        if (userRecord != null)
        {
          UserRec userRec = UserRecordToUserRec(userRecord);
          userRecs.Add(userRec);
        }
      }
      return userRecs;
    }

    /// <summary>
    /// Walks every domain group and then every user in it, converting each loaded record. The work
    /// grows with the total number of users on the server. Records that come back null are skipped,
    /// as in the group-scoped version.
    /// </summary>
    public List<UserRec> SAGetUserRecList(string address, string token)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      List<UserRec> userRecs = new List<UserRec>();
      List<string> domainGroups = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroups(this.serverSettings.ConnectionString);
      foreach (string domainGroup in domainGroups)
      {
        List<string> userNames = Users.GetUserNamesForDomainGroup(this.serverSettings.ConnectionString, domainGroup);
        foreach (string name in userNames)
        {
          UserRecord userRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, name, domainGroup);
          if (userRecord != null)
          {
            UserRec userRec = UserRecordToUserRec(userRecord);
            userRecs.Add(userRec);
          }
        }
      }
      return userRecs;
    }

    /// <summary>
    /// Server-admin variant of GetUserRecListForDomainGroup that takes the group as an argument
    /// instead of reading it from the caller's address.
    /// </summary>
    public List<UserRec> SAGetUserRecListForDomainGroup(string address, string token, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      List<UserRec> userRecs = new List<UserRec>();
      List<string> userNames = Users.GetUserNamesForDomainGroup(this.serverSettings.ConnectionString, domainGroup);
      foreach (string name in userNames)
      {
        UserRecord userRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, name, domainGroup);
        if (userRecord != null)
        {
          UserRec userRec = UserRecordToUserRec(userRecord);
          userRecs.Add(userRec);
        }
      }
      return userRecs;
    }

    /// <summary>
    /// Fetches a user by record number, but only inside the caller's group. A missing record and a
    /// record in another group both return null, so the client cannot tell whether that record
    /// number exists elsewhere.
    /// </summary>
    public UserRec GetUserRec(string address, string token, int recNo)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);

      // Lookup by record number is global, which is why the SameGroup test on the next line is
      // what confines the result to the caller's group.
      UserRecord userRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, recNo);
      if (userRecord == null || !SameGroup(userRecord.DomainGroup, domainGroup))
        return null;

      UserRec userRec = UserRecordToUserRec(userRecord);
      return userRec;
    }

    /// <summary>
    /// Fetches a user by name within the caller's group. The caller's own name is read into
    /// adminName so that it does not collide with the userName parameter being looked up.
    /// </summary>
    public UserRec GetUserRec(string address, string token, string userName)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string adminName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref adminName, ref domainGroup);

      // The caller's domainGroup is passed as the lookup scope, so a name that exists only in
      // another group returns null.
      UserRecord userRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, userName, domainGroup);
      if (userRecord == null)
        return null;
      else
        return UserRecordToUserRec(userRecord);
    }

    /// <summary>
    /// Fetches any user by name and domain group, with no group restriction beyond the server-admin
    /// token. Returns null when not found.
    /// </summary>
    public UserRec SAGetUserRec(string address, string token, string userName, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      UserRecord userRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, userName, domainGroup);
      if (userRecord == null)
        return null;
      else
        return UserRecordToUserRec(userRecord);
    }

    /// <summary>
    /// Returns the user's record number, or -1 when SAGetUserRec returns null. The token is checked
    /// inside SAGetUserRec, so a bad token throws here instead of returning -1.
    /// </summary>
    public int SAGetUserRecNo(string address, string token, string userName, string domainGroup)
    {
      UserRec userRec = this.SAGetUserRec(address, token, userName, domainGroup);
      if (userRec == null)
        return -1;
      else
        return userRec.RecNo;
    }

    /// <summary>
    /// Fetches any user by record number with only the server-admin check. Returns null when no
    /// record has that number.
    /// </summary>
    public UserRec SAGetUserRec(string address, string token, int recNo)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      UserRecord userRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, recNo);
      if (userRecord == null)
        return null;

      return UserRecordToUserRec(userRecord);
    }

    /// <summary>
    /// Saves a user on behalf of a group admin. The record is written only after the stored copy is
    /// found and all scoping and privilege tests pass, and the write goes through Users.UpdateUser
    /// with SQL Server options built from the same connection string.
    /// </summary>
    public void UpdateUserRec(string address, string token, UserRec userRec)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      // The stored record is read by the client's RecNo rather than trusted from the incoming
      // object, so the group test applies to the row that will actually be overwritten.
      UserRecord existingRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, userRec.RecNo);
      // Denied when the row is missing, when it is in another group, when the edited copy names
      // another group (which would move the user), or when ServerAdmin is being switched on by a
      // caller without ServerAdmin. Example: a group admin saving a user whose stored ServerAdmin
      // is already true, with true again, passes the last test.
      if (existingRecord == null || !SameGroup(existingRecord.DomainGroup, domainGroup) || !SameGroup(userRec.DomainGroup, domainGroup) || (userRec.ServerAdmin && !existingRecord.ServerAdmin && !HasServerAdminRights(address)))
        throw new Exception("Access denied");

      UserRecord userRecord = UserRecToUserRecord(userRec);
      Users.UpdateUser(this.serverSettings.ConnectionString, userRecord, new SqlServerOptions(this.serverSettings.ConnectionString));
    }

    /// <summary>
    /// Server-admin update. The token is the only check, so RecNo, DomainGroup and both admin flags
    /// are written as the client sent them.
    /// </summary>
    public void SAUpdateUserRec(string address, string token, UserRec userRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      UserRecord userRecord = UserRecToUserRecord(userRec);
      Users.UpdateUser(this.serverSettings.ConnectionString, userRecord, new SqlServerOptions(this.serverSettings.ConnectionString));
    }

    /// <summary>
    /// Deletes a user in the caller's group by record number. It reads the row first so that a
    /// record number from another group is refused with "Access denied" instead of being deleted.
    /// </summary>
    public void DeleteUserRec(string address, string token, int recNo)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      UserRecord existingRecord = Users.GetUserRecord(this.serverSettings.ConnectionString, recNo);
      if (existingRecord == null || !SameGroup(existingRecord.DomainGroup, domainGroup))
        throw new Exception("Access denied");

      // The users path is passed along with the connection string, so the deletion involves the
      // configured users directory as well as the database.
      Users.DeleteUser(this.serverSettings.ConnectionString, this.serverSettings.UsersPath, recNo);
    }

    /// <summary>
    /// Server-admin delete by record number with no group test. The users path is passed on as in
    /// DeleteUserRec.
    /// </summary>
    public void SADeleteUserRec(string address, string token, int recNo)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      Users.DeleteUser(this.serverSettings.ConnectionString, this.serverSettings.UsersPath, recNo);
    }

    /// <summary>
    /// Creates a user for a group admin. The new record must name the caller's own group, and it
    /// may carry ServerAdmin only if the caller has ServerAdmin. Name clashes are left to
    /// Users.InsertUser.
    /// </summary>
    public void InsertUserRec(string address, string token, UserRec userRec)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      if (!SameGroup(userRec.DomainGroup, domainGroup) || (userRec.ServerAdmin && !HasServerAdminRights(address)))
        throw new Exception("Access denied");

      UserRecord userRecord = UserRecToUserRecord(userRec);
      Users.InsertUser(this.serverSettings.ConnectionString, this.serverSettings.UsersPath, userRecord, new SqlServerOptions(serverSettings.ConnectionString));

    }

    /// <summary>
    /// Creates a user anywhere on the server. It refuses a name already used by an account or a
    /// distribution list in the same domain group, and each clash gives its own message.
    /// </summary>
    public void SAInsertUserRec(string address, string token, UserRec userRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      // -1 from the lookup means no account with this name and group. Any other value is an
      // existing record number.
      int recNo = Users.GetUserRecNo(this.serverSettings.ConnectionString, userRec.UserName, userRec.DomainGroup);
      if (recNo != -1)
        throw new Exception("Account with this name already exists");
      // Reuses recNo for the distribution-list lookup. User names and list names are checked
      // together because both are looked up by name within a domain group.
      recNo = DistribLists.GetDistribListRecNo(this.serverSettings.ConnectionString, userRec.UserName, userRec.DomainGroup);
      if (recNo != -1)
        throw new Exception("Distribution list with this name already exists");


      UserRecord userRecord = UserRecToUserRecord(userRec);
      Users.InsertUser(this.serverSettings.ConnectionString, this.serverSettings.UsersPath, userRecord, new SqlServerOptions(serverSettings.ConnectionString));
    }
    #endregion

    #region DistribLists

    /// <summary>
    /// Copies a remotable distribution list into the data-layer type. All six fields, including
    /// RecNo and DomainGroup, come from the client, which is why the group-admin callers check
    /// DomainGroup first.
    /// </summary>
    private DistribListRecord DistribListRecToDistribListRecord(DistribListRec distribListRec)
    {
      DistribListRecord distribListRecord = new DistribListRecord();
      distribListRecord.RecNo = distribListRec.RecNo;
      distribListRecord.ListName = distribListRec.ListName;
      distribListRecord.DomainGroup = distribListRec.DomainGroup;
      distribListRecord.TrustedOnly = distribListRec.TrustedOnly;
      distribListRecord.MembersOnly = distribListRec.MembersOnly;
      distribListRecord.Members = distribListRec.Members;

      return distribListRecord;
    }

    /// <summary>
    /// Reverse copy for returning lists to clients. It dereferences the record with no null test,
    /// so callers pass it a loaded record.
    /// </summary>
    private DistribListRec DistribListRecordToDistribListRec(DistribListRecord distribListRecord)
    {
      DistribListRec distribListRec = new DistribListRec();
      distribListRec.RecNo = distribListRecord.RecNo;
      distribListRec.ListName = distribListRecord.ListName;
      distribListRec.DomainGroup = distribListRecord.DomainGroup;
      distribListRec.TrustedOnly = distribListRecord.TrustedOnly;
      distribListRec.MembersOnly = distribListRecord.MembersOnly;
      distribListRec.Members = distribListRecord.Members;
      return distribListRec;
    }

    /// <summary>
    /// Gathers every distribution list on the server, group by group: first the list names for a
    /// group, then each list's record by name. Lists whose record lookup returns null are left out.
    /// </summary>
    public List<DistribListRec> SAGetDistribLists(string address, string token)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      List<DistribListRec> distribListRecs = new List<DistribListRec>();
      List<string> domainGroups = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroups(this.serverSettings.ConnectionString);
      foreach (string domainGroup in domainGroups)
      {
        List<string> distribLists = DistribLists.GetDistribListsForDomainGroup(this.serverSettings.ConnectionString, domainGroup);
        foreach (string distribList in distribLists)
        {
          DistribListRecord distribListRecord = DistribLists.GetDistribListRecord(this.serverSettings.ConnectionString, distribList, domainGroup);
          if (distribListRecord != null)
          {
            DistribListRec distribListRec = DistribListRecordToDistribListRec(distribListRecord);
            distribListRecs.Add(distribListRec);
          }
        }
      }
      return distribListRecs;
    }

    /// <summary>
    /// Returns full records for every distribution list in the caller's own group. The group is
    /// taken from the caller's address, as in the user list methods.
    /// </summary>
    public List<DistribListRec> GetDistribListsForDomainGroup(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);

      List<string> distribLists = DistribLists.GetDistribListsForDomainGroup(this.serverSettings.ConnectionString, domainGroup);
      List<DistribListRec> distribListRecs = new List<DistribListRec>();
      foreach (string distribList in distribLists)
      {
        DistribListRecord distribListRecord = DistribLists.GetDistribListRecord(this.serverSettings.ConnectionString, distribList, domainGroup);
        if (distribListRecord != null)
        {
          DistribListRec distribListRec = DistribListRecordToDistribListRec(distribListRecord);
          distribListRecs.Add(distribListRec);
        }
      }
      return distribListRecs;
    }

    /// <summary>
    /// Server-admin variant of GetDistribListsForDomainGroup with the group given by the caller.
    /// </summary>
    public List<DistribListRec> SAGetDistribListsForDomainGroup(string address, string token, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      List<string> distribLists = DistribLists.GetDistribListsForDomainGroup(this.serverSettings.ConnectionString, domainGroup);
      List<DistribListRec> distribListRecs = new List<DistribListRec>();
      foreach (string distribList in distribLists)
      {
        DistribListRecord distribListRecord = DistribLists.GetDistribListRecord(this.serverSettings.ConnectionString, distribList, domainGroup);
        if (distribListRecord != null)
        {
          DistribListRec distribListRec = DistribListRecordToDistribListRec(distribListRecord);
          distribListRecs.Add(distribListRec);
        }
      }
      return distribListRecs;
    }

    /// <summary>
    /// Fetches a list by record number within the caller's group. A list found in another group
    /// throws "Access denied" rather than returning it.
    /// </summary>
    public DistribListRec GetDistribListRec(string address, string token, int recNo)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);

      DistribListRecord distribListRecord = DistribLists.GetDistribListRecordByRecNo(this.serverSettings.ConnectionString, recNo);
      // The null test only guards the group comparison. The record, null or not, is still handed
      // to the converter below.
      if (distribListRecord != null && !SameGroup(distribListRecord.DomainGroup, domainGroup))
        throw new Exception("Access denied");

      return DistribListRecordToDistribListRec(distribListRecord);
    }

    /// <summary>
    /// Server-admin fetch by record number, converted without a group check.
    /// </summary>
    public DistribListRec SAGetDistribListRec(string address, string token, int recNo)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      
      DistribListRecord distribListRecord = DistribLists.GetDistribListRecordByRecNo(this.serverSettings.ConnectionString, recNo);

      return DistribListRecordToDistribListRec(distribListRecord);
    }


    /// <summary>
    /// Fetches a list by name, using the caller's group as the lookup scope, so a list of the same
    /// name in another group is never returned.
    /// </summary>
    public DistribListRec GetDistribListRec(string address, string token, string listName)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);

      DistribListRecord distribListRecord = DistribLists.GetDistribListRecord(this.serverSettings.ConnectionString, listName, domainGroup);

      return DistribListRecordToDistribListRec(distribListRecord);
    }

    /// <summary>
    /// Server-admin fetch by list name and an explicit domain group.
    /// </summary>
    public DistribListRec SAGetDistribListRec(string address, string token, string listName, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      DistribListRecord distribListRecord = DistribLists.GetDistribListRecord(this.serverSettings.ConnectionString, listName, domainGroup);

      return DistribListRecordToDistribListRec(distribListRecord);
    }

    /// <summary>
    /// Returns the record number the data layer reports for the name and group. In the insert paths
    /// -1 from this lookup means the list does not exist.
    /// </summary>
    public int SAGetDistribListRecNo(string address, string token, string listName, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      return DistribLists.GetDistribListRecNo(this.serverSettings.ConnectionString, listName, domainGroup);
    }

    /// <summary>
    /// Deletes a list in the caller's group. Only RecNo of the passed object is used. The stored
    /// row is read to confirm its group, so the client's own DomainGroup field is not relied on
    /// here.
    /// </summary>
    public void DeleteDistribList(string address, string token, DistribListRec distribListRec)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      DistribListRecord existingRecord = DistribLists.GetDistribListRecordByRecNo(this.serverSettings.ConnectionString, distribListRec.RecNo);
      if (existingRecord == null || !SameGroup(existingRecord.DomainGroup, domainGroup))
        throw new Exception("Access denied");

      // The delete uses the client's RecNo, the same number that was checked above.
      DistribLists.DeleteDistribList(this.serverSettings.ConnectionString, distribListRec.RecNo);
    }

    /// <summary>
    /// Server-admin delete by the passed record's RecNo, with no group test.
    /// </summary>
    public void SADeleteDistribList(string address, string token, DistribListRec distribListRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      DistribLists.DeleteDistribList(this.serverSettings.ConnectionString, distribListRec.RecNo);
    }

    /// <summary>
    /// Creates a list for a group admin. It is refused unless the new list names the caller's
    /// group. Name clashes are left to DistribLists.InsertDistribList.
    /// </summary>
    public void InsertDistribList(string address, string token, DistribListRec distribListRec)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      if (!SameGroup(distribListRec.DomainGroup, domainGroup))
        throw new Exception("Access denied");

      DistribListRecord distribListRecord = DistribListRecToDistribListRecord(distribListRec);
      DistribLists.InsertDistribList(this.serverSettings.ConnectionString, distribListRecord);
    }

    /// <summary>
    /// Server-admin list creation. The list name is checked against both account names and list
    /// names in the target group before inserting, as SAInsertUserRec does for users.
    /// </summary>
    public void SAInsertDistribList(string address, string token, DistribListRec distribListRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      // The list name is looked up as a user name, so an account called, say, "team" in the group
      // blocks a list called "team".
      int recNo = Users.GetUserRecNo(this.serverSettings.ConnectionString, distribListRec.ListName, distribListRec.DomainGroup);
      if (recNo != -1)
        throw new Exception("Account with this name already exists");
      recNo = DistribLists.GetDistribListRecNo(this.serverSettings.ConnectionString, distribListRec.ListName, distribListRec.DomainGroup);
      if (recNo != -1)
        throw new Exception("Distribution list with this name already exists");

      DistribListRecord distribListRecord = DistribListRecToDistribListRecord(distribListRec);
      DistribLists.InsertDistribList(this.serverSettings.ConnectionString, distribListRecord);
    }

    /// <summary>
    /// Updates a list for a group admin. As with UpdateUserRec, the stored row must be in the
    /// caller's group and the edited copy must keep that group, so a list cannot be moved out.
    /// </summary>
    public void UpdateDistribList(string address, string token, DistribListRec distribListRec)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      DistribListRecord existingRecord = DistribLists.GetDistribListRecordByRecNo(this.serverSettings.ConnectionString, distribListRec.RecNo);
      if (existingRecord == null || !SameGroup(existingRecord.DomainGroup, domainGroup) || !SameGroup(distribListRec.DomainGroup, domainGroup))
        throw new Exception("Access denied");

      DistribListRecord distribListRecord = DistribListRecToDistribListRecord(distribListRec);
      DistribLists.UpdateDistribList(this.serverSettings.ConnectionString, distribListRecord);

    }

    /// <summary>
    /// Server-admin list update. The client's record is converted and written with no group test.
    /// </summary>
    public void SAUpdateDistribListRec(string address, string token, DistribListRec distribListRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      DistribListRecord distribListRecord = DistribListRecToDistribListRecord(distribListRec);
      DistribLists.UpdateDistribList(this.serverSettings.ConnectionString, distribListRecord);

    }
    #endregion

    #region DomainGroups

    /// <summary>
    /// Builds the data-layer domain group by first loading the stored row for the same RecNo and
    /// then overwriting only the fields DomainGroupRec carries. Fields DomainGroupRec lacks, such
    /// as Quota, MaxUsers and MaxDistribLists, therefore keep their stored values on update.
    /// </summary>
    private Galranex.MailServer.Data.Records.DomainGroupRecord DomainGroupRecToDomainGroupRecord(DomainGroupRec domainGroupRec)
    {
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecord(this.serverSettings.ConnectionString, domainGroupRec.RecNo);
      // When no stored row matches, a fresh record is used, so the uncarried fields take whatever
      // a new DomainGroupRecord holds. That is the case for a new domain group whose RecNo matches
      // no row.
      if (domainGroupRecord == null)
        domainGroupRecord = new Galranex.MailServer.Data.Records.DomainGroupRecord();
      domainGroupRecord.RecNo = domainGroupRec.RecNo;
      domainGroupRecord.Name = domainGroupRec.Name;
      domainGroupRecord.CatchAllAccount = domainGroupRec.CatchAllAccount;
      domainGroupRecord.BroadcastAccount = domainGroupRec.BroadcastAccount;
      domainGroupRecord.LocalHost = domainGroupRec.LocalHost;
      domainGroupRecord.BindIp = domainGroupRec.BindIp;
      domainGroupRecord.BouncesFrom = domainGroupRec.BouncesFrom;
      domainGroupRecord.SmtpGreeting = domainGroupRec.SmtpGreeting;
      domainGroupRecord.GlobalTextFilters = domainGroupRec.GlobalTextFilters;
      domainGroupRecord.GlobalAttachmentFilters = domainGroupRec.GlobalAttachmentFilters;
      domainGroupRecord.ClamAntivirus = domainGroupRec.ClamAntivirus;
      domainGroupRecord.Spf = domainGroupRec.Spf;
      domainGroupRecord.Greylisting = domainGroupRec.Greylisting;
      domainGroupRecord.ReversePtr = domainGroupRec.ReversePtr;
      domainGroupRecord.Dnsbl = domainGroupRec.Dnsbl;
      domainGroupRecord.AddressVerification = domainGroupRec.AddressVerification;
      domainGroupRecord.GeoIp = domainGroupRec.GeoIp;
      return domainGroupRecord;
    }

    /// <summary>
    /// Copies the data-layer domain group into the remotable type. Quota and the other limits are
    /// not part of DomainGroupRec, so clients read them through SAGetQuota and its siblings.
    /// </summary>
    private DomainGroupRec DomainGroupRecordToDomainGroupRec(Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord)
    {
      DomainGroupRec domainGroupRec = new DomainGroupRec();
      domainGroupRec.RecNo = domainGroupRecord.RecNo;
      domainGroupRec.Name = domainGroupRecord.Name;
      domainGroupRec.CatchAllAccount = domainGroupRecord.CatchAllAccount;
      domainGroupRec.BroadcastAccount = domainGroupRecord.BroadcastAccount;
      domainGroupRec.LocalHost = domainGroupRecord.LocalHost;
      domainGroupRec.BindIp = domainGroupRecord.BindIp;
      domainGroupRec.BouncesFrom = domainGroupRecord.BouncesFrom;
      domainGroupRec.SmtpGreeting = domainGroupRecord.SmtpGreeting;
      domainGroupRec.GlobalTextFilters = domainGroupRecord.GlobalTextFilters;
      domainGroupRec.GlobalAttachmentFilters = domainGroupRecord.GlobalAttachmentFilters;
      domainGroupRec.ClamAntivirus = domainGroupRecord.ClamAntivirus;
      domainGroupRec.Spf = domainGroupRecord.Spf;
      domainGroupRec.Greylisting = domainGroupRecord.Greylisting;
      domainGroupRec.ReversePtr = domainGroupRecord.ReversePtr;
      domainGroupRec.Dnsbl = domainGroupRecord.Dnsbl;
      domainGroupRec.AddressVerification = domainGroupRecord.AddressVerification;
      domainGroupRec.GeoIp = domainGroupRecord.GeoIp;
      return domainGroupRec;
    }

    /// <summary>
    /// Returns the caller's own domain-group settings. The group name is turned into a record
    /// number, and then the record is loaded by that number.
    /// </summary>
    public DomainGroupRec GetDomainGroupRec(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);

      int recNo = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecNo(this.serverSettings.ConnectionString, domainGroup);
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecord(this.serverSettings.ConnectionString, recNo);
      DomainGroupRec domainGroupRec = DomainGroupRecordToDomainGroupRec(domainGroupRecord);
      return domainGroupRec;
    }

    /// <summary>
    /// Lists every domain group's settings. Each name is resolved to a record number, and names
    /// that resolve to -1 or load as null are skipped.
    /// </summary>
    public List<DomainGroupRec> SAGetDomainGroups(string address, string token)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      List<string> domainGroups = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroups(this.serverSettings.ConnectionString);
      List<DomainGroupRec> domainGroupRecs = new List<DomainGroupRec>();
      foreach (string domainGroup in domainGroups)
      {
        int recNo = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecNo(this.serverSettings.ConnectionString, domainGroup);
        if (recNo != -1)
        {
          Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecord(this.serverSettings.ConnectionString, recNo);
          if (domainGroupRecord != null)
          {
            DomainGroupRec domainGroupRec = DomainGroupRecordToDomainGroupRec(domainGroupRecord);
            domainGroupRecs.Add(domainGroupRec);
          }
        }
      }
      return domainGroupRecs;
    }

    /// <summary>
    /// Lets a group admin update settings only for their own group. The incoming RecNo must equal
    /// the record number of the caller's group, for example 7 vs 9 gives "Access denied". The write
    /// then goes through the merge in DomainGroupRecToDomainGroupRecord.
    /// </summary>
    public void UpdateDomainGroupRec(string address, string token, DomainGroupRec domainGroupRec)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      if (domainGroupRec.RecNo != Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecNo(this.serverSettings.ConnectionString, domainGroup))
        throw new Exception("Access denied");

      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = DomainGroupRecToDomainGroupRecord(domainGroupRec);

      Galranex.MailServer.Data.DomainsAndGroups.UpdateDomainGroupRecord(this.serverSettings.ConnectionString, domainGroupRecord);
    }

    /// <summary>
    /// Server-admin update of any domain group. It uses the same load-then-overwrite merge, so the
    /// limits stored on the row are kept.
    /// </summary>
    public void SAUpdateDomainGroupRec(string address, string token, DomainGroupRec domainGroupRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = DomainGroupRecToDomainGroupRecord(domainGroupRec);

      Galranex.MailServer.Data.DomainsAndGroups.UpdateDomainGroupRecord(this.serverSettings.ConnectionString, domainGroupRecord);
    }


    /// <summary>
    /// Deletes a domain group by name. The users path is passed along, so the data layer can act on
    /// the users directory for that group.
    /// </summary>
    public void SADeleteDomainGroup(string address, string token, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      Galranex.MailServer.Data.DomainsAndGroups.DeleteDomainGroup(this.serverSettings.ConnectionString, serverSettings.UsersPath, domainGroup);
    }

    /// <summary>
    /// Creates a domain group after making sure its name is not already in use. Names are compared
    /// however GetDomainGroupRecNo matches them.
    /// </summary>
    public void SAInsertDomainGroupRec(string address, string token, DomainGroupRec domainGroupRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      int recNo = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecNo(this.serverSettings.ConnectionString, domainGroupRec.Name);
      if (recNo != -1)
        throw new Exception("Domain group with this name already exists");

      // The merge helper looks up the incoming RecNo first, so if that number belongs to an
      // existing row, its stored limits are carried into the new group's Quota, MaxUsers and
      // MaxDistribLists.
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = DomainGroupRecToDomainGroupRecord(domainGroupRec);
      // Only these fields reach InsertDomainGroup. Settings such as GlobalTextFilters, Spf or
      // GeoIp that were copied into the record are not passed in this call.
      Galranex.MailServer.Data.DomainsAndGroups.InsertDomainGroup(this.serverSettings.ConnectionString, serverSettings.UsersPath, domainGroupRecord.Name, domainGroupRecord.CatchAllAccount, domainGroupRecord.BroadcastAccount, domainGroupRecord.Quota, domainGroupRecord.MaxUsers, domainGroupRecord.MaxDistribLists, domainGroupRecord.LocalHost, domainGroupRecord.BindIp, domainGroupRecord.BouncesFrom);
    }

    /// <summary>
    /// Shared by the quota and limit accessors below. It checks the server-admin token, turns the
    /// group name into a record number, and throws "Cannot find domain group" plus the name when
    /// the number is -1, so callers never see a -1 lookup.
    /// </summary>
    private Galranex.MailServer.Data.Records.DomainGroupRecord GetDomainGroupRecord(string address, string token, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      int recNo = Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecNo(this.serverSettings.ConnectionString, domainGroup);
      if (recNo == -1)
        throw new Exception("Cannot find domain group " + domainGroup);

      return Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupRecord(this.serverSettings.ConnectionString, recNo);
    }

    /// <summary>
    /// Reads the stored quota for the named group. Token checking and not-found handling happen in
    /// GetDomainGroupRecord.
    /// </summary>
    public int SAGetQuota(string address, string token, string domainGroup)
    {
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = GetDomainGroupRecord(address, token, domainGroup);
      return domainGroupRecord.Quota;
    }
    /// <summary>
    /// Read-modify-write: it loads the full record, changes only Quota and writes the whole record
    /// back. Another update landing between the load and the save would be overwritten by this
    /// write.
    /// </summary>
    public void SASetQuota(string address, string token, string domainGroup, int quota)
    {
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = GetDomainGroupRecord(address, token, domainGroup);
      domainGroupRecord.Quota = quota;
      Galranex.MailServer.Data.DomainsAndGroups.UpdateDomainGroupRecord(this.serverSettings.ConnectionString, domainGroupRecord);
    }
    /// <summary>
    /// Reads MaxUsers through the same checked loader as SAGetQuota.
    /// </summary>
    public int SAGetMaxUsers(string address, string token, string domainGroup)
    {
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = GetDomainGroupRecord(address, token, domainGroup);
      return domainGroupRecord.MaxUsers;
    }
    /// <summary>
    /// Same read-modify-write pattern as SASetQuota, changing only MaxUsers.
    /// </summary>
    public void SASetMaxUsers(string address, string token, string domainGroup, int maxUsers)
    {
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = GetDomainGroupRecord(address, token, domainGroup);
      domainGroupRecord.MaxUsers = maxUsers;
      Galranex.MailServer.Data.DomainsAndGroups.UpdateDomainGroupRecord(this.serverSettings.ConnectionString, domainGroupRecord);
    }
    /// <summary>
    /// Reads MaxDistribLists through the same checked loader.
    /// </summary>
    public int SAGetMaxDistribLists(string address, string token, string domainGroup)
    {
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = GetDomainGroupRecord(address, token, domainGroup);
      return domainGroupRecord.MaxDistribLists;
    }
    /// <summary>
    /// Same read-modify-write pattern, changing only MaxDistribLists.
    /// </summary>
    public void SASetMaxDistribLists(string address, string token, string domainGroup, int maxDistribLists)
    {
      Galranex.MailServer.Data.Records.DomainGroupRecord domainGroupRecord = GetDomainGroupRecord(address, token, domainGroup);
      domainGroupRecord.MaxDistribLists = maxDistribLists;
      Galranex.MailServer.Data.DomainsAndGroups.UpdateDomainGroupRecord(this.serverSettings.ConnectionString, domainGroupRecord);
    }

    /// <summary>
    /// Returns, as strings, every address in the host entry that Dns.GetHostEntry gives for the
    /// argument below, in the order listed. A group-admin token is enough, and no domain group is
    /// involved.
    /// </summary>
    public List<string> GetLocalIPAddresses(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      List<string> addresses = new List<string>();
      IPHostEntry host = Dns.GetHostEntry("");
      foreach (IPAddress localAddress in host.AddressList)
      {
        addresses.Add(localAddress.ToString());
      }
      return addresses;
    }

    /// <summary>
    /// Lists the domain names that belong to the caller's own domain group.
    /// </summary>
    public List<string> GetDomainNames(string address, string token)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      return Galranex.MailServer.Data.DomainsAndGroups.GetDomainsByDomainGroup(this.serverSettings.ConnectionString, domainGroup);
    }


    /// <summary>
    /// Server-admin variant of GetDomainNames for any named group.
    /// </summary>
    public List<string> SAGetDomainNamesForDomainGroup(string address, string token, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      return Galranex.MailServer.Data.DomainsAndGroups.GetDomainsByDomainGroup(this.serverSettings.ConnectionString, domainGroup);
    }

    /// <summary>
    /// Deletes a domain name only if it belongs to the caller's group. The owning group is looked
    /// up from the domain name itself, so a domain in another group, or one whose lookup yields
    /// null, is refused.
    /// </summary>
    public void DeleteDomainName(string address, string token, string domainName)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);
      if (!SameGroup(Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupByDomainName(this.serverSettings.ConnectionString, domainName), domainGroup))
        throw new Exception("Access denied");

      Galranex.MailServer.Data.DomainsAndGroups.DeleteDomain(this.serverSettings.ConnectionString, domainName);
    }

    public void SADeleteDomainName(string address, string token, string domainName)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      Galranex.MailServer.Data.DomainsAndGroups.DeleteDomain(this.serverSettings.ConnectionString, domainName);
    }

    /// <summary>
    /// Adds a domain name to the caller's group. The group always comes from the caller's address,
    /// so a group admin cannot attach a domain to another group. Clashes with existing domains are
    /// left to DomainsAndGroups.InsertDomain.
    /// </summary>
    public void InsertDomainName(string address, string token, string domainName)
    {
      if (!TokenIsValid(address, token))
        throw new Exception("Invalid validation token");
      string userName = "";
      string domainGroup = "";
      GetUserNameAndDomainGroup(address, ref userName, ref domainGroup);

      Galranex.MailServer.Data.DomainsAndGroups.InsertDomain(this.serverSettings.ConnectionString, domainName, domainGroup);

    }

    /// <summary>
    /// Server-admin variant that attaches the domain name to any named group.
    /// </summary>
    public void SAInsertDomainName(string address, string token, string domainName, string domainGroup)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      Galranex.MailServer.Data.DomainsAndGroups.InsertDomain(this.serverSettings.ConnectionString, domainName, domainGroup);
    }

    /// <summary>
    /// Reports which domain group owns a domain name, exactly as the data layer returns it.
    /// </summary>
    public string SAGetDomainGroupByDomainName(string address, string token, string domainName)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      return Galranex.MailServer.Data.DomainsAndGroups.GetDomainGroupByDomainName(this.serverSettings.ConnectionString, domainName);
    }

    #endregion

    #region Mailbags
    /// <summary>
    /// Copies a remotable mailbag into the data-layer type field by field. A field added to either
    /// type needs adding here and in MailbagRecordToMailbagRec.
    /// </summary>
    private MailbagRecord MailbagRecToMailbagRecord(MailbagRec mailbagRec)
    {
      MailbagRecord mailbagRecord = new MailbagRecord();
      mailbagRecord.RecNo = mailbagRec.RecNo;
      mailbagRecord.DomainName = mailbagRec.DomainName;
      mailbagRecord.Aliases = mailbagRec.Aliases;
      mailbagRecord.ValidRecipients = mailbagRec.ValidRecipients;
      mailbagRecord.RelayServer = mailbagRec.RelayServer;
      mailbagRecord.RelayPort = mailbagRec.RelayPort;
      mailbagRecord.Suspended = mailbagRec.Suspended;
      mailbagRecord.NumberOfAttempts = mailbagRec.NumberOfAttempts;
      mailbagRecord.IntervalBetweenAttempts = mailbagRec.IntervalBetweenAttempts;
      mailbagRecord.DeliveryIntervalIncrement = mailbagRec.DeliveryIntervalIncrement;
      mailbagRecord.MainServer = mailbagRec.MainServer;
      mailbagRecord.GlobalTextFilters = mailbagRec.GlobalTextFilters;
      mailbagRecord.GlobalAttachmentFilters = mailbagRec.GlobalAttachmentFilters;
      mailbagRecord.ClamAntivirus = mailbagRec.ClamAntivirus;
      mailbagRecord.Spf = mailbagRec.Spf;
      mailbagRecord.Greylisting = mailbagRec.Greylisting;
      mailbagRecord.ReversePtr = mailbagRec.ReversePtr;
      mailbagRecord.Dnsbl = mailbagRec.Dnsbl;
      mailbagRecord.AddressVerification = mailbagRec.AddressVerification;
      mailbagRecord.GeoIp = mailbagRec.GeoIp;
      return mailbagRecord;
    }

    /// <summary>
    /// Reverse copy, used both for stored mailbags and for the defaults template built in
    /// SAGetDefaultMailbagRec.
    /// </summary>
    private MailbagRec MailbagRecordToMailbagRec(MailbagRecord mailbagRecord)
    {
      MailbagRec mailbagRec = new MailbagRec();
      mailbagRec.RecNo = mailbagRecord.RecNo;
      mailbagRec.DomainName = mailbagRecord.DomainName;
      mailbagRec.Aliases = mailbagRecord.Aliases;
      mailbagRec.ValidRecipients = mailbagRecord.ValidRecipients;
      mailbagRec.RelayServer = mailbagRecord.RelayServer;
      mailbagRec.RelayPort = mailbagRecord.RelayPort;
      mailbagRec.Suspended = mailbagRecord.Suspended;
      mailbagRec.NumberOfAttempts = mailbagRecord.NumberOfAttempts;
      mailbagRec.IntervalBetweenAttempts = mailbagRecord.IntervalBetweenAttempts;
      mailbagRec.DeliveryIntervalIncrement = mailbagRecord.DeliveryIntervalIncrement;
      mailbagRec.MainServer = mailbagRecord.MainServer;
      mailbagRec.GlobalTextFilters = mailbagRecord.GlobalTextFilters;
      mailbagRec.GlobalAttachmentFilters = mailbagRecord.GlobalAttachmentFilters;
      mailbagRec.ClamAntivirus = mailbagRecord.ClamAntivirus;
      mailbagRec.Spf = mailbagRecord.Spf;
      mailbagRec.Greylisting = mailbagRecord.Greylisting;
      mailbagRec.ReversePtr = mailbagRecord.ReversePtr;
      mailbagRec.Dnsbl = mailbagRecord.Dnsbl;
      mailbagRec.AddressVerification = mailbagRecord.AddressVerification;
      mailbagRec.GeoIp = mailbagRecord.GeoIp;
      return mailbagRec;
    }
    /// <summary>
    /// Returns every mailbag from a single data-layer call, converted one by one. Only server
    /// admins can reach mailbags at all.
    /// </summary>
    public List<MailbagRec> SAGetMailbagRecs(string address, string token)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      List<MailbagRec> mailbagRecs = new List<MailbagRec>();
      List<MailbagRecord> mailbagRecords = Galranex.MailServer.Data.Mailbags.GetMailbags(this.serverSettings.ConnectionString);
      foreach (MailbagRecord record in mailbagRecords)
      {
        MailbagRec mailbagRec = MailbagRecordToMailbagRec(record);
        mailbagRecs.Add(mailbagRec);
      }
      return mailbagRecs;
    }

    /// <summary>
    /// Deletes by the record's DomainName. The rest of the passed object, RecNo included, is
    /// ignored.
    /// </summary>
    public void SADeleteMailbagRec(string address, string token, MailbagRec mailbagRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      Galranex.MailServer.Data.Mailbags.DeleteMailbag(this.serverSettings.ConnectionString, mailbagRec.DomainName);
    }

    /// <summary>
    /// Same delete, keyed directly by domain name.
    /// </summary>
    public void SADeleteMailbagRec(string address, string token, string domainName)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      Galranex.MailServer.Data.Mailbags.DeleteMailbag(this.serverSettings.ConnectionString, domainName);
    }

    /// <summary>
    /// Converts and inserts the client's mailbag unchanged. No duplicate check is done here.
    /// </summary>
    public void SAInsertMailbagRec(string address, string token, MailbagRec mailbagRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      MailbagRecord mailbagRecord = MailbagRecToMailbagRecord(mailbagRec);
      Galranex.MailServer.Data.Mailbags.InsertMailbag(this.serverSettings.ConnectionString, mailbagRecord);
    }

    /// <summary>
    /// Converts and writes the client's mailbag through Mailbags.UpdateMailbag. Which stored
    /// mailbag it matches is decided by the data layer from the copied fields.
    /// </summary>
    public void SAUpdateMailbagRec(string address, string token, MailbagRec mailbagRec)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      MailbagRecord mailbagRecord = MailbagRecToMailbagRecord(mailbagRec);
      Galranex.MailServer.Data.Mailbags.UpdateMailbag(this.serverSettings.ConnectionString, mailbagRecord);
    }

    /// <summary>
    /// Produces a template mailbag for a new entry. It starts from a blank record, applies the
    /// stored defaults and converts the result, so fields that AssignDefaults does not set keep a
    /// new MailbagRecord's values.
    /// </summary>
    public MailbagRec SAGetDefaultMailbagRec(string address, string token)
    {
      if (!SATokenIsValid(address, token))
        throw new Exception("Invalid validation token");

      MailbagRecord mailbagRecord = new MailbagRecord();
      DefaultMailbagRecord defaultMailbagRecord = Galranex.MailServer.Data.Mailbags.GetDefaultMailbagRecord(this.serverSettings.ConnectionString);
      // AssignDefaults runs on the blank record before conversion, so the defaults end up in the
      // returned copy.
      mailbagRecord.AssignDefaults(defaultMailbagRecord);
      MailbagRec mailbagRec = MailbagRecordToMailbagRec(mailbagRecord);

      return mailbagRec;
    }
    #endregion

  }
}
