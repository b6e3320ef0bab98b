// Part of the stand-in for the SharePoint client object model (package Microsoft.SharePointOnline.CSOM), which no
// registry serves: the client context, the client objects and their loading. As with the real client, calls that
// change something are queued and run in order by ExecuteQuery, and Load/LoadQuery read the objects (and what their
// expressions reach) from the store at that point. A property read before any load reads the store then.
using System.Collections;
using System.Linq.Expressions;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<Action> _pending = new List<Action>();

        public ClientRuntimeContext(string webFullUrl)
        {
            Server = SpServer.Parse(webFullUrl, out var serverRelativeUrl);
            WebServerRelativeUrl = serverRelativeUrl;
            Url = webFullUrl.TrimEnd('/');
        }

        public string Url { get; }

        public ICredentials Credentials { get; set; }

        public int RequestTimeout { get; set; } = 180000;

        public bool DisableReturnValueCache { get; set; }

        public Dictionary<string, object> StaticObjects { get; } = new Dictionary<string, object>();

        /// <summary>Raised before each web request; the stand-in sends none, so it is never raised.</summary>
#pragma warning disable CS0067
        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;
#pragma warning restore CS0067

        internal SpServer Server { get; }

        internal string WebServerRelativeUrl { get; }

        /// <summary>The login the context acts as: the Windows account of network credentials, else the app.</summary>
        internal string CurrentLogin => Credentials is NetworkCredential network && !string.IsNullOrEmpty(network.UserName)
            ? "i:0#.w|" + (string.IsNullOrEmpty(network.Domain) ? network.UserName : network.Domain + "\\" + network.UserName)
            : SpSites.AppLogin;

        internal void Enqueue(Action action) => _pending.Add(action);

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null)
            {
                throw new ArgumentNullException(nameof(clientObject));
            }

            var compiled = retrievals.Select(r => r.Compile()).ToList();
            Enqueue(() =>
            {
                clientObject.Reload();
                foreach (var retrieval in compiled)
                {
                    Retrieve(() => retrieval(clientObject));
                }
            });
        }

        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects) where T : ClientObject
        {
            var result = new QueryResult<T>();
            Enqueue(() =>
            {
                (clientObjects as ClientObject)?.Reload();
                result.Items = clientObjects.ToList();
            });
            return result;
        }

        /// <summary>Runs what was queued, in order; the first failure stops the batch and is thrown.</summary>
        public virtual void ExecuteQuery()
        {
            var batch = _pending.ToList();
            _pending.Clear();
            foreach (var action in batch)
            {
                action();
            }
        }

        public void Dispose()
        {
            _pending.Clear();
        }

        /// <summary>Evaluates one load expression; what it reaches is read, and a null object on the way is no error.</summary>
        internal static void Retrieve(Func<object> retrieval)
        {
            try
            {
                var value = retrieval();
                if (value is ClientObject reached)
                {
                    reached.Touch();
                }

                if (value is IEnumerable many and not string)
                {
                    foreach (var element in many)
                    {
                        (element as ClientObject)?.Touch();
                    }
                }
            }
            catch (ServerObjectNullReferenceException)
            {
            }
        }

        private sealed class QueryResult<T> : IEnumerable<T>
        {
            internal List<T> Items { get; set; } = new List<T>();

            public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        private Web _web;
        private Site _site;

        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
        }

        public Web Web => _web ??= new Web(this, () => SpSites.OpenWeb(this, WebServerRelativeUrl));

        public Site Site => _site ??= new Site(this, () => SpSites.OpenWeb(this, WebServerRelativeUrl).SiteWeb());
    }

    public class ClientObject
    {
        private readonly List<ClientObject> _children = new List<ClientObject>();
        private bool _fetched;

        internal ClientObject(ClientRuntimeContext context)
        {
            Context = context;
        }

        public ClientRuntimeContext Context { get; }

        /// <summary>True once a load found no object on the server; null before any load.</summary>
        public bool? ServerObjectIsNull { get; internal set; }

        /// <summary>Reads the object again at the next ExecuteQuery.</summary>
        public void RefreshLoad() => Context.Enqueue(Reload);

        /// <summary>Reads the object from the store, unless it was read already.</summary>
        internal void Touch()
        {
            if (!_fetched)
            {
                Fetch();
                _fetched = true;
            }
        }

        /// <summary>Reads the object again, and lets everything reached from it read again on its next use.</summary>
        internal void Reload()
        {
            Invalidate();
            Touch();
        }

        internal void MarkFetched() => _fetched = true;

        internal void Invalidate()
        {
            _fetched = false;
            foreach (var child in _children)
            {
                child.Invalidate();
            }
        }

        internal T Child<T>(ref T field, Func<T> create) where T : ClientObject
        {
            if (field == null)
            {
                field = create();
                _children.Add(field);
            }

            return field;
        }

        /// <summary>Takes the object's values from the store.</summary>
        internal virtual void Fetch()
        {
        }

        internal void ThrowIfNull()
        {
            Touch();
            if (ServerObjectIsNull == true)
            {
                throw new ServerObjectNullReferenceException();
            }
        }
    }

    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T> where T : ClientObject
    {
        private List<T> _items = new List<T>();

        internal ClientObjectCollection(ClientRuntimeContext context) : base(context)
        {
        }

        public int Count
        {
            get
            {
                Touch();
                return _items.Count;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            Touch();
            return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal sealed override void Fetch() => _items = FetchItems().ToList();

        internal virtual IEnumerable<T> FetchItems() => Enumerable.Empty<T>();
    }

    public class ClientResult<T>
    {
        public T Value { get; internal set; }
    }

    public static class ClientObjectQueryableExtension
    {
        /// <summary>Loads the given properties of each object as the collection is read.</summary>
        public static IEnumerable<T> Include<T>(this IEnumerable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            var compiled = retrievals.Select(r => r.Compile()).ToList();
            foreach (var clientObject in clientObjects)
            {
                foreach (var retrieval in compiled)
                {
                    ClientRuntimeContext.Retrieve(() => retrieval(clientObject));
                }

                yield return clientObject;
            }
        }
    }

    public class ServerException : Exception
    {
        internal ServerException(string message, string serverErrorTypeName, int serverErrorCode) : base(message)
        {
            ServerErrorTypeName = serverErrorTypeName;
            ServerErrorCode = serverErrorCode;
        }

        public string ServerErrorTypeName { get; }

        internal int ServerErrorCode { get; }
    }

    /// <summary>Thrown when a property of an object that the server did not find is read.</summary>
    internal sealed class ServerObjectNullReferenceException : InvalidOperationException
    {
        internal ServerObjectNullReferenceException() : base("The object is associated with property-less server object, or the server object does not exist.")
        {
        }
    }

    public class WebRequestEventArgs : EventArgs
    {
        internal WebRequestEventArgs(WebRequestExecutor executor)
        {
            WebRequestExecutor = executor;
        }

        public WebRequestExecutor WebRequestExecutor { get; }
    }

    public class WebRequestExecutor
    {
        internal WebRequestExecutor(HttpWebRequest webRequest)
        {
            WebRequest = webRequest;
        }

        public WebHeaderCollection RequestHeaders => WebRequest.Headers;

        public HttpWebRequest WebRequest { get; }
    }
}
