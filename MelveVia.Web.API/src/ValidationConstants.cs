namespace MelveVia.Web.API
{
    /// <summary>
    /// Messages of the request validators.
    /// </summary>
    public static class ValidationConstants
    {
        public const string IdIsRequired = "The id is required.";

        public const string ValueIsRequired = "A value is required.";

        public const string ValueIsInvalid = "The value is invalid.";
    }
}
