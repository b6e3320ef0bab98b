/*
 * Builds one GMailContactsService from the given configuration, email and export flag, and exposes
 * it only through the IGMailService interface.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google
{
    public class GMailContactsServiceIntegrationTestWrapper
    {
        #region Public Methods

        /// <summary>
        /// The service is created here once, so every read of GoogleContactsService returns this
        /// same instance.
        /// </summary>
        public GMailContactsServiceIntegrationTestWrapper(Configuration configuration, string email, bool export)
        {
            // get the instance of IGMailService
            this._googleContactsService = new GMailContactsService(configuration, email, export);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Using this service for testing
        /// google contacts service
        /// </summary>
        public IGMailService GoogleContactsService
        {
            get { return _googleContactsService; }
        }
        #endregion

        #region Member Data

        /// <summary>
        /// Readonly and assigned only in the constructor.
        /// </summary>
        private readonly IGMailService _googleContactsService;
        #endregion
     }
}
