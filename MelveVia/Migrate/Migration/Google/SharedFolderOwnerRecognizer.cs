using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google;

public class SharedFolderOwnerRecognizer : ISharedFolderOwnerRecognizer
{
    private readonly Core.Configuration _configuration;
    private readonly HashSet<string> _recognizedPrincipals;

    /// <summary>
    /// Recognize owner if we have a valid shared folder owner recognizer
    /// Algorithm:
    ///     1. Check if the owner is in the recognized principals
    ///     2. Check if the owner can be located in the export name using user configurations
    ///     3. Check if the owner is a domain replacement
    /// </summary>
    /// <param name="configuration"></param>
    public SharedFolderOwnerRecognizer(Core.Configuration configuration)
    {
        _configuration = configuration;
        // Built once at construction, so later changes to the user configurations are not seen by
        // this instance.
        _recognizedPrincipals = GetRecognizedPrincipals();
    }
    
    /// <summary>
    /// Steps 1 and 2 compare the email as given, while step 3 lowercases it before the table
    /// lookup.
    /// </summary>
    public bool IsOwnerRecognized(string ownerEmail)
    {
        //1
        if (_recognizedPrincipals.Contains(ownerEmail))
        {
            return true;
        }
        //2
        if (_configuration.LocateUserFromExportName(ownerEmail) != null)
        {
            return true;
        }

        //3
        if (DomainReplacer.GetDomainReplacementsTable(_configuration)?.ContainsKey(ownerEmail.ToLowerInvariant()) ==
            true)
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Get user mappings to migrate, used in cases where domain replacement is used
    /// </summary>
    /// <returns></returns>
    private HashSet<string> GetRecognizedPrincipals()
    {
        // Only mappings that are Google users on both sides count, and their export names are
        // qualified to full emails.
        return _configuration.UserConfigurations
            .Where(uc => uc.ExportObjectType == UserType.GoogleUser && uc.ObjectType == UserType.GoogleUser)
            .Select(uc => uc.ExportName) //This is needed as we need to match the export owners
            .Select(ResolveExportEmail)
            .ToHashSet();
    }

    private string ResolveExportEmail(string name)
    {
        if (!name.Contains("@"))
        {
            return name + "@" + _configuration.ExportDomain;
        }

        return name;
    }
}
