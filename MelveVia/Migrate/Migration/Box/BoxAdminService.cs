/*
 * Builds migration user configurations from Box users, read through a BoxServiceReader created
 * once in the constructor. The export name is the lowercased login, and the import name is the
 * lowercased part of the login returned by StringUtil.GetEmailNamePart. The display name is split
 * into given and family names. Every entry processes only the user and documents, and gets a
 * freshly generated 10-character password.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Box;

public class BoxAdminService
{
    private readonly BoxServiceReader _reader;
    private readonly Configuration _configuration;

    public BoxAdminService(Configuration configuration, string userId, string userEmail, string adminEmail)
    {
        _configuration = configuration;
        _reader = new BoxServiceReader(_configuration, userId, userEmail, adminEmail, false, 0);
    }

    public List<UserConfiguration> GetUserList(CancellationToken? cancellationToken = null)
    {
        List<UserConfiguration> users = new();

        // Passes a limit of 1,000 and the token to the reader; the token is also checked per user,
        // so cancellation stops between entries.
        foreach (BoxUser boxUser in _reader.GetUsers(limit: 1_000, cancellationToken: cancellationToken))
        {
            cancellationToken?.ThrowIfCancellationRequested();

            SplitName(boxUser.Name, out string givenName, out string familyName);

            users.Add(new UserConfiguration
            (
                _configuration)
                {
                    ExportName = boxUser.Login.ToLowerInvariant(),
                    ImportName = StringUtil.GetEmailNamePart(boxUser.Login).ToLowerInvariant(),
                    GivenName = givenName,
                    FamilyName = familyName,
                    ObjectType = UserType.User,
                    ExportObjectType = UserType.User,
                    ProcessMail = false,
                    ProcessCalendar = false,
                    ProcessContacts = false,
                    ProcessUser = true,
                    ProcessDocuments = true,
                    Password = PasswordGenerator.Generate(10),
                }
            );
        }

        return users;
    }

    /// <summary>
    /// Null or empty names give a resolved placeholder for both parts. Otherwise the first
    /// space-separated part is the given name, and the rest are joined with a resolved string and
    /// trimmed, so "A B C" gives "A" plus "B" and "C" joined. An empty remainder also becomes the
    /// placeholder.
    /// </summary>
    private void SplitName(string? name, out string givenName, out string familyName)
    {
        if (string.IsNullOrEmpty(name))
        {
            givenName = StringResolver.Resolve(-1142969430);
            familyName = StringResolver.Resolve(-1142969430);
            return;
        }

        string[] parts = name.Split(' ');

        if (parts.Length >= 1)
        {
            givenName = parts[0];
            familyName = string.Join(StringResolver.Resolve(-1142969384), parts.Where((_, index) => index >= 1)).Trim();
            familyName = string.IsNullOrEmpty(familyName) ? StringResolver.Resolve(-1142969430) : familyName;
        }
        else
        {
            givenName = StringResolver.Resolve(-1142969430);
            familyName = StringResolver.Resolve(-1142969430);
        }
    }
}
