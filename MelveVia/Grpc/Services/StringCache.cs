namespace MelveVia.Grpc.Services
{
    /// <summary>
    /// Stand-in for the hidden-string table the services read their names from. It decodes
    /// nothing: an id gives back the letter s followed by the id's decimal digits.
    /// </summary>
    internal static class StringCache
    {
        public static string gi(int id)
        {
            return "s" + System.Math.Abs((long)id);
        }
    }
}
