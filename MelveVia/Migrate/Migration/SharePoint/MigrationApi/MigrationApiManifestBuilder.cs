/*
 * Builds the XML parts of a SharePoint Migration API package: export settings, requirements,
 * system data, per-container SPObjects manifest temp files and a user/group map. Producer threads
 * call GetOrCreateContainer to place each item in a current container, rolling over to a new one
 * at the item or size limit, and add PackageWrapper entries to Containers. A background task
 * started by Initialise consumes Containers and writes a manifest entry for each item whose
 * recorded status is 200. When Close completes the collection, the task closes each container's
 * manifest, drops items with status 500, and hands non-empty containers to the job manager.
 * Containers, item statuses and the collected roles are shared between those threads through
 * concurrent collections and two static locks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common;
using MelveVia.Migrate.Migration.SharePoint.DeploymentExportSettings;
using MelveVia.Migrate.Migration.SharePoint.DeploymentManifest;
using MelveVia.Migrate.Migration.SharePoint.DeploymentRequirements;
using MelveVia.Migrate.Migration.SharePoint.DeploymentSystemData;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models;
using MelveVia.Migrate.Migration.SharePoint.DeploymentUserGroup;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi;

public partial class MigrationApiManifestBuilder : IMigrationApiManifestBuilder
{
    private readonly IAzureContainerManager                  _azureContainerManager;
    private readonly string                                  _appVersion;
    /// <summary>
    /// Per-container limits used by GetOrCreateContainer; both are checked before the new item is
    /// added, so they decide when to roll over, not a hard cap on size.
    /// </summary>
    private readonly int                                     _maxPackageItems;
    private readonly long                                    _maxPackageSize;
    /// <summary>
    /// Compact-output settings with no BOM and no XML declaration, unlike the local settings in
    /// Requirements, SystemData and CreateExportSettings, which keep the default declaration.
    /// </summary>
    private readonly XmlWriterSettings                       _xmlWriterSettings;
    /// <summary>
    /// Ids of containers that have been marked closed, either by rollover in GetOrCreateContainer
    /// or by CloseContainer; read through IsContainerClosed.
    /// </summary>
    private readonly ConcurrentHashSet<Guid>                 _closedContainers = new ConcurrentHashSet<Guid>();
    /// <summary>
    /// Container info keyed by container id; GetOrCreateContainer only reuses the current container
    /// while its id is still present here.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo> _containersInfo =
        new ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo>();
    /// <summary>
    /// Status per document id, set by RecordItem; the manifest task writes items with status 200,
    /// drops those with 500, and GetItemStatus reports a missing id as 0.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _itemStatuses = new ConcurrentDictionary<string, int>();
    /// <summary>
    /// Roles gathered from every item passed to GenericObjects; it is not reset by Clear, so each
    /// roles object written carries every role collected so far.
    /// </summary>
    private readonly ConcurrentHashSet<DeploymentRole> _roles = new ConcurrentHashSet<DeploymentRole>();
    /// <summary>
    /// Principal details keyed by principal id string, turned into users and groups by
    /// CreateUserGroupMap.
    /// </summary>
    private readonly ConcurrentDictionary<string, DeploymentAssignmentExtended> _userGroupAssignments =
        new ConcurrentDictionary<string, DeploymentAssignmentExtended>();
    /// <summary>
    /// Container receiving new items; null means the next GetOrCreateContainer call provisions a
    /// fresh container.
    /// </summary>
    private          Guid?                   _currentContainerId;
    /// <summary>
    /// Set by the manifest task when it finishes so that Close can wait for the final container
    /// processing.
    /// </summary>
    private          AutoResetEvent          _containersDoneEvent;
    private          bool                    _isInitialised;
    private          IMigrationApiConfiguration _configuration;
    /// <summary>
    /// Id of the most recently provisioned container, used to chain each rolled-over container to
    /// its predecessor through ParentContainerId.
    /// </summary>
    private          Guid                    _lastContainerId;
    private          Task                    _packageCreatorTask;

    /// <summary>
    /// The application version is read once here and written into every item's MigrationApiVersion
    /// field.
    /// </summary>
    public MigrationApiManifestBuilder(IAzureContainerManager azureContainerManager, long maxPackageSize, int maxPackageItems)
    {
        _xmlWriterSettings = new XmlWriterSettings
        {
            Indent              = true,
            Encoding            = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false),
            OmitXmlDeclaration  = true
        };
        _azureContainerManager = azureContainerManager;
        _maxPackageSize = maxPackageSize;
        _maxPackageItems = maxPackageItems;
        _appVersion = VersionHelper.GetAppVersionString();
    }

    private static readonly Logger Log            = LogManager.GetLogger(nameof(MigrationApiManifestBuilder));
    /// <summary>
    /// Both locks are static, so every instance of this class serialises initialisation and
    /// container allocation against every other instance.
    /// </summary>
    private static readonly object InitialiseLock = new();
    private static readonly object ContainerLock  = new();
    /// <summary>
    /// Replaced with a new collection on each real Initialise, since a collection that has
    /// completed adding cannot accept items again.
    /// </summary>
    private                 BlockingCollection<PackageWrapper> _containers = new();

    public BlockingCollection<PackageWrapper> Containers
    {
        get => _containers;
        set => _containers = value;
    }

    /// <summary>
    /// Leaves _currentContainerId untouched; after the container info is cleared the current id no
    /// longer matches an entry, so the next GetOrCreateContainer provisions a new container.
    /// </summary>
    public void Clear(bool disposeContainerTracker = false)
    {
        _itemStatuses?.Clear();

        if (disposeContainerTracker)
            _containersInfo.Clear();
    }

    /// <summary>
    /// Shuts the consumer down: marks Containers complete, polls every 100 ms until the queue is
    /// drained while checkExceptions gets a chance to throw, then waits for the task's completion
    /// signal and resets _isInitialised so Initialise will start a new task.
    /// </summary>
    public void Close(Action checkExceptions)
    {
        Log.Debug("Closing Api Manifest. Containers={0} Status={1}", Containers.Count, _packageCreatorTask?.Status);

        if (_packageCreatorTask is null)
        {
            Log.Warn("Attempted to close Api Manifest Container, but there is no Api Manifest Package Creator Task.");
            return;
        }

        if (Containers is null)
        {
            Log.Warn("Attempted to close Api Manifest Container, but there are no Api Manifest Containers.");
            return;
        }

        if (_packageCreatorTask.Status == TaskStatus.WaitingToRun)
            Log.Warn("The Api manifest's PackageCreatorTask has not been run which means there's caller which isn't correctly calling Initialise()");

        // A task that has already ended has nothing left to drain, so only the event is released.
        if (_packageCreatorTask.IsCompleted)
        {
            Log.Debug("Manifest Creation Task already completed. Status = {0}", _packageCreatorTask.Status);

            DisposeContainersAutoResetEvent();
            _isInitialised = false;
            return;
        }

        Log.Debug("Manifest package count={0}", Containers.Count);
        // After this, GetConsumingEnumerable in CreateManifestPackages ends once the queue is
        // empty, which lets the task move on to closing containers.
        Containers.CompleteAdding();
        // IsCompleted turns true when the last wrapper is taken, not when it has been processed,
        // so the event wait below is still needed.
        while (!Containers.IsCompleted)
        {
            Log.Trace("Waiting to write {0} packages to Manifest", Containers.Count);
            checkExceptions();
            // Join with a timeout on the current thread simply blocks it for up to 100 ms between
            // checks.
            Thread.CurrentThread.Join(millisecondsTimeout: 100);
        }

        Log.Debug("All {0} containers written to Manifest. Waiting for Manifest Creator Task to complete", nameof(MigrationApiManifestBuilder));
        // Released in the finally block of CreateManifestPackages, after every collected container
        // has been closed and handed off.
        _containersDoneEvent?.WaitOne();

        DisposeContainersAutoResetEvent();
        _isInitialised = false;
        Log.Debug("Manifest Creation Task completed.");
    }

    /// <summary>
    /// Virtual so a derived class can substitute or observe the completion event; it starts
    /// unsignalled so WaitOne blocks until the task sets it.
    /// </summary>
    protected virtual AutoResetEvent CreateContainersAutoResetEvent()
    {
        return new AutoResetEvent( initialState: false );
    }

    protected virtual void DisposeContainersAutoResetEvent()
    {
        _containersDoneEvent?.Close();
    }

    protected Task PackageCreatorTask => _packageCreatorTask;

    /// <summary>
    /// Appends the closing SPObjects tag to the container's manifest temp file and writes its
    /// user/group map.
    /// </summary>
    public void CloseSpObjectsFile(IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo)
    {
        CloseManifestFiles( provisionedMigrationContainersInfo );
    }

    public void CreateItem( IManifestArguments manifestArguments, IProvisionedMigrationContainersInfo container )
    {
        WriteManifestItem( manifestArguments, container );
    }

    /// <summary>
    /// Rejects a null settings object or an empty ApiSourceType before building the export settings
    /// XML.
    /// </summary>
    public Stream ExportSettings(MigrationApiExportSettings migrationApiExportSettings)
    {
        ThrowIf.Argument.IsNull( migrationApiExportSettings, nameof(migrationApiExportSettings) );
        ThrowIf.Argument.IsEmpty( migrationApiExportSettings.ApiSourceType, nameof(migrationApiExportSettings.ApiSourceType) );

        return CreateExportSettings(migrationApiExportSettings);
    }

    /// <summary>
    /// Thread-safe under ContainerLock; see GetOrCreateContainer for the rollover rules.
    /// </summary>
    public IProvisionedMigrationContainersInfo GetCreateManifestContainer(bool isFolder, long fileSize, string originalLocation, bool isBatch)
    {
        return GetOrCreateContainer( isFolder, fileSize, originalLocation, isBatch );
    }

    /// <summary>
    /// A document id with no recorded status returns 0 after a warning, which the manifest task
    /// treats as not migrated.
    /// </summary>
    public int GetItemStatus( string documentId )
    {
        ThrowIf.Argument.IsEmpty( documentId, nameof(documentId) );

        if (_itemStatuses.TryGetValue( documentId, out int status ))
            return status;

        Log.Warn( "Unable to get status for Document Id: {0}", documentId );
        return 0;
    }

    /// <summary>
    /// Double-checked locking: the unlocked test skips the lock on the common path, and the repeat
    /// inside the lock stops two callers from each starting a task. A builder whose collection has
    /// completed is started again with a fresh collection, event and task.
    /// </summary>
    public void Initialise(IMigrationApiJobManager migrationApiJobManager)
    {
        if (_isInitialised && !Containers.IsCompleted)
            return;

        lock (InitialiseLock)
        {
            if (_isInitialised && !Containers.IsCompleted)
                return;

            // The collection and event must exist before Task.Run, because the task consumes
            // Containers and sets the event as soon as it runs.
            Containers = new BlockingCollection<PackageWrapper>();
            _containersDoneEvent = CreateContainersAutoResetEvent();
            _packageCreatorTask = Task.Run(() =>
            {
                CreateManifestPackages(migrationApiJobManager);
            });
            _isInitialised = true;

            Log.Debug("{0} of {1} was Initialised.", nameof(PackageCreatorTask), nameof(MigrationApiManifestBuilder));
        }
    }

    /// <summary>
    /// True once a container has been rolled over or closed through CloseContainer.
    /// </summary>
    public bool IsContainerClosed(Guid containerId)
    {
        return _closedContainers.Contains( containerId );
    }

    /// <summary>
    /// Opens the file read-only; the caller owns and must dispose the returned stream.
    /// </summary>
    public Stream Manifest( string filePath )
    {
        return File.OpenRead( filePath );
    }

    /// <summary>
    /// Status must be positive; a later call for the same document id overwrites the earlier
    /// status.
    /// </summary>
    public void RecordItem( string documentId, int status )
    {
        ThrowIf.Argument.IsEmpty( documentId, nameof(documentId) );
        ThrowIf.Argument.IsNegativeOrZero( status, nameof(status) );

        var result = _itemStatuses.AddOrUpdate( documentId, status, (_, _) => status );
        Log.Trace("{0} status {1} recorded", documentId, result);
    }

    /// <summary>
    /// Null or empty ids are skipped; an id that is not present is logged, and the value shown in
    /// that log is 0.
    /// </summary>
    public void RemoveItems(List<string> documentIds)
    {
        foreach (var documentId in documentIds.Where(documentIds1 => !string.IsNullOrEmpty(documentIds1)))
        {
            if (!_itemStatuses.TryRemove(documentId, out int item2))
                Log.Warn("Failed to remove {0} from Status tracker. Already removed {1}", documentId, item2);
        }
    }

    /// <summary>
    /// Serializes a default SPImportRequirements with no namespace prefix declarations; the caller
    /// owns the returned stream.
    /// </summary>
    public Stream Requirements()
    {
        var xmlWriterSettings = new XmlWriterSettings
        {
            Indent   = true,
            Encoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false)
        };

        var importRequirements = new SPImportRequirements();
        return XmlStream(typeof(SPImportRequirements), importRequirements, string.Empty, xmlWriterSettings);
    }

    /// <summary>
    /// Drops the current container without marking it closed, so the next allocation starts a new
    /// container.
    /// </summary>
    public void ResetManifest()
    {
        _currentContainerId = null;
    }

    /// <summary>
    /// Must be called before any manifest objects are built, because the builders dereference
    /// _configuration for web, list and path values.
    /// </summary>
    public void SetConfiguration( IMigrationApiConfiguration migrationApiConfiguration )
    {
        ThrowIf.Argument.IsNull( migrationApiConfiguration, nameof(migrationApiConfiguration) );

        _configuration = migrationApiConfiguration;
    }

    /// <summary>
    /// Produces system data that points at a single manifest file named SPObjects.xml, with fixed
    /// schema version strings and empty root-web list and system object arrays.
    /// </summary>
    public Stream SystemData()
    {
        var spSystemData = new SPSystemData
        {
            SchemaVersion = new SPSchemaVersion
            {
                Build              = "0",
                DatabaseVersion    = "1",
                SiteVersion        = "2",
                ObjectsProcessedSpecified = true,
                Version            = "3"
            },
            RootWebOnlyLists = Array.Empty<SPRootWebOnlyList>(),
            SystemObjects    = Array.Empty<SPSystemObject>()
        };

        List<SPManifestFile> spManifestFileList = new List<SPManifestFile>
        {
            new SPManifestFile
            {
                Name = "SPObjects.xml"
            }
        };

        spSystemData.ManifestFiles = spManifestFileList.ToArray();
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
        {
            Indent   = true,
            Encoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false)
        };
        return XmlStream(typeof(SPSystemData), spSystemData, "", xmlWriterSettings);
    }

    /// <summary>
    /// Surfaces a faulted manifest task on the caller's thread as FailMigrationException, using the
    /// innermost exception's message or an empty string.
    /// </summary>
    public void ThrowIfError()
    {
        if ((_packageCreatorTask?.IsFaulted) == true)
            throw new FailMigrationException(_packageCreatorTask.Exception?.GetBaseException().Message ?? "");
    }

    /// <summary>
    /// Opens the file read-only; the caller must dispose the returned stream.
    /// </summary>
    public Stream UserGroupMap( string filePath )
    {
        return File.OpenRead( filePath );
    }

    /// <summary>
    /// Returns false when there is no current container; otherwise records it as closed and clears
    /// it, so the next GetOrCreateContainer call takes the fresh-container path with no
    /// ParentContainerId set.
    /// </summary>
    public bool CloseContainer()
    {
        if (!_currentContainerId.HasValue)
            return false;

        _closedContainers.Add( _currentContainerId.Value );
        _currentContainerId = null;
        return true;
    }

    /// <summary>
    /// Builds one sharing event crediting the author as both sharer and initiator, stamped with the
    /// current UTC time.
    /// </summary>
    private static SPSharedWithEventCollection EventsCollection( string sourceUserId, List<SPSharedWithMember> spSharedWithMembers )
    {
        ThrowIf.Argument.IsNull( spSharedWithMembers, nameof(spSharedWithMembers) );
        // An empty member list yields no event, so no sharing element is written.
        if (spSharedWithMembers != null && !spSharedWithMembers.Any())
            return null;

        // A non-numeric author id also yields null, for example "abc" returns null while "12" sets
        // SharedById and SharingInitiatorId to 12.
        if (Int32.TryParse( sourceUserId, out int sourceUserIdint ))
        {
            return new SPSharedWithEventCollection
            {
                SharedWithEvent = new SPSharedWithEvent
                {
                    SharedById = sourceUserIdint,
                    SharedTime = DateTime.UtcNow,
                    SharingInitiatorId = sourceUserIdint,
                    SharedWithMembers = spSharedWithMembers?.ToArray()
                                        ?? Array.Empty<SPSharedWithMember>()
                }
            };
        }

        return null;
    }

    /// <summary>
    /// Serializes instance as forType into a new MemoryStream rewound to position 0; the caller
    /// owns the stream. Optional overrides change which members get serialized.
    /// </summary>
    private static MemoryStream XmlStream<T>(Type forType, T    instance,  string xmlNamespace, XmlWriterSettings xmlWriterSettings,
                                             XmlAttributeOverrides overrides = null)
    {
        var                 stream         = new MemoryStream();
        XmlSerializer       xmlSerializer  = null;
        XmlSerializerNamespaces namespaces   = null;

        xmlSerializer = overrides != null
                            ? new XmlSerializer( forType, overrides )
                            : new XmlSerializer( forType );

        // With a namespace given, it becomes the default namespace with no prefix.
        if (!string.IsNullOrEmpty( xmlNamespace ))
        {
            namespaces = new XmlSerializerNamespaces( );
            namespaces.Add( string.Empty, xmlNamespace );
        }
        else
            namespaces = new XmlSerializerNamespaces(new[]
                                                             {
                                                                 XmlQualifiedName.Empty
                                                             } );

        // CloseOutput stays at its default of false, so disposing the writer flushes its buffer
        // into the stream without closing it.
        using (XmlWriter xmlWriter = XmlWriter.Create( stream, xmlWriterSettings ))
            xmlSerializer.Serialize( xmlWriter, instance, namespaces );

        stream.Flush();
        // Rewound so the caller reads from the start of the XML.
        stream.Seek(0, SeekOrigin.Begin);

        return stream;
    }

    /// <summary>
    /// Wraps one manifest object with its type, ids and parent web details. The Url joins the
    /// list's server-relative path and the item path and trims slashes at both ends, for example
    /// "/sites/a/Docs" and "f/x.txt" give "sites/a/Docs/f/x.txt", and an empty path gives
    /// "sites/a/Docs".
    /// </summary>
    private SPGenericObject GenericObject(SPObjectType  type,
                                          IManifestArguments manifestArguments, string id, string parentId)
    {
        ThrowIf.Argument.IsNull( manifestArguments, nameof(manifestArguments) );
        var genericObject = new SPGenericObject
        {
            ObjectType          = type,
            ObjectTypeSpecified = true,
            Id                  = id,
            ParentId            = parentId,
            ParentWebId         = _configuration.WebId.ToString(),
            ParentWebUrl        = _configuration.ParentWebUrl,
            Url = $"{_configuration.ListServerRelativePath}/{manifestArguments.Path}".Trim('/')
        };

        return genericObject;
    }

    /// <summary>
    /// The closing tag matches the opening SPObjects element written when the container was
    /// provisioned in GetOrCreateContainer.
    /// </summary>
    private void CloseManifestFiles( IProvisionedMigrationContainersInfo provisionedMigrationContainersInfo )
    {
        ThrowIf.Argument.IsNull( provisionedMigrationContainersInfo, nameof(provisionedMigrationContainersInfo) );

        File.AppendAllText( provisionedMigrationContainersInfo.ManifestTempFile, "</SPObjects>" );
        CreateUserGroupMap( provisionedMigrationContainersInfo.UserGroupMapTempFile );
    }

    /// <summary>
    /// Builds a single role assignment for the item whose assignments start with every parent
    /// assignment, duplicates included, followed by each own assignment not already present. A
    /// match needs the same principal, ignoring case, and the same role: parent ("5", r1) with own
    /// ("5", r1) and ("7", r2) gives ("5", r1), ("7", r2).
    /// </summary>
    private DeploymentRoleAssignments SpDeploymentAssignmentExtendedsRoleAssignments(IManifestArguments         manifestArguments,
                                                                                     SPObjectType objectType)
    {
        ThrowIf.Argument.IsNull( manifestArguments, nameof(manifestArguments) );

        List<DeploymentAssignment> childAssignments;
        var roleAssignments = new DeploymentRoleAssignments();
        var roleAssignmentList   = new List<DeploymentRoleAssignment>();
        childAssignments = new List<DeploymentAssignment>();
        if (manifestArguments.ParentDeploymentAssignments != null)
        {
            foreach (DeploymentAssignmentExtended parentAssignment in manifestArguments.ParentDeploymentAssignments)
            {
                childAssignments.Add(new DeploymentAssignment
                {
                    PrincipalId = parentAssignment.PrincipalId,
                    RoleId      = parentAssignment.RoleId
                });
            }
        }

        if (manifestArguments.DeploymentAssignments != null)
        {
            foreach (DeploymentAssignmentExtended deploymentAssignment in manifestArguments.DeploymentAssignments)
            {
                if (!childAssignments.Any(adv => adv.PrincipalId.Equals(deploymentAssignment.PrincipalId, StringComparison.OrdinalIgnoreCase) &&
                                                 adv.RoleId.Equals(deploymentAssignment.RoleId)))
                {
                    childAssignments.Add(new DeploymentAssignment
                    {
                        PrincipalId = deploymentAssignment.PrincipalId,
                        RoleId      = deploymentAssignment.RoleId
                    });
                }
            }
        }

        // Unlike GenericObject's Url, ObjectUrl is not trimmed, and each call gets a new random
        // ScopeId.
        var spRoleAssignment = new DeploymentRoleAssignment
        {
            ObjectId           = manifestArguments.Id,
            AnonymousPermMask  = "0",
            ObjectType         = ((int) objectType).ToString(),
            ObjectUrl          = _configuration.ListServerRelativePath + "/" + manifestArguments.Path,
            RoleDefWebId       = _configuration.WebId.ToString(),
            RoleDefWebUrl      = _configuration.ParentWebUrl,
            ScopeId            = Guid.NewGuid().ToString(),
            Assignment         = childAssignments.ToArray()
        };
        var roleAssignment = spRoleAssignment;
        roleAssignmentList.Add(roleAssignment);
        roleAssignments.RoleAssignment = roleAssignmentList.ToArray();
        return roleAssignments;
    }

    /// <summary>
    /// Builds export settings that always include all security, using the site URL and source type
    /// from the argument.
    /// </summary>
    private Stream CreateExportSettings(MigrationApiExportSettings migrationApiExportSettings)
    {
        SPExportSettings spExportSettings =
            new SPExportSettings
            {
                SiteUrl = migrationApiExportSettings.SiteUrl,
                IncludeSecurity = SPIncludeSecurity.All
            };
        // The comparison is exact and case-sensitive; only then is the item type copied into
        // DetailedSource.
        if ("DetailedSource".Equals(migrationApiExportSettings.ApiSourceType))
        {
            spExportSettings.SourceType     = migrationApiExportSettings.ApiSourceType;
            spExportSettings.DetailedSource = migrationApiExportSettings.ItemType;
        }
        else
            spExportSettings.SourceType = migrationApiExportSettings.ApiSourceType;

        // The four named properties are marked XmlIgnore through overrides, so none of them
        // appears in the serialized XML whatever their values.
        XmlAttributeOverrides overrides = new XmlAttributeOverrides();
        XmlAttributes overridesAttributes = new XmlAttributes
        {
            XmlIgnore = true
        };
        overrides.Add( typeof(SPExportSettings), "DetailedSource", overridesAttributes );
        overrides.Add( typeof(SPExportSettings), "ExportFileVersion", overridesAttributes );
        overrides.Add( typeof(SPExportSettings), "ExportVersion", overridesAttributes );
        overrides.Add( typeof(SPExportSettings), "UserGroupActiveDirectory", overridesAttributes );

        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
        {
            Indent   = true,
            Encoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false)
        };
        return XmlStream(typeof(SPExportSettings), spExportSettings, "", xmlWriterSettings, overrides);
    }

    /// <summary>
    /// Builds the item's field list: five fixed fields followed by one field per metadata entry.
    /// Metadata names are not checked against the fixed names, so a metadata key "Title" adds a
    /// second field with that name.
    /// </summary>
    private SPFieldCollection SPFieldCollection( IManifestArguments manifestArguments )
    {
        ThrowIf.Argument.IsNull( manifestArguments, nameof(manifestArguments) );

        // Title is passed through Truncate(255); a null title stays null.
        var spFieldList = new List<SPField>
                              {
                                  new SPField {Name = "OriginalLocation", Value = manifestArguments.OriginalLocation},
                                  new SPField {Name = "MigrationApiVersion", Value = _appVersion},
                                  new SPField {Name = "SourceFileHash", Value = manifestArguments.SourceFileHash},
                                  new SPField {Name = "Description",       Value = manifestArguments.Description},
                                  new SPField {Name = "Title",             Value = manifestArguments.Title?.Truncate( 255)}
                              };


        // Metadata values are converted with ToString; a null value stays null.
        if (manifestArguments.Metadata != null)
        {
            spFieldList.AddRange(manifestArguments.Metadata.Select(kv => new SPField
            {
                Name  = kv.Key,
                Value = kv.Value?.ToString()
            }));
        }


        return new SPFieldCollection
              {
                  Field = spFieldList.ToArray()
              };
    }

    /// <summary>
    /// Maps the item to the file object; a missing author or editor becomes "0". The Url uses only
    /// the last segment of the list path, for example "Docs" and "f/x.txt" give "Docs/f/x.txt".
    /// </summary>
    private SPFile SPFile( IManifestArguments manifestArguments )
    {
        ThrowIf.Argument.IsNull( manifestArguments, nameof(manifestArguments) );

            var spFile = new SPFile
                {
                    Id                         = manifestArguments.Id,
                    ListItemIntIdSpecified = true,
                    ListItemIntId            = manifestArguments.ListItemId,
                    Author                     = manifestArguments.Author == null ? "0" : manifestArguments.Author.PrincipalId,
                    ModifiedBy                 = manifestArguments.ModifiedBy == null ? "0" : manifestArguments.ModifiedBy.PrincipalId,
                    Name                       = manifestArguments.Name,
                    MD5Hash                    = manifestArguments.Md5Hash,
                    InitializationVector       = manifestArguments.InitializationVector,
                    FileValue                  = manifestArguments.AzureId,
                    Properties                 = new List<DictionaryEntry>().ToArray(),
                    ParentWebId                = _configuration.WebId.ToString(),
                    ParentWebUrl               = _configuration.ParentWebUrl,
                    Url                        = $"{_configuration.ListServerRelativePathLastSegment}/{manifestArguments.Path}".Trim('/'),
                    ParentId                   = manifestArguments.ParentFolderId,
                    CheckinComment             = manifestArguments.CheckInComment,
                    Version                    = manifestArguments.Version,
                    ListId                     = _configuration.ListId.ToString(),
                    TimeCreatedSpecified    = true,
                    TimeCreated             = manifestArguments.TimeCreated,
                    TimeLastModifiedSpecified = true,
                    TimeLastModified          = manifestArguments.TimeLastModified
                };

                // Versions must not be null here, since Any is called on it directly; an empty
                // list leaves spFile.Versions unset.
                if (manifestArguments.Versions.Any())
                {
                    spFile.Versions = SpFileVersions(manifestArguments.Versions).ToArray();
                }

            return spFile;
    }

    /// <summary>
    /// Maps each version to a file object with its own id, author, comment, content reference and
    /// path; the list-level fields set on the main file are not set here.
    /// </summary>
    private List<SPFile> SpFileVersions(List<ManifestArgumentsVersion> versions)
    {
        List<SPFile> spFileVersionsList = new List<SPFile>();

        foreach (var manifestArgumentsVersion in versions)
        {

            SPFile sPFileVersionItem = new SPFile
                {
                    Name = manifestArgumentsVersion.Name,
                    Author = manifestArgumentsVersion.Author == null ? "0" : manifestArgumentsVersion.Author.PrincipalId,
                    CheckinComment = manifestArgumentsVersion.CheckInComment,
                    Version = manifestArgumentsVersion.Version,
                    Id = manifestArgumentsVersion.Id,
                    InitializationVector = manifestArgumentsVersion.InitializationVector,
                    FileValue = manifestArgumentsVersion.AzureId,
                    TimeCreated = manifestArgumentsVersion.TimeCreated,
                    TimeCreatedSpecified = true,
                    Url = $"{_configuration.ListServerRelativePathLastSegment}/{manifestArgumentsVersion.Path}".Trim('/'),
                    ParentWebId = _configuration.WebId.ToString()
                };

            spFileVersionsList.Add(sPFileVersionItem);
        };

        return spFileVersionsList;
    }

    /// <summary>
    /// Builds one list item per version. Every version item carries the same fieldCollection
    /// instance, so all versions show the field values passed in.
    /// </summary>
    private SPListItemVersionCollection SPListItemVersionCollection(List<ManifestArgumentsVersion> versions, SPFieldCollection fieldCollection)
    {
        List<SPListItem> spLiatItemVersions = new List<SPListItem>();

        foreach (var manifestArgumentsVersion in versions)
        {
            List<object> spListItemItems = new List<object> { fieldCollection };

            var spLiatItemVersion = new SPListItem
                {
                    Id = manifestArgumentsVersion.ListItemUniqueId,
                    Name = manifestArgumentsVersion.Name,
                    ParentWebId = _configuration.WebId.ToString(),
                    FileUrl = $"{_configuration.ListServerRelativePathLastSegment}/{manifestArgumentsVersion.Path}".Trim('/'),
                    DocId = manifestArgumentsVersion.Id,
                    ParentFolderId = manifestArgumentsVersion.ParentFolderId,
                    ModerationStatus = SPModerationStatusType.Approved,
                    Version = manifestArgumentsVersion.Version,
                    Author = manifestArgumentsVersion.Author == null ? "0" : manifestArgumentsVersion.Author.PrincipalId,
                    ModifiedBy = manifestArgumentsVersion.ModifiedBy == null ? "0" : manifestArgumentsVersion.ModifiedBy.PrincipalId,
                    Order = 3000,
                    IntIdSpecified = true,
                    IntId = manifestArgumentsVersion.ListItemId,
                    ParentListId = _configuration.ListId.ToString(),
                    DirName = _configuration.ListServerRelativePath.EnsureStartsWithSlash(),
                    Items = spListItemItems.ToArray(),
                    TimeCreatedSpecified = true,
                    TimeCreated = manifestArgumentsVersion.TimeCreated,
                    TimeLastModifiedSpecified = true,
                    TimeLastModified = manifestArgumentsVersion.TimeLastModified
                };

                spLiatItemVersions.Add(spLiatItemVersion);
        };

        var spListItemVersionCollection = new SPListItemVersionCollection()
                                   {
                                       ListItem = spLiatItemVersions.ToArray()
                                   };

        return spListItemVersionCollection;
    }


    /// <summary>
    /// Maps a folder item; unlike the file, ParentWebUrl is forced to begin with a slash.
    /// </summary>
    private SPFolder SPFolder( IManifestArguments manifestArguments )
    {
        ThrowIf.Argument.IsNull( manifestArguments, nameof(manifestArguments) );

        var spFolder = new SPFolder
        {
                    Id                         = manifestArguments.Id,
                    Url                        = $"{_configuration.ListServerRelativePathLastSegment}/{manifestArguments.Path}".Trim('/'),
                    ListItemIntId                = manifestArguments.ListItemId,
                    ListItemIntIdSpecified     = true,
                    Name                       = manifestArguments.Name,
                    ParentWebId                = _configuration.WebId.ToString(),
                    ParentWebUrl               = _configuration.ParentWebUrl.EnsureStartsWithSlash(), 
                    ContainingDocumentLibrary  = _configuration.ListId.ToString(),
                    Author                     = manifestArguments.Author == null ? "0" : manifestArguments.Author.PrincipalId,
                    ModifiedBy                 = manifestArguments.ModifiedBy == null ? "0" : manifestArguments.ModifiedBy.PrincipalId,
                    ParentFolderId             = manifestArguments.ParentFolderId,
                    TimeCreatedSpecified    = true,
                    TimeCreated             = manifestArguments.TimeCreated,
                    TimeLastModifiedSpecified = true,
                    TimeLastModified          = manifestArguments.TimeLastModified
                };
        return spFolder;
    }


    /// <summary>
    /// Returns the objects written for one item in this order: the file or folder object, its list
    /// item, a roles object holding every role collected so far, and, when the item has its own
    /// assignments, a role assignments object.
    /// </summary>
    private IEnumerable<SPGenericObject> GenericObjects( IManifestArguments manifestArguments )
    {
        ThrowIf.Argument.IsNull( manifestArguments, nameof(manifestArguments) );

        var result = new List<SPGenericObject>();

        object manifestArgumentsitem;
        ListItemDocType docType;
        var genericObject = GenericObject( manifestArguments.SpObjectType, manifestArguments, manifestArguments.Id, manifestArguments.ParentFolderId );

        // Any object type other than SPFolder is built as a file.
        if (manifestArguments.SpObjectType == SPObjectType.SPFolder)
        {
            manifestArgumentsitem       = SPFolder(manifestArguments );
            docType = ListItemDocType.Folder;
        }
        else
        {
            manifestArgumentsitem = SPFile( manifestArguments );
            docType = ListItemDocType.File;
        }

        genericObject.Item = manifestArgumentsitem;
        result.Add( genericObject );

        // The list item uses ListItemUniqueId as its own id, separate from the file or folder id
        // above.
        SPGenericObject genericObject1 =
            GenericObject( SPObjectType.SPListItem, manifestArguments, manifestArguments.ListItemUniqueId, manifestArguments.ParentFolderId );

        genericObject1.Item = SpManifestArgumentsListItem(manifestArguments, docType);
        result.Add( genericObject1 );

        // Roles are added to the shared set before the roles object is built, so this item's roles
        // are included along with those of earlier items.
        if (manifestArguments.DeploymentRoles?.Role != null)
            foreach (DeploymentRole deploymentRole in manifestArguments.DeploymentRoles.Role)
                _roles.Add( deploymentRole );

        // The roles object gets a new random id and is parented to the web.
        var spGenericObjectItem = GenericObject( SPObjectType.DeploymentRoles, manifestArguments, Guid.NewGuid().ToString(), _configuration.WebId.ToString() );
        spGenericObjectItem.Item = new DeploymentRoles
                          {
                              Role = _roles.ToArray()
                          };

        result.Add( spGenericObjectItem );

        // Items with no own assignments stop here; inherited parent assignments alone do not
        // produce a role assignments object.
        if (manifestArguments.DeploymentAssignments == null || !manifestArguments.DeploymentAssignments.Any())
            return result;

        // Parented to the list and built for object type SPListItem, so the assignments apply to
        // the list item rather than the file or folder.
        var spGenericObject = GenericObject( SPObjectType.DeploymentRoleAssignments, manifestArguments, Guid.NewGuid().ToString(), _configuration.ListId.ToString() );
        spGenericObject.Item = SpDeploymentAssignmentExtendedsRoleAssignments(manifestArguments, SPObjectType.SPListItem);
        result.Add( spGenericObject );

        return result;
    }

    /// <summary>
    /// Returns the container for the next item and charges the item to it. Non-batch calls roll
    /// over when the current container already holds at least the item limit or size limit, so the
    /// last item may push it past the size limit. With a limit of 100 MB, a container at 95 MB
    /// still accepts a 20 MB file, reaching 115 MB, and the next call rolls over.
    /// </summary>
    private IProvisionedMigrationContainersInfo GetOrCreateContainer(bool isFolder, long fileSize, string originalLocation, bool isBatch)
    {
        // Static lock, shared with RemoveKeyFromContainer, because both change DocumentIdsResults
        // lists of the same containers from different threads.
        lock (ContainerLock)
        {
            IProvisionedMigrationContainersInfo result;

            // A current id whose info has been removed, for example by Clear, falls through to the
            // fresh-container branch.
            if (_currentContainerId.HasValue && _containersInfo.ContainsKey(_currentContainerId.Value))
            {
                result = _containersInfo[_currentContainerId.Value];
                var containerClosed = false;
                // Batch calls never roll over, so a batch stays in one container regardless of the
                // limits.
                if (!isBatch && (result.PackageCount >= _maxPackageItems || result.PackageSize >= _maxPackageSize))
                {
                    if (_containersInfo.TryRemove(_currentContainerId.Value, out var containersInfo))
                        Log.Debug("Removed completed container {0} w. items={1} size={2}", containersInfo.ContainerId,
                                 containersInfo.PackageCount, containersInfo.PackageSize);

                    _closedContainers.Add(_currentContainerId.Value);

                    containerClosed = true;
                    _currentContainerId = null;
                }

                // The new container opens its SPObjects element immediately so later entries can
                // be appended, and records the previous container as its parent.
                if (containerClosed)
                {
                    result = _azureContainerManager.CreateRefreshContainers();
                    System.IO.File.AppendAllText(result.ManifestTempFile, "<SPObjects xmlns=\"http://schemas.microsoft.com/sharepoint/2009/spmanifest\">");
                    _currentContainerId = result.ContainerId;
                    result.ParentContainerId = _lastContainerId;
                    _lastContainerId = result.ContainerId;
                }
            }
            else
            {
                // Either no current container exists or its info is gone; the new container is not
                // linked to a parent.
                result = _azureContainerManager.CreateRefreshContainers();
                System.IO.File.AppendAllText(result.ManifestTempFile, "<SPObjects xmlns=\"http://schemas.microsoft.com/sharepoint/2009/spmanifest\">");
                _currentContainerId = result.ContainerId;
                _lastContainerId = result.ContainerId;
            }

            // Counters are incremented after the limit checks, so the item that crosses a limit
            // still lands in this container.
            result.IsFolder         =  isFolder;
            result.PackageCount     += 1;
            result.PackageSize      += fileSize;
            result.DocumentIdsResults.Add( originalLocation );
            // Stores the container so later calls find it through _currentContainerId.
            _containersInfo.AddOrUpdate(result.ContainerId, result, (_, _) => result);
            Log.Debug("Container info.Id={0} w. items={1} size={2}", result.ContainerId, result.PackageCount,
                     result.PackageSize);

            return result;
        }
    }

    /// <summary>
    /// Builds the list item for a file or folder. Its Items hold the field collection, then a
    /// sharing event when one applies, then a version collection when versions exist.
    /// </summary>
    private SPListItem SpManifestArgumentsListItem( IManifestArguments manifestArguments, ListItemDocType docType )
    {
        ThrowIf.Argument.IsNull( manifestArguments, nameof(manifestArguments) );

        var listItem = new SPListItem
                       {
                           Id               = manifestArguments.ListItemUniqueId,
                           Name             = manifestArguments.Name,
                           ParentWebId      = _configuration.WebId.ToString(),
                           DocType          = docType,
                           FileUrl          = $"{_configuration.ListServerRelativePathLastSegment}/{manifestArguments.Path}".Trim('/'),
                           DocId            = manifestArguments.Id,
                           ParentFolderId   = manifestArguments.ParentFolderId,
                           ModerationStatus = SPModerationStatusType.Approved,
                           Version          = manifestArguments.Version,
                           Author           = manifestArguments.Author == null ? "0" : manifestArguments.Author.PrincipalId,
                           ModifiedBy       = manifestArguments.ModifiedBy == null ? "0" : manifestArguments.ModifiedBy.PrincipalId,
                           Order            = 3000,
                           IntIdSpecified = true,
                           IntId = manifestArguments.ListItemId,
                           ParentListId = _configuration.ListId.ToString(),
                           DirName = _configuration.ListServerRelativePath.EnsureStartsWithSlash(),
                           TimeCreatedSpecified = true,
                           TimeCreated = manifestArguments.TimeCreated,
                           TimeLastModifiedSpecified = true,
                           TimeLastModified = manifestArguments.TimeLastModified
                       };

        List<Object> listItemsObjects = new List<object>();
        listItemsObjects.Add(SPFieldCollection(manifestArguments));

        List<SPSharedWithMember> spSharedWithMembers = new List<SPSharedWithMember>();

        // Only assignments whose PrincipalId parses as an integer and that are flagged
        // ShowInSharedWithMe become shared-with members: ("12", shown), ("abc", shown) and ("15",
        // not shown) yield only 12.
        if (manifestArguments.DeploymentAssignments != null && manifestArguments.DeploymentAssignments.Any())
        {
            foreach (var deploymentAssignment in manifestArguments.DeploymentAssignments)
            {
              if (Int32.TryParse(deploymentAssignment.PrincipalId, out int deploymentAssignmentInt))
                {
                     if (deploymentAssignment.ShowInSharedWithMe)
                     {
                         spSharedWithMembers.Add(new SPSharedWithMember
                         {
                             SharedWithId = deploymentAssignmentInt
                         });
                     }
                }
            }


            // No event is added when the author is missing, no member qualified, or
            // EventsCollection returns null for a non-numeric author id.
            if (manifestArguments.Author != null && spSharedWithMembers.Any())
            {
                var sPSharedWithEventCollection = EventsCollection(manifestArguments.Author.PrincipalId, spSharedWithMembers);
                if (sPSharedWithEventCollection != null)
                {
                    listItemsObjects.Add(sPSharedWithEventCollection);
                }
            }
        }


        // The version collection receives a second, separately built field collection for the
        // current item.
        if (manifestArguments.Versions.Any())
        {
            listItemsObjects.Add(SPListItemVersionCollection(manifestArguments.Versions, SPFieldCollection(manifestArguments)));
        }

        // The order of this array decides the element order inside the serialized list item.
        listItem.Items = listItemsObjects.ToArray();
        return listItem;

    }


    /// <summary>
    /// Runs on the background task from Initialise. For each queued wrapper it writes the item once
    /// per container, then passes the collected containers to ProcessContainers. After the queue
    /// ends it closes every collected container, drops faulted items, submits containers that still
    /// hold items and clears their statuses. The finally block always signals Close.
    /// </summary>
    private void CreateManifestPackages(IMigrationApiJobManager jobManager)
    {
        try
        {
            Log.Debug("Started Task to gather {0} packages", nameof(PackageWrapper));

            ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo>
                resultsContainer = new ConcurrentDictionary<Guid, IProvisionedMigrationContainersInfo>();

            // Per container, the original locations already written, so a wrapper queued twice for
            // the same container is written only once.
            ConcurrentDictionary<Guid, List<string>> migrateds =
                new ConcurrentDictionary<Guid, List<string>>();

                // Blocks while the queue is empty and ends only after CompleteAdding has been
                // called and the remaining wrappers have been taken.
                foreach (var packageWrapper in Containers.GetConsumingEnumerable())
                {
                    Log.Debug("Got {0} package. items={1}", nameof(PackageWrapper), Containers.Count);

                    var section = false;
                // A location already recorded for this container is skipped; anything else goes to
                // RemoveKeyFromContainer, which either writes it or drops it.
                if (migrateds.ContainsKey(packageWrapper.Container.ContainerId))
                {
                    if (migrateds[packageWrapper.Container.ContainerId].Contains(packageWrapper.ManifestArguments.OriginalLocation))
                        section = true;
                    if (!section)
                        RemoveKeyFromContainer(packageWrapper, migrateds);
                }
                else
                    RemoveKeyFromContainer(packageWrapper, migrateds);

                // Keeps the latest info object per container id so it can be closed after the
                // queue ends.
                resultsContainer.AddOrUpdate(packageWrapper.Container.ContainerId, packageWrapper.Container, (_, _) => packageWrapper.Container);
                // Both dictionaries are passed by reference, so ProcessContainers can change or
                // replace what this loop and the closing loop below see.
                ProcessContainers(jobManager, ref resultsContainer, ref migrateds);
                }

            Log.Debug("Shutting down Manifest Package generator, waiting for {0} containers to be committed.", resultsContainer.Count);

            foreach (var resultsContainerIterator in resultsContainer)
            {
                Log.Debug("Closing container: {0}={1} with count={2}", nameof(PackageWrapper), resultsContainerIterator.Key,
                         resultsContainerIterator.Value.DocumentIdsResults.Count);

                // Closing first ensures every manifest file has its end tag and user/group map
                // before the container is submitted.
                CloseSpObjectsFile(resultsContainerIterator.Value);
                // Items with status 500 are removed before the emptiness check, so a container
                // whose items all have that status is not submitted.
                RemoveFaultedItems(resultsContainerIterator);

                if (resultsContainerIterator.Value.DocumentIdsResults.Any())
                    jobManager.Add(resultsContainerIterator.Value);

                    // Runs whether or not the container was submitted, clearing the statuses of
                    // its remaining items.
                    RemoveItems(resultsContainerIterator.Value.DocumentIdsResults);
                }

            Log.Debug("Completed task to gather packages");
        }
        catch (Exception ex)
        {
            ex.LogThrowException( nameof(PackageWrapper) );
        }
        finally
        {
            Log.Debug("Cleanup process containers {0}", nameof(PackageWrapper));

            // Drains wrappers left behind when the loop ended early, for example after an
            // exception, so nothing stays queued.
            while (Containers.TryTake(out var packageWrapper))
                Log.Warn("Force dispoing container {0} w. total={1}", packageWrapper.Container.ContainerId, Containers.Count);

                     
            // Always signalled, even after a failure, so Close is not left waiting on WaitOne.
            _containersDoneEvent?.Set();

                Log.Debug("Finished managing - finally section {0}", nameof(PackageWrapper));
        }
    }

    /// <summary>
    /// Decides one queued item: an item whose status is not 200, or that has no status and reads as
    /// 0, is removed from its container's list and not written. Otherwise its location is recorded
    /// in migrateds for the container and its manifest entry is written.
    /// </summary>
    private void RemoveKeyFromContainer(PackageWrapper packageWrapper,
                                         ConcurrentDictionary<Guid, List<string>> migrateds)
    {
        var pkg = packageWrapper;
        ThrowIf.Argument.IsNull(pkg, nameof(packageWrapper));
        ThrowIf.Argument.IsNull(migrateds, nameof(migrateds));

        if (GetItemStatus(pkg.ManifestArguments.OriginalLocation) != 200)
        {
            Log.Trace($"Manifest generator removed item which hasnt been migrated or found {pkg.ManifestArguments.OriginalLocation} from container {pkg.Container.ContainerId}");
            // Taken under ContainerLock because producer threads add to the same
            // DocumentIdsResults list inside GetOrCreateContainer.
            lock (ContainerLock)
                pkg.Container.DocumentIdsResults.Remove(pkg.ManifestArguments.OriginalLocation);
            return;
        }

        // The first item for a container starts a new list; later items are appended to the
        // existing list.
        migrateds.AddOrUpdate(pkg.Container.ContainerId,
            new List<string>
            {
                pkg.ManifestArguments.OriginalLocation
            },
            (_, migratedKeys) =>
            {
                migratedKeys.Add(pkg.ManifestArguments.OriginalLocation);
                return migratedKeys;
            });

        // Writes the manifest entry only after the location is recorded, so a later duplicate of
        // it is skipped.
        CreateItem(pkg.ManifestArguments, pkg.Container);
    }

    /// <summary>
    /// Removes every document id whose status is 500 from the container's list. Ids without a
    /// status read as 0 and are kept, with a warning logged.
    /// </summary>
    private void RemoveFaultedItems(KeyValuePair<Guid, IProvisionedMigrationContainersInfo> containerKeyPair)
    {
        // Iterating from the end keeps RemoveAt from shifting entries not yet visited: [a, b, c]
        // with b at 500 checks c, removes b, checks a, leaving [a, c].
        for (int index = containerKeyPair.Value.DocumentIdsResults.Count - 1; index >= 0; --index)
        {
            if (this.GetItemStatus(containerKeyPair.Value.DocumentIdsResults[index]) == 500)
                containerKeyPair.Value.DocumentIdsResults.RemoveAt(index);
        }
    }

    /// <summary>
    /// Writes the user/group map XML to filePath, replacing any existing file; the file path must
    /// not be empty.
    /// </summary>
    private void CreateUserGroupMap( string filePath )
    {
        ThrowIf.Argument.IsEmpty( filePath, nameof(filePath) );

        Log.Trace("Started writing {0}({1})", nameof(UserGroupMap), filePath);

        var xmlSerializer = new XmlSerializer(typeof(DeploymentUserGroupMap));

        var spPeopleList    = new List<DeploymentUser>();
        var spGroupsLIst = new List<DeploymentGroup>();

        foreach (var group in _userGroupAssignments)
        {
            // Entries whose key is not an integer are left out of the map.
            if (Int32.TryParse(group.Key, out int key))
            {
                // An exact, case-sensitive "DomainGroup" scope yields a group. Any other scope
                // yields a user, flagged as a domain group unless the scope is "UserDatabase" in
                // any case. For those flagged users the login's ASCII bytes become SystemId, and
                // non-ASCII characters become '?'. A null login there makes
                // Encoding.ASCII.GetBytes throw.
                if ("DomainGroup".Equals(@group.Value.Scope))
                    spGroupsLIst.Add(new DeploymentGroup
                    {
                        Name        = @group.Value.DisplayName,
                        Id          = key
                    });
                else
                    spPeopleList.Add(new DeploymentUser
                    {
                        Email         = @group.Value.Email,
                        Name          = @group.Value.DisplayName,
                        Login         = @group.Value.Login,
                        IsDomainGroup = !"UserDatabase".Equals(@group.Value.Scope, StringComparison.OrdinalIgnoreCase),
                        Id            = key,
                        SystemId = !"UserDatabase".Equals(@group.Value.Scope, StringComparison.OrdinalIgnoreCase) ? Encoding.ASCII.GetBytes(@group.Value.Login) : Array.Empty<byte>()
                    });
            }
        }

        var userGroupMap = new DeploymentUserGroupMap
        {
            Groups = spGroupsLIst.ToArray(),
            Users = spPeopleList.ToArray()
        };

        Log.Trace("Writing {0} with {1} , {2}", nameof(UserGroupMap), spGroupsLIst.Count, spPeopleList.Count);

        // File.Create truncates any earlier map at this path, and the using block closes the file
        // after serialization.
        using (FileStream fs = File.Create(filePath))
        {
            xmlSerializer.Serialize(fs, userGroupMap);
        }
    }
}
