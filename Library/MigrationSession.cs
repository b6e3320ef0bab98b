/// <summary>
/// How a migration's SharePoint client context signs in; MigrationSettings carries it.
/// </summary>
internal enum MigrationSession
{
    /// <summary>
    /// App-only: the app's own token, with no user.
    /// </summary>
    AppsOnly
}
