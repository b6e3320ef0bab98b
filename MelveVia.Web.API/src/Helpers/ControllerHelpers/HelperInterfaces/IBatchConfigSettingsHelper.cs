/*
 * Batch configuration settings: one read returns every setting, and separate save methods cover
 * the general, general advanced, source and destination groups. Each save takes its own request
 * type and returns nothing.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IBatchConfigSettingsHelper
    {
        GetBatchConfigSettingsResponse GetBatchConfigSettings(GetBatchConfigSettingsRequest request);
        void SaveGeneralSettings(SaveGeneralSettingsRequest request);
        public void SaveGeneralAdvancedSettings(SaveGeneralAdvancedSettingsRequest request);
        void SaveSourceSettings(SaveSourceSettingsRequest request);
        void SaveDestinationSettings(SaveDestinationSettingsRequest request);
    }
}
