using System.Text.RegularExpressions;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;
using Independentsoft.Exchange;
using NLog;
using Folder = Independentsoft.Exchange.Folder;
using Message = Independentsoft.Exchange.Message;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Email;
/// <summary>
/// Service that handles the discovery of mail items within a given mailbox.
/// </summary>
/// <seealso cref="IMailItemDiscoveryService{EmailScanItem}" />
public partial class ExchangeMailDiscoveryService : IEmailDiscoveryService
{
    #region Fields
    /// <summary>
    /// <see cref="Logger"/> instance.
    /// </summary>
    static readonly Logger Logger = LogManager.GetLogger(StringResolver.GetString(1588476233));

    /// <summary>
    /// Descriptor of the user for whom scanning of the mailbox is being carried out.
    /// </summary>
    private readonly ItemToScan _user;

    /// <summary>
    /// The execution configuration.
    /// </summary>
    private readonly Configuration _configuration;

    /// <summary>
    /// A wrapper object around an EWS service.
    /// </summary>
    private readonly IAuthenticatedService _service;

    /// <summary>
    /// IGenericSqliteBackedDictionary&lt;ExchangeScanFolder&gt; instance.
    /// </summary>
    private readonly IGenericSqliteBackedDictionary<ExchangeScanFolder> _folders;

    /// <summary>
    /// Gets the pattern for message class names to include.
    /// </summary>
    private readonly List<WildcardRegex> _includedMessageRegex;

    /// <summary>
    /// Gets the pattern for message class names to exclude.
    /// </summary>
    private readonly List<WildcardRegex> _excludedMessageRegex;

    /// <summary>
    /// <see cref="IUserErrorTracker"/> instance for tracking errors.
    /// </summary>
    private readonly IUserErrorTracker _errorTracker;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor for the  EmailDiscoveryServiceCreator to be used during migration analysis runs
    /// </summary>
    /// <param name="user">The user.</param>
    /// <param name="configuration">A configuration.</param>
    /// <param name="service">An authenticated service wrapper object.</param>
    /// <param name="folders">The folders.</param>
    /// <param name="errorTracker">The error tracker.</param>
    /// <exception cref="System.ArgumentNullException">service</exception>
    public ExchangeMailDiscoveryService(ItemToScan user, Configuration configuration, IAuthenticatedService service, IGenericSqliteBackedDictionary<ExchangeScanFolder> folders,
        IUserErrorTracker errorTracker)
    {
        _user = user ?? throw new ArgumentNullException(StringResolver.GetString(1588476032));
        _configuration = configuration ?? throw new ArgumentNullException(StringResolver.GetString(1588476285));
        _service = service ?? throw new ArgumentNullException(StringResolver.GetString(1588476266));
        _folders = folders ?? throw new ArgumentNullException(StringResolver.GetString(1588476263));

        // Patterns are built once per service and match case-insensitively; with an empty include
        // list every item is rejected.
        _includedMessageRegex = _configuration.ExchangeWsIncludedItemTypes.Select(v => new WildcardRegex(v, RegexOptions.IgnoreCase)).ToList();
        _excludedMessageRegex = _configuration.ExchangeWsExcludedItemTypes.Select(v => new WildcardRegex(v, RegexOptions.IgnoreCase)).ToList();

        _errorTracker = errorTracker ?? throw new ArgumentNullException(StringResolver.GetString(1588476252));
    }
    #endregion


    #region IEmailDiscoveryService Members
    /// <summary>
    /// Performs the discovery action.
    /// The generic Key used for adding items to the return result will be the items entry unique identifier.
    /// </summary>
    /// <returns></returns>
    public IGenericSqliteBackedDictionary<EmailScanItem> Find() => this.Find(CancellationToken.None);
    #endregion

    #region Private
    /// <summary>
    /// Taking an EWS item and folder within which it resides, attempt to extract an EmailScanItem, returning null if it does not meet critera.
    /// </summary>
    /// <param name="v">The v.</param>
    /// <param name="folder">The folder.</param>
    /// <returns></returns>
    private EmailScanItem? CreateEmailScanItem(Independentsoft.Exchange.Item v, ExchangeScanFolder folder)
    {
        //Ensure the ItemClass of the item matches the configured values for inclusion
        if (!_includedMessageRegex.Any(w => w.IsMatch(v.ItemClass)) || _excludedMessageRegex.Any(w => w.IsMatch(v.ItemClass)))
        {
            // An item is kept only when at least one include pattern matches its class and no
            // exclude pattern does, so exclusion wins over inclusion.
            Logger.Warn(StringResolver.GetString(1588477745), v.Subject ?? StringResolver.GetString(1588477925), v.ItemClass);
            return null;
        }

        // Items that pass the class filter but are not Message instances are dropped without a
        // warning.
        if (v is not Message message)
            return null;

        // Each item records the single folder it was found in, and that folder is always marked as
        // not reserved here.
        var email = new EmailScanFolder
        {
            Key = folder.Id,
            Name = folder.Name,
            IsSubFolderOfInbox = folder.Type == ExchangeFolderType.SubFolderOfInbox,
            IsReserved = false
        };


        return new EmailScanItem
        {
            Date = message.IsDraft ? v.CreatedTime : message.ReceivedTime,
            HasAttachments = v.HasAttachments,
            IsArchived = folder.Type == ExchangeFolderType.Archive,
            IsDeleted = folder.Type == ExchangeFolderType.DeletedItems,
            IsJunkMail = folder.Type == ExchangeFolderType.Junk,
            IsFromPublicFolder = folder.Type == ExchangeFolderType.PublicFolder,
            Size = v.Size,
            FoldersOrLabels = new HashSet<EmailScanFolder> { email },
            ItemID = v.HasAttachments ? v.ItemId.Id : string.Empty
        };
    }

    /// <summary>
    /// Gets the type of the user mailbox associated with the <see cref="_user"/> via the <see cref="IAuthenticatedService"/> instance.
    /// </summary>
    /// <returns></returns>
    public string GetMailboxType()
    {
        var emailAddress = AsUserEmailHelper.ImportExportAsEmailAddress(_user.ExportUserName, _configuration.ExchangeWsDomainName);

        ResolveNamesResponse response;
        try
        {
            response = _service.ResolveNames(emailAddress);
            // A null response or an empty resolution list gives an empty string, the same result
            // as a failed call.
            if (response == null || !response.Resolutions.Any()) return string.Empty;

            // Only the first resolution is used when the name resolves to several mailboxes.
            return response.Resolutions.FirstOrDefault()!.Mailbox.Type.ToString();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, StringResolver.GetString(1588476548), emailAddress);
        }
        return string.Empty;
    }

    /// <summary>
    /// Gets a value indicating whether the given <see cref="_user"/> has an archive mailbox.
    /// </summary>
    /// <returns></returns>
    public bool HasArchiveMailbox()
    {
        string? emailAddress;

        try
        {
            // Any folder returned under the archive root counts as having an archive, and an error
            // is logged and treated as no archive.
            var response = _service.FindFolder(StandardFolder.ArchiveRoot);

            if (response != null && response.Folders.Any()) return true;

            return false;
        }
        catch (Exception ex)
        {
            emailAddress = AsUserEmailHelper.ImportExportAsEmailAddress(_user.ExportUserName, _configuration.ExchangeWsDomainName);
            Logger.Error(ex, StringResolver.GetString(1588476742), emailAddress);
        }
        return false;
    }

    /// <summary>
    /// Gets the size of the attachments for the given email.
    /// </summary>
    /// <param name="itemId">The item id.</param>
    /// <returns></returns>
    public long GetAttachmentSize(string itemId)
    {
        string? emailAddress = null;

        try
        {
            var id = new ItemId
            {
                Id = itemId
            };

            var item = _service.GetItem(id);

            if (item != null)
            {
                // The total is the sum of the attachment sizes; an item with no attachments gives
                // 0.
                return item.Attachments.Sum(v => v.Size);
            }
            else
            {
                Logger.Warn(StringResolver.GetString(1588476905), AsUserEmailHelper.ImportExportAsEmailAddress(_user.ExportUserName, _configuration.ExchangeWsDomainName));
                // A missing item and a failed call both return 0, so callers cannot tell these
                // apart from an item with no attachments.
                return 0L;
            }
        }
        catch (Exception ex)
        {
            emailAddress = AsUserEmailHelper.ImportExportAsEmailAddress(_user.ExportUserName, _configuration.ExchangeWsDomainName);
            Logger.Error(ex, StringResolver.GetString(1588476807), emailAddress);
            return 0L;
        }
    }
    #endregion
}
