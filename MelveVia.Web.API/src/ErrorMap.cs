namespace MelveVia.Web.API
{
    /// <summary>
    /// Message templates of the request validators; $PROPERTY$ stands for the field's name.
    /// </summary>
    public static class ErrorMap
    {
        public const string NotEmptyErr = "$PROPERTY$ must not be empty.";
    }
}
