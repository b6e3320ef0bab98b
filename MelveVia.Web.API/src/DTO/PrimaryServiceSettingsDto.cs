/*
 * Extends the secondary-service settings with five more settings, each wrapped in a
 * SettingValueDto<T> created at construction, so none of these properties starts as null.
 * Inherited settings come from SecondaryServiceSettingsDto and are unchanged here.
 */
namespace MelveVia.Web.API.DTO
{
    public class PrimaryServiceSettingsDto : SecondaryServiceSettingsDto
    {
        private SettingValueDto<bool> runSecondaryService = new();
        /// <summary>
        /// The uint type argument means a negative batch count cannot be stored in this setting.
        /// </summary>
        private SettingValueDto<uint> maxConcurrentBatches = new();

        /// <summary>
        /// Only the string setting sets Value and DefaultValue to empty at construction. The other
        /// settings use new() with no initializer and keep whatever SettingValueDto&lt;T&gt; starts
        /// with.
        /// </summary>
        private SettingValueDto<string> redisLocation = new() { Value = string.Empty, DefaultValue = string.Empty };
        private SettingValueDto<bool> allocateMigrationItemsBusyFirst = new();
        private SettingValueDto<bool> autoUpgradeOutdatedSecondaryServices = new();

        public PrimaryServiceSettingsDto()
        {
        }

        public SettingValueDto<bool> RunSecondaryService
        {
            get => runSecondaryService;
            set => runSecondaryService = value;
        }

        public SettingValueDto<uint> MaxConcurrentBatches
        {
            get => maxConcurrentBatches;
            set => maxConcurrentBatches = value;
        }

        public SettingValueDto<string> RedisLocation
        {
            get => redisLocation;
            set => redisLocation = value;
        }

        public SettingValueDto<bool> AllocateMigrationItemsBusyFirst
        {
            get => allocateMigrationItemsBusyFirst;
            set => allocateMigrationItemsBusyFirst = value;
        }

        public SettingValueDto<bool> AutoUpgradeOutdatedSecondaryServices
        {
            get => autoUpgradeOutdatedSecondaryServices;
            set => autoUpgradeOutdatedSecondaryServices = value;
        }
    }
}
