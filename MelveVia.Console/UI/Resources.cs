/// <summary>
/// The console's text resources that its forms name and no file holds.
/// </summary>
internal static class Resources
{
    internal static string CancelUpdateGrpc => "The secondary machines are still being updated. Cancel the update and close the window?";
}
