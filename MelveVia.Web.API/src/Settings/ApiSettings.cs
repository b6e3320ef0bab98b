namespace MelveVia.Web.API.Settings;

public class ApiSettings
{
    /// <summary>
    /// Meaning depends on configuration binding; no default is set, so the value is 0 when unbound.
    /// </summary>
    public int ProgressPageAutoRefreshPeriodSeconds { get; set; }

    /// <summary>
    /// Максимальный размер загружаемого файла.
    /// Значение в байтах; по умолчанию 32 МБ.
    /// </summary>
    public long LargeFileUploadSizeLimitBytes { get; set; } = 32L * 1024 * 1024;
}
