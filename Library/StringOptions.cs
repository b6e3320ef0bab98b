/// <summary>
/// Option flags of the string table (StringTable sets bit 16 in its static constructor); the
/// missing half of StringTable.
/// </summary>
[System.Flags]
internal enum StringOptions
{
    None = 0
}
