/*
 * Decides which message types a parallel migration type handles. None accepts every type,
 * Documents and LinkParser each accept fixed types, and PIM accepts whatever those two do not.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.ParallelMigration
{
    public static class ParallelMigrationTypeExtensions
    {
        /// <summary>
        /// Returns whether the <see cref="ParallelMigrationType"/> supports the <see cref="MessageType"/>
        /// </summary>
        public static bool Supports(this ParallelMigrationType parallelMigrationType, MessageType messageType)
        {
            // An enum value with no case here falls through to false.
            switch (parallelMigrationType)
            {
                case ParallelMigrationType.None:
                    {
                        return true;
                    }
                case ParallelMigrationType.Documents:
                    {
                        return messageType == MessageType.Document ||
                            messageType == MessageType.DocumentFolder;
                    }
                case ParallelMigrationType.PIM:
                    {
                        // PIM is defined by exclusion. For example, MessageType.Document is
                        // claimed by Documents, so PIM returns false for it, while a type claimed
                        // by neither returns true.
                        return !Supports(ParallelMigrationType.Documents, messageType) &&
                            !Supports(ParallelMigrationType.LinkParser, messageType);
                    }
                case ParallelMigrationType.LinkParser:
                    {
                        return messageType == MessageType.LinkParser;
                    }
            }

            return false;
        }
    }
}
