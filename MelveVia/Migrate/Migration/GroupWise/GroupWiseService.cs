/*
 * Reads users, resources and distribution lists from a GroupWise system by three routes: the admin
 * COM object held in _system, the Groupware COM system address book reached through a
 * trusted-application login, and the admin REST service over HTTPS with basic authentication.
 * Connect or ConnectByDN must run before any method that reads _system, and Dispose releases that
 * object. Each REST method builds a fresh client from the configuration, checks each reply's
 * status, and follows the nextId cursor page by page until a reply carries none. The methods that
 * return GroupWiseUser lists build ObjectRef as name.postoffice.domain.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core;
using I = Interop.AdminTypeLibrary;
using G = Interop.GroupwareTypeLibrary;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.Threading;

namespace MelveVia.Migrate.Migration.GroupWise
{
    public class GroupWiseService
    {
        private static Logger _logger = LogManager.GetLogger("GroupWiseService");
        /// <summary>
        /// Base address for every REST request path. GetRestClient fills it with the configured
        /// server address and admin port.
        /// </summary>
        private const string GROUP_WISE_ADMIN_URL = "https://{0}:{1}/gwadmin-service/";
        /// <summary>
        /// Admin COM system object, null until Connect or ConnectByDN assigns it.
        /// </summary>
        private I.System? _system;

        public I.System? System
        {
            get { return _system; }
        }

        public GroupWiseService()
        {
        }

        public void Dispose()
        {
            // Passing the field by ref lets the shared helper release the COM object the field
            // itself holds.
            ComObjectReleaseUtil.Release(ref _system);
        }

        public void Connect(string domainPath)
        {
            // Each call creates a new SystemClass, so _system always refers to the latest
            // connection.
            _system = new I.SystemClass();
            // Connecting by domain path is the alternative to ConnectByDN. One of the two must
            // succeed before GetGroupWiseUserList, GetUserIDList or the distribution-list getters
            // touch _system.
            _system.Connect(domainPath);
        }

        public void ConnectByDN(string dn, string tree)
        {
            _system = new I.SystemClass();
            // Connects using a distinguished name and tree instead of a domain path.
            _system.ConnectByDN(dn, tree);
        }

        /// <summary>
        /// Lists users and resources from the Groupware system address book. When acct is null it
        /// logs in with the configured trusted application and user name; otherwise it reuses the
        /// caller's account. Only user and resource entries that have a post office, domain and
        /// user ID are added, and the result is sorted.
        /// </summary>
        public List<GroupWiseUser> GetGroupWiseUserListAddressBook(Configuration configuration, G.Account8? acct, CancellationToken? cancellationToken = null)
        {
            var users = new List<GroupWiseUser>();
            if (acct == null)
            {
                var trustedConnection = new GroupWiseTrustedConnection(configuration.GroupWiseTrustedAppName,configuration.GroupWiseTrustedAppKey);
                // The login arguments carry the configured server address and server port, not the
                // admin port used by the REST methods.
                string args = string.Format("/ipa-{0} /ipp-{1}", configuration.GroupWiseServerAddress, configuration.GroupWiseServerPort);
                acct = trustedConnection.LoginTrusted(configuration.GroupwiseUserName, args);
            }

            G.AddressBook? addressBook = null;
            G.AddressBookEntries2? addressBookEntries = null;
            try
            {
                // The address book and its entry collection are released in the outer finally,
                // even when cancellation throws partway through.
                addressBook = acct.GetSystemAddressBook(true);
                addressBookEntries = addressBook.AddressBookEntries;
                // The entry collection is 1-based, so j runs from 1 up to and including Count.
                for (int j = 1; j <= addressBookEntries.Count; j++)
                {
                    // Cancellation is checked once per entry. OperationCanceledException leaves
                    // through both finally blocks, so every COM object is still released.
                    if (cancellationToken != null) cancellationToken.Value.ThrowIfCancellationRequested();
                    G.AddressBookEntry? a = null;
                    try
                    {
                        // Each entry is released in the inner finally, whether or not it produced
                        // a user.
                        a = addressBookEntries.Item(j);
                        if ((a.ObjType == G.AddressTypeConstants.AT_USERTYPE) ||
                            (a.ObjType == G.AddressTypeConstants.AT_RESOURCE))
                        {
                            // Field values are read by display name from the entry's field
                            // collection.
                            string networkId = GroupWiseItemExporter.GetFieldValue("Network ID", a.Fields);
                            string po = GroupWiseItemExporter.GetFieldValue("Post Office", a.Fields);
                            string domain = GroupWiseItemExporter.GetFieldValue("Domain", a.Fields);
                            string userId = GroupWiseItemExporter.GetFieldValue("User ID", a.Fields);
                            // An entry missing any one of post office, domain or user ID is
                            // dropped, so every added item has a full dotted reference.
                            if (!string.IsNullOrEmpty(po) && !string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(userId))
                            {
                                string firstName = GroupWiseItemExporter.GetFieldValue("First Name", a.Fields);
                                string lastName = GroupWiseItemExporter.GetFieldValue("Last Name", a.Fields);
                                var user = new GroupWiseUser();
                                user.UserName = userId;
                                // Missing names fall back to the user ID. For example, an entry
                                // with user ID jsmith and no first name gets GivenName jsmith.
                                user.GivenName = !string.IsNullOrEmpty(firstName) ? firstName : userId;
                                user.FamilyName = !string.IsNullOrEmpty(lastName) ?  lastName : userId;
                                if (a.ObjType == G.AddressTypeConstants.AT_USERTYPE)
                                {
                                    if (!string.IsNullOrEmpty(po) && !string.IsNullOrEmpty(domain))
                                    {
                                        user.ObjectRef = userId + "." + po + "." + domain;
                                    }
                                    else { user.ObjectRef = string.Empty; }
                                    // A network ID marks a regular user, and a user entry without
                                    // one becomes the Info type.
                                    if (!string.IsNullOrEmpty(networkId))
                                    {
                                        user.ObjectType = UserType.Regular;
                                    }
                                    else { user.ObjectType = UserType.Info; }
                                }
                                else if (a.ObjType == G.AddressTypeConstants.AT_RESOURCE)
                                {
                                    if (!string.IsNullOrEmpty(po))
                                    {
                                        // For a resource, the object reference uses the same
                                        // dotted triple as for users.
                                        user.ObjectRef = userId + "." + po + "." + domain;
                                    }
                                    else { user.ObjectRef = string.Empty; }
                                    // Resource entries always become calendar resources, whatever
                                    // their network ID.
                                    user.ObjectType = UserType.CalendarResource;
                                }
                                users.Add(user);
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref a);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref addressBook);
                ComObjectReleaseUtil.Release(ref addressBookEntries);
            }
            // Sorting uses the default comparison that GroupWiseUser defines.
            users.Sort();
            return users;
        }

        /// <summary>
        /// Creates a trusted application through the REST service and returns the raw response body
        /// to the caller.
        /// </summary>
        public string CreateGroupWise2014TrustedApplication(Configuration configuration, string applicationName)
        {
            IRestClient client = GetRestClient(configuration);
            RestRequest request = new RestRequest("system/trustedapps", Method.Post);
            // Camel-case naming sends the Name property as name in the JSON body.
            var json = JsonConvert.SerializeObject(new ApiTrustedApplication() { Name = applicationName }, new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
            request.AddHeader("Content-Type", "application/json");
            // The serialized JSON travels as the request body under the matching content type.
            request.AddParameter("application/json", json, ParameterType.RequestBody);
            RestResponse response = client.Execute(request);
            // Throws on a missing connection or any non-2xx status, so the content is returned
            // only for successful calls.
            ProcessRestException(response);
            return response.Content;
        }

        /// <summary>
        /// Deletes a trusted application by name. The name forms the last path segment, and any
        /// non-2xx reply throws.
        /// </summary>
        public void DeleteGroupWise2014TrustedApplication(Configuration configuration, string applicationName)
        {
            IRestClient client = GetRestClient(configuration);
            RestRequest request = new RestRequest(string.Format("system/trustedapps/{0}", applicationName), Method.Delete);
            RestResponse response = client.Execute(request);
            ProcessRestException(response);
        }

        /// <summary>
        /// Gathers every group from list/GROUP by following the nextId cursor. Cancellation is
        /// checked before each page request.
        /// </summary>
        public List<ApiGroup> GetGroupWise2014DistributionLists(Configuration configuration, CancellationTokenSource? cancellationTokenSource = null)
        {
            string? nextId = null;
            IRestClient client = GetRestClient(configuration);
            var groups = new List<ApiGroup>();
            do
            {
                if (cancellationTokenSource != null) cancellationTokenSource.Token.ThrowIfCancellationRequested();

                RestRequest request = new RestRequest("list/GROUP", Method.Get);
                request.AddHeader("Accept", "application/json");
                // The first request sends no cursor, and each later request passes the previous
                // reply's nextId as a query parameter.
                if (nextId != null) request.AddParameter("nextId", nextId, ParameterType.QueryString);
                RestResponse<ApiListResponse<ApiGroup>> response = client.Execute<ApiListResponse<ApiGroup>>(request);
                ProcessRestException(response);
                // A null cursor ends the loop after this page, and a reply without a body also
                // yields null.
                nextId = GetNextId(response);
                // A page with no body or no item list adds nothing and is not treated as an error.
                if (response.Data != null && response.Data.Object != null) groups.AddRange(response.Data.Object);
            }
            while (nextId != null);
            return groups;
        }

        /// <summary>
        /// Sends id as the name query parameter and returns the first group in the reply, or null
        /// when no items come back.
        /// </summary>
        public ApiGroup GetGroupWise2014DistributionList(Configuration configuration, string id)
        {
            IRestClient client = GetRestClient(configuration);
            RestRequest request = new RestRequest("list/GROUP", Method.Get);
            request.AddParameter("name", id, ParameterType.QueryString);
            request.AddHeader("Accept", "application/json");
            RestResponse<ApiListResponse<ApiGroup>> response = client.Execute<ApiListResponse<ApiGroup>>(request);
            ProcessRestException(response);
            ApiGroup? group = null;
            if (response.Data != null && response.Data.Object != null && response.Data.Object.Count > 0) group = response.Data.Object[0];
            return group;
        }

        /// <summary>
        /// Gathers every member of a group by paging the members endpoint under the group's
        /// UrlPath. Unlike the group list, this loop has no cancellation check.
        /// </summary>
        public List<ApiUser> GetGroupWise2014GroupMembers(Configuration configuration, ApiGroup group)
        {
            string? nextId = null;
            IRestClient client = GetRestClient(configuration);
            var members = new List<ApiUser>();
            do
            {
                // The path comes from the group's domain, post office and name, so empty values
                // there produce empty path segments.
                RestRequest request = new RestRequest(group.UrlPath + "/members", Method.Get);
                request.AddHeader("Accept", "application/json");
                if (nextId != null) request.AddParameter("nextId", nextId, ParameterType.QueryString);
                RestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);
                ProcessRestException(response);
                nextId = GetNextId(response);
                if (response.Data != null && response.Data.Object != null) members.AddRange(response.Data.Object);
            }
            while (nextId != null);
            return members;
        }

        /// <summary>
        /// Builds a REST client for the admin service with basic authentication from the configured
        /// user name and password and the application's user agent. Every REST method calls this,
        /// so no client is shared between calls.
        /// </summary>
        private static IRestClient GetRestClient(Configuration configuration)
        {
            // Uses the admin port, unlike the Groupware trusted login, which uses the server port.
            string url = string.Format(GROUP_WISE_ADMIN_URL, configuration.GroupWiseServerAddress, configuration.GroupWiseAdminPort);
            return RestClientFactory.CreateRestClient(new RestClientOptions(url)
            {
                Authenticator = new HttpBasicAuthenticator(configuration.GroupwiseUserName!, configuration.GroupwisePassword!),
                UserAgent = VersionHelper.GetUserAgent()
            });
        }

        /// <summary>
        /// Returns the admin library's distribution-list collection, which needs _system set by
        /// Connect or ConnectByDN.
        /// </summary>
        public I.DistributionLists? GetGroupWiseDistributionLists()
        {
            return _system.DistributionLists;
        }

        public I.DistributionList? GetGroupWiseDistributionList(string id)
        {
            // Looks up one list by id in that same collection.
            return _system.DistributionLists.Item(id);
        }

        /// <summary>
        /// Probes the REST service with a list/DOMAIN request. Returning normally means the server
        /// answered with HTTP 200.
        /// </summary>
        public void TestGroupWise2014Connection(Configuration configuration)
        {
            var client = GetRestClient(configuration);
            RestRequest request = new RestRequest("list/DOMAIN", Method.Get);
            request.AddHeader("Accept", "application/json");
            RestResponse response = client.Execute(request);
            if (response.StatusCode == 0) // No connectivity
            {
                // ErrorMessage carries the transport failure, because no HTTP status came back.
                throw new Exception(response.ErrorMessage);
            }
            else if (response.StatusCode != global::System.Net.HttpStatusCode.OK) // Some other issue
            {
                // Only 200 passes here, unlike ProcessRestException, which accepts any 2xx. The
                // reply body is included in the message.
                throw new Exception(string.Format("Error code: {0}. Data: {1}", response.StatusCode, response.Content));
            }
        }

        /// <summary>
        /// Builds the user list from REST, first from every page of list/USER as regular users,
        /// then, if getResources is true, from every page of list/RESOURCE as calendar resources.
        /// Unlike the COM-based variants, the result is not sorted.
        /// </summary>
        public List<GroupWiseUser> GetGroupWise2014UserList(Configuration configuration, bool getResources, CancellationToken? cancellationToken = null)
        {
            var users = new List<GroupWiseUser>();
            var client = GetRestClient(configuration);
            string? nextId = null;
            do
            {
                // Cancellation is checked before each page request.
                if (cancellationToken != null) cancellationToken.Value.ThrowIfCancellationRequested();
                RestRequest request = new RestRequest("list/USER", Method.Get);
                request.AddHeader("Accept", "application/json");
                if (nextId != null) request.AddParameter("nextId", nextId, ParameterType.QueryString);
                RestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);
                ProcessRestException(response);
                nextId = GetNextId(response);

                if (response.Data != null && response.Data.Object != null)
                {
                    foreach (var u in response.Data.Object)
                    {
                        var user = new GroupWiseUser();
                        // Null or empty fields become empty strings, and an item whose user name
                        // ends up empty is skipped after mapping.
                        user.UserName = string.IsNullOrEmpty(u.Name) ? string.Empty : u.Name;
                        user.GivenName = string.IsNullOrEmpty(u.GivenName) ? string.Empty : u.GivenName;
                        user.FamilyName = string.IsNullOrEmpty(u.Surname) ? string.Empty : u.Surname;
                        // Joins name, post office and domain with dots, so jsmith, po1 and dom1
                        // give jsmith.po1.dom1. A null part becomes an empty segment.
                        user.ObjectRef = u.Name + "." + u.PostOfficeName + "." + u.DomainName;
                        user.ObjectType = UserType.Regular;
                        if (string.IsNullOrEmpty(user.UserName)) continue;
                        users.Add(user);
                    }
                }
            }
            while (nextId != null);

            // The resource loop starts from a null cursor, because the user loop exits only once
            // nextId is null.
            if (getResources)
            {
                do
                {
                    if (cancellationToken != null) cancellationToken.Value.ThrowIfCancellationRequested();
                    RestRequest request = new RestRequest("list/RESOURCE", Method.Get);
                    request.AddHeader("Accept", "application/json");
                    if (nextId != null) request.AddParameter("nextId", nextId, ParameterType.QueryString);
                    RestResponse<ApiListResponse<ApiUser>> response = client.Execute<ApiListResponse<ApiUser>>(request);
                    // Resource pages use their own status check, which accepts only 200 and names
                    // resources in the error text.
                    if (response.StatusCode == 0) // No connectivity
                    {
                        throw new Exception(response.ErrorMessage);
                    }
                    else if (response.StatusCode != global::System.Net.HttpStatusCode.OK) // Some other issue
                    {
                        throw new Exception(string.Format("Unable to obtain GroupWise resources. Error code: {0}", response.StatusCode));
                    }
                    nextId = GetNextId(response);
                    if (response.Data != null && response.Data.Object != null)
                    {
                        foreach (var u in response.Data.Object)
                        {
                            var user = new GroupWiseUser();
                            user.UserName = string.IsNullOrEmpty(u.Name) ? string.Empty : u.Name;
                            user.GivenName = string.IsNullOrEmpty(u.GivenName) ? string.Empty : u.GivenName;
                            user.FamilyName = string.IsNullOrEmpty(u.Surname) ? string.Empty : u.Surname;
                            user.ObjectRef = u.Name + "." + u.PostOfficeName + "." + u.DomainName;
                            user.ObjectType = UserType.CalendarResource;
                            if (string.IsNullOrEmpty(user.UserName)) continue;
                            users.Add(user);
                        }
                    }
                }
                while (nextId != null);
            }
            return users;
        }

        /// <summary>
        /// Returns the next-page cursor, or null when the response, its body, ResultInfo or NextId
        /// is missing. A null result ends every paging loop.
        /// </summary>
        private static string? GetNextId<T>(RestResponse<ApiListResponse<T>> response)
        {
            if (response != null && response.Data != null && response.Data.ResultInfo != null && response.Data.ResultInfo.NextId != null) return response.Data.ResultInfo.NextId;
            return null;
        }

        /// <summary>
        /// Shared status check for REST replies. Status 0 rethrows the transport error message, and
        /// any status outside 200 to 299 throws with the code.
        /// </summary>
        private static void ProcessRestException(RestResponse response)
        {
            if (response.StatusCode == 0) // No connectivity
            {
                throw new Exception(response.ErrorMessage);
            }
            else if ((int)response.StatusCode < 200 || (int)response.StatusCode > 299) // Some other issue
            {
                throw new Exception(string.Format("Unable to query GroupWise server. Error code: {0}", response.StatusCode));
            }
        }

        /// <summary>
        /// Builds the user list from the admin COM object. Users with a mailbox ID become regular
        /// users, and, if getResources is true, every resource becomes a calendar resource. _system
        /// must be connected first, and the list is sorted before it is returned.
        /// </summary>
        public List<GroupWiseUser> GetGroupWiseUserList(bool getResources, CancellationToken? cancellationToken = null)
        {
            var users = new List<GroupWiseUser>();
            I.Users? u = null;
            I.Resources? r = null;
            try
            {
                // The users collection is released in the finally, even when cancellation
                // interrupts the loop.
                u = _system.Users;
                foreach (I.User user in u)
                {
                    if (cancellationToken != null) cancellationToken.Value.ThrowIfCancellationRequested();
                    // Users without a MailboxID are skipped entirely.
                    if (!string.IsNullOrEmpty(user.MailboxID))
                    {
                        var guser = new GroupWiseUser();
                        guser.UserName = string.IsNullOrEmpty(user.Name) ? string.Empty : user.Name;
                        guser.GivenName = string.IsNullOrEmpty(user.GivenName) ? string.Empty : user.GivenName;
                        guser.FamilyName = string.IsNullOrEmpty(user.Surname) ? string.Empty : user.Surname;
                        // For example, user jsmith in post office po1 of domain dom1 gets
                        // ObjectRef jsmith.po1.dom1.
                        guser.ObjectRef = user.Name + "." + user.PostOffice.Name + "." + user.Domain.Name;
                        guser.ObjectType = UserType.Regular;
                        if (string.IsNullOrEmpty(guser.UserName)) continue;
                        users.Add(guser);
                    }
                }
                if (getResources)
                {
                    // The resources collection is read only when requested and is released in the
                    // same finally as the users collection.
                    r = _system.Resources;
                    foreach (I.Resource res in r)
                    {
                        if (cancellationToken != null) cancellationToken.Value.ThrowIfCancellationRequested();
                        var guser = new GroupWiseUser();
                        guser.UserName = string.IsNullOrEmpty(res.Name) ? string.Empty : res.Name;
                        // A resource has no separate given or family name here, so its name fills
                        // both.
                        guser.GivenName = string.IsNullOrEmpty(res.Name) ? string.Empty : res.Name;
                        guser.FamilyName = string.IsNullOrEmpty(res.Name) ? string.Empty : res.Name;
                        guser.ObjectType = UserType.CalendarResource;
                        guser.ObjectRef = res.Name + "." + res.PostOffice.Name + "." + res.Domain.Name;
                        if (string.IsNullOrEmpty(guser.UserName)) continue;
                        users.Add(guser);
                    }
                }
                users.Sort();
                return users;
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref u);
                ComObjectReleaseUtil.Release(ref r);
            }
        }

        /// <summary>
        /// Returns the sorted names of every user in the connected admin system, skipping empty
        /// names. Unlike GetGroupWiseUserList, it does not filter on mailbox ID.
        /// </summary>
        public List<string> GetUserIDList()
        {
            List<string> users = new List<string>();

            foreach (I.User user in _system.Users)
            {
                if (!string.IsNullOrEmpty(user.Name)) users.Add(user.Name);
            }
            users.Sort();
            return users;
        }
    }
}
