// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: where sites, webs, lists and items are found in the store, and how new ones are made. A site
// collection is made on first use where a context's URL names no site (as SharePoint's own templates make it: the
// standard role definitions, an owners', a members' and a visitors' group, and a document library, or one library
// for each folder already there).
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Maps server-relative URLs onto folders of the local store, and finds, creates and reads the
    /// webs, site collections, lists, users and role assignments kept there as record files.
    /// WebLocation and ListLocation pair a URL with its folder and record file, and their Mutate
    /// calls go through SpStore. OpenWeb, FindWebAt and FindWebContaining walk parent URLs up to
    /// "/", looking for web and site files. A new site collection writes its site and root web
    /// records under a lock on its folder, then turns each subfolder that holds no web or list into
    /// a library.
    /// </summary>
    internal sealed class WebLocation
    {
        internal WebLocation(SpServer server, string url, string siteUrl)
        {
            Server = server;
            Url = SpServer.Normalize(url);
            SiteUrl = SpServer.Normalize(siteUrl);
        }

        internal SpServer Server { get; }

        internal string Url { get; }

        internal string SiteUrl { get; }

        internal string Dir => Server.ToLocal(Url);

        internal string SiteDir => Server.ToLocal(SiteUrl);

        internal string WebFile => Path.Combine(Dir, SpStore.WebFile);

        internal string SiteFile => Path.Combine(SiteDir, SpStore.SiteFile);

        internal string AbsoluteUrl => Server.ToAbsoluteUrl(Url);

        internal bool IsRootWeb => Url == SiteUrl;

        internal WebRecord Web() => SpStore.Read<WebRecord>(WebFile) ?? throw SpStore.NotFound("The web site " + AbsoluteUrl);

        internal SiteRecord Site() => SpStore.Read<SiteRecord>(SiteFile) ?? throw SpStore.NotFound("The site " + Server.ToAbsoluteUrl(SiteUrl));

        internal T MutateWeb<T>(Func<WebRecord, T> action) => SpStore.Mutate(WebFile, action);

        internal T MutateSite<T>(Func<SiteRecord, T> action) => SpStore.Mutate(SiteFile, action);

        internal WebLocation SiteWeb() => new WebLocation(Server, SiteUrl, SiteUrl);

        internal WebLocation ParentWeb() => IsRootWeb ? null : new WebLocation(Server, SpSites.ParentUrl(Url), SiteUrl);

        internal string Combine(string relative) => Url == "/" ? "/" + relative.Trim('/') : Url + "/" + relative.Trim('/');
    }

    internal sealed class ListLocation
    {
        internal ListLocation(WebLocation web, ListRef reference)
        {
            Web = web;
            Reference = reference;
        }

        internal WebLocation Web { get; }

        internal ListRef Reference { get; }

        internal string RootUrl => Web.Combine(Reference.Url);

        internal string Dir => Web.Server.ToLocal(RootUrl);

        internal string File => Path.Combine(Dir, SpStore.ListFile);

        internal string ItemUrl(ItemRecord item) => RootUrl + "/" + item.Path;

        internal T Mutate<T>(Func<ListRecord, T> action) => SpStore.Mutate(File, action);
    }

    internal static partial class SpSites
    {
        internal const string AppLogin = "i:0i.t|ms.sp.ext|app@sharepoint";
        internal const string SystemLogin = "SHAREPOINT\\system";
        internal const string MembershipPrefix = "i:0#.f|membership|";
        internal const int LibraryTemplate = 101;
        internal const int FullControl = 1073741829;
        internal const int Edit = 1073741830;
        internal const int Read = 1073741826;

        internal static string ParentUrl(string url)
        {
            var index = url.LastIndexOf('/');
            return index <= 0 ? "/" : url.Substring(0, index);
        }

        internal static string LeafName(string url) => url.Substring(url.LastIndexOf('/') + 1);

        /// <summary>The web at the context's URL; a site collection is made there on first use.</summary>
        internal static WebLocation OpenWeb(ClientRuntimeContext context, string url)
        {
            var server = context.Server;
            var found = FindWebAt(server, url);
            if (found != null)
            {
                return found;
            }

            // A missing subsite, or a path inside a list, names nothing; elsewhere a new site collection starts.
            if (url != "/" && (System.IO.File.Exists(Path.Combine(server.ToLocal(ParentUrl(url)), SpStore.WebFile)) || FindListAbove(server, url)))
            {
                throw SpStore.NotFound("The web site " + server.ToAbsoluteUrl(url));
            }

            var title = url == "/" ? server.Authority : LeafName(url);
            return CreateSiteCollection(server, url, title, "STS#0", context.CurrentLogin, false);
        }

        /// <summary>The web whose folder is the URL's, or null.</summary>
        internal static WebLocation FindWebAt(SpServer server, string url)
        {
            url = SpServer.Normalize(url);
            if (!System.IO.File.Exists(Path.Combine(server.ToLocal(url), SpStore.WebFile)))
            {
                return null;
            }

            for (var siteUrl = url; ; siteUrl = ParentUrl(siteUrl))
            {
                if (System.IO.File.Exists(Path.Combine(server.ToLocal(siteUrl), SpStore.SiteFile)))
                {
                    return new WebLocation(server, url, siteUrl);
                }

                if (siteUrl == "/")
                {
                    throw SpStore.NotFound("The site of " + server.ToAbsoluteUrl(url));
                }
            }
        }

        /// <summary>The innermost web holding the URL, or null.</summary>
        internal static WebLocation FindWebContaining(SpServer server, string url)
        {
            for (var candidate = SpServer.Normalize(url); ; candidate = ParentUrl(candidate))
            {
                var web = FindWebAt(server, candidate);
                if (web != null || candidate == "/")
                {
                    return web;
                }
            }
        }

        private static bool FindListAbove(SpServer server, string url)
        {
            for (var candidate = ParentUrl(url); ; candidate = ParentUrl(candidate))
            {
                if (System.IO.File.Exists(Path.Combine(server.ToLocal(candidate), SpStore.ListFile)))
                {
                    return true;
                }

                if (candidate == "/")
                {
                    return false;
                }
            }
        }

        internal static WebLocation CreateSiteCollection(SpServer server, string url, string title, string template, string ownerLogin, bool failIfExists)
        {
            url = SpServer.Normalize(url);
            var dir = server.ToLocal(url);
            return SpStore.Locked(dir, () =>
            {
                if (System.IO.File.Exists(Path.Combine(dir, SpStore.WebFile)))
                {
                    if (failIfExists)
                    {
                        throw new ServerException("A site already exists at url " + server.ToAbsoluteUrl(url) + ".", "Microsoft.SharePoint.SPException", -2147024713);
                    }

                    return FindWebAt(server, url);
                }

                var site = new SiteRecord { Id = Guid.NewGuid(), Title = title, Template = template, Created = DateTime.UtcNow };
                site.RoleDefinitions.AddRange(new[]
                {
                    new RoleDefinitionRecord { Id = FullControl, Name = "Full Control", RoleTypeKind = (int)RoleType.Administrator },
                    new RoleDefinitionRecord { Id = 1073741828, Name = "Design", RoleTypeKind = (int)RoleType.WebDesigner },
                    new RoleDefinitionRecord { Id = Edit, Name = "Edit", RoleTypeKind = (int)RoleType.Editor },
                    new RoleDefinitionRecord { Id = 1073741827, Name = "Contribute", RoleTypeKind = (int)RoleType.Contributor },
                    new RoleDefinitionRecord { Id = Read, Name = "Read", RoleTypeKind = (int)RoleType.Reader },
                    new RoleDefinitionRecord { Id = 1073741825, Name = "Limited Access", RoleTypeKind = (int)RoleType.Guest },
                    new RoleDefinitionRecord { Id = 1073741924, Name = "View Only", RoleTypeKind = (int)RoleType.None },
                });
                EnsureUser(site, SystemLogin);
                var owner = EnsureUser(site, ownerLogin);
                owner.IsSiteAdmin = true;
                site.OwnerId = owner.Id;
                var owners = AddGroup(site, title + " Owners");
                var members = AddGroup(site, title + " Members");
                var visitors = AddGroup(site, title + " Visitors");
                owners.Members.Add(owner.Id);

                var web = NewWeb(title, string.Empty, template);
                web.HasUniqueRoleAssignments = true;
                web.RoleAssignments.Add(new RoleAssignmentRecord { PrincipalId = owners.Id, RoleDefinitionIds = { FullControl } });
                web.RoleAssignments.Add(new RoleAssignmentRecord { PrincipalId = members.Id, RoleDefinitionIds = { Edit } });
                web.RoleAssignments.Add(new RoleAssignmentRecord { PrincipalId = visitors.Id, RoleDefinitionIds = { Read } });
                SpStore.Write(Path.Combine(dir, SpStore.SiteFile), site);
                SpStore.Write(Path.Combine(dir, SpStore.WebFile), web);
                var location = new WebLocation(server, url, url);
                AddStartingLibraries(location, template);
                return location;
            });
        }

        internal static WebLocation CreateWeb(WebLocation parent, string leaf, string title, string description, string template, bool inherit)
        {
            var url = parent.Combine(leaf);
            var dir = parent.Server.ToLocal(url);
            var location = new WebLocation(parent.Server, url, parent.SiteUrl);
            SpStore.Locked(dir, () =>
            {
                if (System.IO.File.Exists(Path.Combine(dir, SpStore.WebFile)))
                {
                    throw new ServerException("The Web site address \"" + url + "\" is already in use.", "Microsoft.SharePoint.SPException", -2130575257);
                }

                var web = NewWeb(title, description, template);
                if (!inherit)
                {
                    web.HasUniqueRoleAssignments = true;
                    web.RoleAssignments = EffectiveAssignments(parent);
                }

                SpStore.Write(Path.Combine(dir, SpStore.WebFile), web);
                return 0;
            });
            AddStartingLibraries(location, template);
            return location;
        }

        private static WebRecord NewWeb(string title, string description, string template) => new WebRecord
        {
            Id = Guid.NewGuid(),
            RootFolderId = Guid.NewGuid(),
            Title = title,
            Description = description,
            WebTemplate = template,
            Created = DateTime.UtcNow,
        };

        private static void AddStartingLibraries(WebLocation web, string template)
        {
            var folders = Directory.EnumerateDirectories(web.Dir)
                .Where(d => !Path.GetFileName(d).StartsWith(".", StringComparison.Ordinal)
                            && !System.IO.File.Exists(Path.Combine(d, SpStore.WebFile))
                            && !System.IO.File.Exists(Path.Combine(d, SpStore.ListFile)))
                .Select(Path.GetFileName)
                .ToList();
            if (folders.Count > 0)
            {
                foreach (var folder in folders)
                {
                    CreateList(web, folder, LibraryTemplate, folder);
                }
            }
            else
            {
                var personal = template != null && template.StartsWith("SPSPERS", StringComparison.OrdinalIgnoreCase);
                CreateList(web, "Documents", LibraryTemplate, personal ? "Documents" : "Shared Documents");
            }
        }

        internal static bool IsLibraryTemplate(int template) => template is 101 or 109 or 115 or 119 or 700 or 851;

        internal static ListLocation CreateList(WebLocation web, string title, int template, string url = null)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                throw new ServerException("The list title must not be empty.", "System.ArgumentException", -2147024809);
            }

            var library = IsLibraryTemplate(template);
            var leaf = new string(title.Where(c => "~\"#%&*:<>?/\\{|}".IndexOf(c) < 0).ToArray()).Trim();
            url ??= library ? leaf : "Lists/" + leaf;
            var reference = new ListRef { Id = Guid.NewGuid(), Url = url, Title = title };
            var location = new ListLocation(web, reference);
            web.MutateWeb(record =>
            {
                var lists = record.Lists.Select(r => new ListLocation(web, r)).ToList();
                if (lists.Any(l => string.Equals(l.Reference.Title, title, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ServerException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.  Please choose another title.", "Microsoft.SharePoint.SPException", -2130575342);
                }

                if (lists.Any(l => string.Equals(l.Reference.Url, url, StringComparison.OrdinalIgnoreCase)))
                {
                    reference.Url = url = url + "1";
                }

                var now = DateTime.UtcNow;
                var list = new ListRecord
                {
                    Id = reference.Id,
                    RootFolderId = Guid.NewGuid(),
                    Title = title,
                    BaseTemplate = template,
                    BaseType = library ? 1 : 0,
                    Created = now,
                    LastItemModifiedDate = now,
                    EnableVersioning = library,
                };
                // Real SharePoint lists carry many more built-in fields than the thirteen, or
                // sixteen for a library, that BuiltInFields gives here.
                list.Fields.AddRange(BuiltInFields(library));
                list.RootFolderProperties["vti_x005f_listname"] = StoredValue.From("{" + list.Id.ToString().ToUpperInvariant() + "}");
                Directory.CreateDirectory(location.Dir);
                SpStore.Write(location.File, list);
                record.Lists.Add(reference);
                return 0;
            });
            return location;
        }

        internal static IEnumerable<FieldRecord> BuiltInFields(bool library)
        {
            var fields = new List<(string Name, string Type)>
            {
                ("ID", "Counter"), ("Title", "Text"), ("Created", "DateTime"), ("Modified", "DateTime"), ("Author", "User"),
                ("Editor", "User"), ("ContentType", "Computed"), ("FileRef", "Lookup"), ("FileDirRef", "Lookup"),
                ("FileLeafRef", "File"), ("UniqueId", "Lookup"), ("FSObjType", "Lookup"), ("_UIVersionString", "Text"),
            };
            if (library)
            {
                fields.AddRange(new[] { ("_CheckinComment", "Lookup"), ("CheckoutUser", "User"), ("SMTotalFileStreamSize", "Lookup") });
            }

            return fields.Select(f => new FieldRecord
            {
                Id = SpStore.StableId("field:" + f.Name),
                InternalName = f.Name,
                Title = f.Name,
                TypeAsString = f.Type,
                BuiltIn = true,
                SchemaXml = new XElement("Field",
                    new XAttribute("ID", "{" + SpStore.StableId("field:" + f.Name) + "}"),
                    new XAttribute("Name", f.Name),
                    new XAttribute("StaticName", f.Name),
                    new XAttribute("DisplayName", f.Name),
                    new XAttribute("Type", f.Type),
                    new XAttribute("SourceID", "http://schemas.microsoft.com/sharepoint/v3")).ToString(SaveOptions.DisableFormatting),
            });
        }

        /// <summary>The list field a schema describes; its internal name is the schema's Name when asked to keep it.</summary>
        internal static FieldRecord FieldFromXml(Guid listId, string schemaXml, bool keepInternalName)
        {
            var element = XElement.Parse(schemaXml);
            var displayName = (string)element.Attribute("DisplayName") ?? (string)element.Attribute("Name")
                ?? throw new ServerException("The field schema has no name.", "System.ArgumentException", -2147024809);
            var internalName = keepInternalName && element.Attribute("Name") != null
                ? (string)element.Attribute("Name")
                : XmlConvert.EncodeName(displayName.Replace(" ", "_x0020_"));
            var id = Guid.TryParse((string)element.Attribute("ID"), out var given) ? given : Guid.NewGuid();
            element.SetAttributeValue("ID", "{" + id + "}");
            element.SetAttributeValue("Name", internalName);
            element.SetAttributeValue("StaticName", (string)element.Attribute("StaticName") ?? internalName);
            element.SetAttributeValue("DisplayName", displayName);
            if (element.Attribute("SourceID") == null)
            {
                element.SetAttributeValue("SourceID", "{" + listId + "}");
            }

            return new FieldRecord
            {
                Id = id,
                InternalName = internalName,
                Title = displayName,
                TypeAsString = (string)element.Attribute("Type") ?? "Text",
                SchemaXml = element.ToString(SaveOptions.DisableFormatting),
            };
        }

        internal static PrincipalRecord AddGroup(SiteRecord site, string title)
        {
            var group = new PrincipalRecord { Id = site.NextPrincipalId++, LoginName = title, Title = title, PrincipalType = (int)Utilities.PrincipalType.SharePointGroup };
            site.Principals.Add(group);
            return group;
        }

        /// <summary>The login of a claims login, an email address or a Windows account, in the site's form.</summary>
        internal static string NormalizeLogin(string login)
        {
            login = login?.Trim() ?? string.Empty;
            if (login.IndexOf('|') < 0 && login.Contains('@'))
            {
                return MembershipPrefix + login.ToLowerInvariant();
            }

            return login;
        }

        internal static PrincipalRecord FindPrincipal(SiteRecord site, string input)
        {
            var login = NormalizeLogin(input);
            return site.Principals.FirstOrDefault(p => string.Equals(p.LoginName, login, StringComparison.OrdinalIgnoreCase))
                   ?? site.Principals.FirstOrDefault(p => !string.IsNullOrEmpty(p.Email) && string.Equals(p.Email, input, StringComparison.OrdinalIgnoreCase))
                   ?? site.Principals.FirstOrDefault(p => string.Equals(p.Title, input, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The site's user for a login, added to the site on first use.</summary>
        internal static PrincipalRecord EnsureUser(SiteRecord site, string input)
        {
            var existing = FindPrincipal(site, input);
            if (existing != null)
            {
                return existing;
            }

            // Any login not yet in the site becomes a new user here, with no directory lookup.
            // SharePoint's own EnsureUser fails for a name it cannot resolve.
            var login = NormalizeLogin(input);
            string title;
            string email = null;
            if (login.StartsWith(MembershipPrefix, StringComparison.OrdinalIgnoreCase))
            {
                email = title = login.Substring(MembershipPrefix.Length);
            }
            else if (login == SystemLogin)
            {
                title = "System Account";
            }
            else if (login == AppLogin)
            {
                title = "SharePoint App";
            }
            else
            {
                title = login.Substring(login.LastIndexOfAny(new[] { '|', '\\' }) + 1);
            }

            var user = new PrincipalRecord { Id = site.NextPrincipalId++, LoginName = login, Title = title, Email = email, PrincipalType = (int)Utilities.PrincipalType.User };
            site.Principals.Add(user);
            return user;
        }

        /// <summary>The role assignments a web has, its own or those it inherits from its parents.</summary>
        internal static List<RoleAssignmentRecord> EffectiveAssignments(WebLocation web)
        {
            for (var current = web; current != null; current = current.ParentWeb())
            {
                var record = current.Web();
                if (record.HasUniqueRoleAssignments || current.IsRootWeb)
                {
                    return Copy(record.RoleAssignments);
                }
            }

            return new List<RoleAssignmentRecord>();
        }

        /// <summary>The role assignments an item has, its own or those of its folders, its list or its web.</summary>
        internal static List<RoleAssignmentRecord> EffectiveAssignments(ListLocation location, ListRecord list, ItemRecord item)
        {
            for (var path = item?.Path; path != null; path = path.Contains('/') ? path.Substring(0, path.LastIndexOf('/')) : null)
            {
                var current = list.Items.FirstOrDefault(i => i.Path == path);
                if (current != null && current.HasUniqueRoleAssignments)
                {
                    return Copy(current.RoleAssignments);
                }
            }

            return list.HasUniqueRoleAssignments ? Copy(list.RoleAssignments) : EffectiveAssignments(location.Web);
        }

        private static List<RoleAssignmentRecord> Copy(IEnumerable<RoleAssignmentRecord> assignments) =>
            assignments.Select(a => new RoleAssignmentRecord { PrincipalId = a.PrincipalId, RoleDefinitionIds = a.RoleDefinitionIds.ToList() }).ToList();

        /// <summary>The site collections in and under a folder (the tenant's sites).</summary>
        internal static IEnumerable<WebLocation> SiteCollectionsUnder(SpServer server, string url)
        {
            var pending = new Stack<string>();
            pending.Push(server.ToLocal(url));
            while (pending.Count > 0)
            {
                var dir = pending.Pop();
                if (!Directory.Exists(dir) || System.IO.File.Exists(Path.Combine(dir, SpStore.ListFile)))
                {
                    continue;
                }

                if (System.IO.File.Exists(Path.Combine(dir, SpStore.SiteFile)))
                {
                    var siteUrl = server.ToServerRelative(dir);
                    yield return new WebLocation(server, siteUrl, siteUrl);
                }

                foreach (var sub in Directory.EnumerateDirectories(dir).OrderByDescending(d => d, StringComparer.Ordinal))
                {
                    if (!Path.GetFileName(sub).StartsWith(".", StringComparison.Ordinal))
                    {
                        pending.Push(sub);
                    }
                }
            }
        }

        /// <summary>
        /// The servers of a tenant: for an http(s) URL, every host whose first label is the tenant's name with or
        /// without "-admin" or "-my" (contoso, contoso-my, contoso-admin); for a folder, that folder alone.
        /// </summary>
        internal static IEnumerable<(SpServer Server, string Url)> TenantScopes(ClientRuntimeContext context)
        {
            var server = context.Server;
            if (server.IsFile)
            {
                yield return (server, context.WebServerRelativeUrl);
                yield break;
            }

            var uri = new Uri(server.Authority);
            var tenant = TenantName(uri.Host);
            if (!Directory.Exists(SpServer.DataRoot))
            {
                yield break;
            }

            foreach (var hostDir in Directory.EnumerateDirectories(SpServer.DataRoot).OrderBy(d => d, StringComparer.Ordinal))
            {
                var host = Path.GetFileName(hostDir);
                if (string.Equals(TenantName(host), tenant, StringComparison.OrdinalIgnoreCase))
                {
                    yield return (SpServer.ForHost(uri.Scheme, host), "/");
                }
            }
        }

        internal static string TenantName(string host)
        {
            var label = host.Split('.')[0];
            foreach (var suffix in new[] { "-admin", "-my" })
            {
                if (label.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    return label.Substring(0, label.Length - suffix.Length);
                }
            }

            return label;
        }

        /// <summary>Where a user's personal site goes: under "personal/" on the tenant's "-my" host, or the folder's.</summary>
        internal static (SpServer Server, string Url) PersonalSite(ClientRuntimeContext context, string email)
        {
            var name = new string(email.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            var server = context.Server;
            if (server.IsFile)
            {
                var baseUrl = context.WebServerRelativeUrl == "/" ? string.Empty : context.WebServerRelativeUrl;
                return (server, baseUrl + "/personal/" + name);
            }

            var uri = new Uri(server.Authority);
            var rest = uri.Host.Contains('.') ? uri.Host.Substring(uri.Host.IndexOf('.')) : string.Empty;
            return (SpServer.ForHost(uri.Scheme, TenantName(uri.Host) + "-my" + rest), "/personal/" + name);
        }
    }
}
