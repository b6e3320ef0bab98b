using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.Storage.Import
{
    // The half of CloudStorageSpaceImporter that holds the upload of a
    // message's uploaded files and of the custom emojis of its reactions, which
    // LoadSpaceInternalMessage runs before the message joins its conversation.
    public partial class CloudStorageSpaceImporter
    {
        public const string ATTACHMENTS_FOLDER = "attachments/";
        public const string CUSTOM_EMOJIS_FOLDER = "customemojis/";

        /// <summary>
        /// The folder of a conversation's files: its JSON object name without the extension, then
        /// "/attachments/". An attachment is stored there under the SHA-1 of its Name (or resource or
        /// file name), so its object name follows from the attachment alone.
        /// </summary>
        public static string BuildAttachmentObjectName(string spaceJsonObjectName, InternalSpaceMessageAttachment attachment)
        {
            ThrowIf.Argument.IsEmpty(spaceJsonObjectName, nameof(spaceJsonObjectName));
            ThrowIf.Argument.IsNull(attachment, nameof(attachment));

            int slash = spaceJsonObjectName.LastIndexOf('/');
            int dot = spaceJsonObjectName.LastIndexOf('.');
            string folder = dot > slash ? spaceJsonObjectName.Substring(0, dot) : spaceJsonObjectName;
            string key = attachment.Name ?? attachment.ResourceName ?? attachment.FileName ?? string.Empty;
            return folder + "/" + ATTACHMENTS_FOLDER + StringUtil.SHA1(key);
        }

        /// <summary>
        /// Custom emojis belong to the user, not to one conversation: they sit in the folder that
        /// holds the conversation JSON objects, under "customemojis/" and the SHA-1 of the emoji's
        /// Uid (or name).
        /// </summary>
        public static string BuildCustomEmojiObjectName(string spaceJsonObjectName, InternalCustomEmoji emoji)
        {
            ThrowIf.Argument.IsEmpty(spaceJsonObjectName, nameof(spaceJsonObjectName));
            ThrowIf.Argument.IsNull(emoji, nameof(emoji));

            int slash = spaceJsonObjectName.LastIndexOf('/');
            string folder = slash >= 0 ? spaceJsonObjectName.Substring(0, slash + 1) : string.Empty;
            return folder + CUSTOM_EMOJIS_FOLDER + StringUtil.SHA1(CustomEmojiKey(emoji));
        }

        private static string CustomEmojiKey(InternalCustomEmoji emoji) => emoji.Uid ?? emoji.EmojiName ?? emoji.Name ?? string.Empty;

        /// <summary>
        /// Uploads each uploaded file (Drive files are links, not content) of the message. A file
        /// whose stream the source cannot give is skipped with a warning; each upload is recorded
        /// as a chat attachment result, a failed one without stopping the message.
        /// </summary>
        private void ProcessAttachments(InternalSpaceMessage message, CloudStorageContentReference spaceJson,
            Func<InternalSpaceMessageAttachment, string, Stream> getMessageStream)
        {
            foreach (InternalSpaceMessageAttachment attachment in message.Attachments.Where(a => a != null && a.Source == SpaceAttachmentTypeEnum.UPLOADED_CONTENT))
            {
                string objectName = BuildAttachmentObjectName(spaceJson.ObjectName, attachment);
                try
                {
                    using Stream content = getMessageStream?.Invoke(attachment, _userId);
                    if (content == null)
                    {
                        _logger.Warn("No content for attachment {0} of message {1}; skipped", attachment.FileName, message.Id);
                        continue;
                    }

                    var reference = new CloudStorageContentReference
                    {
                        ObjectName = objectName,
                        ContentType = attachment.ContentType,
                        MetaData = new Dictionary<string, string>
                        {
                            ["Id"] = attachment.Name ?? string.Empty,
                            ["FileName"] = attachment.FileName ?? string.Empty,
                            ["MessageId"] = message.Id ?? string.Empty,
                            ["OwnerEmail"] = _userId
                        }
                    };
                    _storageService.UploadObject(reference, content);

                    lock (_threadLockObject)
                    {
                        ItemResult.SaveChatAttachmentImportResult(_configuration, _userStatistics, objectName, _userId,
                            $"Chat message {message.Id}. Attachment {attachment.FileName}");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Attachment {0} of message {1} was not uploaded", attachment.FileName, message.Id);
                    lock (_threadLockObject)
                    {
                        ItemResult.SaveChatAttachmentImportResult(_configuration, _userStatistics, objectName, _userId,
                            $"Chat message {message.Id}. Attachment {attachment.FileName}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the custom emoji of each reaction once per importer: an emoji already uploaded
        /// (CachedUploadedCustomEmojis) or already in storage is not sent again. Standard emojis
        /// carry no content and are left alone.
        /// </summary>
        private void ProcessCustomReactions(InternalSpaceMessage message, CloudStorageContentReference spaceJson,
            Func<InternalCustomEmoji, string, Stream> getReactionStream)
        {
            foreach (InternalCustomEmoji emoji in message.Reactions
                         .Select(r => r?.Emoji?.InternalCustomEmoji)
                         .Where(e => e != null))
            {
                string key = CustomEmojiKey(emoji);
                lock (CachedUploadedCustomEmojis)
                {
                    if (CachedUploadedCustomEmojis.Contains(key))
                    {
                        continue;
                    }
                    CachedUploadedCustomEmojis.Add(key);
                }

                string objectName = BuildCustomEmojiObjectName(spaceJson.ObjectName, emoji);
                try
                {
                    if (_storageService.GetCloudStorageObject(objectName) != null)
                    {
                        continue;
                    }

                    using Stream content = getReactionStream?.Invoke(emoji, _userId);
                    if (content == null)
                    {
                        _logger.Warn("No content for custom emoji {0}; skipped", emoji.EmojiName);
                        continue;
                    }

                    _storageService.UploadObject(new CloudStorageContentReference
                    {
                        ObjectName = objectName,
                        MetaData = new Dictionary<string, string>
                        {
                            ["Id"] = emoji.Uid ?? string.Empty,
                            ["EmojiName"] = emoji.EmojiName ?? string.Empty,
                            ["OwnerEmail"] = _userId
                        }
                    }, content);
                }
                catch (Exception ex)
                {
                    // The emoji is let go of, so a later reaction with it tries again.
                    lock (CachedUploadedCustomEmojis)
                    {
                        CachedUploadedCustomEmojis.Remove(key);
                    }
                    _logger.Warn(ex, "Custom emoji {0} of message {1} was not uploaded", emoji.EmojiName, message.Id);
                }
            }
        }
    }
}
