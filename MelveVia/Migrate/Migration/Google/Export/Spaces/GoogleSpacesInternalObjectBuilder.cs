using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.MaaS.Models;
using Google.Apis.HangoutsChat.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Export.Spaces
{
    //this builder exports the messages in JSON format with all new information added to support forensics. 
    public class GoogleSpacesInternalObjectBuilder : IGoogleSpacesInternalObjectBuilder
    {
        // new instance per export
        private readonly Configuration _configuration;
        /// <summary>
        /// Every built object receives this user id along with the configuration, so one builder
        /// serves one user's export.
        /// </summary>
        private readonly string _userId;
        // cache all users in the export. Moved setup to main loop to reduce lookup times. 
        private readonly Dictionary<string, UserProfile> _cacheUsers;

        // Cache group email addresses to group names in case needed. 
        private readonly IDictionary<string, string> _cachedGroups;

        /// <summary>
        /// Create a builder for the given user and the cached users and groups
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userId"></param>
        /// <param name="cachedUsers"></param>
        /// <param name="cachedGroups"></param>
        public GoogleSpacesInternalObjectBuilder(Configuration configuration, string userId, Dictionary<string, UserProfile> cachedUsers, IDictionary<string,string> cachedGroups)
        {
            // Null or empty arguments fail here, before any field is set, so a half-built instance
            // is never created.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            ThrowIf.Argument.IsNull(cachedUsers, nameof(cachedUsers));
            ThrowIf.Argument.IsNull(cachedGroups, nameof(cachedGroups));

            _configuration = configuration;
            _userId = userId;

            // The caller's dictionary is held by reference, so entries the caller adds later are
            // seen by every later lookup.
            _cacheUsers = cachedUsers; //already a dictionary, just use it. 

            _cachedGroups = cachedGroups; // already a dictionary, just use it. 

        }

        /// <summary>
        /// Build the space for export
        /// </summary>
        /// <param name="space"></param>
        /// <param name="spaceId"></param>
        /// <returns></returns>
        public InternalSpace BuildInternalSpace(Space space, string spaceId)
        {
            // SpaceType is parsed with Enum.Parse and no fallback, so a null or unrecognised space
            // type throws instead of picking a default.
            ThrowIf.Argument.IsNull(space, nameof(space));
            ThrowIf.Argument.IsEmpty(spaceId, nameof(spaceId));


            // the new space. 
            InternalSpace internalSpace = new InternalSpace(_configuration,_userId)
            {
                Id = spaceId,
                SourceId = space.Name,
                Name = space.DisplayName ?? string.Empty,
                Description = space.SpaceDetails?.Description ?? string.Empty,
                Guidelines = space.SpaceDetails?.Guidelines ?? string.Empty,
                HistoryState = space.SpaceHistoryState,
                ThreadedState = space.SpaceThreadingState,
                SpaceType = (SpaceType)Enum.Parse(typeof(SpaceType), space.SpaceType),
                ExternalUserAllowed = space.ExternalUserAllowed,

                AccessSettings = new InternalSpace.InternalAccessSettings()
                {
                    Access = new InternalSpace.InternalAccessSetting()
                    {
                        Audience = space.AccessSettings?.Audience ?? String.Empty,
                        AccessState = space.AccessSettings?.AccessState ?? String.Empty
                    }
                }, //end access settings


                PredefinedPermissionSettings = space.PredefinedPermissionSettings ?? string.Empty,

                PermissionSettings = new InternalSpace.InternalPermissionSettings()
                {
                    ReplyMessages = new InternalSpace.InternalPermissionSetting()
                    {
                        ManagersAllowed = space.PermissionSettings?.ReplyMessages?.ManagersAllowed,
                        MembersAllowed = space.PermissionSettings?.ReplyMessages?.MembersAllowed
                    },
                    ManageApps = new InternalSpace.InternalPermissionSetting()
                    {
                        ManagersAllowed = space.PermissionSettings?.ManageApps?.ManagersAllowed,
                        MembersAllowed = space.PermissionSettings?.ManageApps?.MembersAllowed
                    },

                    ManageMembersAndGroups = new InternalSpace.InternalPermissionSetting()
                    {
                        ManagersAllowed = space.PermissionSettings?.ManageMembersAndGroups?.ManagersAllowed,
                        MembersAllowed = space.PermissionSettings?.ManageMembersAndGroups?.MembersAllowed
                    },

                    ManageWebhooks = new InternalSpace.InternalPermissionSetting()
                    {
                        ManagersAllowed = space.PermissionSettings?.ManageWebhooks?.ManagersAllowed,
                        MembersAllowed = space.PermissionSettings?.ManageWebhooks?.MembersAllowed
                    },

                    ModifySpaceDetails = new InternalSpace.InternalPermissionSetting()
                    {
                        ManagersAllowed = space.PermissionSettings?.ModifySpaceDetails?.ManagersAllowed,
                        MembersAllowed = space.PermissionSettings?.ModifySpaceDetails?.MembersAllowed
                    },

                    ToggleHistory = new InternalSpace.InternalPermissionSetting()
                    {
                        ManagersAllowed = space.PermissionSettings?.ToggleHistory?.ManagersAllowed,
                        MembersAllowed = space.PermissionSettings?.ToggleHistory?.MembersAllowed
                    },

                    UseAtMentionAll = new InternalSpace.InternalPermissionSetting()
                    {
                        ManagersAllowed = space.PermissionSettings?.UseAtMentionAll?.ManagersAllowed,
                        MembersAllowed = space.PermissionSettings?.UseAtMentionAll?.MembersAllowed
                    },

                    PostMessages = new InternalSpace.InternalPermissionSetting()
                    {
                        ManagersAllowed = space.PermissionSettings?.PostMessages?.ManagersAllowed,
                        MembersAllowed = space.PermissionSettings?.PostMessages?.MembersAllowed
                    }                    
                }                

            };


            // done
            return internalSpace;
        }

        /// <summary>
        /// Build a space member
        /// </summary>
        /// <param name="member"></param>
        /// <returns></returns>
        public InternalSpaceMember BuildInternalSpaceMember(Membership member)
        {
            // A membership with a group member is treated as a group; every other membership is
            // read through Member, which must then be non-null.
            ThrowIf.Argument.IsNull(member, nameof(member));

            //a space member can only be an internal user or a google group
            bool isGroup = member.GroupMember != null;

            // Email and MemberId get the same resolved value, and group members get empty family
            // and given names.
            InternalSpaceMember internalMember = new InternalSpaceMember()
            {
                Email = !isGroup ? GetUserInfoFromUserId(member.Member.Name) : GetGroupFromGroupId(member.GroupMember?.Name),
                MemberId = !isGroup ? GetUserInfoFromUserId(member.Member.Name) : GetGroupFromGroupId(member.GroupMember?.Name),
                Role = member.Role,
                State = member.State,
                FamilyName = !isGroup ? GetUserFamilyNameFromUserId(member.Member.Name) : string.Empty,
                GivenName = !isGroup ? GetUserGivenNameFromUserId(member.Member.Name) : string.Empty,
                IsGroup = isGroup
            };

            // done
            return internalMember;
        }

        /// <summary>
        /// build the space message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="isThreadReply"></param>
        /// <param name="reactions"></param>
        /// <param name="sourceId"></param>
        /// <returns></returns>
        public InternalSpaceMessage BuildInternalSpaceMessage(Message message, bool isThreadReply, List<Reaction> reactions, string sourceId, IDbAccess dbAccessInternalSpaceMessage = null)
        {
            // Sender must be non-null and its Type must be a SpaceUserTypeEnum name, or the
            // initializer below throws.
            ThrowIf.Argument.IsNull(message, nameof(message));
            ThrowIf.Argument.IsEmpty(sourceId, nameof(sourceId));

            //new space message to add: 
            InternalSpaceMessage internalMessage = new InternalSpaceMessage(_configuration,_userId,dbAccessInternalSpaceMessage)
            {
                Id = message.Name,
                ThreadId = message.Thread != null ? message.Thread.Name : string.Empty,
                QuotedMessageId = message.QuotedMessageMetadata != null ? message.QuotedMessageMetadata.Name : string.Empty,
                Text = message.Text ?? string.Empty,
                FormattedText = message.FormattedText ?? string.Empty,
                Sender = GetUserInfoFromUserId(message.Sender.Name),
                IsAnonymous = message.Sender.IsAnonymous,
                Type = (SpaceUserTypeEnum)Enum.Parse(typeof(SpaceUserTypeEnum), message.Sender.Type), //newer users can be user, human user, bot..
                CreatedDateTime = message.CreateTimeDateTimeOffset?.UtcDateTime,
                IsThreadReply = isThreadReply,
                GifUri = message.AttachedGifs != null ? message.AttachedGifs[0].Uri : string.Empty,
                Attachments = null, //populated below
                SourceId = sourceId
            };


            // if the text is empty and the card structure is empty, fix it so the migration target UI will display something. 
            if (string.IsNullOrEmpty(internalMessage.Text) && message.CardsV2 is not null && message.CardsV2.Any())
            {
                // A message with no text but with cards gets a plain-text preview of the cards, so
                // it is not exported as an empty message.
                internalMessage.Text = GetMessageSummaryFromCards(message);
            }

            // GIF Annotations
            if(message.Annotations != null && message.Annotations.Any())
            {
                // Annotations are mapped only when present, so a message without them keeps
                // whatever default the type sets.
                internalMessage.Annotations = GetMessageAnnotations(message);
            }

            //reactions
            if ((message.EmojiReactionSummaries != null))
            {
                // time to do the reactions
                internalMessage.MessageReactions = message.EmojiReactionSummaries.Select(r => r.Emoji.Unicode).ToList();
            }

            // Reactions from unknown or anonymous users are dropped in BuildReactions, so this
            // list can come back shorter than the input.
            if(reactions != null && reactions.Any())
            {
                internalMessage.Reactions = BuildReactions(reactions);
            }

            //attachments
            if(message.Attachment == null)
            {
                // Messages without attachments are saved and returned early, leaving Attachments
                // null rather than an empty list.
                internalMessage.Save(true);
                return internalMessage;
            }

            // When Attachment is present but holds no usable entries, an empty list is assigned
            // instead of null.
            List<InternalSpaceMessageAttachment> attachments = null;

            // space message attachments
            if (message.Attachment != null)
            {
                attachments = new List<InternalSpaceMessageAttachment>();

                foreach (var attachment in message.Attachment)
                {

                    // Null entries are skipped so that one bad element does not stop the rest of
                    // the attachments from being read.
                    if (attachment == null)
                    {
                        continue;
                    }

                    // uploaded content
                    if (attachment.Source == "UPLOADED_CONTENT")
                    {
                        // Uploaded content is keyed by its media resource name, so
                        // AttachmentDataRef must be present here.
                        attachments.Add(new InternalSpaceMessageAttachment
                        {
                            //if uploaded content, there should be an attachment entry with media link. 
                            ResourceName = attachment.AttachmentDataRef.ResourceName,
                            FileName = attachment.ContentName,
                            ContentType = attachment.ContentType,
                            Name = attachment.Name,
                            Source = (SpaceAttachmentTypeEnum)Enum.Parse(typeof(SpaceAttachmentTypeEnum), attachment.Source)
                        });

                        continue;
                    }

                    // lookup from drive content
                    if (attachment.Source != "DRIVE_FILE")
                    {
                        // Only uploaded and drive-file sources are exported; attachments from any
                        // other source are silently left out.
                        continue;
                    }

                    // Drive attachments use the drive file id as ResourceName, so the same field
                    // holds different kinds of key depending on Source.
                    attachments.Add(new InternalSpaceMessageAttachment
                    {
                        ResourceName = attachment.DriveDataRef.DriveFileId,
                        FileName = attachment.ContentName,
                        ContentType = attachment.ContentType,
                        Name = attachment.Name,
                        Source = (SpaceAttachmentTypeEnum)Enum.Parse(typeof(SpaceAttachmentTypeEnum), attachment.Source)
                    });
                }

            }

            internalMessage.Attachments = attachments;
            // Save runs only after Attachments is assigned, so the saved record includes the
            // attachment list.
            internalMessage.Save(true);
            return internalMessage;
        }

        /// <summary>
        /// One output entry is made per source annotation, in the same order, including types this
        /// method does not recognise.
        /// </summary>
        private List<InternalSpaceMessageAnnotation> GetMessageAnnotations(Message message)
        {
            List<InternalSpaceMessageAnnotation> annotations = new List<InternalSpaceMessageAnnotation>(); 
            foreach(Annotation annotation in message.Annotations)
            {
                InternalSpaceMessageAnnotation newAnnotation = new InternalSpaceMessageAnnotation
                {
                    StartIndex = annotation.StartIndex.GetValueOrDefault(),
                    Length = annotation.Length.GetValueOrDefault(),
                    Type = ((AnnotationTypeEnum)Enum.Parse(typeof(AnnotationTypeEnum), annotation.Type))
                };


                // The type is parsed without a fallback, so an unknown annotation type string
                // throws before this switch is reached.
                switch (newAnnotation.Type)
                {
                    //mentions
                    case AnnotationTypeEnum.USER_MENTION:
                        // UserMention is read without a null check here, so a USER_MENTION
                        // annotation without it throws.
                        newAnnotation.SubType = annotation.UserMention.Type;
                        newAnnotation.Text = GetUserInfoFromUserId(annotation.UserMention.User?.Name ?? string.Empty);
                        break;
                    //slash command
                    case AnnotationTypeEnum.SLASH_COMMAND:
                        newAnnotation.SubType = annotation.SlashCommand.Type;
                        StringBuilder commandInfo = new StringBuilder(); 
                        // The text is built one line at a time: triggers-dialog flag, command id,
                        // then the decoded name; a missing value is written as false or 0.
                        commandInfo.AppendLine((annotation.SlashCommand?.TriggersDialog).GetValueOrDefault().ToString());
                        commandInfo.AppendLine((annotation.SlashCommand?.CommandId).GetValueOrDefault().ToString());
                        if (!string.IsNullOrEmpty(annotation.SlashCommand?.CommandName))
                        {
                            commandInfo.AppendLine(System.Web.HttpUtility.HtmlDecode(annotation.SlashCommand?.CommandName));
                        }
                        newAnnotation.Text = commandInfo.ToString(); 
                        break;

                    //link preview
                    case AnnotationTypeEnum.RICH_LINK:
                        newAnnotation.SubType = annotation.RichLinkMetadata?.RichLinkType ?? string.Empty;
                        newAnnotation.Text = annotation.RichLinkMetadata?.Uri ?? string.Empty;
                        break;

                    //send in here if we don't know the type. 
                    case AnnotationTypeEnum.ANNOTATION_TYPE_UNSPECIFIED:
                        // Unspecified and unknown types keep only their index, length and type,
                        // with no subtype or text.
                        break;

                    default:
                        break;

                }
                annotations.Add(newAnnotation); 
            }//end foreach annotation in message.Annotations
            return annotations;
        }



        /// <summary>
        /// Transform a decorated text object from a message to a string of the text
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static string GetMessageSummaryFromCards(Message message)
        {
            // Output is "CardId: x" followed by bottom label, text and paragraph lines for each
            // widget; only the bottom label is HTML-decoded.
            StringBuilder preview = new StringBuilder();

            //multiple cards can be attached to the same message
            foreach(CardWithId card in message.CardsV2)
            {
                preview.AppendLine($"CardId: {card.CardId}");

                //a card has sections, there can be more than one section
                if(card.Card.Sections != null && card.Card.Sections.Any())
                {
                    //iterate through each section
                    foreach(GoogleAppsCardV1Section section in card.Card.Sections)
                    {
                        //atleast 1 widget
                        if(section?.Widgets != null && section.Widgets.Any())
                        {
                            //a widget may have a decorated text (this is what we are looking for)
                            foreach (GoogleAppsCardV1Widget widget in section.Widgets)
                            {
                                if(widget is null)
                                {
                                    continue; 
                                }

                                if (!string.IsNullOrEmpty(widget.DecoratedText?.BottomLabel))
                                {
                                    preview.AppendLine(System.Web.HttpUtility.HtmlDecode(widget.DecoratedText?.BottomLabel));
                                }

                                if (!string.IsNullOrEmpty(widget.DecoratedText?.Text))
                                {
                                    preview.AppendLine(widget.DecoratedText?.Text);
                                }

                                if (!string.IsNullOrEmpty(widget.TextParagraph?.Text))
                                {
                                    preview.AppendLine(widget.TextParagraph?.Text);
                                }
                            }
                        }
                    }

                }

            }


            return preview.ToString();
        }


        /// <summary>
        /// The returned list holds only reactions whose user resolves to a known email, or to the
        /// raw id when deprovisioning.
        /// </summary>
        public List<InternalSpaceReaction> BuildReactions(List<Reaction> reactions)
        {
            List<InternalSpaceReaction> newReactions = new List<InternalSpaceReaction>();

            foreach(Reaction reaction in reactions)
            {
                //get the reaction userId
                string userId = GetUserInfoFromUserId(reaction.User.Name);

                //if the reaction is from an existing user
                if (string.IsNullOrEmpty(userId) || userId.Equals("External/Anonymous User"))
                {
                    continue;
                }

                newReactions.Add(new InternalSpaceReaction()
                {
                    Emoji = new InternalSpaceEmoji()
                    {
                        InternalCustomEmoji = new InternalCustomEmoji()
                        {
                            Uid = reaction.Emoji.CustomEmoji?.Uid,
                            Name = reaction.Emoji.CustomEmoji?.Name,
                            EmojiName = reaction.Emoji.CustomEmoji?.EmojiName
                        },
                        Unicode = reaction.Emoji.Unicode
                    },
                    Name = reaction.Name,
                    Email = userId
    });
            }
            return newReactions;
        }

        /// <summary>
        /// Get group email address from the given groupId, the groupId itself or an anonymous marker if not in the cache.
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        private string GetGroupFromGroupId(string groupId)
        {
            // A name such as "groups/abc" yields "abc" as the cache key; a value with no slash is
            // returned unchanged.
            string[] id = groupId.Split('/');

            // 'groups' will always be followed by the id, we just want to return the id. 
            if(id.Length <= 1)
            {
                return groupId;
            }

            //we are expecting the second entry in the array to be the id
            string extracted = id[1];

            //get the email from the cache
            string email = _cachedGroups.TryGetValue(extracted, out var group) ? group : string.Empty;

            // if can't find in cache
            if (string.IsNullOrEmpty(email))
            {
                //not in cache
                //is this a migration or a de-provisioning 
                return _configuration.IsDeprovisioningMode ? groupId : "External/Anonymous Group";

            }

            //valid mapping in cache return. 
            return email;
        }


        /// <summary>
        /// Get user email address from the given userId, null or empty if not a valid user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private string GetUserInfoFromUserId(string userId)
        {

            // A name such as "users/123" is matched against profile Id values, and the matching
            // dictionary key is returned as the email.
            string[] id = userId.Split('/');

            // 'users' will always be followed by the id, we just want to return the id. 
            if (id.Length <= 1)
            {
                return userId;
            }

            //we are expecting the second entry in the array to be the id
            string extracted = id[1];

            // This is a linear scan over every cached profile, so each lookup costs time in
            // proportion to the cache size.
            string email = _cacheUsers.FirstOrDefault(x => x.Value.Id == extracted).Key ?? string.Empty;

            // if can't find in cache
            if (string.IsNullOrEmpty(email))
            {
                //not in cache
                //is this a migration or a de-provisioning 
                if (_configuration.IsDeprovisioningMode)
                {
                    return userId;
                }
                else
                {
                    return "External/Anonymous User";
                }

            }

            //valid mapping in cache return. 
            return email;
        }

        /// <summary>
        /// Using a userId, figure out what the lastname of the user is. 
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private string GetUserFamilyNameFromUserId(string userId)
        {

            // Same id split as the email lookup; a missing or empty family name is treated like a
            // user missing from the cache.
            string[] id = userId.Split('/');

            // 'users' will always be followed by the id, we just want to return the id. 
            if (id.Length <= 1)
            {
                return userId;
            }

            //we are expecting the second entry in the array to be the id
            string extracted = id[1];

            // A cached user with an empty family name gets the raw id when deprovisioning, the
            // same as an unknown user.
            string familyName = _cacheUsers.FirstOrDefault(x => x.Value.Id == extracted).Value?.FamilyName ?? string.Empty;

            // if can't find in cache
            if (string.IsNullOrEmpty(familyName))
            {
                //not in cache
                if (_configuration.IsDeprovisioningMode)
                {
                    return userId;
                }
                else
                {
                    //this check is done since 'family name' is a RFC mandated field and should not be left empty. 
                    return string.Empty;
                }
            }

            //valid mapping in cache return. 
            return familyName;
        }

        /// <summary>
        /// Using a userId, figure out what the firstName of the user is. 
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        private string GetUserGivenNameFromUserId(string userId)
        {

            // Same id split as the email lookup; an empty given name falls through to the same
            // fallback as an unknown user.
            string[] id = userId.Split('/');

            // 'users' will always be followed by the id, we just want to return the id. 
            if (id.Length <= 1)
            {
                return userId;
            }

            //we are expecting the second entry in the array to be the id
            string extracted = id[1];

            // A cached user with an empty given name gets the raw id when deprovisioning, the same
            // as an unknown user.
            string givenName = _cacheUsers.FirstOrDefault(x => x.Value.Id == extracted).Value?.GivenName ?? string.Empty;

            // if can't find in cache
            if (string.IsNullOrEmpty(givenName))
            {
                //not in cache
                if (_configuration.IsDeprovisioningMode)
                {
                    return userId;
                }
                else
                {
                    //this check is done since 'given_name' is an RFC mandated field and should not be empty
                    return string.Empty;
                }
            }

            //valid mapping in cache return. 
            return givenName;
        }
    }
}
