/*
 * Exports every group in the Groupware system address book, with its members, as flat
 * GroupWiseDLMember rows. It logs in as the configured user through a trusted application and
 * walks the address-book entries. For each group entry it adds a Group row, then one Member row
 * per member carrying that group's email address. COM objects are released in finally blocks at
 * the member, entry and account levels.
 */
using System;
using System.Collections.Generic;
using G = Interop.GroupwareTypeLibrary;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.GroupWise
{
    public class GroupWiseSystemAddressBookExporter
    {
        /// <summary>
        /// Rows keep address-book order, and a group's Group row comes before all of its Member
        /// rows, so consumers can regroup either by position or by the Group field.
        /// </summary>
        public static List<GroupWiseDLMember> ExportDistributionLists(Configuration configuration)
        {
             var members = new List<GroupWiseDLMember>();

            G.Account8? acct = null;
            G.AddressBook? addressBook = null;
            G.AddressBookEntries2? addressBookEntries = null;

            try
            {
                var trustedConnection = new GroupWiseTrustedConnection(configuration.GroupWiseTrustedAppName, configuration.GroupWiseTrustedAppKey);
                string args = string.Format("/ipa-{0} /ipp-{1}", configuration.GroupWiseServerAddress, configuration.GroupWiseServerPort);
                // The login arguments carry the configured server address and port, and the
                // returned account is released in the outer finally.
                acct = trustedConnection.LoginTrusted(configuration.GroupwiseUserName, args);

                addressBook = acct.GetSystemAddressBook(true);
                addressBookEntries = addressBook.AddressBookEntries;
                // Entry and member collections are 1-based, so both loops run from 1 up to and
                // including Count.
                for (int j = 1; j <= addressBookEntries.Count; j++)
                {
                    G.AddressBookEntry? a = null;
                    G.GroupMembers? gm = null;
                    try
                    {
                        a = addressBookEntries.Item(j);
                        // Only group entries produce rows; user, resource and other entries are
                        // skipped.
                        if (a.ObjType == G.AddressTypeConstants.AT_GROUP)
                        {
                            // The group's address is kept so every member row can point back to
                            // its group.
                            string groupAddress = a.EmailAddress;
                            members.Add(new GroupWiseDLMember()
                            {
                                Type = DLMemberType.Group,
                                DisplayName = a.DisplayName,
                                Address = a.EmailAddress,
                                AddressType = a.EmailType,
                                ObjectType = a.ObjType.ToString()
                            });

                            gm = a.Members;
                            for (int k = 1; k <= gm.Count; k++)
                            {
                                G.GroupMember? m = null;
                                try
                                {
                                    m = gm.Item(k);

                                    GroupWiseItemExporter.PrintFields(m.Fields);

                                    // Member details come from named address-book fields read
                                    // through GetFieldValue. UserId takes the eDirectory
                                    // distinguished name field.
                                    members.Add(new GroupWiseDLMember()
                                    {
                                        Type = DLMemberType.Member,
                                        DisplayName = m.DisplayName,
                                        Address = m.EmailAddress,
                                        AddressType = m.EmailType,
                                        Group = groupAddress,
                                        FirstName = GroupWiseItemExporter.GetFieldValue("First Name", m.Fields),
                                        LastName = GroupWiseItemExporter.GetFieldValue("Last Name", m.Fields),
                                        Po = GroupWiseItemExporter.GetFieldValue("Post Office", m.Fields),
                                        Domain = GroupWiseItemExporter.GetFieldValue("Domain", m.Fields),
                                        UserId = GroupWiseItemExporter.GetFieldValue("eDirectory Distinguished Name", m.Fields),
                                        InternetDomain = GroupWiseItemExporter.GetFieldValue("Internet Domain", m.Fields),
                                        NetworkId = GroupWiseItemExporter.GetFieldValue("Network ID", m.Fields),
                                        GUID = GroupWiseItemExporter.GetFieldValue("GUID", m.Fields),
                                        ExternalGUID = GroupWiseItemExporter.GetFieldValue("External GUID", m.Fields),
                                        ObjectType = m.ObjType.ToString()
                                    });
                                }
                                finally
                                {
                                    ComObjectReleaseUtil.Release(ref m);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The member collection and the entry are released after each index, so
                        // only one entry's COM objects are held at a time. gm stays null for
                        // entries that are not groups.
                        ComObjectReleaseUtil.Release(ref gm);
                        ComObjectReleaseUtil.Release(ref a);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref acct);
                ComObjectReleaseUtil.Release(ref addressBook);
                ComObjectReleaseUtil.Release(ref addressBookEntries);
            }
            return members;
        }
    }
}
