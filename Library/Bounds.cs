/// <summary>
/// Holds an integer minimum and maximum as mutable public fields.
/// </summary>
internal struct Bounds
{
    public int Minimum;
    public int Maximum;
}
