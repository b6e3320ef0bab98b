/*
 * Extends the base readiness result with one DomainItemsResult, null until assigned, so a single
 * object carries both the check outcome and the gathered domain items.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Common.MigrationReadiness
{
    public class ItemsObtainValidateResult : BaseValidateResult
    {
        private DomainItemsResult _items;

        public ItemsObtainValidateResult()
        {
        }

        public DomainItemsResult Items
        {
            get
            {
                return this._items;
            }
            set
            {
                this._items = value;
            }
        }
    }
}
