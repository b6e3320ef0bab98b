/*
 * Serializes an object to camel-case JSON, optionally gzips it, and POSTs it to a URL through
 * RestSharp, reporting the outcome as a bool. Send and SendAsync both get the body bytes from
 * PrepareData and the headers and body from CreateRequest; one blocks on the call and the other
 * awaits it. Any exception inside their try blocks is logged and turned into false, and only a 200
 * status counts as success.
 */
using System.Text;
using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using RestSharp;
using System.IO.Compression;
using MelveVia.Migrate.Common.Utils;
using System.Net;

namespace MelveVia.Migrate.Migration.Core
{
    public class DataDispatcher : IDataDispatcher
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(DataDispatcher));

        public DataDispatcher()
        {
        }

        public bool Send<T>(T data, string url, bool gzipData = false)
        {
            try
            {
                var gzippedData = PrepareData(data, gzipData);
                // A new client is built on each call, aimed at the given url and carrying the
                // program's user agent.
                var client = RestClientFactory.CreateRestClient(new RestClientOptions(url) {UserAgent = VersionHelper.GetUserAgent()});
                var restRequest = CreateRequest(gzipData, gzippedData);

                Log.Debug("sending the data to '{0}'", url);

                var response = client.Execute(restRequest);

                Log.Debug("the server has returned response with code '{0}'", response.StatusCode.ToString("G"));

                // Only 200 counts as success, so a 201 or 204 reply also returns false.
                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while sending the request to '" + url);
                return false;
            }
        }

        public async Task<bool> SendAsync<T>(T data, string url, bool gzipData = false)
        {
            try
            {
                var gzippedData = PrepareData(data, gzipData);
                var client = RestClientFactory.CreateRestClient(new RestClientOptions(url) {UserAgent = VersionHelper.GetUserAgent()});

                var restRequest = CreateRequest(gzipData, gzippedData);

                Log.Debug("sending the data to '{0}'", url);

                // ExecutePostAsync sends the request as a POST, which matches the method that
                // CreateRequest sets.
                var response = await client.ExecutePostAsync(restRequest);

                Log.Debug("the server has returned response with code '{0}'", response.StatusCode.ToString("G"));

                return response.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while sending the request to '" + url);
                return false;
            }
        }

        private byte[] PrepareData<T>(T data, bool gzipData)
        {
            // Nulls are omitted and names camel-cased, so an object with Name "x" and a null Note
            // becomes {"name":"x"}.
            var serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };

            var serializedData = JsonConvert.SerializeObject(data, Formatting.None, serializerSettings);
            var rawData = Encoding.UTF8.GetBytes(serializedData);

            if (!gzipData) return rawData;

            using var ms = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable after the GZipStream is disposed.
            // Closing this block before reading flushes the compressed data and the gzip trailer
            // into the buffer.
            using (var gzip = new GZipStream(ms, CompressionMode.Compress, true))
            {
                gzip.Write(rawData, 0, rawData.Length);
            }
            // Rewinds the stream so the Read below copies the whole compressed buffer from its
            // start.
            ms.Position = 0;

            var gzippedData = new byte[ms.Length];
            ms.Read(gzippedData, 0, gzippedData.Length);

            return gzippedData;
        }

        private RestRequest CreateRequest(bool gzipData, byte[] gzippedData)
        {
            var restRequest = new RestRequest
            {
                Method = Method.Post
            };

            // The gzip branch marks the body as compressed bytes, and the other branch sends it as
            // plain JSON. The gzippedData parameter holds whichever form PrepareData produced.
            if (gzipData)
            {
                restRequest.AddHeader("Content-Type", "application/octet-stream");
                restRequest.AddHeader("Accept", "application/octet-stream");
                restRequest.AddHeader("Content-Encoding", "gzip");

                restRequest.AddParameter("application/octet-stream", gzippedData, ParameterType.RequestBody);
            }
            else
            {
                restRequest.AddHeader("Content-Type", "application/json");

                restRequest.AddParameter("application/json", gzippedData, ParameterType.RequestBody);
            }

            return restRequest;
        }
    }
}
