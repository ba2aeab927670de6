using System.Collections.Generic;

namespace Galranex.MailServer.RAdminInterface
{
    /// <summary>
    /// Defines a set of methods, corresponding to methods defined in the RAdmin server (regardless of 
    /// available implementations - WebServices, RPC, etc.)  
    /// </summary>
    public interface IRAdmin
    {
        /// <summary>
        /// Is the service available? Can it be reached?
        /// </summary>
        /// <returns>true if it can be reached, false otherwise</returns>
        bool StatusOk();

        /// <summary>
        /// Authenticate the user using their local domain group (ie. the address should not contain
        /// the domain name part)
        /// </summary>
        /// <param name="address">username, ie. part of the email address before the @ character</param>
        /// <param name="password">password</param>
        /// <returns>GUID if authentication succeeds or null otherwise</returns>
        string Authenticate(string address, string password);

        /// <summary>
        /// Authenticate the superadmin user - the address must be in the form of
        /// superadmin@hostname 
        /// </summary>
        /// <param name="address">in the form of SuperAdmin@mailserverhostname</param>
        /// <param name="password">password</param>
        /// <returns>GUID if authentication succeeds or null otherwise</returns>
        string ServerWideAuthenticate(string address, string password);

        /// <summary>
        /// Use the token to determine the domain group of this user, possibly for purpose of restricting 
        /// the add-on's use to a specific domain group.
        /// </summary>
        /// <param name="token">authentication GUID</param>
        /// <returns>the domain group of the current user or an empty string</returns>
        string GetDomainGroup(string address, string token);


        /// <summary>
        /// Get a list of users for the current user's domain group
        /// </summary>
        /// <param name="address">Login username (without the @Domain part)</param>
        /// <param name="token">authentication token</param>
        /// <returns>list of usernames or an empty array in case of error or if there are no users</returns>
        List<string> GetUserListForDomainGroup(string address, string token);

        /// <summary>
        /// Return a list of principal users (login names without the @domain part) for current user's 
        /// domain group. a principal user is the first email address created in that domain group and 
        /// cannot be renamed.
        /// </summary>
        /// <param name="address">login address, ie. username without the @Domain part</param>
        /// <param name="token">authentication token</param>
        /// <returns>List of usernames/login names</returns>
        List<string> GetPrincipalUsersForDomainGroup(string address, string token);


        /// <summary>
        /// Read and return the server default user record.
        /// </summary>
        /// <param name="address">login address, ie. username without the @Domain part</param>
        /// <param name="token">authentication token</param>
        /// <returns>never null</returns>
        DefaultUserRec GetDefaultUserRec(string address, string token);

        /// <summary>
        /// Return a list of UserRec records for the domain group of the logged in user
        /// </summary>
        /// <param name="address">username part fo the login address (without @Domain part)</param>
        /// <param name="token">authentication GUID</param>
        /// <returns>a non empty list of user records or an empty one</returns>
        List<UserRec> GetUserRecListForDomainGroup(string address, string token);

        /// <summary>
        /// Return a list of UserRecords for the specified domain group. This method must give access to
        /// a regular user that belongs to the specified domain group.
        /// </summary>
        /// <param name="address">username part of the login address</param>
        /// <param name="token">authentication GUID</param>
        /// <param name="domainGroup">domain group name</param>
        /// <returns>a non empty list of user records or an empty list</returns>
        List<UserRec> SAGetUserRecListForDomainGroup(string address, string token, string domainGroup);


        /// <summary>
        /// Return a list of all UserRec records in all domain groups. This method must give access to
        /// the SuperAdmin user only
        /// </summary>
        /// <param name="address">login address of the SuperAdmin, ie. "SuperAdmin"</param>
        /// <param name="token">SuperAdmin authentication GUID</param>
        /// <returns>list of user records or an empty list</returns>
        List<UserRec> SAGetUserRecList(string address, string token);


        /// <summary>
        /// Return a user record for the specified recNo. This method must give access to a regular user to 
        /// view their own record only
        /// </summary>
        /// <param name="address">username part of the login address</param>
        /// <param name="token">authentication GUID</param>
        /// <param name="recNo">a record number (zero based record number in the users file)</param>
        /// <returns>an instance of UserRec or null (not found or no access)</returns>
        UserRec GetUserRec(string address, string token, int recNo);


        /// <summary>
        /// Return a user record matching the userName string. This method must give access to a regular 
        /// user who is the owner of the record.
        /// </summary>
        /// <param name="address">username part of the login address</param>
        /// <param name="token">authentication GUID</param>
        /// <param name="userName">the username record to be returned</param>
        /// <returns>an instance of the UserRec or null (not found)</returns>
        UserRec GetUserRec(string address, string token, string userName);


        /// <summary>
        /// Return a user record matching the domain/user name strings. This method must give access to the 
        /// SuperAdmin user only.
        /// </summary>
        /// <param name="address">login address of the SuperAdmin: "SuperAdmin"</param> 
        /// <param name="token">authentication GUID</param> 
        /// <param name="userName">username</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <returns>the user record or null</returns> 
        UserRec SAGetUserRec(string address, string token, string userName, string domainGroup);

        /// <summary> 
        /// Return the record number of the specified user, regardless of their current domain assignement 
        /// Return -1 if not found or access failed. This method must give access to the SuperAdmin user 
        /// only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Super Admin"</param> 
        /// <param name="token">autentication GUID</param> 
        /// <param name="userName">the username to look for</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <returns>the zero-based record number or -1</returns> 
        int SAGetUserRecNo(string address, string token, string userName, string domainGroup);

        /// <summary>
        /// Return a user record matching the recNo. This method must give access to the SuperAdmin user 
        /// only.
        /// </summary>
        /// <param name="address">login address of the superadmin user, ie. "SuperAdmin"</param>
        /// <param name="token">authentication GUID</param>
        /// <param name="recNo">record number matching the record in the file</param>
        /// <returns>a user record or null</returns>
        UserRec SAGetUserRec(string address, string token, int recNo);


        /// <summary> 
        /// Update an existing user record. This method must give access to a regular user to update their 
        /// own record only.
        /// </summary> 
        /// <param name="address">username part of the login address</param> 
        /// <param name="token">authentication GUID</param> 
        /// <param name="userRec">userRec that will be updated</param> 
        void UpdateUserRec(string address, string token, UserRec userRec);

        /// <summary> 
        /// Update an existing user. This method must give access to SuperAdmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "SuperAdmin"</param> 
        /// <param name="token">authentication GUID</param> 
        /// <param name="userRec">record to update</param> 
        void SAUpdateUserRec(string address, string token, UserRec userRec);


        /// <summary> 
        /// Delete a user record. This method must give access to SuperAdmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "SuperAdmin"</param> 
        /// <param name="token">authentication GUID</param> 
        /// <param name="recNo">record number of the record to be deleted</param> 
        void DeleteUserRec(string address, string token, int recNo);

        /// <summary> 
        /// Delete a user record. This method must give access to SuperAdmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "SuperAdmin"</param> 
        /// <param name="token">authentication GUID</param> 
        /// <param name="recNo">record number of the record to be deleted</param> 
        void SADeleteUserRec(string address, string token, int recNo);


        /// <summary> 
        /// Insert a user record into the domain group for the currently logged in user. This method must 
        /// give access to a RegularUser - insert a UserRec belonging to the same domain group as the 
        /// logged in user (the domainGroup argument is used, but only to make sure the user does not manage 
        /// to create a record in another domain). 
        /// </summary> 
        /// <param name="address">username part of the login address</param> 
        /// <param name="token">authentication GUID</param> 
        /// <param name="userRec">record to insert</param> 
        void InsertUserRec(string address, string token, UserRec userRec);

        /// <summary> 
        /// Insert a user record. This method must give access to SuperAdmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "SuperAdmin"</param> 
        /// <param name="token">authentication GUID</param> 
        /// <param name="userRec">record to insert</param> 
        void SAInsertUserRec(string address, string token, UserRec userRec);


        /// <summary>
        /// Authenticate the user in the specified domain group - this method must give access to superadmin
        /// only.
        /// </summary>
        /// <param name="address">login address of the superadmin user, ie. "SuperAdmin"</param>
        /// <param name="token">authentication GUID</param>
        /// <param name="userName">username</param>
        /// <param name="domainGroup">domain group</param>
        /// <param name="password">password</param>
        /// <returns>true on success, false on any failure</returns>
        bool SAAuthenticateUser(string address, string token, string userName, string domainGroup, string password);

        /// <summary> 
        /// Return a list of DistribList records for all domain groups. This method must give access to 
        /// superadmin only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <returns>a list of distribution lists or an empty list</returns> 
        List<DistribListRec> SAGetDistribLists(string address, string token);

        /// <summary> 
        /// Return a list of DistribList records only for the domain group of the logged in user. This method 
        /// must give access to an ordinary user 
        /// </summary> 
        /// <param name="address">username of the logged in (current) user</param> 
        /// <param name="token">authentication token</param> 
        /// <returns>a list of distribution lists or an empty list</returns> 
        List<DistribListRec> GetDistribListsForDomainGroup(string address, string token);

        /// <summary> 
        /// Return a list of DistribList records for the domain group name specified. This method must give 
        /// access to ordinary users (but only within their domain group) and SuperAdmin to any domain group
        /// </summary> 
        /// <param name="address">the username (login part of the address) of the logged in user</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <returns>a list of distribution lists or an empty list</returns> 
        List<DistribListRec> SAGetDistribListsForDomainGroup(string address, string token, string domainGroup);

        /// <summary> 
        /// Return a DistribList record by its record number. This method must give access to any domain groups
        /// for superadmin and to ordinary users only for records in their domain group. 
        /// </summary> 
        /// <param name="address">username part of the login address</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="recNo">zero based record number in the file</param> 
        /// <returns>a distribution list record or null</returns> 
        DistribListRec GetDistribListRec(string address, string token, int recNo);

        /// <summary> 
        /// Return a DistribList record by its record number. This method must give access to any domain 
        /// groups for superadmin only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="recNo">zero based record number in the file</param> 
        /// <returns>a distribution list record or null</returns> 
        DistribListRec SAGetDistribListRec(string address, string token, int recNo);


        /// <summary> 
        /// Return a DistribList record by its name. This method must give access to any domain groups for 
        /// superadmin and to ordinary users only for records in their domain group.
        /// </summary> 
        /// <param name="address">username part of the login address</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="listName">list name</param> 
        /// <returns>the DistribList record or null</returns> 
        DistribListRec GetDistribListRec(string address, string token, string listName);

        /// <summary>
        /// Return a DistribList by its name and domain group. This method must give access to superadmin 
        /// only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="listName">list name</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <returns>the DistribList record or null</returns>
        DistribListRec SAGetDistribListRec(string address, string token, string listName, string domainGroup);


        /// <summary> 
        /// Return a record number for the specified DistribList. This method must give access to superadmin 
        /// only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="listName">list name</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <returns>zero-based record number or -1</returns> 
        int SAGetDistribListRecNo(string address, string token, string listName, string domainGroup);

        /// <summary> 
        /// Delete a DistribList. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="distribListRec">record to delete</param> 
        void DeleteDistribList(string address, string token, DistribListRec distribListRec);

        /// <summary> 
        /// Delete a DistribList. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="distribListRec">record to delete</param> 
        void SADeleteDistribList(string address, string token, DistribListRec distribListRec);

        /// <summary> 
        /// Insert a DistribList record into the domain group for the currently logged in user. This method  
        /// must give access to ordinary users, but only within their domain group (the method will insert 
        /// the DistribList into the domain group of the current authenticated user, regardless of what is 
        /// set in the distribListRec object.
        /// </summary> 
        /// <param name="address">username take from the login address</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="distribListRec">record to insert</param> 
        void InsertDistribList(string address, string token, DistribListRec distribListRec);

        /// <summary> 
        /// Insert a DistribList record. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="distribListRec">record to insert</param> 
        void SAInsertDistribList(string address, string token, DistribListRec distribListRec);

        /// <summary> 
        /// Update an existing DistribList record in the domain group for the currently logged in user. This 
        /// method must give access to ordinary, but only withing their domain group.
        /// </summary> 
        /// <param name="address">username portion of the login address</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="distribListRec">record to update</param> 
        void UpdateDistribList(string address, string token, DistribListRec distribListRec);

        /// <summary> 
        /// Update an existing DistribList record. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="distribListRec">record to update</param> 
        void SAUpdateDistribListRec(string address, string token, DistribListRec distribListRec);


        /// <summary>
        /// Return all local IP addresses on the server (IPv4 and IPv6).
        /// </summary>
        /// <param name="address">login address (unspecified)</param>
        /// <param name="token">authentication token (unspecified)</param>
        /// <returns>a list of local IP addresses</returns>
        List<string> GetLocalIPAddresses(string address, string token);


        /// <summary> 
        /// Return a DomainGroup record for the domain group of the currently logged in user. This method 
        /// must give access to ordinary users and superadmin, but only in their own domain group. Note 
        /// that this method takes the domainGroup name from the currently logged in user 
        /// </summary> 
        /// <param name="address">username portion of the login address</param> 
        /// <param name="token">authentication token</param> 
        /// <returns>a domain group record or null</returns>
        DomainGroupRec GetDomainGroupRec(string address, string token);

        /// <summary> 
        /// Return all DomainGroup records. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <returns>a list of domain group records or an empty list</returns> 
        List<DomainGroupRec> SAGetDomainGroups(string address, string token);


        /// <summary> 
        /// Update an existing domain group. This method must give access to any domain group for superadmin 
        /// and to ordinary users for their own domain group only. 
        /// </summary> 
        /// <param name="address">username, ie. login</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroupRec">record to update</param> 
        void UpdateDomainGroupRec(string address, string token, DomainGroupRec domainGroupRec);

        /// <summary> 
        /// Update an existing domain group. This method must give access to any domain group for 
        /// superadmin).
        /// </summary> 
        /// <param name="address">username, ie. login of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroupRec">record to update</param> 
        void SAUpdateDomainGroupRec(string address, string token, DomainGroupRec domainGroupRec);


        /// <summary> 
        /// Delete a domain group. This method must give access to any but the _Default domain group for 
        /// superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroup">domain group to be deleted</param> 
        void SADeleteDomainGroup(string address, string token, string domainGroup);


        /// <summary> 
        /// Insert a new domain group. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroupRec">record to insert                              </param> 
        void SAInsertDomainGroupRec(string address, string token, DomainGroupRec domainGroupRec);


        /// <summary>
        /// Return quota for the specified domain group. This method must give access to superadmin only.
        /// </summary>
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param>
        /// <param name="token">authentication token</param>
        /// <param name="domainGroup">domain group name</param>
        /// <returns>domain group quota or zero</returns>
        int SAGetQuota(string address, string token, string domainGroup);

        /// <summary> 
        /// Set the quota for the specified domain group. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <param name="quota">quota in MB</param> 
        void SASetQuota(string address, string token, string domainGroup, int quota);

        
        /// <summary> 
        /// Return the maxUsers for the specified domain group. This method must give access to superadmin  
        /// only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <returns>max users or zero</returns> 
        int SAGetMaxUsers(string address, string token, string domainGroup);

        /// <summary> 
        /// Set the maxUsers for the specified domain group. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <param name="maxUsers">max users</param> 
        void SASetMaxUsers(string address, string token, string domainGroup, int maxUsers);


        /// <summary> 
        /// Return the maxDistribLists for the specified domain group. This method must give access to 
        /// superadmin only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <returns>max distribution lists or zero</returns> 
        int SAGetMaxDistribLists(string address, string token, string domainGroup);

        /// <summary> 
        /// Set the maxDistribLists for the specified domain group. This method must give access to 
        /// superadmin only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <param name="maxDistribLists">max distribution lists</param> 
        void SASetMaxDistribLists(string address, string token, string domainGroup, int maxDistribLists);

        /// <summary> 
        /// Return a list of all domain names for all domain groups. This method must give access to 
        /// superadmin only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <returns>list of domain names or an empty list</returns> 
        List<string> GetDomainNames(string address, string token);


        /// <summary> 
        /// Return a list of domain names for specified domain group. This method must give access to any 
        /// domain group for superadmin and to ordinary user for their domain group only. 
        /// </summary> 
        /// <param name="address">username of the logged in user</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainGroup">domain group name</param> 
        /// <returns>a list of domain names or an empty list</returns> 
        List<string> SAGetDomainNamesForDomainGroup(string address, string token, string domainGroup);

        /// <summary> 
        /// Delete a domain name. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainName">name of the domain to be deleted in lowercase</param> 
        void DeleteDomainName(string address, string token, string domainName);

        /// <summary> 
        /// Delete a domain name. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainName">name of the domain to be deleted in lowercase</param> 
        void SADeleteDomainName(string address, string token, string domainName);


        /// <summary> 
        /// Insert a domain name into the mailbag file for the domain group of the current user This method 
        /// must give access to ordinary users to insert the domain name into their own domain group ONLY (
        /// the domainGroup is used as an add'l parameter to verify the source, but will not be inserted 
        /// into the domain group of the specified user) 
        /// </summary> 
        /// <param name="address">username of the logged in user</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainName">domain name to be inserted</param> 
        void InsertDomainName(string address, string token, string domainName);

        /// <summary> 
        /// Insert a domain name into the mailbag file. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainName">domain name to be inserted</param> 
        /// <param name="domainGroup">name of the domain group for the specified domain name</param> 
        void SAInsertDomainName(string address, string token, string domainName, string domainGroup);

        /// <summary> 
        /// Return a domain group assigned to the specified domain name. This method must give access to 
        /// superadmin only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainName">domain name - may or may not start with @</param> 
        /// <returns>domain group name or null</returns> 
        string SAGetDomainGroupByDomainName(string address, string token, string domainName);


        /// <summary> 
        /// Return a list of mailbag records for all domains. This method must give access to superadmin 
        /// only. 
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <returns>a list of mailbags or an empty list</returns> 
        List<MailbagRec> SAGetMailbagRecs(string address, string token);


        /// <summary> 
        /// Delete a mailbag record. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="mailbagRec">record to be deleted</param> 
        void SADeleteMailbagRec(string address, string token, MailbagRec mailbagRec);

        /// <summary> 
        /// Delete a mailbag record. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="domainName">domain name of the mailbag record to be deleted</param> 
        void SADeleteMailbagRec(string address, string token, string domainName);


        /// <summary> 
        /// Insert a mailbag record. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="mailbagRec">record to be inserted</param> 
        void SAInsertMailbagRec(string address, string token, MailbagRec mailbagRec);

        /// <summary> 
        /// Update a mailbag record. This method must give access to superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <param name="mailbagRec">record to be updated</param> 
        void SAUpdateMailbagRec(string address, string token, MailbagRec mailbagRec);


        /// <summary> 
        /// Return the single default mailbag record for the server. This method must give access to 
        /// superadmin only.
        /// </summary> 
        /// <param name="address">login address of the superadmin user, ie. "Administrator"</param> 
        /// <param name="token">authentication token</param> 
        /// <returns>mailbag record or null</returns> 
        MailbagRec SAGetDefaultMailbagRec(string address, string token);
    }
}
#pragma warning restore 1591
