/*
 * Extension that sets a User-Agent header on a RestSharp request, with the value taken from
 * VersionHelper.GetUserAgent.
 */
using MelveVia.Migrate.Common;
using RestSharp;

namespace MelveVia.Migrate.Migration.Core.Extensions
{
    public static class RestRequestExtensions
    {
        public static void AddUserAgentHeader(this RestRequest request)
        {
            request.AddHeader("User-Agent", VersionHelper.GetUserAgent());
        }
    }
}
