using System.Reflection;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.MigrationReadiness;
using MelveVia.Migrate.Migration.Core;
using PlatformType = MelveVia.Migrate.Migration.Core.PlatformType;
using MelveVia.Migrate.Migration.Core.MigrationReadiness;
using MelveVia.Migrate.Migration.Google.DriveReadiness;
using ObbeNo.Domain.MigrationReadiness.DomainItems;
using ObbeNo.Domain.MigrationReadiness.Validators;
using ObbeNo.Localization;

namespace ObbeNo.MasterService.MigrationReadiness;

/// <summary>
/// One readiness scan of a batch: its settings marked for the check (<see cref="MigrationReadinessAttribute"/>)
/// that differ from their defaults, the users and groups of its source and destination (the
/// platforms' collectors), the user list and the users and groups against them, and, for a
/// Google Workspace to Google Workspace batch that migrates Drive, the conflicting settings and
/// Drive's sharing. The checks of the user list, users, groups and Drive are the engine's
/// (<see cref="DriveReadinessValidationRules"/>); those that need the platforms' users run only
/// when both sides were read. A check that throws is a failed test with the error as its message.
/// </summary>
public class ReadinessScanner
{
    private readonly Configuration _configuration;
    private readonly IDomainItemsCollectorFactory _domainItemsCollectorFactory;
    private readonly ILocalizationProvider _localizationProvider;
    private readonly CancellationToken _token;
    private readonly DriveReadinessValidationRules _rules;

    public ReadinessScanner(Configuration configuration, string resultsPath, IDomainItemsCollectorFactory domainItemsCollectorFactory,
        ILocalizationProvider localizationProvider, CancellationToken token)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _domainItemsCollectorFactory = domainItemsCollectorFactory ?? throw new ArgumentNullException(nameof(domainItemsCollectorFactory));
        _localizationProvider = localizationProvider ?? throw new ArgumentNullException(nameof(localizationProvider));
        _token = token;
        _rules = new DriveReadinessValidationRules(configuration, resultsPath);
    }

    /// <summary>
    /// Runs the checks in order, handing each result to <paramref name="report"/> as it comes.
    /// </summary>
    public void Scan(Action<ValidatorType, BaseValidateResult> report)
    {
        foreach (var setting in CheckSettings())
        {
            report(ValidatorType.Settings, setting);
        }

        var source = CollectDomainItems(PlatformType.Source, report);
        var destination = CollectDomainItems(PlatformType.Destination, report);

        Run(ValidatorType.UserList, "ReadinessSameUser", _rules.CheckSameUserMigration, report);
        if (source != null && destination != null)
        {
            Run(ValidatorType.UserList, "ReadinessUserList", () => _rules.CheckUserList(source.Users), report);
            Run(ValidatorType.UserList, "ReadinessUserListExtras", () => _rules.CheckExtraUserListEntries(destination.Users), report);
            Run(ValidatorType.UsersAndGroups, "ReadinessUsers", () => _rules.CheckUsers(source.Users, destination.Users), report);
            Run(ValidatorType.UsersAndGroups, "ReadinessGroups", () => _rules.CheckGroups(source.Groups ?? [], destination.Groups ?? []), report);
        }

        if (MigrationReadinessHelper.IsDriveReadinessRequiredForConfig(_configuration))
        {
            Run(ValidatorType.Settings, "ReadinessConflictedSettings", _rules.CheckConflictedMigrationSettings, report);
            Run(ValidatorType.DriveSharing, "ReadinessSourceDriveSharing", () => _rules.CheckDriveSharing(true), report);
            Run(ValidatorType.DriveSharing, "ReadinessDestinationDriveSharing", () => _rules.CheckDriveSharing(false), report);
            Run(ValidatorType.DriveSharing, "ReadinessSharingPolicy", _rules.CheckDriveSharingPolicyMismatch, report);
        }
    }

    private DomainItemsResult? CollectDomainItems(PlatformType side, Action<ValidatorType, BaseValidateResult> report)
    {
        DomainItemsResult? items = null;
        var title = side == PlatformType.Source ? "ReadinessSourceData" : "ReadinessDestinationData";
        Run(ValidatorType.DomainData, title, () =>
        {
            var collector = _domainItemsCollectorFactory.Create(_configuration, side, _token);
            if (collector == null)
            {
                return new BaseValidateResult { Status = TestStatus.Info, Success = true, Message = _localizationProvider.Get("ReadinessNoDomainData") };
            }

            items = collector.GetDomainItems();
            return new BaseValidateResult { Status = TestStatus.Success, Success = true, Message = collector.FormatResultMessageFunc(items) };
        }, report);
        return items;
    }

    private void Run(ValidatorType type, string title, Func<BaseValidateResult> check, Action<ValidatorType, BaseValidateResult> report)
    {
        _token.ThrowIfCancellationRequested();
        BaseValidateResult result;
        try
        {
            result = check();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            result = new BaseValidateResult { Status = TestStatus.Failed, Message = ex.Message, Warnings = MigrationReadinessWarning.ScanError };
        }

        _token.ThrowIfCancellationRequested();
        result.Id = Guid.NewGuid();
        result.TestTitle ??= _localizationProvider.Get(title);
        report(type, result);
    }

    /// <summary>
    /// One Info test a marked setting whose value is not a new batch's: titled by its prefix and
    /// its text, the setting and its value as the message.
    /// </summary>
    private IEnumerable<BaseValidateResult> CheckSettings()
    {
        var defaults = new Configuration();
        foreach (var property in typeof(Configuration).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            var attribute = property.GetCustomAttribute<MigrationReadinessAttribute>();
            if (attribute == null || !property.CanRead || property.GetIndexParameters().Length > 0
                || (property.PropertyType != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType)))
            {
                continue;
            }

            object? value, initial;
            try
            {
                value = property.GetValue(_configuration);
                initial = property.GetValue(defaults);
            }
            catch (TargetInvocationException)
            {
                continue;
            }

            var empty = value == null || value is string { Length: 0 };
            if (attribute.ValidateType == ValidateType.Required ? !empty : Equals(value, initial) || (empty && initial is null or ""))
            {
                continue;
            }

            yield return new BaseValidateResult
            {
                Id = Guid.NewGuid(),
                TestTitle = string.IsNullOrEmpty(attribute.SettingPrefix)
                    ? _localizationProvider.Get(attribute.Message)
                    : $"{_localizationProvider.Get(attribute.SettingPrefix)}: {_localizationProvider.Get(attribute.Message)}",
                Message = attribute.ValidateType == ValidateType.Required ? _localizationProvider.Get(attribute.Message) : $"{property.Name} = {value}",
                Status = attribute.ValidateType == ValidateType.Required ? TestStatus.Failed : TestStatus.Info,
                Success = attribute.ValidateType != ValidateType.Required
            };
        }
    }
}
