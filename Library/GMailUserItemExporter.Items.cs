using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;

// The saving half of the Gmail settings exporter: each setting read through the settings service
// is stored as an internal item keyed by the format the caller gives, and a result is recorded
// for it.
internal sealed partial class GMailUserItemExporter
{
    private const int MaxReadAttempts = 3;

    /// <summary>
    /// Exports a single setting. The id is the key format filled with the import name, for
    /// example "AccountSignature_jdoe". An empty value is skipped without a result.
    /// </summary>
    private void ExportItem<T>(Func<T> create, IUserStatistics statistics, string idFormat,
        Func<string, string> read, string description) where T : InternalValueBase
    {
        var userId = _userConfiguration.ImportName;
        var itemId = string.Format(idFormat, userId);
        try
        {
            var value = ReadWithBackoff(() => read(_fullEmailAddress));
            if (string.IsNullOrEmpty(value))
            {
                s_logger.Debug("No {Description} for {User}", description, _fullEmailAddress);
                return;
            }

            var item = create();
            item.Id = itemId;
            item.UserId = userId;
            item.Value = value;
            item.Save();
            ItemResult.SaveOtherExportResult(configuration, statistics, itemId, userId, description);
        }
        catch (Exception ex)
        {
            s_logger.Error(ex, "Failed to export {Description} for {User}", description, _fullEmailAddress);
            ItemResult.SaveOtherExportResult(configuration, statistics, itemId, userId, description, ex, ItemResult.RESULT_FAILURE);
        }
    }

    /// <summary>
    /// Exports a setting that has several values, such as delegates or nicknames. Each value is
    /// stored under the key format filled with its position and the import name, for example
    /// "AccountDelegate_0_jdoe".
    /// </summary>
    private void ExportItems<T>(Func<T> create, IUserStatistics statistics, string idFormat,
        Func<string, List<string>> read, string description) where T : InternalValueBase
    {
        var userId = _userConfiguration.ImportName;
        List<string> values;
        try
        {
            values = ReadWithBackoff(() => read(_fullEmailAddress)) ?? new List<string>();
        }
        catch (Exception ex)
        {
            s_logger.Error(ex, "Failed to read {Description} for {User}", description, _fullEmailAddress);
            ItemResult.SaveOtherExportResult(configuration, statistics, string.Format(idFormat, 0, userId), userId, description, ex, ItemResult.RESULT_FAILURE);
            return;
        }

        foreach (var (value, index) in values.Where(v => !string.IsNullOrEmpty(v)).Select((v, i) => (v, i)))
        {
            var itemId = string.Format(idFormat, index, userId);
            try
            {
                var item = create();
                item.Id = itemId;
                item.UserId = userId;
                item.Value = value;
                item.Save();
                ItemResult.SaveOtherExportResult(configuration, statistics, itemId, userId, $"{description}: {value}");
            }
            catch (Exception ex)
            {
                s_logger.Error(ex, "Failed to export {Description} {Value} for {User}", description, value, _fullEmailAddress);
                ItemResult.SaveOtherExportResult(configuration, statistics, itemId, userId, $"{description}: {value}", ex, ItemResult.RESULT_FAILURE);
            }
        }
    }

    /// <summary>
    /// Exports the vacation responder. One whose start is not before its end is left out with a
    /// warning (see IsValidOutOfOffice).
    /// </summary>
    private void ExportOutOfOfficeMessage(IUserStatistics statistics, string idFormat, string description)
    {
        var userId = _userConfiguration.ImportName;
        var itemId = string.Format(idFormat, userId);
        try
        {
            var outOfOffice = ReadWithBackoff(() => _gMailSettingsService.GetOutOfOffice(_fullEmailAddress, _userConfiguration));
            if (outOfOffice == null)
            {
                return;
            }

            if (!IsValidOutOfOffice(outOfOffice))
            {
                s_logger.Warn("Out of office for {User} ends before it starts; not exported", _fullEmailAddress);
                return;
            }

            outOfOffice.Id = itemId;
            outOfOffice.UserId = userId;
            outOfOffice.Save();
            ItemResult.SaveOtherExportResult(configuration, statistics, itemId, userId, description);
        }
        catch (Exception ex)
        {
            s_logger.Error(ex, "Failed to export {Description} for {User}", description, _fullEmailAddress);
            ItemResult.SaveOtherExportResult(configuration, statistics, itemId, userId, description, ex, ItemResult.RESULT_FAILURE);
        }
    }

    /// <summary>
    /// Reads a setting, waiting with the growing backoff of BackoffRetryBase between attempts.
    /// The last failure is rethrown.
    /// </summary>
    private TResult ReadWithBackoff<TResult>(Func<TResult> read)
    {
        retryAttempt = 1;
        while (true)
        {
            try
            {
                return read();
            }
            catch (Exception ex) when (retryAttempt < MaxReadAttempts)
            {
                s_logger.Warn(ex, "{Status}: reading a setting failed, attempt {Attempt}", statusText, retryAttempt);
                ApplyBackoff();
            }
        }
    }
}
