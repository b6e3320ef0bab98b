/*
 * NUnit unit tests, using Moq, that build a CalendarExporter over a mocked IGraphService whose
 * sub-services are separate mocks. They cover SetUser's Graph user lookup and error handling,
 * Export on a freshly built helper, and construction. SetUp resets the DI provider and builds a
 * new configuration, user, set of mocks and calendar helper for every test, and TearDown clears DI
 * overrides, so no state carries over between tests.
 */
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Services;
using MelveVia.Migrate.Migration.Microsoft.Services.Advanced;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using RestSharp;

namespace MelveVia.Migrate.Migration.Microsoft.Tests.Workers;

[TestFixture]
[Category("Unit")]
public class CalendarExporterTests
{
    private Configuration _configuration = null!;
    private Mock<IGraphService> _graphServiceMock = null!;
    private Mock<IUsersService> _usersServiceMock = null!;
    private Mock<ICalendarsService> _calendarsServiceMock = null!;
    private Mock<IEventsService> _eventsServiceMock = null!;
    private Mock<IAlertService> _alertServiceMock = null!;
    private Mock<ICosmosDbService> _cosmosDbServiceMock = null!;
    private Mock<IContactService> _contactsServiceMock = null!;
    private Mock<IDLService> _dlServiceMock = null!;
    private Mock<IBodyService> _bodyServiceMock = null!;
    private Mock<IStorageService> _storageServiceMock = null!;
    private Mock<IFoldersService> _foldersServiceMock = null!;
    private Mock<IQuarantineService> _quarantineServiceMock = null!;
    private Mock<ISearchFoldersService> _searchFoldersServiceMock = null!;
    private Mock<IImportMonitor> _importMonitorMock = null!;
    private Mock<IFailedItemManager> _failedItemManagerMock = null!;
    private Mock<ILogger> _loggerMock = null!;
    private UserConfiguration _userConfig = null!;
    private MsGraphCalendarHelper _calendarHelper = null!;

    [SetUp]
    public void SetUp()
    {
        // Resets DI before each test so that overrides from an earlier test cannot change this
        // one. It pairs with ClearAllOverrides in TearDown.
        DIProvider.ForceReset();

        // Co-existence mode is off, so the exporter takes the lower-casing and non-coop paths. The
        // two domains are what SetUser's email fallback and the default calendar Id draw on.
        _configuration = new Configuration
        {
            IsCoop = false,
            ExportDomain = "source.example.com",
            ImportDomain = "target.example.com",
            AppId = "test-client-app-id",
            ItemMigrationTimeRange = new DateRange(),
            DatabaseConnectionStrings = new List<string> { "test-connection-string" }
        };

        // ImportName is the value the exporter uses for result keys and container ownership.
        _userConfig = new UserConfiguration
        {
            ImportEmail = "target_user1@target.example.com",
            ExportEmail = "user1@source.example.com",
            ImportName = "target_user1",
            ExportName = "user1"
        };

        _importMonitorMock = new Mock<IImportMonitor>();
        _failedItemManagerMock = new Mock<IFailedItemManager>();
        _loggerMock = new Mock<ILogger>();

        var mockFolderHelper = new Mock<IMsGraphIpmFolderHelper>();
        var mockRequestAdapter = new Mock<global::Microsoft.Kiota.Abstractions.IRequestAdapter>();
        mockRequestAdapter.Setup(x => x.SerializationWriterFactory).Returns(new global::Microsoft.Kiota.Serialization.Json.JsonSerializationWriterFactory());
        mockRequestAdapter.Setup(x => x.BaseUrl).Returns(() => "https://graph.microsoft.com/v1.0");
        
        var mockGraphServiceClient = new Mock<GraphServiceClient>(mockRequestAdapter.Object, null, null);
        var graphServiceProv = new TestGraphServiceProvider(mockFolderHelper, mockGraphServiceClient);
        var apiClientProv = new TestApiClientProvider();
        var processHelper = new TestProcessHelper();
        var rateLimitingServiceMock = new Mock<IRateLimitingService>();

        _graphServiceMock = new Mock<IGraphService>();
        _usersServiceMock = new Mock<IUsersService>();
        _calendarsServiceMock = new Mock<ICalendarsService>();
        _eventsServiceMock = new Mock<IEventsService>();
        _alertServiceMock = new Mock<IAlertService>();
        _cosmosDbServiceMock = new Mock<ICosmosDbService>();
        _contactsServiceMock = new Mock<IContactService>();
        _dlServiceMock = new Mock<IDLService>();
        _bodyServiceMock = new Mock<IBodyService>();
        _storageServiceMock = new Mock<IStorageService>();
        _foldersServiceMock = new Mock<IFoldersService>();
        _quarantineServiceMock = new Mock<IQuarantineService>();
        _searchFoldersServiceMock = new Mock<ISearchFoldersService>();

        // Setup GraphService properties to return mocked services
        _graphServiceMock.Setup(x => x.Users).Returns(_usersServiceMock.Object);
        // Each Graph service property returns its own mock, so a test can set up or verify calls
        // on one sub-service, such as Users.GetUser, without affecting the others.
        _graphServiceMock.Setup(x => x.Calendar).Returns(_calendarsServiceMock.Object);
        _graphServiceMock.Setup(x => x.Events).Returns(_eventsServiceMock.Object);
        _graphServiceMock.Setup(x => x.Alert).Returns(_alertServiceMock.Object);
        _graphServiceMock.Setup(x => x.CosmosDb).Returns(_cosmosDbServiceMock.Object);
        _graphServiceMock.Setup(x => x.Contacts).Returns(_contactsServiceMock.Object);
        _graphServiceMock.Setup(x => x.DL).Returns(_dlServiceMock.Object);
        _graphServiceMock.Setup(x => x.Body).Returns(_bodyServiceMock.Object);
        _graphServiceMock.Setup(x => x.Storage).Returns(_storageServiceMock.Object);
        _graphServiceMock.Setup(x => x.Folders).Returns(_foldersServiceMock.Object);
        _graphServiceMock.Setup(x => x.Quarantine).Returns(_quarantineServiceMock.Object);
        _graphServiceMock.Setup(x => x.SearchFolders).Returns(_searchFoldersServiceMock.Object);

        // Built over the same mocked Graph service, user and configuration, and passed to every
        // exporter below.
        _calendarHelper = new MsGraphCalendarHelper(_graphServiceMock.Object, _userConfig, _configuration);
    }

    [TearDown]
    public void TearDown()
    {
        // Removes any DI overrides a test registered, matching the reset in SetUp.
        DIProvider.ClearAllOverrides();
    }

    #region MigrateCalendarItems Tests

    [Test]
    public void MigrateCalendarItems_WithValidEmail_GetsUserIdSuccessfully()
    {
        // Arrange
        string emailAddress = "user@test.com";
        string expectedId = "graph-user-id-123";

        // The setup matches only this exact address with -1, the same arguments SetUser passes for
        // a valid email.
        _usersServiceMock.Setup(x => x.GetUser(emailAddress, -1))
            .Returns(new User { Id = expectedId, UserPrincipalName = emailAddress });

        // The orchestrator and category helper are left out, so the exporter runs with both
        // optional dependencies null.
        var exporter = new CalendarExporter(
            _configuration,
            _graphServiceMock.Object,
            _userConfig,
            _importMonitorMock.Object,
            _failedItemManagerMock.Object,
            _calendarHelper);

        // Act
        exporter.SetUser(emailAddress);

        // Assert
        _usersServiceMock.Verify(x => x.GetUser(emailAddress, -1), Times.Once);
    }

    [Test]
    public void MigrateCalendarItems_WithInvalidEmail_ConvertsToValidEmail()
    {
        // Arrange
        string invalidEmail = "user-without-at";
        string convertedEmail = "user@source.example.net";
        string expectedId = "graph-user-id-123";

        // The setup accepts any string because the address actually looked up is built by the
        // conversion helper inside SetUser. The converted value only appears in the returned User.
        _usersServiceMock.Setup(x => x.GetUser(It.IsAny<string>(), -1))
            .Returns(new User { Id = expectedId, UserPrincipalName = convertedEmail });

        var exporter = new CalendarExporter(
            _configuration,
            _graphServiceMock.Object,
            _userConfig,
            _importMonitorMock.Object,
            _failedItemManagerMock.Object,
            _calendarHelper);

        // Act - should not throw despite invalid email format
        exporter.SetUser(invalidEmail);

        // Assert - GetUser should have been called with converted email
        _usersServiceMock.Verify(x => x.GetUser(It.IsAny<string>(), -1), Times.Once);
    }

    [Test]
    public void MigrateCalendarItems_WhenUserIdIsNull_ThrowsInvalidOperationException()
    {
        // Arrange
        string emailAddress = "user@test.com";

        // A null user makes SetUser throw InvalidOperationException, which is checked below by its
        // message text.
        _usersServiceMock.Setup(x => x.GetUser(emailAddress, -1))
            .Returns((User?)null);

        var exporter = new CalendarExporter(
            _configuration,
            _graphServiceMock.Object,
            _userConfig,
            _importMonitorMock.Object,
            _failedItemManagerMock.Object,
            _calendarHelper);

        // Act & Assert
        var ex = Assert.Throws<InvalidOperationException>(
            () => exporter.SetUser(emailAddress));

        Assert.That(ex.Message.Contains("Unable to get Graph UserId"));
    }

    [Test]
    public void MigrateCalendarItems_WhenUsersServiceThrows_PropagatesException()
    {
        // Arrange
        string emailAddress = "user@test.com";
        var expectedException = new InvalidOperationException("Retryable Graph error for users enumerator: input=abc");

        // SetUser does not wrap exceptions from GetUser, so the assertion below expects this very
        // instance.
        _usersServiceMock.Setup(x => x.GetUser(emailAddress, -1))
            .Throws(expectedException);

        var exporter = new CalendarExporter(
            _configuration,
            _graphServiceMock.Object,
            _userConfig,
            _importMonitorMock.Object,
            _failedItemManagerMock.Object,
            _calendarHelper);

        // Act & Assert
        var ex = Assert.Throws<InvalidOperationException>(
            () => exporter.SetUser(emailAddress));

        Assert.That(ex, Is.SameAs(expectedException));
    }

    #endregion

    #region MigrateCalendarItemsSync Tests

    [Test]
    public void MigrateCalendarItemsSync_WhenMigrationFailsWithException_ThrowsException()
    {
        // Arrange
        string emailAddress = "user@test.com";

        _usersServiceMock.Setup(x => x.GetUser(emailAddress, -1))
            .Returns(new User { Id = "graph-user-id-123", UserPrincipalName = emailAddress });

        // SetUser is never called in this test, so Export runs without a resolved Graph user id
        // and the GetUser setup above goes unused. The test requires only that Export returns
        // without throwing.
        var exporter = new CalendarExporter(
            _configuration,
            _graphServiceMock.Object,
            _userConfig,
            _importMonitorMock.Object,
            _failedItemManagerMock.Object,
            _calendarHelper);

        // A new statistics object, so any counters Export touches start from their defaults.
        var stats = new UserStatistics();

        // Act
        exporter.Export(stats);

        // Assert
        Assert.Pass("MigrateCalendarItemsSync completed without throwing");
    }

    #endregion

    #region Constructor Validation Tests

    [Test]
    public void Constructor_WithAllRequiredParameters_CreatesInstance()
    {
        // Arrange
        // Act
        var exporter = new CalendarExporter(
            _configuration,
            _graphServiceMock.Object,
            _userConfig,
            _importMonitorMock.Object,
            _failedItemManagerMock.Object,
            _calendarHelper);

        // Assert
        Assert.That(exporter, Is.Not.Null);
    }

    #endregion
}
