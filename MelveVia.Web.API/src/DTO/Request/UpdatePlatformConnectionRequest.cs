/*
 * Carries an update to a platform connection: its ID, a new name, typed settings and the names of
 * secrets to reset. The generic parameter lets one request shape serve any settings DTO that
 * implements IConnectionSettingsDto.
 */
using MelveVia.Web.API.Attributes;
using MelveVia.Web.API.DTO.Connections;
using System.Collections.Generic;

namespace MelveVia.Web.API.DTO.Request
{
    public class UpdatePlatformConnectionRequest<TConnectionSettingsDto> where TConnectionSettingsDto : IConnectionSettingsDto
    {
        private int _id;
        private string _name = null!;
        private TConnectionSettingsDto _settings = default!;
        /// <summary>
        /// Starts empty, so a request that leaves out ResetSecrets still has a collection to
        /// iterate.
        /// </summary>
        private IReadOnlyCollection<string> _resetSecrets = [];

        /// <summary>
        /// Id, Name and Settings are required, so an object initializer that creates this request
        /// must set all three.
        /// </summary>
        [AuthorizationMap(ParameterMap.ConnectionId)]
        public required int Id
        {
            get => _id;
            set => _id = value;
        }

        public required string Name
        {
            get => _name;
            set => _name = value;
        }

        public required TConnectionSettingsDto Settings
        {
            get => _settings;
            set => _settings = value;
        }

        public IReadOnlyCollection<string> ResetSecrets
        {
            get => _resetSecrets;
            set => _resetSecrets = value;
        }
    }
}
