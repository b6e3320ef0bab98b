/*
 * Extends the migration item request with the ID of the item to update and a flag asking for its
 * password to be reset. Both are plain read-write values with no checks of their own.
 */
namespace MelveVia.Web.API.DTO.Request
{
    public class UpdateMigrationItemRequest : MigrationItemRequest
    {
        private int _migrationItemId;
        private bool _resetPassword;

        public UpdateMigrationItemRequest()
            : base()
        {
        }

        public int MigrationItemId
        {
            get => _migrationItemId;
            set => _migrationItemId = value;
        }

        public bool ResetPassword
        {
            get => _resetPassword;
            set => _resetPassword = value;
        }
    }
}
