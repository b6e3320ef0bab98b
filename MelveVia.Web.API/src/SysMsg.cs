namespace MelveVia.Web.API
{
    /// <summary>
    /// Keys of the system messages (see <see cref="Translator"/>): each member gives its own name.
    /// </summary>
    public static class SysMsg
    {
        public static string MsgBatchHelper => nameof(MsgBatchHelper);
    }
}
