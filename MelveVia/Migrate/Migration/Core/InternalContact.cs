/*
 * Holds one contact record during a migration as plain settable fields: strings start empty, lists
 * start as empty lists and dates start at DateTimeUtility.EpochTime. Callers fill the fields
 * directly or through AddEmailAddress, then call Save. Save first computes an MD5 fingerprint over
 * a fixed subset of fields and stores it in MD5Hash, then hands the whole object to the _dbAccess
 * store inherited from InternalBase. Load fills this same instance from that store by id.
 * BuildDisplayName derives a readable name from the name parts, falling back to email data. The
 * lookup methods search the "Contact" table by email address, limited to one user.
 */
using Newtonsoft.Json;
using NLog;
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalContact : InternalBase
    {
        /// <summary>
        /// Named logger shared by every instance. It is used only by Save, to trace the serialized
        /// contact.
        /// </summary>
        private static readonly Logger log = LogManager.GetLogger("InternalContact");

        /// <summary>
        /// Does no work of its own beyond passing configuration and userId to InternalBase. All
        /// fields are already set by their initializers before this body runs.
        /// </summary>
        public InternalContact( Configuration configuration, string userId ) : base( configuration, userId )
        {

        }

        #region properties
        /// <summary>
        /// No initializer, so a new contact has the enum default 0, which is ContactType.Personal.
        /// </summary>
        private ContactType _type;
        /// <summary>
        /// Starts at Unknown (-1) until a caller sets Operation. Because CalculateMD5 includes
        /// Operation, changing this value changes the stored hash.
        /// </summary>
        private ContactOperation _operation = ContactOperation.Unknown;
        private string _md5 = string.Empty;
        private string _resourceName = string.Empty;
        private string _etag = string.Empty;
        private string _department = string.Empty;
        private string _textBirthDay = string.Empty;
        private string _workWebSite = string.Empty;
        private string _homeWebSite = string.Empty;
        private string _homeAddress = string.Empty;
        private string _email = string.Empty;
        private string _workAddress = string.Empty;
        private string _otherAddress = string.Empty;
        private string _pagerNumber = string.Empty;
        private string _faxNumber = string.Empty;
        private string _homeFaxNumber = string.Empty;
        private string _mobilePhoneNumber = string.Empty;
        private string _title = string.Empty;
        private string _organization = string.Empty;
        private string _homePhone = string.Empty;
        private string _homePhone2 = string.Empty;
        private string _workPhone = string.Empty;
        private string _workPhone2 = string.Empty;
        private string _voipPhone = string.Empty;
        private string _forename = string.Empty;
        private string _phoneticForename = string.Empty;
        private string _surname = string.Empty;
        private string _phoneticSurname = string.Empty;
        private string _middle = string.Empty;
        private string _phoneticMiddleName = string.Empty;
        private string _prefix = string.Empty;
        private string _postfix = string.Empty;
        private string _manager = string.Empty;
        private string _location = string.Empty;
        #region BigStrings
        private string _comments = string.Empty;
        private string _htmlComments = string.Empty;
        #endregion
        /// <summary>
        /// Holds raw address entries exactly as passed to AddEmailAddress, including any text after
        /// a ':' separator.
        /// </summary>
        private List<string> _emails = new List<string>();
        private List<string> _ims = new List<string>();
        private string _addresLbook = string.Empty;
        /// <summary>
        /// Stays at DateTimeUtility.EpochTime until set. That value marks "no birthday", separate
        /// from the free-text TextBirthDay.
        /// </summary>
        private DateTime _birthday = DateTimeUtility.EpochTime;
        private string _profession = string.Empty;
        #region BigStrings
        private string _homeAddressStreet = string.Empty;
        private string _homeAddressCity = string.Empty;
        private string _homeAddressState = string.Empty;
        private string _homeAddressCountry = string.Empty;
        private string _homeAddressPostCode = string.Empty;
        #endregion
        private string _workAddressStreet = string.Empty;
        private string _workAddressCity = string.Empty;
        private string _workAddressState = string.Empty;
        private string _workAddressCountry = string.Empty;
        private string _workAddressPostCode = string.Empty;
        private string _otherAddressStreet = string.Empty;
        private string _otherAddressCity = string.Empty;
        private string _otherAddressState = string.Empty;
        private string _otherAddressCountry = string.Empty;
        private string _otherAddressPostCode = string.Empty;
        private string _assistant = string.Empty;
        private string _assistantEmail = string.Empty;
        private string _spouse = string.Empty;
        /// <summary>
        /// Same default as _birthday. It marks an anniversary that was never set.
        /// </summary>
        private DateTime _anniversary = DateTimeUtility.EpochTime;
        private string _nickname = string.Empty;
        private string _maidenName = string.Empty;
        private string _otherPhoneNo = string.Empty;
        private string _companyPhoneNo = string.Empty;
        private string _carPhoneNo = string.Empty;
        private string _CallbackPhoneNo = string.Empty;
        private string _AssistantPhoneNo = string.Empty;
        
        /// <summary>
        /// Every address is appended to EmailAddresses whether or not it is the default. For a
        /// default address, AddDefaultAddress also sets EmailAddress first. Duplicates are not
        /// filtered, so adding the same address twice stores it twice.
        /// </summary>
        public void AddEmailAddress( string address, bool defaultAddress )
        {
            if( defaultAddress )
            {
                AddDefaultAddress( address );
            }
            EmailAddresses.Add( address );
        }

        public void AddDefaultAddress( string address )
        {
            string[] odaParts = address.Split( new char[] { ':' } );
            if( odaParts.Length >= 2 )
            {
                EmailAddress = odaParts[ 0 ];
            }
        }

        private string _displayName = string.Empty;
        private string _fileAs = string.Empty;
        /// <summary>
        /// Plain int with no range check here. Its meaning is defined by whoever reads and writes
        /// it.
        /// </summary>
        private int _fileAsMapping;
        private bool _isAttachment;
        #region BigStrings
        /// <summary>
        /// These lists are marked LongText through their properties. They start empty but can be
        /// replaced with null through the setters, which is why the Has* properties check for null.
        /// </summary>
        private List<CustomPhone> _customNumbers = new List<CustomPhone>();
        private List<CustomValue> _customValues = new List<CustomValue>();
        private List<CustomAddress> _customAddresses = new List<CustomAddress>();
        private List<CustomValue> _customRelations = new List<CustomValue>();
        private List<CustomValue> _customUrls = new List<CustomValue>();
        private List<CustomValue> _customEvents = new List<CustomValue>();
        #endregion

        /// <summary>
        /// Persisted and exposed as an int through Type: Personal is 0, System is 1 and Main is 2.
        /// </summary>
        public enum ContactType
        {
            Personal,
            System,

            // Values that callers name and that had no member of their own.
            Main = 2,
        }

        /// <summary>
        /// Exposed as an int through Operation. Add is an alias of New, so both read back as 0, and
        /// a stored 0 is always shown as New.
        /// </summary>
        public enum ContactOperation
        {
            Unknown = -1,
            New = 0,
            Update = 1,
            Delete = 2,
            Identical = 3,

            // Other spellings that callers use for the values above.
            Add = New,
        }

        /// <summary>
        /// Written by Save from CalculateMD5 just before storing. Any value set by a caller is
        /// overwritten on the next Save.
        /// </summary>
        public string MD5Hash
        {
            get { return _md5; }
            set { _md5 = value; }
        }

        /// <summary>
        /// The cast accepts any int. A value outside the enum, for example 7, is kept as-is and
        /// read back as 7.
        /// </summary>
        public int Operation
        {
            get { return (int)_operation; }
            set { _operation = (ContactOperation)value; }
        }

        /// <summary>
        /// Personal contact or System contact
        /// </summary>
        public int Type
        {
            get { return (int)_type; }
            set { _type = (ContactType)value; }
        }

        public string ResourceName
        {
            get { return _resourceName; }
            set { _resourceName = value; }
        }

        public string ETag
        {
            get { return _etag; }
            set { _etag = value; }
        }

        public string Department
        {
            get { return _department; }
            set { _department = value; }
        }

        public string TextBirthDay
        {
            get { return _textBirthDay; }
            set { _textBirthDay = value; }
        }

        public string WorkWebSite
        {
            get { return _workWebSite; }
            set { _workWebSite = value; }
        }

        public string PersonalWebSite
        {
            get { return _homeWebSite; }
            set { _homeWebSite = value; }
        }

        public string HomeAddress
        {
            get { return _homeAddress; }
            set { _homeAddress = value; }
        }

        /// <summary>
        /// Holds the primary address, either set directly or taken from the part before ':' by
        /// AddDefaultAddress. It is the column searched by LocateFromEmailAddress and
        /// LocateAllFromEmailAddress.
        /// </summary>
        public string EmailAddress
        {
            get { return _email; }
            set { _email = value; }
        }

        public string WorkAddress
        {
            get { return _workAddress; }
            set { _workAddress = value; }
        }

        public string OtherAddress
        {
            get { return _otherAddress; }
            set { _otherAddress = value; }
        }

        public string PagerNumber
        {
            get { return _pagerNumber; }
            set { _pagerNumber = value; }
        }

        public string FaxNumber
        {
            get { return _faxNumber; }
            set { _faxNumber = value; }
        }

        public string HomeFaxNumber
        {
            get { return _homeFaxNumber; }
            set { _homeFaxNumber = value; }
        }

        public string MobilePhoneNumber
        {
            get { return _mobilePhoneNumber; }
            set { _mobilePhoneNumber = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Organisation
        {
            get { return _organization; }
            set { _organization = value; }
        }

        public string HomePhoneNumber
        {
            get { return _homePhone; }
            set { _homePhone = value; }
        }

        public string HomePhoneNumber2
        {
            get { return _homePhone2; }
            set { _homePhone2 = value; }
        }

        public string OfficePhoneNumber
        {
            get { return _workPhone; }
            set { _workPhone = value; }
        }

        public string OfficePhoneNumber2
        {
            get { return _workPhone2; }
            set { _workPhone2 = value; }
        }

        public string VoipNumber
        {
            get { return _voipPhone; }
            set { _voipPhone = value; }
        }

        public string ForeName
        {
            get { return _forename; }
            set { _forename = value; }
        }

        public string PhoneticForename
        {
            get { return _phoneticForename; }
            set { _phoneticForename = value; }
        }

        public string SurName
        {
            get { return _surname; }
            set { _surname = value; }
        }

        public string PhoneticSurname
        {
            get { return _phoneticSurname; }
            set { _phoneticSurname = value; }
        }

        public string MiddleName
        {
            get { return _middle; }
            set { _middle = value; }
        }

        public string PhoneticMiddleName
        {
            get { return _phoneticMiddleName; }
            set { _phoneticMiddleName = value; }
        }

        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        public string Postfix
        {
            get { return _postfix; }
            set { _postfix = value; }
        }

        public string Manager
        {
            get { return _manager; }
            set { _manager = value; }
        }

        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }

        [LongText(true)]
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        [LongText(true)]
        public string HtmlComments
        {
            get { return _htmlComments; }
            set { _htmlComments = value; }
        }

        /// <summary>
        /// The setter swaps in the caller's list itself. Later AddEmailAddress calls then add to
        /// that list, and null here makes AddEmailAddress and BuildDisplayName throw.
        /// </summary>
        public List<string> EmailAddresses
        {
            get { return _emails; }
            set { _emails = value; }
        }

        public List<string> ImAddresses
        {
            get { return _ims; }
            set { _ims = value; }
        }

        public string AddressBook
        {
            get { return _addresLbook; }
            set { _addresLbook = value; }
        }

        public System.DateTime RawBirthday
        {
            get { return _birthday; }
            set { _birthday = value; }
        }

        public string Profession
        {
            get { return _profession; }
            set { _profession = value; }
        }

        /// <summary>
        /// Unlike the work and other address groups, these getters carry the null-forgiving
        /// operator. It affects only compiler nullability analysis, not the value returned.
        /// </summary>
        public string HomeAddressStreet
        {
            get { return _homeAddressStreet!; }
            set { _homeAddressStreet = value; }
        }

        public string HomeAddressCity
        {
            get { return _homeAddressCity!; }
            set { _homeAddressCity = value; }
        }

        public string HomeAddressState
        {
            get { return _homeAddressState!; }
            set { _homeAddressState = value; }
        }

        public string HomeAddressCountry
        {
            get { return _homeAddressCountry!; }
            set { _homeAddressCountry = value; }
        }

        public string HomeAddressPostCode
        {
            get { return _homeAddressPostCode!; }
            set { _homeAddressPostCode = value; }
        }

        public string WorkAddressStreet
        {
            get { return _workAddressStreet; }
            set { _workAddressStreet = value; }
        }

        public string WorkAddressCity
        {
            get { return _workAddressCity; }
            set { _workAddressCity = value; }
        }

        public string WorkAddressState
        {
            get { return _workAddressState; }
            set { _workAddressState = value; }
        }

        public string WorkAddressCountry
        {
            get { return _workAddressCountry; }
            set { _workAddressCountry = value; }
        }

        public string WorkAddressPostCode
        {
            get { return _workAddressPostCode; }
            set { _workAddressPostCode = value; }
        }

        public string OtherAddressStreet
        {
            get { return _otherAddressStreet; }
            set { _otherAddressStreet = value; }
        }

        public string OtherAddressCity
        {
            get { return _otherAddressCity; }
            set { _otherAddressCity = value; }
        }

        public string OtherAddressState
        {
            get { return _otherAddressState; }
            set { _otherAddressState = value; }
        }

        public string OtherAddressCountry
        {
            get { return _otherAddressCountry; }
            set { _otherAddressCountry = value; }
        }

        public string OtherAddressPostCode
        {
            get { return _otherAddressPostCode; }
            set { _otherAddressPostCode = value; }
        }

        public string Assistant
        {
            get { return _assistant; }
            set { _assistant = value; }
        }

        public string AssistantEmail
        {
            get { return _assistantEmail; }
            set { _assistantEmail = value; }
        }

        public string Spouse
        {
            get { return _spouse; }
            set { _spouse = value; }
        }

        public System.DateTime Anniversary
        {
            get { return _anniversary; }
            set { _anniversary = value; }
        }

        public string Nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        public string MaidenName
        {
            get { return _maidenName; }
            set { _maidenName = value; }
        }
        public string OtherPhoneNumber
        {
            get { return _otherPhoneNo; }
            set { _otherPhoneNo = value; }
        }
        public string CompanyPhoneNumber
        {
            get { return _companyPhoneNo; }
            set { _companyPhoneNo = value; }
        }
        public string CarPhoneNumber
        {
            get { return _carPhoneNo; }
            set { _carPhoneNo = value; }
        }
        public string CallbackPhoneNumber
        {
            get { return _CallbackPhoneNo; }
            set { _CallbackPhoneNo = value; }
        }
        public string AssistantPhoneNumber
        {
            get{ return _AssistantPhoneNo; }
            set {  _AssistantPhoneNo = value; }
        }

        /// <summary>
        /// Not filled automatically. BuildDisplayName returns a name but does not assign it here,
        /// so a caller must set DisplayName for it to be stored and hashed.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string FileAs
        {
            get { return _fileAs; }
            set { _fileAs = value; }
        }

        public int FileAsMapping
        {
            get { return _fileAsMapping; }
            set { _fileAsMapping = value; }
        }

        public bool IsAttachment
        {
            get { return _isAttachment; }
            set { _isAttachment = value; }
        }

        [LongText(true)]
        public List<CustomPhone> CustomNumbers
        {
            get { return _customNumbers; }
            set { _customNumbers = value; }
        }

        [LongText(true)]
        public List<CustomValue> CustomValues
        {
            get { return _customValues; }
            set { _customValues = value; }
        }

        [LongText(true)]
        public List<CustomAddress> CustomAddresses
        {
            get { return _customAddresses; }
            set { _customAddresses = value; }
        }

        [LongText(true)]
        public List<CustomValue> CustomRelations
        {
            get { return _customRelations; }
            set { _customRelations = value; }
        }

        [LongText(true)]
        public List<CustomValue> CustomUrls
        {
            get { return _customUrls; }
            set { _customUrls = value; }
        }

        [LongText(true)]
        public List<CustomValue> CustomEvents
        {
            get { return _customEvents; }
            set { _customEvents = value; }
        }

        /// <summary>
        /// Reads the current list rather than stored state. It returns false both for an empty list
        /// and for a list set to null.
        /// </summary>
        [NotPersistable]
        public bool HasCustomAddresses
        {
            get { return CustomAddresses != null && CustomAddresses.Count > 0; }
        }

        /// <summary>
        /// Same null-or-empty check as HasCustomAddresses, applied to CustomValues.
        /// </summary>
        [NotPersistable]
        public bool HasCustomValues
        {
            get { return CustomValues != null && CustomValues.Count > 0; }
        }

        /// <summary>
        /// Same null-or-empty check, applied to CustomNumbers.
        /// </summary>
        [NotPersistable]
        public bool HasCustomNumbers
        {
            get { return CustomNumbers != null && CustomNumbers.Count > 0; }
        }

        #endregion

        #region non-persistable properties
        /// <summary>
        /// Find contact id in destination system based on the email address, search is limited
        /// to the supplied user
        /// </summary>
        public string LocateFromEmailAddress( string userName, string address )
        {
            string tableName = "Contact";
            string columnName = "EmailAddress";
            // Arguments are table, value to match, column and user, so the search is scoped to
            // userName.
            TableEntry[] entries = _dbAccess.GetEntries( tableName, address, columnName, userName );
            if( entries.Length > 0 )
            {
                return entries[ 0 ].Id;
            }
            // Null signals no match. Callers must check for it before using the id.
            return null;
        }

        /// <summary>
        /// Runs the same query as LocateFromEmailAddress but keeps every id. It returns an empty
        /// list, not null, when nothing matches.
        /// </summary>
        public List<string> LocateAllFromEmailAddress( string userName, string address )
        {
            string tableName = "Contact";
            string columnName = "EmailAddress";
            TableEntry[] entries = _dbAccess.GetEntries( tableName, address, columnName, userName );
            return entries.Select( te => te.Id ).ToList();
        }

        #endregion

        #region InternalBase overrides

        /// <summary>
        /// Joins the non-empty parts Prefix, ForeName, MiddleName, SurName and Postfix, in that
        /// order, with a single space between them. For example, Prefix "Dr", ForeName "Ann" and
        /// SurName "Lee" give "Dr Ann Lee". A space is added only when the builder already holds
        /// text, so the result never starts with a space.
        /// </summary>
        public string BuildDisplayName()
        {
            StringBuilder sb = new StringBuilder();

            if( !String.IsNullOrEmpty( Prefix ) )
            {
                sb.Append( Prefix );
            }

            if( !String.IsNullOrEmpty( ForeName ) )
            {
                if( sb.Length > 0 ) sb.Append( ' ' );
                sb.Append( ForeName );
            }
            if( !String.IsNullOrEmpty( MiddleName ) )
            {
                if( sb.Length > 0 ) sb.Append( ' ' );
                sb.Append( MiddleName );
            }
            if( !String.IsNullOrEmpty( SurName ) )
            {
                if( sb.Length > 0 ) sb.Append( ' ' );
                sb.Append( SurName );
            }
            if( !String.IsNullOrEmpty( Postfix ) )
            {
                if( sb.Length > 0 ) sb.Append( ' ' );
                sb.Append( Postfix );
            }
            // First fallback when no name part is set. Appending a null EmailAddress adds nothing,
            // so sb can still be empty afterwards.
            if( sb.Length == 0 )
            {
                sb.Append( EmailAddress );
            }

            if( sb.Length == 0 && EmailAddresses.Count > 0 )
            {
                string[] parts = EmailAddresses[ 0 ].Split( new char[] { ':' } );
                if( parts.Length == 2 )
                {
                    sb.Append( parts[ 0 ] );
                }
            }

            // Last resort, so the method never returns an empty string.
            if( sb.Length == 0 )
            {
                sb.Append( "<no display name>" );
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds one string from a fixed subset of fields and hashes it. Fields not listed here,
        /// such as SurName, ForeName, the address parts and the custom lists, do not affect the
        /// hash. Null list fields are treated as empty, so a null list and an empty list hash the
        /// same.
        /// </summary>
        private string CalculateMD5()
        {
            StringBuilder sb = new StringBuilder();
            // Fields are appended with no separator between them. Only the two list joins put "\n"
            // between their own items.
            sb.Append( TextBirthDay );
            sb.Append( Comments );
            sb.Append( Department );
            sb.Append( DisplayName );
            sb.Append( EmailAddress );
            sb.Append( string.Join( "\n", EmailAddresses ?? new List<string>() ) );
            sb.Append( FaxNumber );
            sb.Append( HomeAddress );
            sb.Append( HomeFaxNumber );
            sb.Append( HomePhoneNumber );
            sb.Append( string.Join( "\n", ImAddresses ?? new List<string>() ) );
            sb.Append( MobilePhoneNumber );
            sb.Append( OfficePhoneNumber );
            // Operation is appended as its int value, so the same contact data hashes differently
            // for New (0) and Update (1).
            sb.Append( Operation );
            sb.Append( Organisation );
            sb.Append( PagerNumber );
            sb.Append( PersonalWebSite );
            sb.Append( Title );
            sb.Append( WorkAddress );
            sb.Append( WorkWebSite );
            // The resulting hash is what Save stores in MD5Hash. Any change to the field list or
            // its order above changes the hash for every contact.
            return StringUtil.MD5( sb.ToString(), true );
        }

        /// <summary>
        /// Computes the hash before serializing and storing, so both the trace output and the
        /// stored record carry the current MD5Hash. allowUpdate is passed straight to the store,
        /// and its result is returned unchanged.
        /// </summary>
        public override bool Save( bool allowUpdate )
        {
            MD5Hash = CalculateMD5();
            // Checking IsTraceEnabled first skips the JSON serialization of the whole object,
            // including the long comment and custom-list fields, when tracing is off.
            if( log.IsTraceEnabled )
            {
                log.Trace( "InternalContact: {0}", JsonConvert.SerializeObject( this ) );
            }
            return _dbAccess!.Save( this, allowUpdate );
        }

        /// <summary>
        /// Uses allowUpdate false. Whether an existing record is then rejected or left unchanged is
        /// decided by the store, not here.
        /// </summary>
        public override bool Save()
        {
            return Save( false );
        }

        /// <summary>
        /// Fills this existing instance rather than creating a new one. Fields the store does not
        /// set keep their current values, and the result is whatever the store reports.
        /// </summary>
        public override bool Load( string id )
        {
            return _dbAccess!.Load( this, id );
        }
        #endregion

        #region types
        /// <summary>
        /// Describes one extra address entry. Unlike the outer class, its fields have no
        /// initializers, so every property is null until set.
        /// </summary>
        public class CustomAddress
        {
            private string _formattedAddress;
            private string _rel;
            private string _label;
            private string _street;
            private string _extendedAddress;
            private string _country;
            private string _countryCode;
            private string _postCode;
            private string _city;
            private string _region;
            private string _subregion;
            private string _neighborhood;
            private string _pobox;

            public string FormattedAddress
            {
                get { return _formattedAddress; }
                set { _formattedAddress = value; }
            }

            public string Rel
            {
                get { return _rel; }
                set { _rel = value; }
            }

            public string Label
            {
                get { return _label; }
                set { _label = value; }
            }

            public string Street
            {
                get { return _street; }
                set { _street = value; }
            }

            public string ExtendedAddress
            {
                get { return _extendedAddress; }
                set { _extendedAddress = value; }
            }

            public string Country
            {
                get { return _country; }
                set { _country = value; }
            }

            public string CountryCode
            {
                get { return _countryCode; }
                set { _countryCode = value; }
            }

            public string PostCode
            {
                get { return _postCode; }
                set { _postCode = value; }
            }

            public string City
            {
                get { return _city; }
                set { _city = value; }
            }

            public string Region
            {
                get { return _region; }
                set { _region = value; }
            }

            public string Subregion
            {
                get { return _subregion; }
                set { _subregion = value; }
            }

            public string Neighborhood
            {
                get { return _neighborhood; }
                set { _neighborhood = value; }
            }

            public string Pobox
            {
                get { return _pobox; }
                set { _pobox = value; }
            }
        }

        /// <summary>
        /// One extra phone entry with a number plus Rel and Label strings. All three are null until
        /// set.
        /// </summary>
        public class CustomPhone
        {
            private string _number;
            private string _rel;
            private string _label;

            public string Number
            {
                get { return _number; }
                set { _number = value; }
            }

            public string Rel
            {
                get { return _rel; }
                set { _rel = value; }
            }

            public string Label
            {
                get { return _label; }
                set { _label = value; }
            }
        }

        /// <summary>
        /// A key/value pair reused for CustomValues, CustomRelations, CustomUrls and CustomEvents.
        /// Both members are null until set.
        /// </summary>
        public class CustomValue
        {
            private string _key;
            private string _value;

            public string Key
            {
                get { return _key; }
                set { _key = value; }
            }

            public string Value
            {
                get { return _value; }
                set { _value = value; }
            }
        }
        #endregion
    }
}
