internal sealed partial class InternalDispatcher {
  private struct State {
    /// <summary>
    /// Defaults to false, so a fresh State reads as unset.
    /// </summary>
    public bool IsSet;
  }

  /// <summary>
  /// Takes the dispatcher as a parameter, so the handler needs no captured instance.
  /// </summary>
  private delegate void Handler(InternalDispatcher owner, bf argument);
}
