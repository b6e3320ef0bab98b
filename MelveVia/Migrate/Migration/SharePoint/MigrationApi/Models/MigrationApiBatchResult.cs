/*
 * Adds an API import-error flag and a service error code to the core BatchResult. The router uses
 * it for job errors and sets ErrorCode through an object initializer after construction.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.SharePoint.MigrationApi.Models
{
    public class MigrationApiBatchResult : BatchResult
    {
        private bool _apiImportError;

        private string _errorCode;

        /// <summary>
        /// The id, code, reason, extra detail and hash go to the base constructor, and null is
        /// passed for its last argument.
        /// </summary>
        public MigrationApiBatchResult(string id, int code, string reason, bool apiImportError, string extraDetail = null, string hash = null) :
            base(id, code, reason, extraDetail, hash, null)
        {
            ApiImportError = apiImportError;
        }

        public bool ApiImportError { get => _apiImportError; set => _apiImportError = value; }

        public string ErrorCode { get => _errorCode; set => _errorCode = value; }
    }
}
