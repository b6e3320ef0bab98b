namespace MelveVia.Web.API.Constants
{
    /// <summary>
    /// Messages of the responses that filters write themselves.
    /// </summary>
    public static class ResponseMessageConstants
    {
        public static class ResponseMessages
        {
            public const string Flamingo = "This action is not available to Flamingo accounts.";
        }
    }
}
