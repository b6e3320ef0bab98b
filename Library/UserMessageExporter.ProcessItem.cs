using MelveVia.Migrate.Migration.Core;

internal sealed partial class UserMessageExporter
{
    /// <summary>
    /// Takes a generated message as the item to save, after the common post-processing.
    /// </summary>
    public bool ProcessItem(IInternalMailMessage mail, IUserStatistics statistics)
    {
        _emailMessage = mail;
        PostProcessMessage(statistics, _user);
        return true;
    }
}
