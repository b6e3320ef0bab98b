/*
 * Manages a customer's migration projects and their source and destination connection pairs for
 * the web API: listing, creating, renaming, archiving, restoring and deleting projects, and
 * filling in or completing the pair of an incomplete project. Each public method validates its
 * request and loads entities through the repositories. It rejects invalid states with
 * NotFoundException or ConflictException before saving anything, and takes customer and user ids
 * from the current user. A project stays incomplete until its pair has both a source and a
 * destination; completing it refreshes the pair's timestamp and merges the pair into the project's
 * existing configurations. Archiving uses one primary migration service client, built in the
 * constructor, to refuse projects whose configurations are running, queued, scheduled or being
 * scanned.
 */
using MelveVia.Grpc.Clients.Interfaces;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Web.API.DTO;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.Models;
using ObbeNo.Common.Notification;
using ObbeNo.Common.User;
using ObbeNo.DataAccess;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain;
using ObbeNo.Domain.ConfigurationManagment;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.License;
using ObbeNo.Domain.Models.Scheduling;
using ObbeNo.Domain.Notification;
using ObbeNo.MigrationInterface;
using System.Text.Json;
using IConfigurationProvider = ObbeNo.Domain.Interfaces.IConfigurationProvider;

namespace MelveVia.Web.API.Helpers
{
    /// <summary>
    /// Keeps no mutable state besides the injected services, so every call reads projects, pairs
    /// and configurations fresh from the repositories.
    /// </summary>
    public class ConnectionsProjectHelper : IConnectionsProjectHelper
    {
        private readonly ILogger<ConnectionsProjectHelper> _logger;
        private readonly ILicenseManager _licenseManager;
        private readonly IProjectConnectionRepository _projectConnectionRepository;
        private readonly IProjectRepository _projectRepository;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IToolsService _toolsService;
        /// <summary>
        /// Every creation timestamp written by this class comes from this clock, taken as the
        /// DateTime part of the current UTC time.
        /// </summary>
        private readonly TimeProvider _timeProvider;
        private readonly INotificationPublisher _notificationPublisher;
        private readonly IConfigurationRepository _configRepository;
        private readonly IConfigurationProvider _configProvider;
        private readonly IGrpcClientsFactory _grpcClientsFactory;
        private readonly IMigrationSchedulingRepository _migrationScheduling;
        private readonly IPlatformConnectionRepository _platformConnectionRepository;
        /// <summary>
        /// Built once in the constructor from the gRPC factory rather than injected; shared by the
        /// upload, migration-state and domain-scan calls.
        /// </summary>
        private readonly IPrimaryMigrationServiceClient _primaryServiceClient;
        private readonly IConfigurationUploader _configurationUploader;
        private readonly IConnectionConfigurationHelper _connectionConfigurationHelper;
        private readonly IConnectionFactory _connectionFactory;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException naming
        /// that parameter. The factory field must be assigned before the primary client is built
        /// from it, so that step has to stay last.
        /// </summary>
        public ConnectionsProjectHelper(
            ILogger<ConnectionsProjectHelper> logger,
            ILicenseManager licenseManager,
            IProjectConnectionRepository projectConnectionRepository,
            IProjectRepository projectRepository,
            IUserInfoProvider userInfoProvider,
            IToolsService toolsService,
            TimeProvider timeProvider,
            INotificationPublisher notificationPublisher,
            IConfigurationRepository configRepository,
            IConfigurationProvider configProvider,
            IGrpcClientsFactory grpcClientsFactory,
            IMigrationSchedulingRepository migrationScheduling,
            IPlatformConnectionRepository platformConnectionRepository,
            IConfigurationUploader configurationUploader,
            IConnectionConfigurationHelper connectionConfigurationHelper,
            IConnectionFactory connectionFactory
            )
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            _projectConnectionRepository = projectConnectionRepository ?? throw new ArgumentNullException(nameof(projectConnectionRepository));
            _projectRepository = projectRepository ?? throw new ArgumentNullException(nameof(projectRepository));
            _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            _toolsService = toolsService ?? throw new ArgumentNullException(nameof(toolsService));
            _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
            _notificationPublisher = notificationPublisher ?? throw new ArgumentNullException(nameof(notificationPublisher));
            _configRepository = configRepository ?? throw new ArgumentNullException(nameof(configRepository));
            _configProvider = configProvider ?? throw new ArgumentNullException(nameof(configProvider));
            _grpcClientsFactory = grpcClientsFactory ?? throw new ArgumentNullException(nameof(grpcClientsFactory));
            _migrationScheduling = migrationScheduling ?? throw new ArgumentNullException(nameof(migrationScheduling));
            _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
            _configurationUploader = configurationUploader ?? throw new ArgumentNullException(nameof(configurationUploader));
            _connectionConfigurationHelper = connectionConfigurationHelper ?? throw new ArgumentNullException(nameof(connectionConfigurationHelper));
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _primaryServiceClient = _grpcClientsFactory.BuildPrimaryMigrationServiceClient();
        }

        /// <summary>
        /// Lists the current customer's projects filtered by the request's incomplete and archived
        /// flags; the repository result is materialized once and then mapped, with license counts,
        /// by ToDataTransferObject.
        /// </summary>
        public ConnectionsProjectsResponse GetConnectionsProjectsListData(GetConnectionsProjectListDataRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

            var customerId = _userInfoProvider.CurrentUser.CustomerId;
            var projectConnectionsSummaries = _projectConnectionRepository.GetProjectConnectionSummaries(customerId, request.IsIncomplete, request.IsArchived).ToList();
            var projectConnectionsSummariesDto = ToDataTransferObject(projectConnectionsSummaries);

            // return the list of project connection summaries in a response object
            var response = new ConnectionsProjectsResponse
            {
                ConnectionsProjects = projectConnectionsSummariesDto
            };
            return response;
        }

        /// <summary>
        /// Creates a project under the trimmed request name and, when at least one connection id is
        /// given, its first pair. Example: source 5 and no destination give hasAnyConnection true
        /// and markAsComplete false, so the project is stored incomplete and its pair has no
        /// creation time. With both ids set, a complete project is stored and its pair gets the
        /// current UTC time.
        /// </summary>
        public CreateProjectResponse CreateProject(CreateProjectRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            var customerId = _userInfoProvider.CurrentUser.CustomerId;
            var userId = _userInfoProvider.CurrentUser.UserId;

            // The trimmed name is compared case-insensitively with every project of the customer,
            // so "Sales" conflicts with an existing "SALES".
            if (!IsProjectNameUnique(customerId, request.Name.Trim()))
            {
                throw new ConflictException("Project Name already in use.");
            }

            var hasAnyConnection = request.SourceConnectionId.HasValue || request.DestinationConnectionId.HasValue;
            var markAsComplete = request.SourceConnectionId.HasValue && request.DestinationConnectionId.HasValue;

            // The Id is generated here so that the pair upserted below and the response can both
            // refer to it.
            var projectGroup = new ProjectEntry()
            {
                Id = Guid.NewGuid(),
                CustomerId = customerId,
                Domain = request.Name.Trim(),
                CreatedOn = _timeProvider.GetUtcNow().DateTime,
                CreatedBy = userId,
                IsArchived = false,
                IncompleteConnections = !markAsComplete
            };

            _projectRepository.Insert(projectGroup);

            if (hasAnyConnection)
            {
                // For a brand-new project the upsert finds no pair and inserts one; the creation
                // time is passed only when both ids are present.
                UpsertIncompleteConnectionPair(projectGroup.Id, request.SourceConnectionId, request.DestinationConnectionId, userId, markAsComplete ? _timeProvider.GetUtcNow().DateTime : null);
            }

            // return the created ProjectGroup
            var response = new CreateProjectResponse
            {
                ProjectId = projectGroup.Id.ToString(),
                Name = projectGroup.Domain,
                CreatedOn = projectGroup.CreatedOn,
                CreatedBy = projectGroup.CreatedBy.ToString(),
                IsArchived = projectGroup.IsArchived,
                IsIncomplete = projectGroup.IncompleteConnections,
                SourceConnectionId = request.SourceConnectionId,
                DestinationConnectionId = request.DestinationConnectionId
            };
            // The response echoes the connection ids from the request rather than reading them
            // back from storage.
            return response;

        }

        /// <summary>
        /// Adds one more source connection to a complete, non-archived project. The new pair reuses
        /// the destination of the project's first existing pair, and the response carries the new
        /// pair's id and the source connection's name.
        /// </summary>
        public AddProjectSourceConnectionResponse AddProjectSourceConnection(AddProjectSourceConnectionRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));

             // load the target project
             var project = _projectRepository.GetById(request.ProjectId);
             if (project is null)
             {
                 throw new NotFoundException("Project not found.");
             }

             // Archived projects are refused here with the same message that incomplete ones get.
             if (project.IncompleteConnections || project.IsArchived )
             {
                 throw new ConflictException("The project is not complete.");
             }

            // find the existing destination connection
            var projectConnections = _projectConnectionRepository.GetProjectConnectionsByProjectId(request.ProjectId).ToList();
            // The destination is read from the first pair only. A project with no pairs, or whose
            // first pair has no destination, is reported as a DatabaseException.
            var destinationConnection = projectConnections.FirstOrDefault()?.DestinationConnectionId;
            if (destinationConnection is null)
            {
                throw new DatabaseException("Project Connection has no Destination Connection.");
            }

            // Refuses a source that is already paired in this project. A null request source
            // matches only a pair whose source is also null.
            if (projectConnections.Any(x => x.SourceConnectionId == request.SourceConnectionId))
            {
                throw new ConflictException("Source connection already associated with the project.");
            }

            // A null request source is stored as 0 by GetValueOrDefault.
            var newProjectConnection = new ProjectConnectionEntry()
            {
                ProjectId = project.Id,
                SourceConnectionId = request.SourceConnectionId.GetValueOrDefault(),
                DestinationConnectionId = destinationConnection.Value,
                CreatedOn = _timeProvider.GetUtcNow().DateTime,
                CreatedBy = _userInfoProvider.CurrentUser.UserId,
            };

            // The response below reads the Id of this entry after the insert.
            _projectConnectionRepository.Insert(newProjectConnection);            
            
            // load the source connection's name for the response
            var sourceConnectionName = _platformConnectionRepository.GetById(request.SourceConnectionId.GetValueOrDefault())?.Name ?? string.Empty; // should never return string.Empty, unless database corrupted

            // return the updated ProjectGroup
            var response = new AddProjectSourceConnectionResponse
            {
                ProjectId = project.Id,
                SourceConnectionId = request.SourceConnectionId.GetValueOrDefault(),
                DestinationConnectionId = destinationConnection.Value,
                ProjectConnectionId = newProjectConnection.Id,
                SourceConnectionName= sourceConnectionName
            };
            
            return response;
        }

        /// <summary>
        /// Removes the pair of one source connection, but only while the project holds at least two
        /// pairs, so this method never leaves a project without a pair. Example: with pairs for
        /// sources 3 and 7, removing 7 deletes that pair; with only the pair for 3 left, a further
        /// removal throws ConflictException before any source is looked up.
        /// </summary>
        public void RemoveProjectSourceConnection(RemoveProjectSourceConnectionRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            //load the target project
            var project = _projectRepository.GetById(request.ProjectId);
            if (project is null)
            {
                throw new NotFoundException("Project not found.");
            }

            // make sure the project group contains multiple project connections
            var projectConnections = _projectConnectionRepository.GetProjectConnectionsByProjectId(request.ProjectId).ToList();
            if (projectConnections.Count() < 2)
            {
                throw new ConflictException("A project group needs to contain connections.");
            }

            // Only the first matching pair is deleted; AddProjectSourceConnection refuses
            // duplicate sources, so normally only one pair matches.
            var projectToDelete = projectConnections.FirstOrDefault(x => x.SourceConnectionId == request.SourceConnectionId);
            if (projectToDelete is null)
            {
                throw new NotFoundException("Source connection not found or association already deleted.");
            }

            _projectConnectionRepository.Delete(projectToDelete.Id);
        }

        /// <summary>
        /// Allows deletion only of archived or incomplete projects. The project is flagged
        /// MarkedForDeletion and saved first, and then the removal is handed to the tools service
        /// as a DeleteArchivedProjectEvent. From that point RestoreProject refuses the project,
        /// even if the removal has not finished yet.
        /// </summary>
        public void DeleteProjectPermanently(DeleteProjectPermanentlyRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            var project = _projectRepository.GetById(request.ProjectId);
             if (project is null)
             {
                 throw new NotFoundException("Project not found.");
             }

            if (!project.IsArchived && !project.IncompleteConnections)
            {
                throw new ConflictException("Project is not archived or incomplete.");
            }

            project.MarkedForDeletion = true;
            _projectRepository.Update(project);

            // The event carries the project's own customer id together with the id of the current
            // user.
            _toolsService.DeleteArchivedProject(new DeleteArchivedProjectEvent
            {
                CustomerId = project.CustomerId,
                ProjectId = project.Id,
                UserId = _userInfoProvider.CurrentUser.UserId
            });
        }

        /// <summary>
        /// Fills in or replaces the source, the destination or both in an incomplete project's
        /// pair; a null id in the request keeps the stored value. No creation time is passed, so a
        /// pair inserted here has none until MarkProjectAsCompleted sets it.
        /// </summary>
        public void UpdateIncompleteProjectConnection(UpdateIncompleteProjectConnectionsRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            var project = _projectRepository.GetById(request.ProjectId);
            if (project is null)
            {
                throw new NotFoundException("Project not found.");
            }

            if (!project.IncompleteConnections)
            {
                throw new ConflictException("Project is not incomplete.");
            }

            UpsertIncompleteConnectionPair(request.ProjectId, request.SourceConnectionId, request.DestinationConnectionId, _userInfoProvider.CurrentUser.UserId, null);
        }

        /// <summary>
        /// Turns an incomplete project into a complete one once its first pair has both ids. It
        /// then refreshes that pair's creation time and merges the pair's connections into any
        /// configurations already built for the project.
        /// </summary>
        public void MarkProjectAsCompleted(MarkProjectAsCompleteRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            var project = _projectRepository.GetById(request.ProjectId);
            if (project is null)
            {
                throw new NotFoundException("Project not found.");
            }

            if (!project.IncompleteConnections)
            {
                throw new ConflictException("Project is not incomplete.");
            }

            var projectConnectionEntries = _projectConnectionRepository.GetProjectConnectionsByProjectId(request.ProjectId).ToList();
            var projectConnectionEntry = projectConnectionEntries.FirstOrDefault();

            // Only the first pair is checked; UpsertIncompleteConnectionPair keeps an incomplete
            // project at that one pair.
            if (projectConnectionEntry is null || projectConnectionEntry.SourceConnectionId is null || projectConnectionEntry.DestinationConnectionId is null)
            {
                throw new ConflictException("Project connection is not completed.");
            }
            // The project and its pair are saved before merging, so an exception during the merge
            // leaves the project already marked complete.
            project.IncompleteConnections = false;
            _projectRepository.Update(project);

            // update the creation timestamp of the incomplete project connection.
            projectConnectionEntry.CreatedOn = _timeProvider.GetUtcNow().DateTime;
            _projectConnectionRepository.Update(projectConnectionEntry);

            MergeIncompleteConfigsConnections(request.ProjectId, projectConnectionEntries);
        }

        /// <summary>
        /// For each pair that has both ids, finds the project's configurations built on exactly
        /// that source and destination and rewrites each of them with the connections merged in.
        /// Example: pair (5, 9) with configurations A on (5, 9) and B on (5, 12) updates only A.
        /// Returns early, without reading the current user, when the project has no configurations.
        /// </summary>
        private void MergeIncompleteConfigsConnections(Guid projectId, List<ProjectConnectionEntry> projectConnectionEntries)
        {
            var incompleteConfigurations = _configRepository.GetConfigurationsByProjectId(projectId).ToList(); 
            if (incompleteConfigurations.Count == 0)
            {
                return;
            }

            var customerId = _userInfoProvider.CurrentUser.CustomerId;
            var userId = _userInfoProvider.CurrentUser.UserId;

            foreach (var projectConnection in projectConnectionEntries)
            {
                if (projectConnection is { SourceConnectionId: not null, DestinationConnectionId: not null })
                {
                    var sourceConnectionId = projectConnection.SourceConnectionId.Value;
                    var destinationConnectionId = projectConnection.DestinationConnectionId.Value;

                    var incompleteConfigsConnections = incompleteConfigurations.Where(x => x.SourceConnectionId == sourceConnectionId && x.DestinationConnectionId == destinationConnectionId).ToList();
                    if (incompleteConfigsConnections.Count == 0)
                    {
                        continue;
                    }

                    foreach (var config in incompleteConfigsConnections)
                    {
                        // The merged configuration object is built first and the connection files
                        // are merged next. Then the object is serialized under the configuration's
                        // id and saved with the current user's id.
                        var mergedConfiguration = _connectionConfigurationHelper.MergeConnectionsToConfiguration(sourceConnectionId, destinationConnectionId, customerId, config.Id);
                        _connectionConfigurationHelper.MergeConnectionFiles(sourceConnectionId, destinationConnectionId, config.Id);

                        // save the configuration object
                        config.Configuration = ConfigurationUtils.SerializeConfiguration(mergedConfiguration, config.Id);
                        _configRepository.Update(config, userId);
                    }
                }
            }
        }

        /// <summary>
        /// Renames the project to the trimmed new name after the same case-insensitive uniqueness
        /// check used at creation; the project's own current name is among the names compared.
        /// </summary>
        public void RenameProject(RenameProjectRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            var project = _projectRepository.GetById(request.ProjectId);
            if (project is null)
            {
                throw new NotFoundException(@"Project not found.");
            }

            if (!IsProjectNameUnique(_userInfoProvider.CurrentUser.CustomerId, request.NewName.Trim()))
            {
                throw new ConflictException("Project Name already in use.");
            }

            project.Domain = request.NewName.Trim();
            _projectRepository.Update(project);
        }

        /// <summary>
        /// Returns a project's incomplete pair with the details of both connections. An empty id
        /// throws before any lookup, and a project the repository finds no such pair for is
        /// reported as not found.
        /// </summary>
        public IncompleteProjectConnectionsResponse GetIncompleteProjectConnections(Guid projectId)
        {
            ThrowIf.Argument.IsEmpty(projectId, nameof(projectId));

            var incompleteConnection = _projectConnectionRepository.GetIncompleteProjectConnections(projectId);

            if (incompleteConnection is null)
            {
                throw new NotFoundException(@"Project not found.");
            }

            // Platform ids are cast to the export enum for the source and to the import enum for
            // the destination to get names; a missing id gives an empty name and skips the cast.
            var response = new IncompleteProjectConnectionsResponse()
            {
                IncompleteProject = new IncompleteProjectConnectionDto
                {
                    ProjectId = incompleteConnection.ProjectId,
                    ProjectName = incompleteConnection.ProjectName,

                    SourceConnectionId = incompleteConnection.SourceConnectionId,
                    SourceConnectionDomain = incompleteConnection.SourceConnectionDomain,
                    SourceConnectionName = incompleteConnection.SourceConnectionName,
                    SourceConnectionPlatformId = incompleteConnection.SourceConnectionPlatformId,
                    SourceConnectionPlatformName = incompleteConnection.SourceConnectionPlatformId.HasValue ? ((MigrationPlatformExport)incompleteConnection.SourceConnectionPlatformId.Value).ToString() : string.Empty,
                    SourceConnectionTestStatus = incompleteConnection.SourceConnectionTestStatus,
                    SourceConnectionCreatedOn = incompleteConnection.SourceConnectionCreatedOn,
                    
                    DestinationConnectionId = incompleteConnection.DestinationConnectionId,
                    DestinationConnectionDomain = incompleteConnection.DestinationConnectionDomain,
                                
                    DestinationConnectionName = incompleteConnection.DestinationConnectionName,
                    DestinationConnectionPlatformId = incompleteConnection.DestinationConnectionPlatformId,
                    DestinationConnectionPlatformName = incompleteConnection.DestinationConnectionPlatformId.HasValue ? ((MigrationPlatformImport)incompleteConnection.DestinationConnectionPlatformId.Value).ToString() : string.Empty,
                    DestinationConnectionTestStatus = incompleteConnection.DestinationConnectionTestStatus,
                    DestinationConnectionCreatedOn = incompleteConnection.DestinationConnectionCreatedOn,
                    
                    LicenseKey = incompleteConnection.LicenseKey,
                }
            };

            return response;
        }
        
        /// <summary>
        /// Archives a project only after four checks, in order: it exists, none of its
        /// configurations is running or queued, none is scheduled, and no domain scan runs on one
        /// of them. Each refusal publishes a user warning and logs it before throwing. The archive
        /// flag is saved only after every check has passed.
        /// </summary>
        public async Task ArchiveProject(ArchiveRestoreProjectRequest request)
        {
            ThrowIf.Argument.IsNull(request, nameof(request));
            try
            {
                var project = _projectRepository.GetById(request.ProjectId);
                if (project is null)
                {
                    _notificationPublisher.PublishUserWarningNotification("Project not found", "Project with id {0} not found.", args: request.ProjectId);
                    _logger.LogWarning("Project with id {projectId} not found.", request.ProjectId);
                    throw new NotFoundException("Project not found.");
                }

                // Configurations on the platforms excluded by GetProjectConfigurationCheckSchedule
                // are left out of this list, so they never block archiving.
                var configurations = await GetProjectConfigurations(request.ProjectId);
                // InProgress covers the Running and Canceling states and InQueue covers Paused and
                // Resuming, as collapsed by GetProjectMigrationsState.
                var runningConfigurations =configurations.Where(x=>x.InProgress || x.InQueue);
                if (runningConfigurations.Any())
                {
                    _notificationPublisher.PublishUserWarningNotification("Project active", "The project {0} has active migrations, stop them to complete the archive process.", args: project.Domain);
                    _logger.LogWarning("Project with id {projectId} has active migrations.", request.ProjectId);
                    throw new ConflictException("Project has active migrations, archive denied");
                }

                var scheduledRunConfigurations =configurations.Where(x=> x.Scheduled);
                if (scheduledRunConfigurations.Any())
                {
                    _notificationPublisher.PublishUserWarningNotification("Project scheduled", "The project {0} has scheduled migrations, stop them to complete the archive process.", args: project.Domain);
                    _logger.LogWarning("Project with id {projectId} has scheduled migrations.", request.ProjectId);
                    throw new ConflictException("Project has scheduled migrations, archive denied.");
                }

                // Publishes a warning and throws BadRequestException when a scan is active on one
                // of these configurations.
                await CheckIfItIsRunningTheDomainScanner(configurations, project.Domain);
                
                project.IsArchived = true;
                _projectRepository.Update(project);

                _notificationPublisher.PublishCustomerSuccessNotification("Archiving process started", "The archiving process for the project {0} has started. Once completed, the project will be archived.", MetaType.Project, args: project.Domain);
            }
            catch (NotFoundException)
            {
                // NotFoundException and ConflictException pass through unchanged so the caller
                // still sees those exception types; any other exception is logged below and
                // replaced with a BadRequestException that has a generic message.
                throw;
            }
            catch (ConflictException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,"Error while archiving project {projectId}", request.ProjectId);
                throw new BadRequestException("Error while archiving project, please try again.");
            }
        }

        /// <summary>
        /// Clears the archive flag unless the project is missing or has been marked for deletion by
        /// DeleteProjectPermanently. The notifications, logging and exception translation follow
        /// the same pattern as ArchiveProject.
        /// </summary>
        public void RestoreProject(ArchiveRestoreProjectRequest request)
        {   
            ThrowIf.Argument.IsNull(request, nameof(request));
            try
            {
                var project = _projectRepository.GetById(request.ProjectId);
                if (project is null)
                {
                    _notificationPublisher.PublishUserWarningNotification("Project not found", "Project with id {0} not found.", args: request.ProjectId);
                    _logger.LogWarning("Project with id {projectId} not found.", request.ProjectId);
                    throw new NotFoundException("Project not found.");
                }

                if (project.MarkedForDeletion)
                {
                    _notificationPublisher.PublishUserWarningNotification("Project Unavailable", "The project {0} is unavailable. It either was removed or will be soon.", args: project.Domain);
                    _logger.LogWarning("Project {projectName} is unavailable, it either was removed or will be soon.", project.Domain);
                    throw new ConflictException("The project is unavailable, either removed or about to.");
                }

                project.IsArchived = false;
                _projectRepository.Update(project);

                _notificationPublisher.PublishCustomerSuccessNotification("Restore process completed", "The restore process for the project {0} is completed. The project is now available for migrations.", MetaType.Project, args: project.Domain);
            }
            catch (NotFoundException)
            {
                throw;
            }
            catch (ConflictException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while restoring project {projectId}", request.ProjectId);
                throw new BadRequestException("Error while restoring project, please try again.");
            }
        }
        
        /// <summary>
        /// Imports a configuration file through the uploader, which reports success, an error code
        /// and a result through out parameters. The two known error codes become ConflictException,
        /// and a failure with any other code or none becomes InternalServerErrorException. A
        /// success without a result returns null and creates no database.
        /// </summary>
        public UploadConfigurationConnectionsResponse? UploadConfiguration(UploadConfigurationRequest request)
        {   
            var success = _configurationUploader.UploadConfiguration(request.ConfigurationName, request.ConfigurationXmlFilePath, request.CreateNewProject, out var errorCode, out var result);
            if (!success)
            {
                if (errorCode != null)
                {
                    switch (errorCode)
                    {
                        case UploadConfigurationErrorCode.AllProjectsExist:
                            {
                                throw new ConflictException("All Projects exist");
                            }
                        case UploadConfigurationErrorCode.NoProjectHasLicensing:
                            {
                                throw new ConflictException("There isn't any Project with the right License settings.");
                            }
                    }
                }
                throw new InternalServerErrorException("SomeError");
            }
            else if (result != null)
            {
                // The database is created only after the uploader reports success, keyed by the
                // new configuration id and the current customer id, with false passed as the third
                // argument.
                _primaryServiceClient.CreateDatabase(result.ConfigurationId.ToString(), _userInfoProvider.CurrentUser.CustomerId.ToString(), false);
                return new UploadConfigurationConnectionsResponse
                {
                    ProjectId = result.ProjectId,
                    ConfigurationId = result.ConfigurationId,
                    SourceConnectionId = result.SourceConnectionId,
                    DestinationConnectionId = result.DestinationConnectionId,
                    ProjectConnectionId = result.ProjectConnectionId,
                    GoDirectlyToBatchScreen = result.GoDirectlyToBatchScreen,
                    IsExistingSourceConnection = result.IsExistingSourceConnection,
                    IsExistingDestinationConnection = result.IsExistingDestinationConnection
                };
            }

            return null;
        }

        #region Private methods
        
        /// <summary>
        /// Maps each project summary to its DTO. License counts are fetched only for complete
        /// projects, using the destination domain of the first pair. Incomplete projects get null
        /// used and total counts, while a complete project whose license does not match gets 0 and
        /// 0.
        /// </summary>
        private List<ProjectConnectionsSummaryDto> ToDataTransferObject(List<ProjectConnectionSummaryEntry> projectConnectionsSummaryEntries)
        {
            ThrowIf.Argument.IsNull(projectConnectionsSummaryEntries, nameof(projectConnectionsSummaryEntries));

            return projectConnectionsSummaryEntries.Select(entity =>
            {
                (int? connectionUsedCount, int? connectionMaxCount)? licenses = entity.IncompleteConnections
                    ? null
                    : GetValidFullDomainMigrationForProject(entity.ProjectId, entity.Connections.FirstOrDefault()?.DestinationConnection?.Domain);

                // Either side of a pair may be null and then maps to a null DTO. Source platform
                // ids are cast to the export enum and destination ids to the import enum to
                // produce the platform names.
                return new ProjectConnectionsSummaryDto
                {
                    ProjectId = entity.ProjectId.ToString(),
                    ProjectName = entity.ProjectName,
                    IsArchived = entity.IsArchived,
                    IsIncomplete = entity.IncompleteConnections,
                    Connections = entity.Connections.Select(connectionPair => new ConnectionPairDto
                    {
                        SourceConnection = connectionPair.SourceConnection == null ? null : new ConnectionDto
                        {
                            Id = connectionPair.SourceConnection.Id,
                            Domain = connectionPair.SourceConnection.Domain,
                            Name = connectionPair.SourceConnection.Name,
                            PlatformId = connectionPair.SourceConnection.PlatformId,
                            TestStatus = connectionPair.SourceConnection.TestStatus,
                            PlatformName = ((MigrationPlatformExport)connectionPair.SourceConnection.PlatformId).ToString(),
                        },
                        DestinationConnection = connectionPair.DestinationConnection == null ? null : new ConnectionDto
                        {
                            Id = connectionPair.DestinationConnection.Id,
                            Domain = connectionPair.DestinationConnection.Domain,
                            Name = connectionPair.DestinationConnection.Name,
                            PlatformId = connectionPair.DestinationConnection.PlatformId,
                            TestStatus = connectionPair.DestinationConnection.TestStatus,
                            PlatformName = ((MigrationPlatformImport)connectionPair.DestinationConnection.PlatformId).ToString(),
                        }
                    }).ToList(),
                    UsedLicenses = licenses?.connectionUsedCount,
                    TotalLicenses = licenses?.connectionMaxCount
                };
            }).ToList();
        }

        /// <summary>
        /// Returns true only when no existing project of the customer has the same name under
        /// ordinal case-insensitive comparison. Example: an existing "Sales" makes "SALES"
        /// non-unique, while "Sales 2" stays unique. An empty name or customer id throws first.
        /// </summary>
        private bool IsProjectNameUnique(Guid customerId, string projectName)
        {
            ThrowIf.Argument.IsEmpty(projectName, nameof(projectName));
            ThrowIf.Argument.IsEmpty(customerId, nameof(customerId));

            var existingProjectNames = _projectRepository.GetProjectsByCustomerId(customerId).ToList();
            return existingProjectNames.All(p => string.Compare(p.Domain, projectName, StringComparison.OrdinalIgnoreCase) != 0);
        }
        
        /// <summary>
        /// Inserts or updates the project's first pair. On update, a null argument keeps the stored
        /// id, so an existing pair (5, null) updated with (null, 9) becomes (5, 9). createdOn is
        /// applied only when a new pair is inserted.
        /// </summary>
        private void UpsertIncompleteConnectionPair(Guid projectId, int? sourceConnectionId, int? destinationConnectionId, Guid userId, DateTime? createdOn)
        {
            ThrowIf.Argument.IsEmpty(projectId, nameof(projectId));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // statement will always return at most 1 row, because of flags set during incomplete project creation flow
            var existingIncompleteProjectConnection = _projectConnectionRepository
                .GetProjectConnectionsByProjectId(projectId)
                .FirstOrDefault();
            if (existingIncompleteProjectConnection is null)
            {
                existingIncompleteProjectConnection = new ProjectConnectionEntry
                {
                    CreatedBy = userId,
                    CreatedOn = createdOn,
                    DestinationConnectionId = destinationConnectionId,
                    SourceConnectionId = sourceConnectionId,
                    ProjectId = projectId,
                };
                _projectConnectionRepository.Insert(existingIncompleteProjectConnection);
            }
            else
            {
                existingIncompleteProjectConnection.SourceConnectionId = sourceConnectionId ?? existingIncompleteProjectConnection.SourceConnectionId;
                existingIncompleteProjectConnection.DestinationConnectionId = destinationConnectionId ?? existingIncompleteProjectConnection.DestinationConnectionId;
                _projectConnectionRepository.Update(existingIncompleteProjectConnection);
            }
        }
        
        /// <summary>
        /// Returns the used and maximum counts of the project's domain license. It returns (0, 0)
        /// when the license has an empty project id or when its domain differs from domainName,
        /// ignoring letter case. A domain that differs only in case therefore still returns the
        /// license counts.
        /// </summary>
        private (int? connectionUsedCount, int? connectionMaxCount) GetValidFullDomainMigrationForProject(Guid projectId, string domainName)
        {
            var licenseResult = _licenseManager.GetLicenseInfo(projectId);
            var licenseInfo = licenseResult.Value;
            
            if (licenseInfo.ProjectId == Guid.Empty || !licenseInfo.DomainLicense.Domain.Equals(domainName, StringComparison.OrdinalIgnoreCase))
            {
                return (0, 0);
            }
            return (licenseInfo.DomainLicense.UsedCount, licenseInfo.DomainLicense.MaxCount);
        }
        
        /// <summary>
        /// Builds a short state record for each top-level configuration of the project, awaiting
        /// them one after another, and drops the configurations for which the check returns null.
        /// </summary>
        private async Task<List<ProjectConfigurationShortDto>> GetProjectConfigurations(Guid projectId)
        {
            var hierarchyConfigurations = _configRepository.GetHierarchyConfigurations(projectId).ToList();
            var projectConfigurations = new List<ProjectConfigurationShortDto>();
            foreach (var hierarchyConfig in hierarchyConfigurations)
            {
                var configuration = await GetProjectConfigurationCheckSchedule(hierarchyConfig, hierarchyConfig.ChildConfigurations);
                if (configuration is not null)
                {
                    projectConfigurations.Add(configuration);
                }
            }
            return projectConfigurations;
        }

        /// <summary>
        /// Returns null for the listed export platforms, which removes them from the archive
        /// checks. For any other platform it combines the running state of the configuration and
        /// its children, the summed archive counts, and a scheduled flag.
        /// </summary>
        private async Task<ProjectConfigurationShortDto?> GetProjectConfigurationCheckSchedule(ExtendedConfigurationEntry entity, List<ChildConfigurationEntry>? childConfigurations)
        {
            ThrowIf.Argument.IsNull(entity, nameof(entity));
            var configurationObj = _configProvider.GetConfiguration(entity.Id);
            switch (configurationObj.MigrationPlatform)
            {
                case MigrationPlatformExport.ContactsGoogle:
                case MigrationPlatformExport.TasksGoogle:
                case MigrationPlatformExport.CalendarGoogle:
                case MigrationPlatformExport.ConstantContactContacts:
                case MigrationPlatformExport.ConstantContactActivities:
                case MigrationPlatformExport.GroupwisePublicFolders:
                case MigrationPlatformExport.GroupwiseResources:
                {
                    return null;
                }
            }

            // CheckForSchedule may delete a schedule whose awaited configuration no longer exists,
            // so this read can change stored data.
            var hasSchedule = CheckForSchedule(entity.ScheduleEntry);
            var migrationId = await GetProjectMigrationsState(entity, childConfigurations);

            // Archive adds the parent's count to the sum of its children's counts; example: a
            // parent with 2 and children with 1 and 3 gives 6.
            var projectConfiguration = new ProjectConfigurationShortDto
            {
                InProgress = migrationId == MigrationProcessState.Running,
                InQueue = migrationId == MigrationProcessState.Paused,
                Id = entity.Id,
                ConfigurationType = entity.ConfigurationType,
                Archive = entity.Archive + (childConfigurations != null ? childConfigurations.Sum(x => x.Archive) : 0),
                Name = entity.Name
            };

            // define scheduled flag for parent and child connections
            if (childConfigurations is not null)
            {
                // With children, an Express configuration uses only the parent's schedule. A
                // Tenant configuration also counts scheduled children, but only while nothing is
                // running or queued. Any other type leaves Scheduled at its default value.
                if (projectConfiguration.ConfigurationType == ConfigurationType.Express)
                {
                    // parent connections are checked for schedules if it is configured
                    projectConfiguration.Scheduled = hasSchedule;
                }
                else if (projectConfiguration.ConfigurationType == ConfigurationType.Tenant
                    && !projectConfiguration.InProgress
                    && !projectConfiguration.InQueue)
                {
                    // child connections are checked, if there is a schedule defined for the parent, or for any of the children
                    projectConfiguration.Scheduled = hasSchedule || childConfigurations.Any(c => c.IsScheduled);
                }
            }
            else
            {
                projectConfiguration.Scheduled = hasSchedule;
            }

            return projectConfiguration;
        }
        
        /// <summary>
        /// Asks the primary service for all running migration states, keyed by configuration id
        /// strings, and collapses the states of this configuration and its children into one. The
        /// result is Running if any state is Running or Canceling, else Paused if any is Paused or
        /// Resuming, else Stopped. A ServiceCommunicationException is logged and treated as
        /// Stopped, so an unreachable service does not block archiving through this check.
        /// </summary>
        private async Task<MigrationProcessState> GetProjectMigrationsState(ExtendedConfigurationEntry entity, List<ChildConfigurationEntry>? childConfigurations)
        {
            Dictionary<string, MigrationProcessState>? migrationStatuses = null;
            try
            {
                migrationStatuses = await _primaryServiceClient.GetRunningOverallMigrations();
            }
            catch (ServiceCommunicationException ex)
            {
                _logger.LogError(ex, @"Unable to check if migration is running.");
            }

            var result = MigrationProcessState.Stopped;
            if (migrationStatuses is not null)
            {
                var resultList = new List<MigrationProcessState>();
                // Ids without an entry in the service's dictionary are skipped. Example: a Paused
                // parent with one Canceling child gives Running, because the Running check is made
                // before the Paused check.
                var configurationIds = new List<string> { entity.Id.ToString() };
                if (childConfigurations != null && childConfigurations.Count > 0)
                {
                    configurationIds.AddRange(childConfigurations.Select(c => c.Id.ToString()));
                }

                foreach (var id in configurationIds)
                {
                    if (migrationStatuses.TryGetValue(id, out var state))
                    {
                        resultList.Add(state);
                    }
                }
            
                if (resultList.Count > 0)
                {
                    if (resultList.Any(x => x == MigrationProcessState.Running || x == MigrationProcessState.Canceling))
                    {
                        result = MigrationProcessState.Running;
                    }
                    else if (resultList.Any(x => x == MigrationProcessState.Paused || x == MigrationProcessState.Resuming))
                    {
                        result = MigrationProcessState.Paused;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns true when a schedule entry exists and, for the two on-complete schedule types,
        /// the configuration it waits for still exists. Those types store a JSON payload holding
        /// the awaited configuration id. If that configuration is gone, EnsureConfigurationExist
        /// deletes the schedule and clears the entry, so the result is false. Any other schedule
        /// type counts as scheduled without further checks.
        /// </summary>
        private bool CheckForSchedule(MigrationSchedulingEntry? scheduleEntry)
        {
            // get configuration schedule associated status
            if (scheduleEntry is not null)
            {
                switch (scheduleEntry.ScheduleType)
                {
                    case ScheduleType.OnConfigurationComplete:
                    {
                        // A payload that deserializes to null skips the existence check, and the
                        // schedule still counts as present.
                        var scheduleConfigComplete = JsonSerializer.Deserialize<ScheduleByConfigurationCompleteModel>(scheduleEntry.Data);
                        if (scheduleConfigComplete is not null)
                        {
                            EnsureConfigurationExist(scheduleConfigComplete.CompletedConfigurationId, ref scheduleEntry);
                        }

                        break;
                    }
                    case ScheduleType.OnConfigurationCompletePercent:
                    {
                        var scheduleConfigCompletePercent = JsonSerializer.Deserialize<ScheduleByConfigurationCompletePercentModel>(scheduleEntry.Data);
                        if (scheduleConfigCompletePercent is not null)
                        {
                            EnsureConfigurationExist(scheduleConfigCompletePercent.CompletedConfigurationId, ref scheduleEntry);
                        }

                        break;
                    }
                }
            }
            
            return scheduleEntry is not null;
        }
        
        /// <summary>
        /// When the awaited configuration is missing, deletes the stored schedule of the waiting
        /// configuration and then clears the caller's entry through the ref parameter.
        /// </summary>
        private void EnsureConfigurationExist(Guid completedConfigurationId, ref MigrationSchedulingEntry? scheduleEntry)
        {
            var config = _configRepository.GetById(completedConfigurationId);
            if (config is null)
            {
                _logger.LogWarning(@$"Configuration {scheduleEntry.ConfigurationId} has scheduled event as on configuration complete and referred
configuration {completedConfigurationId} does not exist, removing service.");
                RemoveInvalidScheduleService(scheduleEntry.ConfigurationId, completedConfigurationId);
                scheduleEntry = null;
            }
        }
        
        /// <summary>
        /// Deletes by the waiting configuration's id; completedConfigurationId appears only in the
        /// log message.
        /// </summary>
        private void RemoveInvalidScheduleService(Guid managedConfigurationId, Guid completedConfigurationId)
        {
            _logger.LogInformation("Removing on complete configuration schedule service {managedConfigId} -> {completedConfigId}.",
                managedConfigurationId, completedConfigurationId);
            _migrationScheduling.Delete(managedConfigurationId);
        }

        /// <summary>
        /// Refuses archiving when the environment scanner reports an active scan for one of the
        /// project's configurations. An empty list returns before the service is called. A scan
        /// result without a configuration id is compared as Guid.Empty, and a missing status as the
        /// enum's default value.
        /// </summary>
        private async Task CheckIfItIsRunningTheDomainScanner(List<ProjectConfigurationShortDto> configurations, string domainName)
        {
            if (!configurations.Any())
            {
                return;
            }

            var scanCheckResult = await _primaryServiceClient.GetEnvironmentScanState();
            if (configurations.Any(c => c.Id == scanCheckResult.ConfigurationId.GetValueOrDefault()))
            {
                if (IsScanRunning(scanCheckResult.Status.GetValueOrDefault()))
                {
                    var configurationScanJob = configurations.FirstOrDefault(c => c.Id == scanCheckResult.ConfigurationId);
                    var configInfoObject = _configRepository.GetShortInfo(configurationScanJob!.Id);
                    var args = new List<object> { domainName };
                    var messageBody = string.Empty;
                    // For a domain scan environment the warning names the scan's source
                    // connection, otherwise it names the configuration; the project name fills {0}
                    // and that name fills {1}.
                    if (configInfoObject.DomainScanEnvironment)
                    {
                        var sourceConnection =
                            _platformConnectionRepository.GetById(configInfoObject.SourceConnectionId.GetValueOrDefault());
                        args.Add(sourceConnection?.Name ?? string.Empty);
                        messageBody = "The project has a domain scan with the source connection {1} running, please stop it first, to complete the archive process.";
                    }
                    else
                    {
                        args.Add(configInfoObject.Name);
                        messageBody = "The project has a domain scan with the configuration '{1}' running, please stop it first, to complete the archive process.";
                    }
                    _notificationPublisher.PublishUserWarningNotification("Project active", messageBody, args: args.ToArray());
                    throw new BadRequestException("ArchiveAccessDenied");
                }
            }
            
        }

        /// <summary>
        /// Started, InProgress and Scheduled count as running; any other status lets archiving
        /// continue.
        /// </summary>
        private bool IsScanRunning(EnvironmentScannerStatus status)
        {
            return status == EnvironmentScannerStatus.Started ||
                   status == EnvironmentScannerStatus.InProgress ||
                   status == EnvironmentScannerStatus.Scheduled;
        }
        
        #endregion
    }
}
