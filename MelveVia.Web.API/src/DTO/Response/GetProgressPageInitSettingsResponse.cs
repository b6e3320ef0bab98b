/*
 * Holds a progress page's initial settings: a schedule flag, the auto-refresh period in seconds,
 * and a retry switch.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetProgressPageInitSettingsResponse
    {
        public bool IsMigrationScheduled { get; set; }

        public int AutoRefreshPeriodSeconds { get; set; }

        public bool RetryFailedItemsEnabled { get; set; }
    }
}
