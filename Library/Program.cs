internal sealed partial class InvocationTypes
{
    /// <summary>
    /// Delegate shape taking one object plus an object array, returning object.
    /// </summary>
    private delegate object LateBoundInvoker(object p0, object[] p1);
}
