/// <summary>
/// How a parent folder id joins an IdTracker: a parent or collection id becomes the current id,
/// a secondary id goes straight into the collected set.
/// </summary>
internal enum ParentFolderKind
{
    Parent,
    Collection,
    Secondary
}
