/*
 * Turns vCard text into contacts and contact groups for one user and hands each of them to a
 * contact processor. ProcessVCF cuts the lines into blocks that run from a begin marker up to an
 * end marker, and _ProcessContact maps the known keys of each block onto an InternalContact. If
 * the address-book key of a block names the address-book marker, the same block is parsed again as
 * a group with members. Contact ids and member ids get the same hyphen-and-user-id suffix, so a
 * member id points at the saved contact id. A failure in one block is tracked and logged, and the
 * following blocks are still processed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Grpc.Common.MessageRequests;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;
using static MelveVia.Migrate.Migration.Oracle.Communications.Constants;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public class VCardProcessor : IVCardProcessor
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(VCardProcessor));

        private IOracleCommunicationsContactProcessor _processor;
        private Core.Configuration _configuration;
        private string _userId;

        /// <summary>
        /// Throws if the processor, the configuration or the user id is null. An empty user id is
        /// accepted.
        /// </summary>
        public VCardProcessor(IOracleCommunicationsContactProcessor processor, Core.Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(processor, nameof(processor));
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userId, nameof(userId));
            _processor = processor;
            _configuration = configuration;
            _userId = userId;
        }

        public void ProcessVCF(string addressbook, string filePath)
        {
            // A missing file stops the whole import before any line is read.
            if (!File.Exists(filePath))
            {
                throw new Exception("File not found: " + filePath);
            }

            ProcessVCF(addressbook, File.ReadAllLines(filePath).ToList());
        }

        public void ProcessVCF(string addressbook, List<string> lines)
        {
            int s = 0;
            for (int i = 0; i < lines.Count(); i++)
            {
                if (lines[i].Equals(OracleCommunicationsConstants.VCard_Begin))
                {
                    s = i;
                }

                if (lines[i].Equals(OracleCommunicationsConstants.VCard_End))
                {
                    try
                    {
                        _ProcessContact(addressbook, lines.Skip(s).Take(i - s));
                    }
                    catch (Exception ex)
                    {
                        // A failure is tracked with no contact object, and the loop carries on
                        // with the next block.
                        _processor.TrackFailure(null, ex);
                        _logger.Error(ex, "Failed to process contact");
                    }
                }
            }
        }

        private void _ProcessContact(string addressBook, IEnumerable<string> lines)
        {
            var contact = new InternalContact(_configuration, _userId)
            {
                AddressBook = addressBook
            };

            foreach (var line in lines)
            {
                // Lines without a colon, such as folded continuation lines, are skipped. Keys that
                // match no case are ignored.
                if (line.Contains(OracleCommunicationsConstants.Colon))
                {
                    var keyValue = line.Split(new[] { ':' }, 2);
                    var key = keyValue[0];

                    switch (key)
                    {
                        case OracleCommunicationsConstants.VERSION_KEY:
                            // Any version value other than the supported one throws. ProcessVCF
                            // catches that throw and records this block as failed.
                            if (keyValue[1].Equals(OracleCommunicationsConstants.VERSION_VALUE))
                            {
                                continue;
                            }

                            throw new ArgumentOutOfRangeException(OracleCommunicationsConstants.VERSION_KEY, keyValue[1], "Unsupported vCard version");

                        case OracleCommunicationsConstants.FN_Key:
                        case OracleCommunicationsConstants.UID_Key:
                            // Both keys write the id, so whichever of the two lines comes later in
                            // the block wins. The prefix is removed and the hyphen plus user id is
                            // appended, the same way member ids are built for groups.
                            contact.Id = keyValue[1]?.Replace(OracleCommunicationsConstants.UID_VALUE_PREFIX, string.Empty) + HyphenSign + _userId;
                            continue;

                        case OracleCommunicationsConstants.N_Key:
                            contact.DisplayName = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.NICKNAME_KEY:
                            contact.Nickname = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.TITLE_KEY:
                            contact.Title = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.N_KEY:
                            // Fills the name fields from the semicolon-separated parts of the
                            // value.
                            _PopulateNameValues(contact, keyValue[1]);
                            continue;

                        case OracleCommunicationsConstants.ADR_WORK_KEY:
                            contact.WorkAddress = _AddressFormat(keyValue[1]);
                            continue;

                        case OracleCommunicationsConstants.ADR_HOME_KEY:
                            contact.HomeAddress = _AddressFormat(keyValue[1]);
                            continue;

                        case OracleCommunicationsConstants.ADR_KEY:
                            contact.OtherAddress = _AddressFormat(keyValue[1]);
                            continue;

                        case OracleCommunicationsConstants.EMAIL_KEY:
                        case OracleCommunicationsConstants.EMAIL_WORK_KEY:
                        case OracleCommunicationsConstants.EMAIL_HOME_KEY:
                        case OracleCommunicationsConstants.EMAIL_OTHER_KEY:
                            // The value is stored as "address:type". When the key contains the
                            // type marker, everything from character 11 of the key onward becomes
                            // the type. Otherwise the stored value ends with a bare colon.
                            var index = keyValue[0]?.LastIndexOf(OracleCommunicationsConstants.TYPE_Key);
                            if (index != -1)
                            {
                                var type = keyValue[0].Substring(11);
                                contact.EmailAddresses.Add(keyValue[1] + OracleCommunicationsConstants.Colon + type);
                            }
                            else
                            {
                                contact.EmailAddresses.Add(keyValue[1] + OracleCommunicationsConstants.Colon);
                            }

                            continue;

                        case OracleCommunicationsConstants.IMPP_KEY:
                            contact.ImAddresses.Add(_ConvertImType(keyValue[1]));
                            continue;

                        case OracleCommunicationsConstants.ORG_KEY:
                            contact.Organisation = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.NOTE_KEY:
                            _AppendComment(contact, keyValue[1]);
                            continue;

                        case OracleCommunicationsConstants.TEL_WORK_KEY:
                            contact.CompanyPhoneNumber = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.TEL_HOME_KEY:
                            contact.HomePhoneNumber = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.TEL_CELL_KEY:
                            contact.MobilePhoneNumber = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.TEL_PAGER_KEY:
                            contact.PagerNumber = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.TEL_FAX_KEY:
                            contact.FaxNumber = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.TEL_VOICE_KEY:
                            contact.OfficePhoneNumber = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.BDAY_KEY:
                            // An unparseable date stores DateTime's default value, while the raw
                            // text is kept in TextBirthDay.
                            contact.RawBirthday = _ConvertToDateTime(contact, keyValue[1]);
                            contact.TextBirthDay = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.ANNIVERSARY_KEY:
                            contact.Anniversary = _ConvertToDateTime(contact, keyValue[1]);
                            continue;

                        case OracleCommunicationsConstants.X_ADDRESSBOOK_KEY:
                            // This comparison ignores case. On a match, the whole block is parsed
                            // again as a group, and the contact fields built so far are discarded
                            // without being saved.
                            if (OracleCommunicationsConstants.ADDRESSBOOK_NAME_KEY.Equals(keyValue[1], StringComparison.OrdinalIgnoreCase))
                            {
                                _ProcessAsGroup(addressBook, lines);
                                return;
                            }

                            contact.Type = _ConvertAddressBookType(keyValue[1]);
                            continue;

                        case OracleCommunicationsConstants.URL_PERSONAL_KEY:
                            contact.PersonalWebSite = keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.URL_OTHER_KEY:
                            // Other URLs and the second title key are both appended to the
                            // comments with their own separators instead of getting fields of
                            // their own.
                            contact.Comments = contact.Comments + Seperator + keyValue[1];
                            continue;

                        case OracleCommunicationsConstants.TITLE_KEY2:
                            contact.Comments = contact.Comments + OracleCommunicationsConstants.Comment_Separator + keyValue[1];
                            continue;
                    }
                }
            }

            // A block without an id line is rejected. Its full text goes into the exception
            // message so the failure record shows what was skipped.
            if (contact.Id == null)
            {
                throw new OracleCommunicationExporterException("Failed to Export Contact " + string.Join(Constants.NewLine, lines));
            }

            _processor.SaveContact(contact);
        }

        /// <summary>
        /// Parses a block as a group: it reads the id, the name and the member references, saves
        /// the group, and then saves one membership record for each distinct member.
        /// </summary>
        private void _ProcessAsGroup(string addressBook, IEnumerable<string> lines)
        {
            var group = new InternalGroup(_configuration, _userId)
            {
                AddressBook = addressBook
            };
            // Using a set means a member listed twice in a block is saved only once.
            var members = new HashSet<string>();

            foreach (var line in lines)
            {
                if (line.Contains(OracleCommunicationsConstants.Colon))
                {
                    var keyValue = line.Split(new[] { ':' }, 2);
                    switch (keyValue[0])
                    {
                        case OracleCommunicationsConstants.VERSION_KEY:
                            if (keyValue[1].Equals(OracleCommunicationsConstants.VERSION_VALUE))
                            {
                                continue;
                            }

                            throw new ArgumentOutOfRangeException(OracleCommunicationsConstants.VERSION_KEY, keyValue[1], "Unsupported vCard version");
                        case OracleCommunicationsConstants.FN_Key:
                        case OracleCommunicationsConstants.UID_Key:
                            // Group ids get a group suffix in place of the plain hyphen, so a
                            // group id cannot equal a contact id built from the same uid.
                            group.Id = keyValue[1]?.Replace(OracleCommunicationsConstants.UID_VALUE_PREFIX, string.Empty) + OracleCommunicationsConstants.UID_VALUE_GROUP_SUFFIX + _userId;
                            continue;
                        case OracleCommunicationsConstants.N_Key:
                            group.Name = keyValue[1];
                            continue;
                        case OracleCommunicationsConstants.MEMBER_KEY:
                            // Member references are built exactly like contact ids, with the
                            // prefix removed and the hyphen plus user id appended, so they match
                            // the ids of the saved contacts.
                            var member = keyValue[1]?.Replace(OracleCommunicationsConstants.UID_VALUE_PREFIX, string.Empty) + HyphenSign + _userId;
                            if (!members.Contains(member))
                            {
                                members.Add(member);
                            }

                            continue;
                    }
                }
            }

            if (group.Id == null)
            {
                throw new OracleCommunicationExporterException("Failed to Export Group " + string.Join(Constants.NewLine, lines));
            }

            // The group is saved before its members, and each member record copies the group's id
            // and name.
            _processor.SaveGroup(group);

            foreach (var memberId in members)
            {
                var groupMember = new InternalGroupMember(_configuration, _userId)
                {
                    GroupId = group.Id,
                    GroupName = group.Name,
                    MemberId = memberId
                };
                _processor.SaveGroupMember(groupMember, false);
            }
        }

        //Helper methods

        private int _ConvertAddressBookType(string value)
        {
            // The value is lowercased before matching. The shared personal kind and any unknown or
            // null value map to private contacts, while personal, global, shared global and the
            // address-book marker map to public contacts.
            switch (value?.ToLower())
            {
                case OracleCommunicationsConstants.Shared_Personal_Group:
                    return (int)ContactKind.E_PrivateContacts;
                case OracleCommunicationsConstants.Personal_Group:
                case OracleCommunicationsConstants.ADDRESSBOOK_NAME_KEY:
                case OracleCommunicationsConstants.Global_Group:
                case OracleCommunicationsConstants.Shared_Global_Group:
                    return (int)ContactKind.E_PublicContacts;
                default:
                    return (int)ContactKind.E_PrivateContacts;
            }
        }

        private string _AddressFormat(string input)
        {
            // Empty fields are dropped and the rest are joined with line breaks. For example,
            // ";;Main St;Town;;12345" becomes three lines: Main St, Town and 12345. A null input,
            // or one with only empty fields, gives null.
            var addressLines = input?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return addressLines == null || addressLines.Count() == 0 ? null : string.Join(Environment.NewLine, addressLines);
        }

        private string _ConvertImType(string input)
        {
            // Each listed token is removed wherever it appears, and the match is case-sensitive.
            // For example, "SIP:user@host" becomes "user@host".
            var toBeRemove = new[] { "SIP:", "x-preferred", "x-voice", "x-video", "images=1;audio=1;text=1;video=1" };
            foreach (var item in toBeRemove)
            {
                input = input?.Replace(item, string.Empty);
            }

            return input;
        }

        private void _AppendComment(InternalContact contact, string extraInfo)
        {
            if (contact.Comments == null)
            {
                contact.Comments = string.Empty;
            }

            // A blank line separates successive notes. The first note is added with no prefix.
            var prefix = contact.Comments.Length > 0 ? Environment.NewLine + Environment.NewLine : string.Empty;
            contact.Comments = contact.Comments + prefix + extraInfo;
        }

        private void _PopulateNameValues(InternalContact contact, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            var actions = new List<KeyValuePair<int, Action<string>>>();
            // Maps the positions of the structured name: 0 surname, 1 forename, 2 middle name, 3
            // title, 4 postfix.
            actions.Add(new KeyValuePair<int, Action<string>>(0, (s) => contact.SurName = s));
            actions.Add(new KeyValuePair<int, Action<string>>(1, (s) => contact.ForeName = s));
            actions.Add(new KeyValuePair<int, Action<string>>(2, (s) => contact.MiddleName = s));
            actions.Add(new KeyValuePair<int, Action<string>>(3, (s) => contact.Title = s));
            actions.Add(new KeyValuePair<int, Action<string>>(4, (s) => contact.Postfix = s));

            var list = data.Split(new[] { ';' }, StringSplitOptions.None);
            foreach (var action in actions)
            {
                // Missing or empty parts leave the current field as it is. For example,
                // "Doe;Jane;;Dr" sets surname, forename and title, and the middle name and postfix
                // stay unchanged.
                if (list.Length >= (action.Key + 1) && !string.IsNullOrEmpty(list[action.Key]))
                {
                    action.Value.Invoke(list[action.Key]);
                }
            }
        }

        private DateTime _ConvertToDateTime(InternalContact contact, string input)
        {
            // Only the first eight characters are parsed as yyyyMMdd, so a time part is ignored.
            // For example, "19850317T000000" gives 17 March 1985, while "1985-03-17" fails because
            // its first eight characters are "1985-03-".
            var rawbirthdate = input?.Length >= 8 ? input.Substring(0, 8) : null;
            if (rawbirthdate != null && DateTime.TryParseExact(rawbirthdate, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var birthday))
            {
                return birthday;
            }

            // A bad date does not fail the contact. It is logged, tracked as a warning on this
            // contact, and replaced by DateTime's default value.
            _logger.Error("Failed to extract birtday for contact. Birthday: {Birthday} ", input);
            _processor.TrackWarning(contact, "Failed to extract birtday for contact. Birthday: " + input + " is of a wrong format");
            return default;
        }
    }
}
