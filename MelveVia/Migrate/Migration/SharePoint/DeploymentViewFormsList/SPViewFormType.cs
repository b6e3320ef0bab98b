namespace MelveVia.Migrate.Migration.SharePoint.DeploymentViewFormsList
{
    /// <summary>
    /// The kind of a view form in the package's view forms list; no caller names a value.
    /// </summary>
    public enum SPViewFormType
    {
    }
}
