internal sealed partial class CngTypeHost
{
    private struct KeyFlag
    {
        public bool IsSet;
    }

    /// <summary>
    /// Callback taking the owning host and a db value.
    /// </summary>
    private delegate void Slot(CngTypeHost owner, db value);
}
