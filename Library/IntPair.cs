/// <summary>
/// Mutable value type holding two int fields, First and Second, with no behavior.
/// </summary>
internal struct IntPair
{
    public int First;

    public int Second;
}
