/*
 * Requests implementing this carry the Guid of their configuration.
 */
using System;

namespace MelveVia.Web.API.DTO.Request
{
    public interface ISettingsRequest
    {
        public Guid ConfigurationId
        {
            get; set;
        }
    }
}
