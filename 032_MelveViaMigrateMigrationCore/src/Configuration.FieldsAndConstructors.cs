using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.ConfigSection;
using MelveVia.Migrate.Migration.Core.Enums;
using NLog;
using System;
using System.Collections.Generic;
using System.Xml;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The fields behind the settings of the other pieces, the names of the settings file's XML
    /// and the constructors.
    /// </summary>
    public partial class Configuration
    {
        /// <summary>
        /// The user under which data that belongs to no migrated user is kept.
        /// </summary>
        public const string DEFAULT_USER = "Default";

        private const string SECTION_MELVEVIA_SETTINGS = "MelveVia";
        private const string SECTION_GLOBAL = "Global";
        private const string SECTION_GMAIL = "GMail";
        private const string SECTION_EXCHANGE = "Exchange";
        private const string SECTION_EXCHANGE_WS = "ExchangeWs";
        private const string SECTION_EXCHANGE_WSEXPORT = "ExchangeWsExport";
        private const string SECTION_ZIMBRA = "Zimbra";
        private const string SECTION_FILESYSTEM = "FileSystem";
        private const string SECTION_DROPBOXEXPORT = "DropboxExport";
        private const string SECTION_DROPBOXIMPORT = "DropboxImport";
        private const string SECTION_BOX = "Box";
        private const string SECTION_GOOGLE_EXPORT = "GoogleExport";
        private const string SECTION_IMAP = "Imap";
        private const string SECTION_GOOGLEVAULT = "GoogleVault";
        private const string SECTION_AZURESTORAGE = "AzureStorage";
        private const string SECTION_GOOGLESTORAGE = "GoogleCloudStorage";
        private const string SECTION_GOOGLE_TAKEOUT = "GoogleTakeout";
        private const string SECTION_AMAZONSTORAGE = "AmazonStorage";
        private const string SECTION_SHAREPOINT = "SharePoint";
        private const string SECTION_DEFAULT_TELDANO_PSVAP = "Deprovisioning";
        private const string SECTION_DEFAULT_MAAS = "MaaS";
        private const string SECTION_DEFAULT_BACKUPRESTORE = "BackupRestore";
        private const string SECTION_DEFAULT_FILEFILTER = "FileFilter";
        private const string SECTION_PLATFORM_DUMMY = "DummyPlatform";
        private const string SECTION_PARTIAL_MIGRATION = "PartialMigration";

        /// <summary>
        /// The element UserConfiguration.WriteUser writes for each user. Its name is a hidden string
        /// there (el.azs(266277715)); this is the name the el stand-in gives it.
        /// </summary>
        private const string SECTION_USER = "s266277715";

        private const string XML_TAG_MAIL = ConfigSection.PartialMigration.PartialMigration.MAIL_ID_ELEMENT;
        private const string XML_TAG_DOCUMENT = ConfigSection.PartialMigration.PartialMigration.DOCUMENT_ID_ELEMENT;
        private const string XML_TAG_CHAT = ConfigSection.PartialMigration.PartialMigration.CHAT_ID_ELEMENT;

        private const string ATTR_VERSION = "version";
        private const string ATTR_ENCRYPT = "encrypt";
        private const string ATTR_APPLICATIONNAME = "applicationName";
        private const string ATTR_NAME = "name";
        private const string ATTR_PHASE = "phase";
        private const string ATTR_LASTMIGRATIONSTART = "lastMigrationStart";

        /// <summary>
        /// The attribute is read back by ParseSection, which matches attributes to property names.
        /// </summary>
        private const string ATTR_PARTIAL_MIGRATION_ENABLED = nameof(ConfigSection.PartialMigration.PartialMigration.Enabled);

        private const string EXPORT_CONFIG_LOAD_FAILURE = "The configuration could not be loaded: ";
        private const string EXPORT_CONFIG_SAVE_FAILURE = "The configuration could not be saved: {0}";
        private const string CONFIGURATION_ATTRIBUTE_MISSING_ON_CLASS_PROPERTY = "Property {0} has no configuration attribute";
        private const string LIST_SERIALIZING_ERROR = "Property {0} is not a list and was not written";
        private const string NAMEVALUEPAIRS_SERIALIZING_ERROR = "Property {0} is not a list of name value pairs and was not written";
        private const string DATETIME_SERIALIZING_ERROR = "Property {0} is not a date and was not written";
        private const string SCHEMA_VALUE_NULL_ERROR = "Property {0} is null and was written empty";
        private const string PLATFORM_GMAIL_NOT_YET_SUPPORTED = "Consumer mail platforms are not supported";
        private const string PLATFORM_SHAREPOINT_2007_2010_NOT_YET_SUPPORTED = "SharePoint 2007 and 2010 are not supported";
        private const string PLATFORM_LOTUS_NOTES_NOT_YET_SUPPORTED = "Lotus Notes is not supported";
        private const string LOTUS_NOTES_REQUIRES_MIGRATION_MANAGER_FOR_EXCHANGE = "LotusNotesRequiresMigrationManagerForExchange";
        private const string PLATFORM_GROUPWISE_NOT_YET_SUPPORTED = "GroupWise is not supported";
        private const string NOVELL_GROUPWISE_INTEGRATION_NOT_READY = "NovellGroupWiseIntegrationNotReady";
        private const string PLATFORM_EXCH_E200E2003_NOT_YET_SUPPORTED = "Exchange 2000 and 2003 are not supported";
        private const string PLATFORM_SCALIX_NOT_YET_SUPPORTED = "Scalix is not supported";
        private const string PLATFORM_ORACLE_COMMS_NOT_YET_SUPPORTED = "Oracle Communications is not supported";

        private static readonly Logger bni = LogManager.GetCurrentClassLogger();

        private bool bnj;
        private Version bnk;
        private MigrationPlatformImport bnq;
        private int bnr;
        private int bns;
        private List<string> bnt;
        private string bnu;
        private int bnv;
        private int bnw;
        private int bnx;
        private int bny;
        private Dictionary<string, UserConfiguration> boc;
        private Dictionary<string, UserConfiguration> bod;
        private Dictionary<string, UserConfiguration> boe;
        private List<UserConfiguration> bof;
        private List<UserConfiguration> bog;
        private string boh;
        private string boi;
        private string boj;
        private string bok;
        private string bol;
        private string bom;
        private string bon;
        private string boo;
        private GoogleAuthenticationMethod bop;
        private int boq;
        private int bor;
        private int bos;
        private bool bot;
        private GoogleAuthenticationMethod bou;
        private string bov;
        private string bow;
        private string box;
        private int boy;
        private string boz;
        private string bpa;
        private string bpb;
        private ConnectionProtocol bpc;
        private string bpd;
        private string bpe;
        private string bpf;
        private bool bpg;
        private int bph;
        private int bpi;
        private O365Plan bpj;
        private MelveVia.Migrate.Common.ExchangeVersion bpk;
        private string bpl;
        private string bpm;
        private string bpn;
        private string bpo;
        private string bpp;
        private string bpq;
        private string bpr;
        private string bps;
        private string bpt;
        private string bpu;
        private string bpv;
        private string bpw;
        private int bpx;
        private int bpy;
        private int bpz;
        private string bqa;
        private int bqb;
        private long bqc;
        private int bqd;
        private bool bqe;
        private string bqf;
        private bool bqg;
        private string bqh;
        private AzureEnvironment bqi;
        private bool bqj;
        private MelveVia.Migrate.Common.DocumentVersions bqk;
        private bool bql;
        private bool bqm;
        private int bqn;
        private long bqo;
        private MelveVia.Migrate.Common.SharePointMigrationApiStorage bqp;
        private string bqq;
        private string bqr;
        private int bqs;
        private int bqt;
        private bool bqu;
        private string bqv;
        private string bqw;
        private int bqx;
        private int bqy;
        private int bqz;
        private int bra;
        private bool brb;
        private int brc;
        private bool brd;
        private string bre;
        private bool brf;
        private bool brg;
        private bool brh;
        private bool bri;
        private string brj;
        private string brk;
        private bool brl;
        private MelveVia.Migrate.Common.OfficeAppointmentBodyType brm;
        private O365Plan brn;
        private MelveVia.Migrate.Common.ExchangeVersion bro;
        private string brp;
        private string brq;
        private string brr;
        private string brs;
        private string brt;
        private string bru;
        private string brv;
        private string brw;
        private string brx;
        private int bry;
        private int brz;
        private int bsa;
        private string bsb;
        private string bsc;
        private string bsd;
        private int bse;
        private long bsf;
        private int bsg;
        private bool bsh;
        private string bsi;
        private bool bsj;
        private string bsk;
        private AzureEnvironment bsl;
        private bool bsm;
        private int bsn;
        private bool bvg;
        private int bvh;
        private bool bvi;
        private bool bvj;
        private bool bvk;
        private bool bvl;
        private bool bvm;
        private bool bvn;
        private Enums.TeamsApiLicensingModelType bvo;
        private int bvp;
        private int bvq;
        private bool bvr;
        private int bvs;
        private int bvt;
        private int bvu;
        private int bvv;
        private int bvw;
        private int bvx;
        private int bvy;
        private int bvz;
        private int bwa;
        private int bwb;
        private int bwc;
        private int bwd;
        private int bwe;
        private int bwf;
        private int bwg;
        private int bwh;
        private int bwi;
        private int bwj;
        private bool bwk;
        private int bwl;
        private int bwm;
        private List<MelveVia.Migrate.Common.NameValueStringPair> bwn;
        private string bwo;
        private string bwp;
        private string bwq;
        private string bwr;
        private long bws;
        private bool bwt;
        private bool bwu;
        private string bwv;
        private string bww;
        private string bwx;
        private string bwy;
        private AzureEnvironment bwz;
        private string bxa;
        private string bxb;
        private string bxc;
        private string bxd;
        private string bxe;
        private int bxf;
        private string bxg;
        private string bxh;
        private AzureEnvironment bxi;
        private string bxj;
        private string bxk;
        private string bxl;
        private string bxm;
        private string bxn;
        private string bxo;
        private string bxp;
        private GoogleAuthenticationMethod bxq;
        private string bxr;
        private long bxs;
        private bool bxt;
        private bool bxu;
        private string bxv;
        private string bxw;
        private string bxx;
        private string bxy;
        private string bxz;
        private string bya;
        private GoogleAuthenticationMethod byb;
        private string byc;
        private int byd;
        private string bye;
        private string byf;
        private string byg;
        private List<string> byh;
        private bool byi;
        private string byj;
        private string byk;
        private string byl;
        private string bym;
        private string byn;
        private long byo;
        private bool byp;
        private bool byq;
        private string byr;
        private string bys;
        private string byt;
        private string byu;
        private string byv;
        private string byw;
        private int byx;
        private string byy;
        private Deprovisioning byz;
        private System.Collections.Concurrent.ConcurrentDictionary<string, byte> bza;
        private bool bzb;
        private MaasSettings bzc;
        private BackupRestoreSettings bzd;
        private FileFilterOptions bze;
        private ConfigSection.PartialMigration.PartialMigration bzf;
        private bool bzg;
        private string bzi;
        private ExchangeCredentialMethod bzj;
        private ExchangeCredentialMethod bzk;
        private ExchangeWSAuthenticationMethod bzm;
        private ExchangeWSAuthenticationMethod bzn;
        private bool bzo;
        private bool bzp;
        private int bzq;
        private bool bzr;
        private string bzs;
        private MelveVia.Migrate.Common.DatabaseProvider bzt;
        private int bzu;
        private int bzv;
        private string bzw;
        private bool bzx;
        private bool bzy;
        private string bzz;
        private bool caa;
        private bool cab;
        private string cac;
        private bool cad;
        private string cae;
        private bool caf;
        private MigrationPlatformExport cag;
        private FileSystemArchiveFormatType cah;
        private MigrationFolders cai;
        private bool caj;
        private bool cak;
        private bool cal;
        private List<string> cam;
        private OwnedAppointmentsOnlyMigration can;
        private List<string> cao;
        private DateTime cap;
        private DateTime caq;
        private DateTime car;
        private DateTime cas;
        private DateTime cat;
        private DateTime cau;
        private DateTime cav;
        private DateTime caw;
        private bool cax;
        private int cay;
        private string caz;
        private bool cba;
        private NonMatchedAddressReplacementBehaviour cbb;
        private List<MelveVia.Migrate.Common.NameValueStringPair> cbc;
        private string cbd;
        private bool cbe;
        private bool cbf;
        private bool cbg;
        private bool cbh;
        private bool cbi;
        private bool cbj;
        private bool cbk;
        private bool cbl;
        private bool cbm;
        private bool cbn;
        private AppointmentPrivacy cbo;
        private bool cbp;
        private bool cbq;
        private int cbr;
        private bool cbs;
        private bool cbt;
        private int cbu;
        private bool cbv;
        private bool cbw;
        private List<MelveVia.Migrate.Common.NameValueStringPair> cbx;
        private MelveVia.Migrate.Common.ProxyType cby;
        private string cbz;
        private string cca;
        private string ccb;
        private MelveVia.Migrate.Common.DebugLevel ccc;
        private bool ccd;
        private bool cce;
        private int ccf;
        private bool ccg;
        private bool cch;
        private MelveVia.Migrate.Common.StorageLocation cci;
        private string ccj;
        private bool cck;
        private bool ccl;
        private bool ccm;
        private string ccn;
        private int cco;
        private bool ccp;
        private int ccq;
        private bool ccr;
        private bool ccs;
        private List<string> cct;
        private List<string> ccu;
        private SystemAddressBookSyncType ccv;
        private bool ccw;
        private string ccx;
        private string ccy;
        private FileSystemArchiveDestinationFolderType ccz;
        private bool cda;
        private List<string> cdb;
        private PstArchiveNaming cdc;
        private bool cdd;
        private List<string> cde;
        private List<MelveVia.Migrate.Common.ExtendedMapiPropertyName> cdf;
        private int cdg;
        private int cdh;
        private string cdi;
        private string cdj;
        private StubArchiveType cdk;
        private List<MelveVia.Migrate.Common.ExtendedMapiPropertyName> cdl;
        private int cdm;
        private int cdn;
        private string cdo;
        private string cdp;
        private StubArchiveType cdq;
        private PrimaryContactType cdr;
        private bool cih;
        private bool cii;
        private bool cij;
        private bool cik;
        private bool cil;
        private bool cim;
        private GoogleSharedDriveFilePermissionsModel cin;
        private GoogleSharedDriveFolderPermissionsModel cio;
        private List<string> cip;
        private GoogleSharedDriveDomainMigrationOperation ciq;
        private bool cir;
        private bool cis;
        private bool cit;
        private bool ciu;
        private bool civ;
        private bool ciw;
        private int cix;
        private bool ciy;
        private bool ciz;
        private bool cja;
        private bool cjb;
        private bool cjc;
        private bool cjd;
        private bool cje;
        private int cjf;
        private bool cjg;
        private bool cjh;
        private bool cji;
        private MelveVia.Migrate.Common.DatabasePlatform cjj;
        private int cjk;
        private int cjl;
        private int cjm;
        private MelveVia.Migrate.Common.ContentStreamType cjn;
        private List<MelveVia.Migrate.Common.NameValueStringPair> cjo;
        private DistributedLockType cjp;
        private bool cjq;
        private bool cjr;
        private bool cjs;
        private string cjt;
        private Guid cju;
        private string cjv;
        private bool cjw;
        private Enums.MigrationType cjx;
        private bool cjy;
        private string cjz;
        private MelveVia.Migrate.Common.FolderContext cka;

        private string sharePointTeamSites;

        public Configuration() : this(true)
        {
        }

        /// <summary>
        /// Every setting starts at its type's default, lists and sections empty. With
        /// initStorageContext the storage context is set up for the default storage location.
        /// </summary>
        public Configuration(bool initStorageContext)
        {
            bnr = LEAST_MAX_MESSAGE_SIZE;
            bof = new List<UserConfiguration>();
            bog = new List<UserConfiguration>();
            byz = new Deprovisioning();
            bza = new System.Collections.Concurrent.ConcurrentDictionary<string, byte>();
            bzc = new MaasSettings();
            bzd = new BackupRestoreSettings();
            bze = new FileFilterOptions();
            bzf = new ConfigSection.PartialMigration.PartialMigration();
            bnt = new List<string>();
            bwn = new List<MelveVia.Migrate.Common.NameValueStringPair>();
            byh = new List<string>();
            cam = new List<string>();
            cao = new List<string>();
            cbc = new List<MelveVia.Migrate.Common.NameValueStringPair>();
            cbx = new List<MelveVia.Migrate.Common.NameValueStringPair>();
            cct = new List<string>();
            ccu = new List<string>();
            cdb = new List<string>();
            cde = new List<string>();
            cdf = new List<MelveVia.Migrate.Common.ExtendedMapiPropertyName>();
            cdl = new List<MelveVia.Migrate.Common.ExtendedMapiPropertyName>();
            cip = new List<string>();
            cjo = new List<MelveVia.Migrate.Common.NameValueStringPair>();

            if (initStorageContext)
            {
                InitStorageContext();
            }
        }

        /// <summary>
        /// The configuration that changed settings are measured against: a new one, with every
        /// setting at its default.
        /// </summary>
        public static Configuration GetSampleConfiguration()
        {
            return new Configuration(false);
        }

        /// <summary>
        /// The root element's name attribute.
        /// </summary>
        public string ConfigurationName { get; set; }

        public MigrationPhase MigrationPhase { get; set; }

        public DateTime LastMigrationStartTime { get; set; }

        /// <summary>
        /// The settings file keeps the application name in its root element as well; it is read
        /// back through this name.
        /// </summary>
        public string Id
        {
            get => ApplicationName;
            set => ApplicationName = value;
        }

        private void WriteUserConfigurations(XmlWriter writer)
        {
            foreach (UserConfiguration userConfiguration in UserConfigurations)
            {
                userConfiguration.WriteUser(writer);
            }
        }
    }
}
