/*
 * Serialises the migration configuration to and from an XML stream and checks the loaded platform.
 * Properties are grouped into sections by the marker attribute they carry: WriteXmlContent writes
 * one element per attribute type, and ParseUserConfigurations maps element names back to the same
 * attribute types, with ParseSection converting each XML attribute by the property's type through
 * reflection. SaveXml and LoadXml both rebuild the storage context and apply web proxy settings
 * after the XML step, so those see the values just written or read. Loading clears user and
 * partial migration data first, then rejects unsupported platforms before marking the
 * configuration loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using MelveVia.Grpc.Common;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.ConfigSection;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class Configuration
    {
        #region platform

        /// <summary>
        /// Any exception, including the ConfigurationException that SaveXml throws itself, is
        /// wrapped again with the save failure format, so callers of Save see a
        /// ConfigurationException.
        /// </summary>
        public void Save(Stream stream)
        {
            try
            {
                SaveXml(stream);
                Loaded = true;

                InitStorageContext();

                WebRequestHelper.SetDefaultWebProxy(this);
            }
            catch (Exception e)
            {
                throw new ConfigurationException(string.Format(EXPORT_CONFIG_SAVE_FAILURE, e.Message));
            }
        }

        public void SaveXml(Stream stream)
        {
            // Indent together with NewLineOnAttributes puts each attribute on its own line;
            // CloseOutput false leaves the caller's stream open after the writer is disposed, so
            // the caller still owns and closes it.
            var settings = new XmlWriterSettings
            {
                Indent = true,
                NewLineOnAttributes = true,
                CloseOutput = false,
                Encoding = System.Text.Encoding.UTF8
            };

            try
            {
                using (var writer = XmlWriter.Create(stream, settings))
                {
                    WriteXmlContent(writer);
                    // Flush pushes buffered XML into the stream before the using block disposes
                    // the writer.
                    writer.Flush();
                }
                // Loaded is set only after the whole document has been written; a write failure
                // leaves it unchanged.
                Loaded = true;

                // The storage context is rebuilt from StorageLocation and StorageLocationFolder as
                // they stand now, so it matches what was just saved.
                InitStorageContext();

                WebRequestHelper.SetDefaultWebProxy(this);
            }
            catch (Exception e)
            {
                // The original exception is logged here because the ConfigurationException thrown
                // next keeps only its message, not the exception itself.
                _logger.Error(e);
                throw new ConfigurationException(string.Format(EXPORT_CONFIG_SAVE_FAILURE, e.Message));
            }
        }

        public virtual void Load(string fileName, bool initialiseLogger = true, bool slaveSide = true,
            string logLevel = null)
        {
            // Errors from opening the file, such as a missing file, occur outside LoadXml's try
            // block and so propagate unwrapped rather than as ConfigurationException; the stream
            // is closed when LoadXml returns or throws.
            using (var fs = File.OpenRead(fileName))
            {
                LoadXml(fs, initialiseLogger, slaveSide, logLevel);
            }
        }

        public void LoadXml(Stream stream, bool initialiseLogger = true, bool slaveSide = true, string logLevel = null)
        {
            // Prohibit makes the reader throw on any DOCTYPE declaration; that XmlException is
            // caught below and surfaces as a ConfigurationException.
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit
            };

            try
            {
                using (var reader = XmlReader.Create(stream, settings))
                {
                    ParseXmlContent(reader);
                }

                // Applied after parsing, so a non-empty logLevel argument takes precedence over
                // any TraceLevel the file set; null or empty keeps the parsed value.
                if (!string.IsNullOrEmpty(logLevel))
                {
                    TraceLevel = LogLevelMapper.GetDebugLevelOrDefault(logLevel);
                }

                // Must follow parsing because the FolderContext is built from the storage location
                // just read.
                InitStorageContext();

                // SSL validation is applied on load but not on save; both helpers read their
                // settings from this instance, so they must run after parsing.
                WebRequestHelper.SetSSLValidation(this);
                WebRequestHelper.SetDefaultWebProxy(this);

                if (initialiseLogger)
                {
                    InitializeLogger();
                }

                // SlaveSide comes from the argument, not from the file, and is set only when every
                // step before it succeeded.
                SlaveSide = slaveSide;
            }
            catch (Exception e)
            {
                // The message is the load failure prefix joined directly to the inner message, and
                // the original exception is kept as the inner exception, unlike the save path.
                throw new ConfigurationException(EXPORT_CONFIG_LOAD_FAILURE + e.Message, e);
            }

            // Validate runs outside the try, so a PlatformNotSupportedException reaches the caller
            // unwrapped, and Loaded is not set to true because the next line never runs.
            Validate();
            Loaded = true;
        }

        /// <summary>
        /// Throws PlatformNotSupportedException for the export platforms listed; any other
        /// MigrationPlatform value falls through the switch and passes. Some cases pass a second
        /// message argument in addition to the first.
        /// </summary>
        private void Validate()
        {
            switch (MigrationPlatform)
            {
                case MigrationPlatformExport.ConsumerGmail:
                case MigrationPlatformExport.ConsumerOutlook:
                case MigrationPlatformExport.ConsumerYahoo:
                    throw new PlatformNotSupportedException(PLATFORM_GMAIL_NOT_YET_SUPPORTED);
                case MigrationPlatformExport.SharePoint2007:
                case MigrationPlatformExport.SharePoint2010:
                    throw new PlatformNotSupportedException(PLATFORM_SHAREPOINT_2007_2010_NOT_YET_SUPPORTED);
                case MigrationPlatformExport.LotusNotes:
                    throw new PlatformNotSupportedException(PLATFORM_LOTUS_NOTES_NOT_YET_SUPPORTED,
                        LOTUS_NOTES_REQUIRES_MIGRATION_MANAGER_FOR_EXCHANGE);
                case MigrationPlatformExport.GroupWise65:
                case MigrationPlatformExport.GroupWise70:
                case MigrationPlatformExport.GroupWise80:
                case MigrationPlatformExport.GroupWise2014:
                case MigrationPlatformExport.GroupWiseSystemAddressBook:
                    throw new PlatformNotSupportedException(PLATFORM_GROUPWISE_NOT_YET_SUPPORTED,
                        NOVELL_GROUPWISE_INTEGRATION_NOT_READY);
                case MigrationPlatformExport.Exchange2000:
                case MigrationPlatformExport.Exchange2003:
                    throw new PlatformNotSupportedException(PLATFORM_EXCH_E200E2003_NOT_YET_SUPPORTED);
                case MigrationPlatformExport.Scalix:
                    throw new PlatformNotSupportedException(PLATFORM_SCALIX_NOT_YET_SUPPORTED);
                case MigrationPlatformExport.OracleCommunications:
                    throw new PlatformNotSupportedException(PLATFORM_ORACLE_COMMS_NOT_YET_SUPPORTED);
            }
        }

        /// <summary>
        /// Both helpers pass this configuration to PasswordDecryptionHelper together with the
        /// value; WriteConfigSection encrypts properties marked Encrypt, and ParseSection decrypts
        /// them in its final plain string branch.
        /// </summary>
        private string DecryptString(string enc_string)
        {
            return PasswordDecryptionHelper.Decrypt(this, enc_string);
        }

        private string EncryptString(string clearString)
        {
            return PasswordDecryptionHelper.Encrypt(this, clearString);
        }

        #endregion

        #region storage context

        /// <summary>
        /// Assigned through the private setter by InitStorageContext, which Save, SaveXml and
        /// LoadXml call, so the context follows the most recently saved or loaded storage settings.
        /// </summary>
        public FolderContext StorageContext
        {
            get { return _storageContext; }
            private set { _storageContext = value; }
        }

        /// <summary>
        /// Each call replaces the context with a new FolderContext; after changing StorageLocation
        /// or StorageLocationFolder, call it again for the change to take effect.
        /// </summary>
        public void InitStorageContext()
        {
            StorageContext = new FolderContext(this.StorageLocation, this.StorageLocationFolder);
        }

        #endregion

        #region xml

        /// <summary>
        /// Writes one XML attribute per property, named after the property, on the element the
        /// caller has already opened. A null targetObject means values are read from this
        /// configuration. Every property with the attribute produces an XML attribute; null values
        /// become empty strings, so a reader sees the attribute present but empty.
        /// </summary>
        private void WriteConfigSection(XmlWriter w, IEnumerable<PropertyInfo> properties, object targetObject)
        {
            if (targetObject == null)
                targetObject = this;
            foreach (var prop in properties)
            {
                // Takes the first ConfigurationAttribute found on the property, searching
                // inherited declarations too, and uses its SerializeAsJson, Sanitize and Encrypt
                // flags below.
                var attrib = prop.GetCustomAttributes(typeof(ConfigurationAttribute), true).First() as
                    ConfigurationAttribute;

                if (attrib == null)
                {
                    _logger.Warn(CONFIGURATION_ATTRIBUTE_MISSING_ON_CLASS_PROPERTY, prop.Name);
                    continue;
                }

                var rawVal = string.Empty;
                // Lists and name/value pairs go through ConfigurationHelper's serializers so
                // ParseSection can rebuild them with the matching deserializers; a null list
                // leaves rawVal empty.
                if (prop.PropertyType == typeof(List<string>))
                {
                    var list = prop.GetValue(targetObject, null) as List<string>;
                    if (list != null)
                    {
                        rawVal = ConfigurationHelper.SerializeList(list);
                    }
                    else if (prop.GetValue(targetObject, null) != null)
                    {
                        _logger.Warn(LIST_SERIALIZING_ERROR, prop.Name);
                    }
                }
                else if (prop.PropertyType == typeof(List<int>))
                {
                    var list = prop.GetValue(targetObject, null) as List<int>;
                    if (list != null) rawVal = ConfigurationHelper.SerializeList(list);
                    else if (prop.GetValue(targetObject, null) != null)
                    {
                        _logger.Warn(LIST_SERIALIZING_ERROR, prop.Name);
                    }
                }
                else if (prop.PropertyType == typeof(List<NameValueStringPair>))
                {
                    var list = prop.GetValue(targetObject, null) as List<NameValueStringPair>;
                    if (list != null)
                    {
                        rawVal = ConfigurationHelper.SerializeNameValuePairs(list);
                    }
                    else if (prop.GetValue(targetObject, null) != null)
                    {
                        _logger.Warn(NAMEVALUEPAIRS_SERIALIZING_ERROR, prop.Name);
                    }
                }
                else if (prop.PropertyType == typeof(DateTime))
                {
                    DateTime val;
                    var objVal = prop.GetValue(targetObject, null);
                    if (objVal is DateTime)
                    {
                        val = (DateTime)objVal;
                        // A DateTime is stored as its tick count in invariant culture, so
                        // DateTime.MinValue is written as "0"; ParseSection rebuilds it with new
                        // DateTime(ticks), which does not restore the Kind and yields Unspecified.
                        rawVal = val.Ticks.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        _logger.Warn(DATETIME_SERIALIZING_ERROR, prop.Name);
                    }
                }
                else if (attrib.SerializeAsJson)
                {
                    var val = prop.GetValue(targetObject, null);
                    if (val != null)
                    {
                        rawVal = Newtonsoft.Json.JsonConvert.SerializeObject(val);
                    }
                    else
                    {
                        _logger.Warn(SCHEMA_VALUE_NULL_ERROR, prop.Name);
                    }
                }
                else
                {
                    // Everything else uses ToString, so enums and booleans are written in the text
                    // form that Enum.Parse and bool.Parse read back. A null value gives null here,
                    // which becomes an empty string below.
                    rawVal = prop.GetValue(targetObject, null)?.ToString();
                }

                var attributeValue = rawVal ?? string.Empty;

                // Both the instance Sanitize switch and the property's Sanitize flag must be set;
                // the value is then blanked and not encrypted, so the written file holds no value
                // for that setting.
                if (this.Sanitize && attrib.Sanitize)
                {
                    attributeValue = string.Empty;
                }
                else if (attrib.Encrypt)
                {
                    // The raw value is passed, not attributeValue, so a null property reaches the encryptor
                    // as null rather than as an empty string.
                    attributeValue = EncryptString(rawVal);
                }

                w.WriteAttributeString(prop.Name, attributeValue);
            }
        }

        /// <summary>
        /// Collects the public properties of Configuration that carry the given attribute type and
        /// fills them from the current element's attributes, updating this instance.
        /// </summary>
        private void ParseSection(XmlReader r, Type type)
        {
            var fieldInfo = new List<PropertyInfo>(typeof(Configuration).GetProperties().Where(i =>
                Attribute.IsDefined(i, type)));

            ParseSection(r, type, fieldInfo, this);
        }

        /// <summary>
        /// Same as the overload above, but reads the properties of T and assigns them on the
        /// existing object t, so section objects such as Deprovisioning are updated in place rather
        /// than replaced.
        /// </summary>
        private void ParseSection<T>(XmlReader r, Type type, T t) where T : new()
        {
            var fieldInfo =
                new List<PropertyInfo>(typeof(T).GetProperties().Where(i => Attribute.IsDefined(i, type)));

            ParseSection(r, type, fieldInfo, t);
        }

        /// <summary>
        /// Walks the element's attributes and converts each value by the property type, in the
        /// order of the checks below. Attributes whose name matches no property are ignored, and
        /// the name match is case sensitive. Parse failures for int, long, bool, DateTime, Guid and
        /// JSON throw and fail the whole load; enum failures fall back to a default.
        /// </summary>
        private void ParseSection(XmlReader r, Type type, List<PropertyInfo> fieldInfo, object t)
        {
            while (r.MoveToNextAttribute())
            {
                var field = fieldInfo.Find(finfo => finfo.Name.Equals(r.Name));
                if (field == null) continue;
                var configurationAttrib = field.GetCustomAttributes(type, true).First() as ConfigurationAttribute;
                // Enum.Parse here is case sensitive; an unknown or empty name is caught and
                // replaced by EnumUtil's default for that enum type rather than failing the load.
                if (field.PropertyType.IsEnum)
                {
                    try
                    {
                        field.SetValue(t, Enum.Parse(field.PropertyType, r.Value), null);
                    }
                    catch
                    {
                        field.SetValue(t, EnumUtil.GetDefaultValue(field.PropertyType), null);
                    }
                }
                else if (field.PropertyType.Equals(typeof(List<string>)))
                {
                    field.SetValue(t, ConfigurationHelper.DeserializeList(r.Value), null);
                }
                else if (field.PropertyType.Equals(typeof(List<int>)))
                {
                    field.SetValue(t, ConfigurationHelper.DeserializeListInt(r.Value), null);
                }
                else if (field.PropertyType.Equals(typeof(List<NameValueStringPair>)))
                {
                    field.SetValue(t, ConfigurationHelper.DeserializeNameValuePairs(r.Value), null);
                }
                else if (field.PropertyType.Equals(typeof(int)))
                {
                    field.SetValue(t, int.Parse(r.Value), null);
                }
                else if (field.PropertyType.Equals(typeof(long)))
                {
                    field.SetValue(t, long.Parse(r.Value), null);
                }
                else if (field.PropertyType.Equals(typeof(long?)))
                {
                    // An empty value leaves the property untouched, so a null long? that was
                    // written as an empty attribute keeps whatever value it held before loading.
                    if (!string.IsNullOrEmpty(r.Value))
                    {
                        field.SetValue(t, long.Parse(r.Value), null);
                    }
                }
                else if (field.PropertyType.Equals(typeof(bool)))
                {
                    field.SetValue(t, bool.Parse(r.Value), null);
                }
                else if (field.PropertyType.Equals(typeof(DateTime)))
                {
                    // A tick count outside the DateTime range makes the constructor throw, which
                    // fails the load.
                    field.SetValue(t, new DateTime(long.Parse(r.Value)), null);
                }
                else if (field.PropertyType.Equals(typeof(Guid)))
                {
                    field.SetValue(t, Guid.Parse(r.Value), null);
                }
                else if (configurationAttrib.SerializeAsJson)
                {
                    field.SetValue(t, Newtonsoft.Json.JsonConvert.DeserializeObject(r.Value, field.PropertyType),
                        null);
                }
                else
                {
                    // Plain strings land here; values of properties marked Encrypt are decrypted
                    // on the way in, mirroring EncryptString on save.
                    field.SetValue(t, configurationAttrib.Encrypt ? DecryptString(r.Value) : r.Value, null);
                }
            }
        }

        /// <summary>
        /// Opens an element named sectionName, writes the matching Configuration properties as its
        /// attributes and closes it; a section with no matching properties still produces an empty
        /// element.
        /// </summary>
        private void WriteXmlSection(XmlWriter writer, string sectionName, Type acSrcObj)
        {
            var propInfos = new List<PropertyInfo>(typeof(Configuration).GetProperties().Where(i =>
                Attribute.IsDefined(i, acSrcObj)));
            writer.WriteStartElement(sectionName);
            WriteConfigSection(writer, propInfos, null);
            writer.WriteEndElement();
        }


        /// <summary>
        /// Form for settings held in separate objects: property lookup uses T and the values come
        /// from dataObj.
        /// </summary>
        private void WriteXmlSection<T>(XmlWriter writer, string sectionName, Type acSrcObj, T dataObj) where T : new()
        {
            var propInfos = new List<PropertyInfo>(typeof(T).GetProperties().Where(i =>
                Attribute.IsDefined(i, acSrcObj)));
            writer.WriteStartElement(sectionName);
            WriteConfigSection(writer, propInfos, dataObj);
            writer.WriteEndElement();
        }


        /// <summary>Writes the configuration settings to the specified XML writer.</summary>
        private void WriteXmlContent(XmlWriter writer)
        {
            // The layout is a root element carrying version, encryption, application name,
            // configuration name, phase and last migration start; a child "add" element holding
            // every settings section and the partial migration data; then the user configurations
            // as siblings of "add". ParseUserConfigurations finds elements by name at any depth,
            // so section order here does not affect loading.
            writer.WriteStartDocument();
            writer.WriteComment(
                "This configuration file is intended for internal MelveVia Migration Manager use only, do not modify it!");
            writer.WriteStartElement(SECTION_MELVEVIA_SETTINGS);
            // The version written is the running application's version, not the value read into
            // _version on load.
            writer.WriteAttributeString(ATTR_VERSION, VersionHelper.GetAppVersion().ToString());
            writer.WriteAttributeString(ATTR_ENCRYPT, EncryptPasswords.ToString());
            writer.WriteAttributeString(ATTR_APPLICATIONNAME, ApplicationName);
            writer.WriteAttributeString(ATTR_NAME, ConfigurationName);
            writer.WriteAttributeString(ATTR_PHASE, MigrationPhase.ToString());
            // Written with the current culture's ToString and read back with DateTime.TryParse,
            // which also uses the current culture; a value that fails to parse loads as
            // DateTimeUtility.EpochTime.
            writer.WriteAttributeString(ATTR_LASTMIGRATIONSTART, LastMigrationStartTime.ToString());
            writer.WriteStartElement("add");

            WriteXmlSection(writer, SECTION_GMAIL, typeof(GMailSettingAttribute));
            WriteXmlSection(writer, SECTION_EXCHANGE, typeof(ExchangeSettingAttribute));
            WriteXmlSection(writer, SECTION_EXCHANGE_WS, typeof(ExchangeWsSettingAttribute));
            WriteXmlSection(writer, SECTION_EXCHANGE_WSEXPORT, typeof(ExchangeWsExportSettingAttribute));
            WriteXmlSection(writer, SECTION_ZIMBRA, typeof(ZimbraSettingAttribute));
            WriteXmlSection(writer, SECTION_FILESYSTEM, typeof(FileSystemSettingAttribute));
            WriteXmlSection(writer, SECTION_DROPBOXEXPORT, typeof(DropboxExportSettingAttribute));
            WriteXmlSection(writer, SECTION_DROPBOXIMPORT, typeof(DropboxImportSettingAttribute));
            WriteXmlSection(writer, SECTION_BOX, typeof(BoxExportSettingAttribute));
            WriteXmlSection(writer, SECTION_GOOGLE_EXPORT, typeof(GoogleExportSettingAttribute));
            WriteXmlSection(writer, SECTION_IMAP, typeof(ImapSettingAttribute));
            WriteXmlSection(writer, SECTION_GOOGLEVAULT, typeof(GoogleVaultSettingAttribute));
            WriteXmlSection(writer, SECTION_GLOBAL, typeof(GlobalSettingAttribute));
            WriteXmlSection(writer, SECTION_AZURESTORAGE, typeof(AzureStorageSettingsAttribute));
            WriteXmlSection(writer, SECTION_GOOGLESTORAGE, typeof(GoogleCloudStorageSettingsAttribute));
            WriteXmlSection(writer, SECTION_GOOGLE_TAKEOUT, typeof(GoogleTakeoutSettingsAttribute));
            WriteXmlSection(writer, SECTION_AMAZONSTORAGE, typeof(AmazonStorageSettingsAttribute));
            WriteXmlSection(writer, SECTION_SHAREPOINT, typeof(SharePointOnPremiseExportSettingAttribute));
            // These four sections take their values from dedicated objects, and
            // ParseUserConfigurations fills the same objects in place when reading them back.
            WriteXmlSection(writer, SECTION_DEFAULT_TELDANO_PSVAP, typeof(DeprovisioningAttribute),
                Deprovisioning);
            WriteXmlSection(writer, SECTION_DEFAULT_MAAS, typeof(MaasSettingsAttribute), MaasSettings);

            WriteXmlSection(writer, SECTION_DEFAULT_BACKUPRESTORE, typeof(BackupRestoreAttribute),
                BackupRestoreSettings);

            WriteXmlSection(writer, SECTION_DEFAULT_FILEFILTER, typeof(FileFilterAttribute), FileFilterOptions);

            WriteXmlSection(writer, SECTION_PLATFORM_DUMMY, typeof(DummyPlatformSettingAttribute));

            WriteExportConfigMapping(writer);
            writer.WriteEndElement(); //settings end

            WriteUserConfigurations(writer);

            writer.WriteEndElement(); //MelveVia end

            writer.WriteEndDocument();
        }

        /// <summary>
        /// Writes nothing unless IsPartialMigration is true; otherwise writes the partial migration
        /// element with its Enabled flag and one child per non-blank document, mail and chat entry.
        /// </summary>
        private void WriteExportConfigMapping(XmlWriter writer)
        {
            if (IsPartialMigration)
            {
                writer.WriteStartElement(SECTION_PARTIAL_MIGRATION);
                writer.WriteAttributeString(ATTR_PARTIAL_MIGRATION_ENABLED, PartialMigration.Enabled.ToString());
                WriteUniqueElements(PartialMigration.Documents, XML_TAG_DOCUMENT, writer);
                WriteUniqueElements(PartialMigration.Mails, XML_TAG_MAIL, writer);
                WriteUniqueElements(PartialMigration.Chats, XML_TAG_CHAT, writer);
                writer.WriteEndElement();
            }
        }


        /// <summary>Reads the configuration settings from an XML reader.</summary>
        private void ParseXmlContent(XmlReader r)
        {
            // MoveToContent skips the declaration and comment and positions the reader on the root
            // element, so its attributes can be read.
            r.MoveToContent();

            while (r.MoveToNextAttribute())
            {
                // Empty attributes are skipped, leaving the corresponding property at its current
                // value.
                if (!string.IsNullOrEmpty(r.Value))
                {
                    switch (r.Name)
                    {
                        case ATTR_VERSION:
                            // new Version throws on a malformed string, which LoadXml reports as a
                            // load failure.
                            _version = new Version(r.Value);
                            break;
                        case ATTR_APPLICATIONNAME:
                            // The application name attribute is read into Id.
                            Id = r.Value;
                            break;
                        case ATTR_ENCRYPT:
                            // bool.Parse accepts "True" and "False" in any case; anything else
                            // throws and fails the load.
                            EncryptPasswords = bool.Parse(r.Value);
                            break;
                        case ATTR_NAME:
                            ConfigurationName = r.Value;
                            break;
                        case ATTR_PHASE:

                            // The phase name is matched ignoring case; an unrecognised name keeps
                            // the current MigrationPhase, and continue moves on to the next
                            // attribute.
                            if (!Enum.TryParse(r.Value, true, out MigrationPhase enumResult))
                            {
                                continue;
                            }

                            MigrationPhase = enumResult;
                            break;
                        case ATTR_LASTMIGRATIONSTART:
                            LastMigrationStartTime = ConvertToDateTimeOrSetDefault(r.Value);
                            break;
                    }
                }
            }

            // The reader stays where the attribute loop left it, and the pass below reads forward
            // from there through the rest of the document.
            ParseUserConfigurations(r);
        }

        /// <summary>
        /// Returns the parsed value or, when parsing fails, DateTimeUtility.EpochTime; for example
        /// "not a date" yields the epoch.
        /// </summary>
        private static DateTime ConvertToDateTimeOrSetDefault(string val)
        {
            if (DateTime.TryParse(val, out DateTime baseTime))
            {
                return baseTime;
            }

            return DateTimeUtility.EpochTime;
        }

        /// <summary>
        /// Clears partial migration and user data first, so entries from an earlier load do not
        /// accumulate. Then reads every node to the end of the document and dispatches each element
        /// by name, whatever its depth; elements not listed, such as "add", have their attributes
        /// ignored, but their children are still visited.
        /// </summary>
        private void ParseUserConfigurations(XmlReader r)
        {
            PartialMigration.Clear();
            UserConfigurations.Clear();
            while (!r.EOF)
            {
                r.Read();
                if (r.NodeType == XmlNodeType.Element)
                {
                    switch (r.Name)
                    {
                        case SECTION_GLOBAL:
                            ParseSection(r, typeof(GlobalSettingAttribute));
                            break;
                        case SECTION_EXCHANGE:
                            ParseSection(r, typeof(ExchangeSettingAttribute));
                            break;
                        case SECTION_EXCHANGE_WS:
                            ParseSection(r, typeof(ExchangeWsSettingAttribute));
                            break;
                        case SECTION_AZURESTORAGE:
                            ParseSection(r, typeof(AzureStorageSettingsAttribute));
                            break;
                        case SECTION_AMAZONSTORAGE:
                            ParseSection(r, typeof(AmazonStorageSettingsAttribute));
                            break;
                        case SECTION_GOOGLESTORAGE:
                            ParseSection(r, typeof(GoogleCloudStorageSettingsAttribute));
                            break;
                        case SECTION_EXCHANGE_WSEXPORT:
                            ParseSection(r, typeof(ExchangeWsExportSettingAttribute));
                            break;
                        case SECTION_ZIMBRA:
                            ParseSection(r, typeof(ZimbraSettingAttribute));
                            break;
                        case SECTION_FILESYSTEM:
                            ParseSection(r, typeof(FileSystemSettingAttribute));
                            break;
                        case SECTION_PLATFORM_DUMMY:
                            ParseSection(r, typeof(DummyPlatformSettingAttribute));
                            break;
                        case SECTION_DROPBOXIMPORT:
                            ParseSection(r, typeof(DropboxImportSettingAttribute));
                            break;
                        case SECTION_DROPBOXEXPORT:
                            ParseSection(r, typeof(DropboxExportSettingAttribute));
                            break;
                        case SECTION_BOX:
                            ParseSection(r, typeof(BoxExportSettingAttribute));
                            break;
                        case SECTION_GMAIL:
                            ParseSection(r, typeof(GMailSettingAttribute));
                            break;
                        case SECTION_GOOGLE_EXPORT:
                            ParseSection(r, typeof(GoogleExportSettingAttribute));
                            break;
                        case SECTION_IMAP:
                            ParseSection(r, typeof(ImapSettingAttribute));
                            break;
                        case SECTION_GOOGLEVAULT:
                            ParseSection(r, typeof(GoogleVaultSettingAttribute));
                            break;
                        case SECTION_GOOGLE_TAKEOUT:
                            ParseSection(r, typeof(GoogleTakeoutSettingsAttribute));
                            break;
                        case SECTION_USER:
                            ParseUserConfigurationSection(r);
                            break;
                        case SECTION_SHAREPOINT:
                            ParseSection(r, typeof(SharePointOnPremiseExportSettingAttribute));
                            break;
                        case SECTION_DEFAULT_TELDANO_PSVAP:
                            ParseSection(r, typeof(DeprovisioningAttribute), Deprovisioning);
                            break;
                        case SECTION_DEFAULT_MAAS:
                            ParseSection(r, typeof(MaasSettingsAttribute), MaasSettings);
                            break;
                        case SECTION_DEFAULT_BACKUPRESTORE:
                            ParseSection(r, typeof(BackupRestoreAttribute), BackupRestoreSettings);
                            break;
                        case SECTION_DEFAULT_FILEFILTER:
                            ParseSection(r, typeof(FileFilterAttribute), FileFilterOptions);
                            break;
                        case SECTION_PARTIAL_MIGRATION:
                            ParseSection(r, typeof(PartialMigrationAttribute), PartialMigration);
                            break;
                        // Document, mail and chat elements are matched wherever they appear, and
                        // their text is added to the corresponding set.
                        case XML_TAG_DOCUMENT:
                            ParseUniqueElements(r, PartialMigration.Documents);
                            break;
                        case XML_TAG_MAIL:
                            ParseUniqueElements(r, PartialMigration.Mails);
                            break;
                        case XML_TAG_CHAT:
                            ParseUniqueElements(r, PartialMigration.Chats);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each user element becomes a new UserConfiguration that parses its own content and is
        /// then appended.
        /// </summary>
        private void ParseUserConfigurationSection(XmlReader r)
        {
            // Each user element is parsed into a new entry and appended; UserConfigurations is
            // cleared before parsing starts, so a reload replaces what was there.
            UserConfiguration uc = new UserConfiguration(this);
            uc.ParseUser(r);
            UserConfigurations.Add(uc);
        }

        /// <summary>
        /// Reads the element's text and adds it to the set, so duplicate entries collapse into one;
        /// ReadElementContentAsString also moves the reader past the end tag.
        /// </summary>
        private void ParseUniqueElements(XmlReader r, HashSet<string> list)
        {
            string value = r.ReadElementContentAsString();
            list.Add(value);
        }

        /// <summary>
        /// Builds the list to process: every non public folder entry first, then one entry per
        /// public folder group whose ImportName is not already among them. With selectedOnly, only
        /// entries whose Selected is true are considered. The representative entry of each group is
        /// modified in place.
        /// </summary>
        public List<UserConfiguration> ResolveUserConfigurations(IList<UserConfiguration> allUserConfigs,
            bool selectedOnly)
        {
            List<UserConfiguration> userConfigurations = new List<UserConfiguration>();
            UserConfiguration parentUserConfig;
            var selected = new HashSet<string>();
            // Materialised once so that both passes below work from the same snapshot.
            var allUserConfigList = selectedOnly
                ? allUserConfigs.Where(r => r.Selected).ToList()
                : allUserConfigs.ToList();
            userConfigurations = allUserConfigList.Where(c => !c.IsPublicFolder).ToList();
            //find all selected parent users
            foreach (var email in userConfigurations.Select(c => c.ImportName))
            {
                selected.Add(email);
            }

            //find public folder mapped to parent user
            var groupList = allUserConfigList.Where((c) => c.IsPublicFolder)
                .ToList()
                .GroupBy(
                    c => new { Key = c.ImportName, c.ObjectType },
                    (k, g) => g).ToList();
            foreach (var pair in groupList)
            {
                // The first entry of each group represents it and receives the paths of every
                // entry in the group. Example with one object type: user a; folders (b, "/p1"),
                // (b, "/p2"), (a, "/p3"); the result is a, then the b entry with paths "/p1" and
                // "/p2"; the a folder group is dropped because a is already present.
                parentUserConfig = pair.ToList()[0];
                if (!selected.Contains(parentUserConfig.ImportName))
                {
                    parentUserConfig.PublicFolderPaths = pair.Select(c => c.PublicFolderPath).ToList();
                    userConfigurations.Add(parentUserConfig);
                }
            }

            return userConfigurations;
        }

        /// <summary>
        /// Null, empty and whitespace entries are not written; each other entry becomes an element
        /// named docType holding the string, in the set's enumeration order.
        /// </summary>
        private static void WriteUniqueElements(HashSet<string> elements, string docType, XmlWriter writer)
        {
            foreach (string element in elements)
            {
                if (!string.IsNullOrWhiteSpace(element))
                {
                    writer.WriteStartElement(docType);
                    writer.WriteString(element);
                    writer.WriteEndElement();
                }
            }
        }

        #endregion
    }
}
