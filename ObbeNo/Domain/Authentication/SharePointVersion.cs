namespace ObbeNo.Domain.Authentication;

/// <summary>
/// The version of an on-premises SharePoint source; each stands for the source platform of the
/// same name.
/// </summary>
public enum SharePointVersion
{
    SharePoint2013,
    SharePoint2016,
    SharePoint2019
}
