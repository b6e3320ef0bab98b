namespace Properties
{
    /// <summary>
    /// Stand-in for the service controller's resource texts (its .resx is not in the repository).
    /// It decodes nothing: each text is its own name.
    /// </summary>
    internal static class Resources
    {
        internal static string Ew => nameof(Ew);

        internal static string Ex => nameof(Ex);

        internal static string Ey => nameof(Ey);

        internal static string Ez => nameof(Ez);
    }
}
