/*
 * Runs a caller-supplied request and treats an HTTP 404 from the Google API as success, so a
 * lookup of the nonexistent ProbeId can confirm access; every other exception propagates.
 */
using System;
using MelveVia.Migrate.Common;
using Google;

namespace MelveVia.Migrate.Migration.Google.LinkParser
{
    public static class GoogleEditorApiProbe
    {
        public const string ProbeId = "melvevia-link-parser-connection-probe-does-not-exist";

        public static void Execute(Action request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            try
            {
                request();
            }
            catch (GoogleApiException ex) when (ex.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Missing probe id proves authentication, API enablement, quota project, and routing.
            }
        }
    }
}
