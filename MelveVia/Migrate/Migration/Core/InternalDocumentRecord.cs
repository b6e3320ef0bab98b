/*
 * Stores and looks up the record of a document that was already migrated, holding its source and
 * destination locations, owner, ids, MIME type and a timestamp. The static
 * TryFindExistingMigratedDocument builds database constraints that depend on the migration
 * platform. It then queries one of two tables: rows of this type in multi-server mode, or rows of
 * InternalDocumentRecordPersistent otherwise. It returns the newest match by Timestamp.
 * BuildOriginalUriLocationHash produces the hashed key used by the Google Apps lookup, and
 * TryFindExistingMigratedDocumentConditions uses the same hash in a single text condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Grpc.Common.Models;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class InternalDocumentRecord : InternalBase
    {
        /// <summary>
        /// Format arguments are supplied at the Trace call below: {0} is the searched document id,
        /// {1} the found record's OriginalLocation and {2} its DestinationLocation.
        /// </summary>
        private const string CLOUDMIG_MIG_MANAGER_SKIP_DOCUMENT_UPDATING_PERMISSIONS = "Document {0} was migrated before from {1} to {2}; its permissions are not updated again";

        #region Private Variables
        /// <summary>
        /// The logger name comes from GetString(80), so every instance of this partial class logs
        /// under that one name.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger(GccLocalization.GetString(80));
        private string name;
        private bool isGoogleDocument;
        private string originalLocation;
        private string originalLocationHash;
        private string destinationLocation;
        private string destinationOwner;
        private string destinationId;
        private string sourceId;
        private string mimeType;
        /// <summary>
        /// When several rows match a lookup, this value decides which one
        /// TryFindExistingMigratedDocument returns: the one with the latest Timestamp.
        /// </summary>
        private DateTime timestamp;
        private string id;
        #endregion

        #region Constructors
        public InternalDocumentRecord()
            : base()
        {
        }

        public InternalDocumentRecord(Configuration configuration, string userId)
            : base(configuration, userId)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Tries to find an existing migrated document
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userId"></param>
        /// <param name="documentId"></param>
        /// <returns>An InternalDocumentRecord if one exists, else null</returns>
        public static InternalDocumentRecord TryFindExistingMigratedDocument( Configuration configuration,
                                                    string userId,
                                                    string documentId )
        {
            // An empty or null id, or RecordDocumentIds being off, skips the database entirely and
            // falls through to return null.
            if ( !string.IsNullOrEmpty( documentId ) &&
                 configuration.RecordDocumentIds )
            {
                InternalDocumentRecord idr = null;
                List<MelveVia.Migrate.Common.Database.DbConstraint> conditions = null;
                IList<InternalDocumentRecord> list;
                IList<InternalDocumentRecordPersistent> listPersistent;

                // For Google Apps the id is matched through its hash and the user id is
                // lowercased. The other branch lowercases the document id instead and keeps the
                // user id's case, relying on a collating sequence for the comparison. Both
                // branches use GetString(82) as the user column.
                if ( configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration )
                {
                    string hash = InternalDocumentRecord.BuildOriginalUriLocationHash( documentId );
                    conditions = new List<MelveVia.Migrate.Common.Database.DbConstraint>
                    {
                        new MelveVia.Migrate.Common.Database.DbConstraint
                        {
                            Name = GccLocalization.GetString(52),
                            Value = hash
                        },
                        new MelveVia.Migrate.Common.Database.DbConstraint
                        {
                            Name = GccLocalization.GetString(82),
                            Value = userId.ToLower()
                        }
                    };
                }
                else
                {
                    conditions = new List<MelveVia.Migrate.Common.Database.DbConstraint>
                    {
                        new MelveVia.Migrate.Common.Database.DbConstraint
                        {
                            // The user value is passed unchanged here, and CollatingSequence
                            // GetString(158) controls how it is compared.
                            Name = GccLocalization.GetString(83),
                            Value = documentId.ToLower()
                        },
                        new MelveVia.Migrate.Common.Database.DbConstraint
                        {
                            Name = GccLocalization.GetString(82),
                            Value = userId,
                            CollatingSequence = GccLocalization.GetString(158)
                        }
                    };
                }

                // The two branches differ in the type handed to DbAccessFactory.Create and in its
                // fifth flag. That choice decides which table is searched, so a record saved
                // through one type is not found by the other branch.
                if ( configuration.MultiServerMigration )
                {
                    var dbDdl = DbAccessFactory.Create( configuration,
                                                        typeof( InternalDocumentRecord ),
                                                        userId,
                                                        true,
                                                        true, false );

                    list = dbDdl.GetObjects<InternalDocumentRecord>( conditions, null, false );
                    if ( list != null && list.Count > 0 )
                    {
                        // OrderBy sorts ascending and Last takes the end, giving the newest row.
                        // For example, with Timestamps 10:00 and 12:00 the 12:00 row wins. OrderBy
                        // is stable, so among equal timestamps the row returned last by the query
                        // is chosen.
                        idr = list.OrderBy( ( x ) => x.Timestamp )
                                  .Last();
                    }
                }
                else
                {
                    var dbDdp = DbAccessFactory.Create( configuration,
                                                        typeof( InternalDocumentRecordPersistent ),
                                                        userId,
                                                        true,
                                                        false, false );

                    listPersistent = dbDdp.GetObjects<InternalDocumentRecordPersistent>( conditions, null, false );
                    if ( listPersistent != null && listPersistent.Count > 0 )
                    {
                        // InternalDocumentRecordPersistent derives from this class, so the newest
                        // persistent row can be returned through the base type.
                        idr = listPersistent.OrderBy( ( x ) => x.Timestamp )
                                            .Last();
                    }
                }

                if ( idr != null )
                {
                    // A found record is logged at Trace level with its original and destination
                    // locations before it is returned.
                    logger.Trace( CLOUDMIG_MIG_MANAGER_SKIP_DOCUMENT_UPDATING_PERMISSIONS, documentId, idr.OriginalLocation, idr.DestinationLocation );
                    return idr;
                }
            }

            // Reached when the guard fails or neither query returned a row.
            return ( null );
        }

        /// <summary>
        /// Builds the unique original location hash
        /// </summary>
        /// <param name="documentId"></param>
        /// <returns>A SHA1 hash that is the unique ID of the original location</returns>
        public static string BuildOriginalUriLocationHash( string documentId )
        {
            // The document id is placed into the GetString(151) format and the result is passed to
            // StringUtil.SHA1. The same id therefore always produces the same string, which lets
            // it serve as a lookup key.
            return ( StringUtil.SHA1( string.Format( GccLocalization.GetString( 151 ),
                                                     documentId ) ) );
        }

        /// <summary>
        /// Returns the conditions used to identify the record that houses the given file id
        /// </summary>
        /// <param name="id">The canonical file id</param>
        /// <returns></returns>
        public static string[] TryFindExistingMigratedDocumentConditions( string id )
        {
            // Returns exactly one "name=value" string. It uses the same column key, GetString(52),
            // and the same hash as the Google Apps branch of TryFindExistingMigratedDocument, so
            // the two identify records the same way.
            return ( new string[]
            {
                $"{GccLocalization.GetString( 52 )}={BuildOriginalUriLocationHash( id )}"
            } );
        }
        #endregion

        #region Public Properties
        public string Name
        {
            get { return ( name ); }
            set { name = value; }
        }

        public bool IsGoogleDocument
        {
            get { return isGoogleDocument; }
            set { isGoogleDocument = value; }
        }

        public string OriginalLocation
        {
            get { return ( originalLocation ); }
            set { originalLocation = value; }
        }

        /// <summary>
        /// Original location URI Hash - now used to uniquely identify
        /// original ids
        /// </summary>
        [CreateIndexAttribute]
        public string OriginalLocationHash
        {
            get { return ( originalLocationHash ); }
            set { originalLocationHash = value; }
        }

        public string DestinationLocation
        {
            get { return ( destinationLocation ); }
            set { destinationLocation = value; }
        }

        public string DestinationOwner
        {
            get { return ( destinationOwner ); }
            set { destinationOwner = value; }
        }

        public string DestinationId
        {
            get { return ( destinationId ); }
            set { destinationId = value; }
        }

        public string SourceId
        {
            get { return ( sourceId ); }
            set { sourceId = value; }
        }

        public string MimeType
        {
            get { return ( mimeType ); }
            set { mimeType = value; }
        }

        public DateTime Timestamp
        {
            get { return ( timestamp ); }
            set { timestamp = value; }
        }

        [PrimaryKey( true, true, false )]
        public override string Id
        {
            get { return ( id ); }
            set { id = value; }
        }
        #endregion
    }
}
