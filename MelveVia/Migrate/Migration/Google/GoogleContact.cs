/*
 * Converts contacts between the People API Person type and the internal contact model, in both
 * directions. On import, a CreateContact overload taking a Person calls createGoogleContact. That
 * method builds an InternalContact keyed by CreateInternalContactId and runs the Person-taking Add
 * methods in a fixed order, each writing into the shared Contact property; the overload then saves
 * group-member records. On export, the CreateContact overload taking an InternalContact points
 * Entry at an existing or new Person, runs the InternalContact-taking Add overloads to fill its
 * collections, and rewrites ClientData with the contact id and change hash. Nicknames and
 * locations are joined with UNIQUE_STRING_SEPARATOR on import and split on it on export, and
 * e-mail and IM entries travel as colon-separated strings with the same layout both ways.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.PeopleApi;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// Pairs one Person (Entry) with one InternalContact (Contact). Most Add overloads read one of
    /// them and write the other, so the side being written must be assigned before any Add call.
    /// The factories shown create a fresh instance for each contact and each direction.
    /// </summary>
    public class GoogleContact
    {
        #region Fields

        /// <summary>
        /// Set once by the constructor and passed on to DomainReplacer and to the InternalContact
        /// and InternalGroupMember constructors; no method here reads it for anything else.
        /// </summary>
        private Configuration configuration;

        /// <summary>
        /// Client data key under which the internal contact id is stored.
        /// </summary>
        public const string EXTENSION_ID = "ContactId";
        /// <summary>
        /// Client data key under which the contact's change hash is stored; read back by
        /// GetContactHash.
        /// </summary>
        public const string EXTENSION_ID_HASH = "CtsContactHash";

        /// <summary>Seperator char when we need one. </summary> 
        public const string UNIQUE_STRING_SEPARATOR = "_3d2a7_";

        /// <summary>
        /// Source types that CreateInternalContactId accepts when choosing which source id feeds
        /// the internal contact id; the first source of either type in Metadata.Sources wins.
        /// </summary>
        public const string CONTACT_TYPE = "CONTACT";
        public const string OTHER_CONTACT_TYPE = "OTHER_CONTACT";

        #endregion

        #region Constructors

        /// <summary>
        /// Instances are built only through the static CreateContact factories.
        /// </summary>
        private GoogleContact(Configuration configuration)
        {
            this.configuration = configuration;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Stays null on import; only the export factory assigns it, from the contact id.
        /// </summary>
        private string guid;
        /// <summary>Contact id (must be unique)</summary>
        public string Guid
        {
            get => this.guid;
            set => this.guid = value;
        }

        private bool isProfile;
        /// <summary>Returns/Sets indicates if this is the user's personal profile. </summary>
        public bool IsProfile
        {
            get => this.isProfile;
            set => this.isProfile = value;
        }

        /// <summary>
        /// Stays -1 until copied from the contact during export.
        /// </summary>
        private int operation = -1;
        /// <summary>Returns/Sets contact operation. </summary> 
        public int Operation
        {
            get => this.operation;
            set => this.operation = value;
        }

        /// <summary>
        /// The InternalContact-taking Add overloads require Entry to be non-null, so the export
        /// factory assigns it before calling them; on import it stays null.
        /// </summary>
        private global::Google.Apis.PeopleService.v1.Data.Person entry;
        /// <summary>Returns/Sets google contact content. </summary>
        public global::Google.Apis.PeopleService.v1.Data.Person Entry
        {
            get => this.entry;
            set => this.entry = value;
        }

        private string updateFieldsMask;
        /// <summary>Defines which fields of contact must be updated.</summary>
        public string UpdateFieldsMask
        {
            get => updateFieldsMask;
            set => updateFieldsMask = value;
        }

        /// <summary>
        /// Most Person-taking overloads assign a Contact field only when the Person supplies a
        /// non-empty value, so a field the source lacks keeps whatever the createGoogleContact
        /// initialiser or an earlier Add call put there.
        /// </summary>
        private InternalContact contact;
        /// <summary>Returns/Sets Internal contact content. </summary>
        public InternalContact Contact
        {
            get => this.contact;
            set => this.contact = value;
        }
        #endregion

        #region Add

        /// <summary> Initializes new contact and adds to the entries collection. </summary>
        private void AddContact(InternalContact contact)
        {           
            // The single name is flagged primary, so when this Person is read back, the import
            // overload's search, which prefers a name whose Primary is true, selects it.
            global::Google.Apis.PeopleService.v1.Data.Name gName = new global::Google.Apis.PeopleService.v1.Data.Name() { Metadata = new global::Google.Apis.PeopleService.v1.Data.FieldMetadata() { Primary = true } };

            // Each name part is copied only when non-empty, so parts the contact lacks stay null
            // on the new Name instead of becoming empty strings. DisplayName goes out as the
            // unstructured name, and on import it is read back from DisplayName first, then from
            // UnstructuredName.
            if (!string.IsNullOrEmpty(contact.DisplayName))
            {
                gName.UnstructuredName = contact.DisplayName;
            }

            if (!string.IsNullOrEmpty(contact.ForeName))
            {
                gName.GivenName = contact.ForeName;
            }

            if (!string.IsNullOrEmpty(contact.MiddleName))
            {
                gName.MiddleName = contact.MiddleName;
            }

            if (!string.IsNullOrEmpty(contact.SurName))
            {
                gName.FamilyName = contact.SurName;
            }

            if (!string.IsNullOrEmpty(contact.PhoneticForename))
            {
                gName.PhoneticGivenName = contact.PhoneticForename;
            }

            if (!string.IsNullOrEmpty(contact.PhoneticSurname))
            {
                gName.PhoneticFamilyName = contact.PhoneticSurname;
            }

            if (!string.IsNullOrEmpty(contact.PhoneticMiddleName))
            {
                gName.PhoneticMiddleName = contact.PhoneticMiddleName;
            }

            if (!string.IsNullOrEmpty(contact.Prefix))
            {
                gName.HonorificPrefix = contact.Prefix;
            }

            if (!string.IsNullOrEmpty(contact.Postfix))
            {
                gName.HonorificSuffix = contact.Postfix;
            }

            // Names is replaced with a single entry, even when every name field is empty.
            this.Entry.Names = new List<global::Google.Apis.PeopleService.v1.Data.Name>()
            {
                gName
            };            

            // Nicknames is replaced on every call, so when the contact has neither a nickname nor
            // a maiden name the entry is sent with an empty list, dropping any nicknames the
            // existing entry held.
            this.Entry.Nicknames = new List<global::Google.Apis.PeopleService.v1.Data.Nickname>();
            if (!string.IsNullOrEmpty(contact.Nickname))
            {
                // This reverses the join done on import: a value holding the separator becomes one
                // nickname per part.
                if (contact.Nickname.Contains(GoogleContact.UNIQUE_STRING_SEPARATOR))
                {
                    // The separator holds only letters, digits and underscores, so Regex.Split
                    // matches it literally. Example: "Ann_3d2a7_Annie" yields "Ann" and "Annie". A
                    // trailing separator, as in "Ann_3d2a7_", would also yield an empty part,
                    // which is added as an empty nickname.
                    foreach (var s in System.Text.RegularExpressions.Regex.Split(contact.Nickname, GoogleContact.UNIQUE_STRING_SEPARATOR))
                    {
                        this.Entry.Nicknames.Add(
                            new global::Google.Apis.PeopleService.v1.Data.Nickname()
                            {
                                Value = s
                            });
                    }
                }
                else
                {
                    this.Entry.Nicknames.Add(
                        new global::Google.Apis.PeopleService.v1.Data.Nickname()
                        {
                            Value = contact.Nickname
                        });
                }
            }

            // The maiden name goes in as one more nickname. On import it comes back merged into
            // Nickname, not into MaidenName.
            if (!string.IsNullOrEmpty(contact.MaidenName))
            {
                // Because it is added after the split nicknames, the maiden name is always the
                // last item in the list when present.
                this.Entry.Nicknames.Add(
                    new global::Google.Apis.PeopleService.v1.Data.Nickname()
                    {
                        Value = contact.MaidenName
                    });
            }
        }

        /// <summary>
        /// Reads the primary name, or the first name when none is flagged primary. Person display
        /// name wins over the unstructured name.
        /// </summary>
        private void AddContact(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            // With no names, the nicknames below are also skipped, because this return exits the
            // whole method.
            if (entry.Names == null || !entry.Names.Any())
            {
                return;
            }

            // The first name is the fallback, and the loop replaces it with the first name whose
            // metadata says Primary is true. Example: names [A (Primary false), B (Primary true),
            // C (Primary true)] select B, while [A (no metadata), B (Primary false)] select A.
            global::Google.Apis.PeopleService.v1.Data.Name name = entry.Names.First();

            foreach (global::Google.Apis.PeopleService.v1.Data.Name tmpName in entry.Names)
            {
                if (tmpName.Metadata?.Primary != null)
                {
                    if (tmpName.Metadata.Primary.Value)
                    {
                        name = tmpName;
                        break;
                    }
                }
            }

            // When both DisplayName and UnstructuredName are empty, Contact.DisplayName keeps its
            // value, which lets AddEmailAddresses fill it from the first e-mail later in
            // createGoogleContact.
            if (!string.IsNullOrEmpty(name.DisplayName))
            {
                Contact.DisplayName = name.DisplayName;
            }
            else if (!string.IsNullOrEmpty(name.UnstructuredName))
            {
                Contact.DisplayName = name.UnstructuredName;
            }

            // The remaining parts map one to one onto the fields the export overload reads, in
            // reverse; MaidenName is not set by this method.
            if (!string.IsNullOrEmpty(name.GivenName))
            {
                Contact.ForeName = name.GivenName;
            }

            if (!string.IsNullOrEmpty(name.FamilyName))
            {
                Contact.SurName = name.FamilyName;
            }

            if (!string.IsNullOrEmpty(name.MiddleName))
            {
                Contact.MiddleName = name.MiddleName;
            }

            if (!string.IsNullOrEmpty(name.PhoneticGivenName))
            {
                Contact.PhoneticForename = name.PhoneticGivenName;
            }

            if (!string.IsNullOrEmpty(name.PhoneticFamilyName))
            {
                Contact.PhoneticSurname = name.PhoneticFamilyName;
            }

            if (!string.IsNullOrEmpty(name.PhoneticMiddleName))
            {
                Contact.PhoneticMiddleName = name.PhoneticMiddleName;
            }

            if (!string.IsNullOrEmpty(name.HonorificPrefix))
            {
                Contact.Prefix = name.HonorificPrefix;
            }

            if (!string.IsNullOrEmpty(name.HonorificSuffix))
            {
                Contact.Postfix = name.HonorificSuffix;
            }

            if (entry.Nicknames != null)
            {
                // Nicknames are joined with UNIQUE_STRING_SEPARATOR, so the export path can split
                // them back apart. For example, "Bob" and "Rob" become "Bob_3d2a7_Rob".
                string nicknameString = string.Join(GoogleContact.UNIQUE_STRING_SEPARATOR, entry.Nicknames.Where(
                    (global::Google.Apis.PeopleService.v1.Data.Nickname @in) =>
                    {
                        return !string.IsNullOrEmpty(@in.Value);
                    }).Select(nickname => nickname.Value));

                // When every nickname is empty, the join is an empty string and Nickname keeps its
                // earlier value.
                if (!string.IsNullOrEmpty(nicknameString))
                {
                    Contact.Nickname = nicknameString;
                }
            }
        }

        /// <summary>
        /// Reads stored strings of the form address:primary:label, the same layout the import
        /// overload builds, and turns each into an EmailAddress on Entry.
        /// </summary>
        public void AddEmailAddresses(InternalContact contact)
        {
            // When the contact has no e-mails, Entry.EmailAddresses is left untouched, so an
            // existing entry keeps its own addresses.
            if (contact.EmailAddresses.Count > 0)
            {
                // Once the contact has any e-mail, the whole list is rebuilt, so existing
                // addresses on the entry are dropped even if every string below is skipped.
                Entry.EmailAddresses = new List<global::Google.Apis.PeopleService.v1.Data.EmailAddress>();
                foreach (string s in contact.EmailAddresses)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        string[] values = s.Split(':');

                        // A string with no ':' has one part and is skipped, as is one whose
                        // address part is empty, such as ":True:home". Parts after the third are
                        // ignored, so a label that itself held ':' keeps only its first segment.
                        if (values.Length >= 2 && !string.IsNullOrEmpty(values[0]))
                        {
                            string address = values[0].ToLowerInvariant();
                            // When parsing fails, result stays false and the e-mail is sent as
                            // non-primary.
                            bool.TryParse(values[1], out bool result);
                            // The label defaults to work when no third part is present.
                            string emailLabel = PersonContactTypes.work.ToString();

                            // The third part is used as the label even when empty, so "addr:True:"
                            // sends an empty Type rather than the work default.
                            if (values.Length > 2 && values[2] != null)
                            {
                                emailLabel = values[2];
                            }

                            // The lower-cased address can be rewritten to a target domain before
                            // export.
                            DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.Sender, this.configuration, null);

                            // The label goes into Type as free text; it is not checked against
                            // PersonContactTypes.
                            global::Google.Apis.PeopleService.v1.Data.EmailAddress email = new global::Google.Apis.PeopleService.v1.Data.EmailAddress()
                            {
                                Value = address,
                                Type = emailLabel
                            };

                            // Each e-mail takes its primary flag from its own string, so several
                            // can be marked primary, or none.
                            email.Metadata = new global::Google.Apis.PeopleService.v1.Data.FieldMetadata() { Primary = result };

                            Entry.EmailAddresses.Add(email);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the stored form address:primary:label for each usable e-mail so the export
        /// overload can parse it back. Example: primary true with FormattedType "Work" gives
        /// "addr:True:Work". With no type, "addr:False:" loses its trailing colon to TrimEnd and
        /// becomes "addr:False", which export reads with the default work label.
        /// </summary>
        public void AddEmailAddresses(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.EmailAddresses != null)
            {
                foreach (var email in entry.EmailAddresses)
                {
                    if (!string.IsNullOrEmpty(email.Value))
                    {
                        // Only what ExtractEmailAddress returns is kept; a value it yields nothing
                        // for is skipped without adding anything.
                        string emailAddressString = StringUtil.ExtractEmailAddress(email.Value);
                        if (!string.IsNullOrEmpty(emailAddressString))
                        {
                            string formattedTypeString = string.Empty;

                            // FormattedType wins over Type, so the stored label can be display
                            // text rather than a type value; export sends that text back as the
                            // Type.
                            if (!string.IsNullOrEmpty(email.FormattedType))
                            {
                                formattedTypeString = email.FormattedType;
                            }
                            else if (!string.IsNullOrEmpty(email.Type))
                            {
                                formattedTypeString = email.Type;
                            }

                            // Metadata is read without a null check; a missing Primary counts as
                            // false.
                            bool @primary = email.Metadata.Primary.GetValueOrDefault();
                            Contact.AddEmailAddress($"{emailAddressString}:{@primary.ToString()}:{formattedTypeString}".TrimEnd(':'), @primary);

                            // The first usable e-mail becomes the display name only when the name
                            // gave none.
                            if (string.IsNullOrEmpty(Contact.DisplayName))
                            {
                                Contact.DisplayName = emailAddressString;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Memberships is replaced with one entry per resource name, in list order. An empty list
        /// clears every membership.
        /// </summary>
        public void AddGroupMembership(List<string> groupResourceNames)
        {
            Entry.Memberships = new List<global::Google.Apis.PeopleService.v1.Data.Membership>();

            foreach (string resourceName in groupResourceNames)
            {
                global::Google.Apis.PeopleService.v1.Data.Membership membership =
                    new global::Google.Apis.PeopleService.v1.Data.Membership()
                {
                    ContactGroupMembership = new global::Google.Apis.PeopleService.v1.Data.ContactGroupMembership()
                    {
                        // Only the resource name is set on each membership; no other membership
                        // fields are filled.
                        ContactGroupResourceName = resourceName
                    }
                };

                Entry.Memberships.Add(membership);
            }
        }

        /// <summary>
        /// Reads each membership of the person and saves an InternalGroupMember record for those
        /// whose group is among exportedGroups. The member id comes from CreateInternalContactId
        /// with the same userExportEmail that createGoogleContact uses for the contact Id, so the
        /// record points at the imported contact.
        /// </summary>
        public void AddGroupMembership(global::Google.Apis.PeopleService.v1.Data.Person entry, string userId, List<GoogleGroupIdentifier> exportedGroups, string userExportEmail)
        {
            if (entry.Memberships != null)
            {
                // Computed once outside the loop, because it depends only on the entry and the
                // export mailbox, not on the membership.
                string memberId = GoogleContact.CreateInternalContactId(entry, userExportEmail);
                foreach (global::Google.Apis.PeopleService.v1.Data.Membership membership in entry.Memberships)
                {
                    if (membership.ContactGroupMembership != null)
                    {
                        string contactGroupId = membership.ContactGroupMembership.ContactGroupId;
                        string contactGroupResourceName = membership.ContactGroupMembership.ContactGroupResourceName;

                        bool isSystemGroup = false;
                        // A system group is matched by its id against Name; a user group is
                        // matched by resource name against ResourceName.
                        GoogleGroupIdentifier googleGroupIdentifier = exportedGroups.FirstOrDefault(group => group.Name == contactGroupId && group.IsSystemGroup);
                        GoogleGroupIdentifier googleContactIdentifier = exportedGroups.FirstOrDefault(group => group.ResourceName == contactGroupResourceName && !group.IsSystemGroup);

                        // When both lookups succeed, the system match takes precedence and the
                        // user-group match is ignored.
                        if (googleGroupIdentifier != null)
                        {
                            isSystemGroup = true;
                        }
                        else if (googleContactIdentifier == null)
                        {
                            // A membership whose group was not exported is skipped; later
                            // memberships are still saved.
                            continue;
                        }

                        // For a system group the raw group id fills both GroupId and GroupName;
                        // for a user group the exported identifier's Id and Name are used instead.
                        // userId is passed to the constructor and also assigned to UserId.
                        InternalGroupMember internalGroupMember = new InternalGroupMember(this.configuration, userId)
                        {
                            UserId = userId,
                            GroupId = isSystemGroup ? contactGroupId : googleContactIdentifier.Id,
                            GroupName = isSystemGroup ? contactGroupId : googleContactIdentifier.Name,
                            MemberId = memberId
                        };

                        // No member record is saved when the person had no usable contact source
                        // for its id.
                        if (internalGroupMember.MemberId != null)
                        {
                            internalGroupMember.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns stored username:protocol strings into ImClient entries. ImClients is replaced on
        /// every call, so a contact with no IM addresses sends an empty list.
        /// </summary>
        public void AddIMAddresses(InternalContact contact)
        {
            Entry.ImClients = new List<global::Google.Apis.PeopleService.v1.Data.ImClient>();

            foreach (string imAddress in contact.ImAddresses)
            {
                if (!string.IsNullOrEmpty(imAddress))
                {
                    // The stored form is "username:protocol". An entry with more than one ':' is
                    // skipped.
                    string[] namePair = imAddress.Split(':');
                    if (namePair.Length == 2 && !string.IsNullOrEmpty(namePair[0]))
                    {
                        global::Google.Apis.PeopleService.v1.Data.ImClient imAddressField = new global::Google.Apis.PeopleService.v1.Data.ImClient();
                        // Only the username is trimmed; the protocol part is used as it stands.
                        string address = namePair[0].Trim();

                        // The username can be rewritten to a target domain, and is skipped when
                        // that leaves it empty.
                        DomainReplacer.ReplaceDomainAddreses(ref address, DomainReplacementType.Sender, this.configuration, null);

                        if (!string.IsNullOrEmpty(address))
                        {
                            imAddressField.Username = address;
                            // An empty protocol part is sent as "Custom".
                            imAddressField.Protocol = string.IsNullOrEmpty(namePair[1]) ? "Custom" : namePair[1];
                            Entry.ImClients.Add(imAddressField);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds ImAddresses as username:protocol strings for the export overload to split
        /// again.
        /// </summary>
        public void AddIMAddresses(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.ImClients != null)
            {
                // The list is replaced only when the entry has IM clients; otherwise the contact
                // keeps what it had.
                Contact.ImAddresses = new List<string>();
                // Entries with an empty username are skipped, so a list holding only such entries
                // leaves ImAddresses empty.
                foreach (global::Google.Apis.PeopleService.v1.Data.ImClient imAddressField in entry.ImClients)
                {
                    if (!string.IsNullOrEmpty(imAddressField.Username))
                    {
                        string typeString = string.Empty;
                        if (!string.IsNullOrEmpty(imAddressField.FormattedProtocol))
                        {
                            typeString = imAddressField.FormattedProtocol;
                        }
                        else if (!string.IsNullOrEmpty(imAddressField.Protocol))
                        {
                            typeString = imAddressField.Protocol;
                        }

                        // Example: username "ann", Protocol "xmpp" and FormattedProtocol "XMPP"
                        // give "ann:xmpp". With only FormattedProtocol set, the check passes but
                        // Protocol is null, so the result is "ann:", which export then sends with
                        // the Custom protocol.
                        string imAddress = imAddressField.Username;
                        if (!string.IsNullOrEmpty(typeString))
                        {
                            // The raw Protocol is appended even when typeString came from
                            // FormattedProtocol.
                            imAddress += $":{imAddressField.Protocol}";
                        }
                        else
                        {
                            // With neither protocol field set, the literal Custom is stored,
                            // matching the value export uses for an empty protocol.
                            imAddress += ":Custom";
                        }

                        Contact.ImAddresses.Add(imAddress);
                    }
                }
            }
        }

        /// <summary>
        /// PhoneNumbers is replaced on every call, so a contact with no numbers sends an empty list
        /// and drops the entry's existing numbers.
        /// </summary>
        public void AddPhoneNumbers(InternalContact contact)
        {
            this.Entry.PhoneNumbers = new List<global::Google.Apis.PeopleService.v1.Data.PhoneNumber>();

            // Custom numbers take precedence: when they are present, the fixed phone fields below
            // are not exported at all.
            if (contact.HasCustomNumbers)
            {
                foreach (InternalContact.CustomPhone customPhone in contact.CustomNumbers)
                {
                    // Blank or whitespace-only numbers are skipped; the number text is sent
                    // unchanged.
                    if (!string.IsNullOrWhiteSpace(customPhone.Number))
                    {
                        var phoneNumber = new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = customPhone.Number };
                        // An unlabelled custom number is sent with the custom type.
                        phoneNumber.Type = string.IsNullOrEmpty(customPhone.Label) ? PersonContactTypes.custom.ToString() : customPhone.Label;
                        this.Entry.PhoneNumbers.Add(phoneNumber);
                    }
                }
            }
            else
            {
                // Each non-blank fixed field becomes one number, in the order listed here, with a
                // type from PersonContactTypes. The second office and home numbers reuse the work
                // and home types, so by type they cannot be told apart from the first ones.
                if (!string.IsNullOrWhiteSpace(contact.OfficePhoneNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.OfficePhoneNumber, Type =
                        PersonContactTypes.work.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.OfficePhoneNumber2))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.OfficePhoneNumber2, Type =
                        PersonContactTypes.work.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.HomePhoneNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.HomePhoneNumber, Type =
                        PersonContactTypes.home.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.HomePhoneNumber2))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.HomePhoneNumber2, Type =
                        PersonContactTypes.home.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.MobilePhoneNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.MobilePhoneNumber, Type =
                        PersonContactTypes.mobile.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.CompanyPhoneNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.CompanyPhoneNumber, Type =
                        PersonContactTypes.companyMain.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.FaxNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.FaxNumber, Type =
                        PersonContactTypes.workFax.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.HomeFaxNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.HomeFaxNumber, Type =
                        PersonContactTypes.homeFax.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.PagerNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.PagerNumber, Type =
                        PersonContactTypes.pager.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.VoipNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.VoipNumber, Type =
                        PersonContactTypes.voipNumber.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.OtherPhoneNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.OtherPhoneNumber, Type =
                        PersonContactTypes.other.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.CarPhoneNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.CarPhoneNumber, Type =
                        PersonContactTypes.car.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.CallbackPhoneNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.CallbackPhoneNumber, Type =
                        PersonContactTypes.callback.ToString()
                    });
                }

                if (!string.IsNullOrWhiteSpace(contact.AssistantPhoneNumber))
                {
                    this.Entry.PhoneNumbers.Add(new global::Google.Apis.PeopleService.v1.Data.PhoneNumber() { Value = contact.AssistantPhoneNumber, Type =
                        PersonContactTypes.assistant.ToString()
                    });
                }               
            }
        }

        /// <summary>
        /// Every number with a value is kept in CustomNumbers, and those whose type parses to a
        /// handled member also fill the matching fixed field.
        /// </summary>
        public void AddPhoneNumbers(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.PhoneNumbers != null)
            {
                // Every number is kept in CustomNumbers with its type as the label. That sets
                // HasCustomNumbers, which is presumably what makes a later export use this list.
                Contact.CustomNumbers = new List<InternalContact.CustomPhone>();

                foreach (global::Google.Apis.PeopleService.v1.Data.PhoneNumber phoneNumber in entry.PhoneNumbers)
                {
                    // Numbers with an empty value are skipped entirely; they are neither stored as
                    // custom nor mapped to a fixed field.
                    if (!string.IsNullOrEmpty(phoneNumber.Value))
                    {
                        // Label keeps the raw Type, which may be null; export then sends such a
                        // number with the custom type.
                        Contact.CustomNumbers.Add(new InternalContact.CustomPhone()
                        {
                            Number = phoneNumber.Value,
                            Label = phoneNumber.Type
                        });

                        if (!string.IsNullOrEmpty(phoneNumber.Type))
                        {
                            // A type that does not parse leaves the default enum value in actual,
                            // which then goes through the same switch. When several numbers share
                            // a type, the last one wins in the fixed field.
                            Enum.TryParse(phoneNumber.Type, out PersonContactTypes actual);
                            // Enum.TryParse without ignoreCase is case-sensitive, so a type of
                            // "Mobile" does not match the mobile member. companyMain has no case
                            // here, and OfficePhoneNumber2 and HomePhoneNumber2 are not set; for
                            // example, work numbers A then B leave OfficePhoneNumber as B.
                            switch (actual)
                            {
                                case PersonContactTypes.workFax:
                                    {
                                        Contact.FaxNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.homeFax:
                                    {
                                        Contact.HomeFaxNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.home:
                                    {
                                        Contact.HomePhoneNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.mobile:
                                    {
                                        Contact.MobilePhoneNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.work:
                                    {
                                        Contact.OfficePhoneNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.pager:
                                    {
                                        Contact.PagerNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.other:
                                    {
                                        Contact.OtherPhoneNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.callback:
                                    {
                                        Contact.CallbackPhoneNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.car:
                                    {
                                        Contact.CarPhoneNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.assistant:
                                    {
                                        Contact.AssistantPhoneNumber = phoneNumber.Value;
                                        break;
                                    }

                                case PersonContactTypes.voipNumber:
                                    {
                                        Contact.VoipNumber = phoneNumber.Value;
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds Addresses and Locations on Entry. Both lists are replaced on every call, so an
        /// existing entry's addresses and locations are dropped even when the contact has none.
        /// </summary>
        public void AddAddresses(InternalContact contact)
        {
            this.Entry.Addresses = new List<global::Google.Apis.PeopleService.v1.Data.Address>();
            this.Entry.Locations = new List<global::Google.Apis.PeopleService.v1.Data.Location>();

            // Custom addresses take precedence: when they are present, the home, work and other
            // fields are not exported.
            if (contact.HasCustomAddresses)
            {
                // Each custom address is sent whichever parts are filled, even when all of them
                // are empty.
                foreach (InternalContact.CustomAddress address in contact.CustomAddresses)
                {
                    // The country name is used as the country code when no code is given.
                    string countryCode = string.IsNullOrEmpty(address.CountryCode) ? address.Country : address.CountryCode;
                    // Every part is copied as it stands, including nulls, and the import overload
                    // copies the same ten parts back, so a custom address round-trips part for
                    // part.
                    global::Google.Apis.PeopleService.v1.Data.Address addr = new global::Google.Apis.PeopleService.v1.Data.Address()
                    {
                        City = address.City,
                        Country = address.Country,
                        CountryCode = countryCode,
                        FormattedValue = address.FormattedAddress,
                        PoBox = address.Pobox,
                        PostalCode = address.PostCode,
                        StreetAddress = address.Street,
                        ExtendedAddress = address.ExtendedAddress,
                        Region = address.Region
                    };

                    // An empty label becomes the custom type; import stores the type back as the
                    // label, so the address then carries "custom" as its label.
                    if (!string.IsNullOrEmpty(address.Label))
                    {
                        addr.Type = address.Label;
                    }
                    else
                    {
                        addr.Type = PersonContactTypes.custom.ToString();
                    }

                    Entry.Addresses.Add(addr);
                }
            }
            else
            {
                global::Google.Apis.PeopleService.v1.Data.Address residentialAddress = null;
                global::Google.Apis.PeopleService.v1.Data.Address workAddress = null;
                global::Google.Apis.PeopleService.v1.Data.Address otherAddress = null;

                // A home, work or other address is exported only when its formatted text is set.
                // Street, city and similar parts alone are not enough.
                if (!string.IsNullOrEmpty(contact.HomeAddress))
                {
                    residentialAddress = new global::Google.Apis.PeopleService.v1.Data.Address() { FormattedValue = contact.HomeAddress, Type =
                        PersonContactTypes.home.ToString()
                    };

                    // Street, country, post code, city and state are added only when non-empty;
                    // PoBox, ExtendedAddress and CountryCode are not sent for fixed addresses.
                    if (!string.IsNullOrEmpty(contact.HomeAddressStreet))
                    {
                        residentialAddress.StreetAddress = contact.HomeAddressStreet;
                    }

                    if (!string.IsNullOrEmpty(contact.HomeAddressCountry))
                    {
                        residentialAddress.Country = contact.HomeAddressCountry;
                    }

                    if (!string.IsNullOrEmpty(contact.HomeAddressPostCode))
                    {
                        residentialAddress.PostalCode = contact.HomeAddressPostCode;
                    }

                    if (!string.IsNullOrEmpty(contact.HomeAddressCity))
                    {
                        residentialAddress.City = contact.HomeAddressCity;
                    }

                    if (!string.IsNullOrEmpty(contact.HomeAddressState))
                    {
                        residentialAddress.Region = contact.HomeAddressState;
                    }

                    // Addresses are appended in the order home, work, other, each at most once.
                    this.Entry.Addresses.Add(residentialAddress);
                }

                if (!string.IsNullOrEmpty(contact.WorkAddress))
                {
                    workAddress = new global::Google.Apis.PeopleService.v1.Data.Address() { FormattedValue = contact.WorkAddress, Type =
                        PersonContactTypes.work.ToString()
                    };

                    if (!string.IsNullOrEmpty(contact.WorkAddressStreet))
                    {
                        workAddress.StreetAddress = contact.WorkAddressStreet;
                    }

                    if (!string.IsNullOrEmpty(contact.WorkAddressCountry))
                    {
                        workAddress.Country = contact.WorkAddressCountry;
                    }

                    if (!string.IsNullOrEmpty(contact.WorkAddressPostCode))
                    {
                        workAddress.PostalCode = contact.WorkAddressPostCode;
                    }

                    if (!string.IsNullOrEmpty(contact.WorkAddressCity))
                    {
                        workAddress.City = contact.WorkAddressCity;
                    }

                    if (!string.IsNullOrEmpty(contact.WorkAddressState))
                    {
                        workAddress.Region = contact.WorkAddressState;
                    }

                    this.Entry.Addresses.Add(workAddress);
                }

                if (!string.IsNullOrEmpty(contact.OtherAddress))
                {
                    otherAddress = new global::Google.Apis.PeopleService.v1.Data.Address() { FormattedValue = contact.OtherAddress, Type =
                        PersonContactTypes.other.ToString()
                    };

                    if (!string.IsNullOrEmpty(contact.OtherAddressStreet))
                    {
                        otherAddress.StreetAddress = contact.OtherAddressStreet;
                    }

                    if (!string.IsNullOrEmpty(contact.OtherAddressCountry))
                    {
                        otherAddress.Country = contact.OtherAddressCountry;
                    }

                    if (!string.IsNullOrEmpty(contact.OtherAddressPostCode))
                    {
                        otherAddress.PostalCode = contact.OtherAddressPostCode;
                    }

                    if (!string.IsNullOrEmpty(contact.OtherAddressCity))
                    {
                        otherAddress.City = contact.OtherAddressCity;
                    }

                    if (!string.IsNullOrEmpty(contact.OtherAddressState))
                    {
                        otherAddress.Region = contact.OtherAddressState;
                    }

                    this.Entry.Addresses.Add(otherAddress);
                }
            }

            // Locations are split on the separator, which reverses the join done on import.
            if (!string.IsNullOrEmpty(contact.Location))
            {
                // Example: "Office_3d2a7_Lab" gives two locations, "Office" and "Lab"; a value
                // without the separator is sent as a single location.
                if (contact.Location.Contains(UNIQUE_STRING_SEPARATOR))
                {
                    foreach (var s in System.Text.RegularExpressions.Regex.Split(contact.Location, UNIQUE_STRING_SEPARATOR))
                    {
                        Entry.Locations.Add(new global::Google.Apis.PeopleService.v1.Data.Location()
                        {
                            Value = s
                        });
                    }
                }
                else
                {
                    Entry.Locations.Add(new global::Google.Apis.PeopleService.v1.Data.Location()
                    {
                        Value = contact.Location
                    });
                }
            }
        }

        /// <summary>
        /// Reads addresses and locations back. Every address is appended to CustomAddresses, and
        /// one whose type is home, work or other also fills that set of fixed fields.
        /// </summary>
        public void AddAddresses(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.Addresses != null)
            {
                foreach (var addr in entry.Addresses)
                {
                    // Addresses are appended to the existing CustomAddresses, which is not cleared
                    // first, and every address is kept. For each type, only the last address fills
                    // the fixed fields.
                    Contact.CustomAddresses.Add(new InternalContact.CustomAddress()
                    {
                        Label = addr.Type,
                        City = addr.City,
                        Country = addr.Country,
                        CountryCode = addr.CountryCode,
                        FormattedAddress = addr.FormattedValue,
                        Pobox = addr.PoBox,
                        PostCode = addr.PostalCode,
                        Region = addr.Region,
                        Street = addr.StreetAddress,
                        ExtendedAddress = addr.ExtendedAddress
                    });

                    // A null or unknown type leaves the default enum value in actual.
                    Enum.TryParse(addr.Type, out PersonContactTypes actual);
                    // Example: two home addresses, the first with city X and the second with
                    // street S but no city, leave HomeAddressStreet as S and HomeAddressCity as X,
                    // because each part is overwritten only when the later address has it.
                    switch (actual)
                    {
                        case PersonContactTypes.home:
                            {
                                if (!string.IsNullOrEmpty(addr.FormattedValue))
                                {
                                    Contact.HomeAddress = addr.FormattedValue;
                                }

                                if (!string.IsNullOrEmpty(addr.StreetAddress))
                                {
                                    Contact.HomeAddressStreet = addr.StreetAddress;
                                }

                                if (!string.IsNullOrEmpty(addr.Country))
                                {
                                    Contact.HomeAddressCountry = addr.Country;
                                }

                                if (!string.IsNullOrEmpty(addr.PostalCode))
                                {
                                    Contact.HomeAddressPostCode = addr.PostalCode;
                                }

                                if (!string.IsNullOrEmpty(addr.Region))
                                {
                                    Contact.HomeAddressState = addr.Region;
                                }

                                if (!string.IsNullOrEmpty(addr.City))
                                {
                                    Contact.HomeAddressCity = addr.City;
                                }

                                break;
                            }

                        case PersonContactTypes.work:
                            {
                                if (!string.IsNullOrEmpty(addr.FormattedValue))
                                {
                                    Contact.WorkAddress = addr.FormattedValue;
                                }

                                if (!string.IsNullOrEmpty(addr.StreetAddress))
                                {
                                    Contact.WorkAddressStreet = addr.StreetAddress;
                                }

                                if (!string.IsNullOrEmpty(addr.Country))
                                {
                                    Contact.WorkAddressCountry = addr.Country;
                                }

                                if (!string.IsNullOrEmpty(addr.PostalCode))
                                {
                                    Contact.WorkAddressPostCode = addr.PostalCode;
                                }

                                if (!string.IsNullOrEmpty(addr.Region))
                                {
                                    Contact.WorkAddressState = addr.Region;
                                }

                                if (!string.IsNullOrEmpty(addr.City))
                                {
                                    Contact.WorkAddressCity = addr.City;
                                }

                                break;
                            }

                        case PersonContactTypes.other:
                            {
                                if (!string.IsNullOrEmpty(addr.FormattedValue))
                                {
                                    Contact.OtherAddress = addr.FormattedValue;
                                }

                                if (!string.IsNullOrEmpty(addr.StreetAddress))
                                {
                                    Contact.OtherAddressStreet = addr.StreetAddress;
                                }

                                if (!string.IsNullOrEmpty(addr.Country))
                                {
                                    Contact.OtherAddressCountry = addr.Country;
                                }

                                if (!string.IsNullOrEmpty(addr.PostalCode))
                                {
                                    Contact.OtherAddressPostCode = addr.PostalCode;
                                }

                                if (!string.IsNullOrEmpty(addr.Region))
                                {
                                    Contact.OtherAddressState = addr.Region;
                                }

                                if (!string.IsNullOrEmpty(addr.City))
                                {
                                    Contact.OtherAddressCity = addr.City;
                                }

                                break;
                            }
                    }
                }
            }

            if (entry.Locations != null && entry.Locations.Any())
            {
                // Non-empty locations are joined with the separator; the export path splits them
                // again.
                string location = string.Join(UNIQUE_STRING_SEPARATOR, entry.Locations.Where(
                    (global::Google.Apis.PeopleService.v1.Data.Location @in) =>
                    {
                        return !string.IsNullOrEmpty(@in.Value);
                    }).Select(@in => @in.Value));

                // When every location is empty the joined string is empty and Location keeps its
                // earlier value.
                if (!string.IsNullOrEmpty(location))
                {
                    Contact.Location = location;
                }
            }
        }

        /// <summary>
        /// Copies relations into CustomRelations and, for three exact type names, into the fixed
        /// fields as well.
        /// </summary>
        public void AddRelations(global::Google.Apis.PeopleService.v1.Data.Person person)
        {
            if (person.Relations != null && person.Relations.Any())
            {
                // On the import path the list already exists and holds the placeholder from
                // createGoogleContact, so imported relations are appended after that placeholder.
                if (Contact.CustomRelations == null)
                {
                    Contact.CustomRelations = new List<InternalContact.CustomValue>();
                }

                foreach (global::Google.Apis.PeopleService.v1.Data.Relation relation in person.Relations)
                {
                    // Relations with an empty person are skipped; they are neither mapped to a
                    // fixed field nor kept as custom.
                    if (!string.IsNullOrEmpty(relation.Person))
                    {
                        // Only these exact, case-sensitive types also fill the fixed fields. Every
                        // relation is still kept as a custom relation.
                        switch (relation.Type)
                        {
                            case "Manager":
                                {
                                    Contact.Manager = relation.Person;
                                    break;
                                }

                            case "Assistant":
                                {
                                    Contact.Assistant = relation.Person;
                                    break;
                                }

                            case "Spouse":
                                {
                                    Contact.Spouse = relation.Person;
                                    break;
                                }
                        }

                        // Key keeps the raw type, which may be null; the export overload sends it
                        // back as the Type unchanged.
                        Contact.CustomRelations.Add(new InternalContact.CustomValue()
                        {
                            Key = relation.Type,
                            Value = relation.Person
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sends every custom relation, then the Manager, Assistant and Spouse fields unless a
        /// custom relation already covers them.
        /// </summary>
        public void AddRelations(InternalContact contact)
        {
            this.Entry.Relations = new List<global::Google.Apis.PeopleService.v1.Data.Relation>();

            if (contact.CustomRelations == null)
            {
                // A null list is replaced on the passed contact itself, so the caller's object
                // gains an empty list.
                contact.CustomRelations = new List<InternalContact.CustomValue>();
            }

            // Custom relations go out as they are, including any with an empty key or value, such
            // as the placeholder added on import.
            foreach (InternalContact.CustomValue customValue in contact.CustomRelations)
            {
                this.Entry.Relations.Add(new global::Google.Apis.PeopleService.v1.Data.Relation()
                {
                    Type = customValue.Key,
                    Person = customValue.Value
                });
            }

            // Example: with a custom relation ("manager", "ann") and Manager "Ann", no extra
            // Manager relation is added; with ("Manager", "Bob") and Manager "Ann", both are sent.
            if (!string.IsNullOrEmpty(contact.Manager))
            {
                // Manager, Assistant and Spouse are added only when no custom relation already has
                // the same key and value, ignoring case. This stops a round trip from producing
                // duplicates.
                if (!contact.CustomRelations.Any(value => string.Equals(value.Key, "Manager",
                                                                        StringComparison.InvariantCultureIgnoreCase) &&
                                                                        string.Equals(value.Value, contact.Manager, StringComparison.InvariantCultureIgnoreCase)))
                {
                    this.Entry.Relations.Add(new global::Google.Apis.PeopleService.v1.Data.Relation()
                    {
                        Type = "Manager",
                        Person = contact.Manager
                    });
                }
            }

            if (!string.IsNullOrEmpty(contact.Assistant))
            {
                if (!contact.CustomRelations.Any(value => string.Equals(value.Key, "Assistant",
                                                                        StringComparison.InvariantCultureIgnoreCase) &&
                                                                        string.Equals(value.Value, contact.Assistant, StringComparison.InvariantCultureIgnoreCase)))
                {
                    this.Entry.Relations.Add(new global::Google.Apis.PeopleService.v1.Data.Relation()
                    {
                        Type = "Assistant",
                        Person = contact.Assistant
                    });
                }
            }

            if (!string.IsNullOrEmpty(contact.Spouse))
            {
                if (!contact.CustomRelations.Any(value => string.Equals(value.Key, "Spouse",
                                                                        StringComparison.InvariantCultureIgnoreCase) &&
                                                                        string.Equals(value.Value, contact.Spouse, StringComparison.InvariantCultureIgnoreCase)))
                {
                    this.Entry.Relations.Add(new global::Google.Apis.PeopleService.v1.Data.Relation()
                    {
                        Type = "Spouse",
                        Person = contact.Spouse
                    });
                }
            }
        }

        /// <summary>
        /// Copies URLs into CustomUrls and, for two exact type names, into the fixed website
        /// fields; URLs with an empty value are skipped.
        /// </summary>
        public void AddUrls(global::Google.Apis.PeopleService.v1.Data.Person person)
        { 
            if (person.Urls != null && person.Urls.Any())
            {
                if (Contact.CustomUrls == null)
                {
                    Contact.CustomUrls = new List<InternalContact.CustomValue>();
                }

                foreach (global::Google.Apis.PeopleService.v1.Data.Url url in person.Urls)
                {
                    if (!string.IsNullOrEmpty(url.Value))
                    {
                        // Type matching is exact and case-sensitive; any other type is kept only
                        // as a custom URL.
                        switch (url.Type)
                        {
                            case "Personal Web Site":
                                {
                                    Contact.PersonalWebSite = url.Value;
                                    break;
                                }

                            case "Work Web Site":
                                {
                                    Contact.WorkWebSite = url.Value;
                                    break;
                                }
                        }

                        Contact.CustomUrls.Add(new InternalContact.CustomValue()
                        {
                            Key = url.Type,
                            Value = url.Value
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sends every custom URL as it stands, then the personal and work site fields unless their
        /// value is already present.
        /// </summary>
        public void AddUrls(InternalContact contact)
        {
            this.Entry.Urls = new List<global::Google.Apis.PeopleService.v1.Data.Url>();

            if (contact.CustomUrls == null)
            {
                // As in AddRelations, a null list is replaced on the passed contact itself.
                contact.CustomUrls = new List<InternalContact.CustomValue>();
            }

            foreach (InternalContact.CustomValue customValue in contact.CustomUrls)
            {
                this.Entry.Urls.Add(new global::Google.Apis.PeopleService.v1.Data.Url()
                {
                    Type = customValue.Key,
                    Value = customValue.Value
                });
            }

            if (!string.IsNullOrEmpty(contact.PersonalWebSite))
            {
                // Unlike relations, only the URL value is compared, with exact case. A matching
                // value under any key suppresses the extra entry.
                if (!contact.CustomUrls.Any(value => string.Equals(value.Value, contact.PersonalWebSite)))
                {
                    this.Entry.Urls.Add(new global::Google.Apis.PeopleService.v1.Data.Url()
                    {
                        Type = "Personal Web Site",
                        Value = contact.PersonalWebSite
                    });
                }
            }

            // Example: if CustomUrls holds ("Blog", V) and WorkWebSite is V, no Work Web Site
            // entry is added, so the value goes out under the Blog type only.
            if (!string.IsNullOrEmpty(contact.WorkWebSite))
            {
                if (!contact.CustomUrls.Any(value => string.Equals(value.Value, contact.WorkWebSite)))
                {
                    this.Entry.Urls.Add(new global::Google.Apis.PeopleService.v1.Data.Url()
                    {
                        Type = "Work Web Site",
                        Value = contact.WorkWebSite
                    });
                }
            }
        }

        /// <summary>
        /// Only the first biography is read; a null or empty first one leaves Comments unchanged
        /// even when later biographies have text.
        /// </summary>
        public void AddBiographies(global::Google.Apis.PeopleService.v1.Data.Person person)
        {
            if (person.Biographies != null && person.Biographies.Any())
            {
                var biography = person.Biographies.FirstOrDefault();
                if (biography != null && !string.IsNullOrEmpty(biography.Value))
                {
                    Contact.Comments = biography.Value;
                }
            }
        }

        public void AddBiographies(InternalContact contact)
        {
            // Biographies is replaced on every call, so an empty comment sends an empty list.
            this.Entry.Biographies = new List<global::Google.Apis.PeopleService.v1.Data.Biography>();

            // The import overload does not undo this replacement, so after a round trip the text
            // keeps "#" where it had "&#".
            if (!string.IsNullOrEmpty(contact.Comments))
            {
                // "&#" is reduced to "#", presumably so the text does not begin a character
                // reference. For example, "&#35;" becomes "#35;".
                string comment = contact.Comments.Replace("&#", "#");

                this.Entry.Biographies.Add(new global::Google.Apis.PeopleService.v1.Data.Biography()
                {
                    Value = comment
                });
            }
        }

        /// <summary>
        /// Replaces Birthdays with a one-item list built from TextBirthDay.
        /// </summary>
        public void AddBirthday(InternalContact contact)
        {
            if (!string.IsNullOrEmpty(contact.TextBirthDay))
            {
                var birthday = new global::Google.Apis.PeopleService.v1.Data.Birthday();
                // A birthday that cannot be parsed into a date is kept as free text. On import,
                // Text is preferred over Date.
                var date = PersonDateConverter.FromString(contact.TextBirthDay);
                if (date != null)
                {
                    birthday.Date = date;
                }
                else
                {
                    birthday.Text = contact.TextBirthDay;
                }

                this.Entry.Birthdays = new List<global::Google.Apis.PeopleService.v1.Data.Birthday> { birthday };
            }
        }

        /// <summary>
        /// Only the first birthday is read. Its free text is preferred, which matches the export
        /// overload writing text only when no date could be parsed.
        /// </summary>
        public void AddBirthday(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.Birthdays != null && entry.Birthdays.Any())
            {
                var birthday = entry.Birthdays.FirstOrDefault();
                if (birthday != null)
                {
                    // When Text is empty, the date is formatted as sortable ISO, as in
                    // "2000-01-31T00:00:00".
                    this.Contact.TextBirthDay = !string.IsNullOrEmpty(birthday.Text) ? birthday.Text : PersonDateConverter.FromDate(birthday.Date).ToString("s");
                }
            }
        }

        /// <summary>
        /// Organizations is replaced on every call. When Organisation is empty, the entry gets an
        /// empty list, and Title and Department are not sent on their own.
        /// </summary>
        public void AddOrganisation(InternalContact contact)
        {
            this.Entry.Organizations = new List<global::Google.Apis.PeopleService.v1.Data.Organization>();

            if (!string.IsNullOrEmpty(contact.Organisation))
            {
                // Title and Department are copied as they stand and may be null.
                var organisation = new global::Google.Apis.PeopleService.v1.Data.Organization()
                {
                    Name = contact.Organisation,
                    Title = contact.Title,
                    Department = contact.Department,
                    Type = PersonContactTypes.work.ToString()
                };

                Entry.Organizations.Add(organisation);
            }

            if (!string.IsNullOrEmpty(contact.Profession))
            {
                // Occupations is set only when a profession exists, so an existing entry keeps its
                // occupations otherwise.
                this.Entry.Occupations = new List<global::Google.Apis.PeopleService.v1.Data.Occupation>()
                {
                    new global::Google.Apis.PeopleService.v1.Data.Occupation()
                    {
                        Value = contact.Profession
                    }
                };
            }
        }

        /// <summary>
        /// Because the method returns early when the person has no organisations, its occupations
        /// are not read either in that case.
        /// </summary>
        public void AddOrganisation(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.Organizations == null || !entry.Organizations.Any())
            {
                return;
            }

            // Only the first organisation and the first occupation are read.
            var organisation = entry.Organizations.First();
            if (!string.IsNullOrEmpty(organisation.Name))
            {
                Contact.Organisation = organisation.Name;
            }

            if (!string.IsNullOrEmpty(organisation.Title))
            {
                Contact.Title = organisation.Title;
            }

            if (!string.IsNullOrEmpty(organisation.Department))
            {
                Contact.Department = organisation.Department;
            }

            if (entry.Occupations != null && entry.Occupations.Any())
            {
                var customOccupation = entry.Occupations.FirstOrDefault();
                if (customOccupation != null && !string.IsNullOrEmpty(customOccupation.Value))
                {
                    Contact.Profession = customOccupation.Value;
                }
            }
        }

        /// <summary>
        /// Pairs with an empty key or an empty value are skipped before either branch, and the key
        /// must equal "Assistant Email" exactly, case included, to fill AssistantEmail.
        /// </summary>
        private void TransformUserDefined(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.UserDefined != null)
            {
                foreach (var userDefined in entry.UserDefined)
                {
                    if (!string.IsNullOrEmpty(userDefined.Key) && !string.IsNullOrEmpty(userDefined.Value) )
                    {
                        // The "Assistant Email" key fills the fixed field; every other non-empty
                        // pair is added to CustomValues.
                        if (userDefined.Key == "Assistant Email")
                        {
                            Contact.AssistantEmail = userDefined.Value;
                        }
                        else
                        {
                            // Values are appended to the existing CustomValues rather than
                            // replacing it.
                            Contact.CustomValues.Add(new InternalContact.CustomValue()
                            {
                                Key = userDefined.Key,
                                Value = userDefined.Value
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds UserDefined, replaced on every call, with Assistant Email first and then the
        /// custom values in their stored order.
        /// </summary>
        private void TransformUserDefined(InternalContact contact)
        {
            this.Entry.UserDefined = new List<global::Google.Apis.PeopleService.v1.Data.UserDefined>();

            if (!string.IsNullOrEmpty(contact.AssistantEmail))
            {
                this.Entry.UserDefined.Add(new global::Google.Apis.PeopleService.v1.Data.UserDefined()
                {
                    Key = "Assistant Email",
                    Value = contact.AssistantEmail
                });
            }

            // HasCustomValues gates the loop; when it is false, only Assistant Email can be sent.
            if (contact.HasCustomValues)
            {
                foreach (InternalContact.CustomValue customValue in contact.CustomValues)
                {
                    // Custom values with an empty key are dropped; an empty value is still sent.
                    if (!string.IsNullOrEmpty(customValue.Key))
                    {
                        this.Entry.UserDefined.Add(new global::Google.Apis.PeopleService.v1.Data.UserDefined()
                        {
                            Key = customValue.Key,
                            Value = customValue.Value
                        });
                    }
                }
            }
        }

        public void AddEvents(global::Google.Apis.PeopleService.v1.Data.Person person)
        {
            // Each event becomes a key and a date string in the sortable "s" format, which the
            // export overload passes to FromString to rebuild the date.
            if (person.Events != null && person.Events.Any())
            {
                if (Contact.CustomEvents == null)
                {
                    Contact.CustomEvents = new List<InternalContact.CustomValue>();
                }

                foreach (global::Google.Apis.PeopleService.v1.Data.Event eventItem in person.Events)
                {
                    // FormattedType is used as the key, but the export path sends that key back as
                    // Type, so a localised label can change the type on a round trip.
                    Contact.CustomEvents.Add(new InternalContact.CustomValue()
                    {
                        Key = eventItem.FormattedType,
                        Value = PersonDateConverter.FromDate(eventItem.Date).ToString("s")
                    });
                }
            }
        }

        /// <summary>
        /// Rebuilds Events, replaced on every call, from the custom events followed by the
        /// anniversary.
        /// </summary>
        public void AddEvents(InternalContact contact)
        {
            this.Entry.Events = new List<global::Google.Apis.PeopleService.v1.Data.Event>();

            if (contact.CustomEvents == null)
            {
                // A null list is replaced on the passed contact itself, so the caller's object
                // gains an empty list.
                contact.CustomEvents = new List<InternalContact.CustomValue>();
            }

            // Custom events keep their stored order, and an event with a null key is still sent,
            // with a null Type.
            foreach (InternalContact.CustomValue customValue in contact.CustomEvents)
            {
                // Events whose value does not parse as a date are dropped.
                var date = PersonDateConverter.FromString(customValue.Value);
                if (date != null)
                {
                    this.Entry.Events.Add(new global::Google.Apis.PeopleService.v1.Data.Event()
                    {
                        Type = customValue.Key,
                        Date = date
                    });
                }
            }

            // The epoch marks "no anniversary". Otherwise the anniversary is added unless a custom
            // event already uses the exact key "Anniversary".
            if (contact.Anniversary != DateTimeUtility.EpochTime)
            {
                // The key check is exact and case-sensitive, so a custom event keyed "anniversary"
                // does not stop an Anniversary event from being added as well.
                if (!contact.CustomEvents.Any(value => string.Equals(value.Key, "Anniversary")))
                {
                    // An anniversary that FromDateTime cannot convert is dropped without an error.
                    var date = PersonDateConverter.FromDateTime(contact.Anniversary);
                    if (date != null)
                    {
                        this.Entry.Events.Add(new global::Google.Apis.PeopleService.v1.Data.Event()
                        {
                            Type = "Anniversary",
                            Date = date
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sends at most one FileAs, and only when the contact has one; otherwise FileAses stays as
        /// it was on the entry.
        /// </summary>
        public void AddFileAs(InternalContact contact)
        {
            if (!string.IsNullOrEmpty(contact.FileAs))
            {
                var fileAs = new global::Google.Apis.PeopleService.v1.Data.FileAs()
                {
                    Value = contact.FileAs
                };

                this.Entry.FileAses = new List<global::Google.Apis.PeopleService.v1.Data.FileAs> { fileAs };
            }
        }

        /// <summary>
        /// Only the first FileAs is read, and an empty value leaves Contact.FileAs unchanged.
        /// </summary>
        public void AddFileAs(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.FileAses != null && entry.FileAses.Any())
            {
                var fileAs = entry.FileAses.FirstOrDefault();
                if (fileAs != null && !string.IsNullOrEmpty(fileAs.Value))
                {
                    Contact.FileAs = fileAs.Value;
                }
            }
        }

        /// <summary>
        /// Import path that builds the contact and records it as a member of the deprovisioning
        /// group; the person's own group memberships are not read here.
        /// </summary>
        public static InternalContact CreateContact(Configuration configuration, global::Google.Apis.PeopleService.v1.Data.Person entry, string userId, string deprovisioningGroupId, string userExportEmail)
        {
            GoogleContact gContact = GoogleContact.createGoogleContact(configuration, entry, userId, userExportEmail);

            // Every imported person is recorded as a non-group member of the deprovisioning group.
            // Its member id is the MD5 of the resource name, which is a different key from the
            // contact id built by CreateInternalContactId.
            InternalGroupMember groupMembership = new InternalGroupMember(configuration, userId)
            {
                GroupId = deprovisioningGroupId,
                MemberId = StringUtil.MD5(entry.ResourceName, false),
                GroupName = string.Empty,
                IsGroup = false
            };

            // The membership is saved only when a member id could be computed.
            if (!string.IsNullOrEmpty(groupMembership.MemberId))
            {
                groupMembership.Save();
            }

            // Only the InternalContact is returned; the GoogleContact wrapper used to build it is
            // dropped.
            return gContact.Contact;
        }

        /// <summary>
        /// This overload links the contact to the exported groups it belongs to, instead of to a
        /// deprovisioning group.
        /// </summary>
        public static InternalContact CreateContact(Configuration configuration, global::Google.Apis.PeopleService.v1.Data.Person entry, string userId, List<GoogleGroupIdentifier> exportedGroups, string userExportEmail)
        {
            GoogleContact gContact = GoogleContact.createGoogleContact(configuration, entry, userId, userExportEmail);
            // Runs after createGoogleContact so the contact is fully built first; using the same
            // userExportEmail gives member ids equal to the contact Id.
            gContact.AddGroupMembership(entry, userId, exportedGroups, userExportEmail);
            return gContact.Contact;
        }

        /// <summary>
        /// Reuseable method to create internal contact and google contact based on entry
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="entry"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        private static GoogleContact createGoogleContact(Configuration configuration, global::Google.Apis.PeopleService.v1.Data.Person entry, string userId, string userExportEmail)
        {
            GoogleContact gContact = new GoogleContact(configuration);
            // Id can be null when the person has no contact source, and the contact is still built
            // and returned in that case. CustomRelations starts with one entry whose key and value
            // are both empty, and ResourceName and ETag are copied from the entry unchanged.
            InternalContact contact = new InternalContact(configuration, userId)
            {
                UserId = userId,
                Id = GoogleContact.CreateInternalContactId(entry, userExportEmail),
                AddressBook = "%%MAIN_CONTACTS_FOLDER%%",
                CustomRelations = new List<InternalContact.CustomValue>() { new InternalContact.CustomValue() { Key = string.Empty, Value = string.Empty } },
                ResourceName = entry.ResourceName,
                ETag = entry.ETag
            };

            // Contact must be set before the Add calls below, because each of them writes into it.
            gContact.Contact = contact;
            // Names come first, so AddEmailAddresses can fill DisplayName from the first e-mail
            // only when the name gave none.
            gContact.AddContact(entry);
            gContact.AddEmailAddresses(entry);
            // The calls from here on write separate Contact fields, so none of them depends on
            // another's result.
            gContact.AddIMAddresses(entry);
            gContact.AddPhoneNumbers(entry);
            gContact.AddAddresses(entry);
            gContact.AddOrganisation(entry);
            gContact.AddBiographies(entry);
            gContact.AddUrls(entry);
            gContact.AddRelations(entry);
            gContact.AddBirthday(entry);
            gContact.TransformUserDefined(entry);
            gContact.AddEvents(entry);
            gContact.AddFileAs(entry);

            return gContact;
        }

        /// <summary>
        /// Returns the change hash stored under CtsContactHash, or null when the entry has no
        /// client data or no entry with that exact, case-sensitive key.
        /// </summary>
        public static string GetContactHash(global::Google.Apis.PeopleService.v1.Data.Person entry)
        {
            if (entry.ClientData != null && entry.ClientData.Any())
            {
                // With duplicate keys the first match is returned; the comparison is ordinal and
                // case-sensitive.
                var clientData = entry.ClientData.FirstOrDefault(data => string.Equals(data.Key, GoogleContact.EXTENSION_ID_HASH));
                if (clientData != null)
                {
                    return clientData.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes only the first client data item whose key equals extensionName; later duplicates
        /// stay.
        /// </summary>
        public static void RemoveExtension(global::Google.Apis.PeopleService.v1.Data.Person entry, string extensionName)
        {
            if (entry.ClientData != null && entry.ClientData.Any())
            {
                // Key comparison is ordinal and case-sensitive.
                var clientData = entry.ClientData.FirstOrDefault(data => string.Equals(data.Key, extensionName));
                if (clientData != null)
                {
                    // The item is removed from the list the entry holds, so the caller's Person
                    // changes in place.
                    entry.ClientData.Remove(clientData);   
                }
            }
        }

        /// <summary>
        /// Builds the outgoing person from an internal contact. When existingEntry is given, every
        /// collection the Add methods assign is overwritten. Birthdays, FileAses and Occupations
        /// are assigned only when the contact has a value, so the existing ones stay otherwise.
        /// </summary>
        public static GoogleContact CreateContact(Configuration configuration, InternalContact contact, global::Google.Apis.PeopleService.v1.Data.Person existingEntry)
        {
            // The passed Person is assigned directly, not copied, so the caller's existingEntry is
            // the object that the Add calls below change.
            var googleContact = new GoogleContact(configuration);

            googleContact.Entry = existingEntry;
            // The export Add calls write separate Entry collections and none reads another's
            // output, so their order does not change the result.
            googleContact.AddContact(contact);
            googleContact.AddEmailAddresses(contact);
            googleContact.AddIMAddresses(contact);
            googleContact.AddPhoneNumbers(contact);
            googleContact.AddAddresses(contact);
            googleContact.AddOrganisation(contact);
            googleContact.AddBiographies(contact);
            googleContact.AddUrls(contact);
            googleContact.AddRelations(contact);
            googleContact.AddBirthday(contact);
            googleContact.TransformUserDefined(contact);
            googleContact.AddEvents(contact);
            googleContact.AddFileAs(contact);

            // Copied unchanged from the contact; nothing in this class reads it.
            googleContact.Operation = contact.Operation;

            // Both extension keys are removed before ClientData is replaced, and the new list then
            // holds exactly two entries, the contact id and the change hash. Any other client data
            // on the existing entry is dropped.
            RemoveExtension(googleContact.Entry, EXTENSION_ID);
            RemoveExtension(googleContact.Entry, EXTENSION_ID_HASH);
            googleContact.Entry.ClientData = new List<global::Google.Apis.PeopleService.v1.Data.ClientData>();
            // contact.Id is sent as it stands and may be null for a contact whose id could not be
            // built.
            var clientData = new global::Google.Apis.PeopleService.v1.Data.ClientData()
            {
                Key = EXTENSION_ID,
                Value = contact.Id
            };
            googleContact.Entry.ClientData.Add(clientData);

            // The hash written here is what GetContactHash returns when this Person is read back.
            var clientDataHash = new global::Google.Apis.PeopleService.v1.Data.ClientData()
            {
                Key = EXTENSION_ID_HASH,
                Value = contact.MD5Hash
            };
            googleContact.Entry.ClientData.Add(clientDataHash);

            // Guid mirrors the id written into the ContactId client data, so callers can match the
            // entry without reading ClientData.
            googleContact.Guid = contact.Id;

            return googleContact;
        }

        public static GoogleContact CreateContact(Configuration configuration, InternalContact contact)
        {
            // A new, empty Person is used, so nothing from a previous entry is carried over.
            return CreateContact(configuration, contact, new global::Google.Apis.PeopleService.v1.Data.Person());
        }

        /// <summary>
        /// Used both for the contact Id in createGoogleContact and for member ids in
        /// AddGroupMembership, so the two match only when both receive the same userExportEmail.
        /// </summary>
        public static string CreateInternalContactId(global::Google.Apis.PeopleService.v1.Data.Person entry, string userExportEmail)
        {
            if (entry == null)
            {
                return null;
            }

            // Only a source of type CONTACT or OTHER_CONTACT counts; when neither is present, or
            // its Id is empty, no id can be built and null is returned. Metadata and Sources are
            // read without a null check.
            var publicSource = entry.Metadata.Sources.FirstOrDefault(
                (global::Google.Apis.PeopleService.v1.Data.Source @in) =>
                {
                    // Example: sources [another type p1, CONTACT c1] pick c1; [OTHER_CONTACT o1,
                    // CONTACT c1] pick o1, because the first matching source wins; a source of
                    // another type alone gives null.
                    return @in.Type == CONTACT_TYPE || @in.Type == OTHER_CONTACT_TYPE;
                });
            if (publicSource == null || string.IsNullOrEmpty(publicSource.Id))
            {
                return null;
            }

            // The id is an MD5 of a feed-style string built from the export mailbox and the source
            // id, so the same source contact exported for the same mailbox always yields the same
            // internal id. A different userExportEmail gives a different id for the same person.
            return StringUtil.MD5(string.Format("http://www.google.com/m8/feeds/contacts/{0}/base/{1}", userExportEmail, publicSource.Id), false);
        }
        #endregion
    }
}
