using System;
using System.Linq;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers
{
    /// <summary>
    ///     Detects and analyzes S/MIME (Secure/Multipurpose Internet Mail Extensions) signed emails
    ///     S/MIME is a cryptographic specification for sending digitally signed and encrypted email messages
    ///     Common indicators of S/MIME messages:
    ///     - PidTagMessageClass: application/pkcs7-signature, multipart/signed
    ///     - Special attachments: smime.p7m (encrypted), smime.p7s (signed)
    ///     - Content-Type: multipart/signed (contains detached signature)
    /// </summary>
    public static class SMimeDetector
    {
        /// <summary>
        ///     Determines if an MsGraphMessage is signed with S/MIME
        ///     Checks multiple indicators:
        ///     1. PidTagMessageClass property (primary indicator for Exchange/Outlook)
        ///     2. smime.p7s attachment (detached signature)
        ///     3. application/pkcs7-signature attachments
        ///     4. multipart/signed content type
        /// </summary>
        /// <param name="message">The message to check</param>
        /// <returns>True if message is signed with S/MIME</returns>
        public static bool IsSmimeSignedMessage(MsGraphMessage message)
        {
            // A null message is not signed, which also protects the attachment check below from a
            // null reference.
            if (message == null)
            {
                return false;
            }

            // Check MessageClass first (most reliable)
            var messageClass = GetMessageClass(message);
            if (!string.IsNullOrEmpty(messageClass))
            {
                // Only "multipart/signed" or a class ending in ".smime-type-signed-data" counts
                // here; "IPM.Note.SMIME" classes do not match.
                if (messageClass.Equals("multipart/signed", StringComparison.OrdinalIgnoreCase) ||
                    messageClass.EndsWith(".smime-type-signed-data", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            // Check for S/MIME signature attachment
            return HasSmimeSignatureAttachment(message);
        }

        /// <summary>
        ///     Checks if message has a (smime.p7s), (S/MIME) S/MIME signature attachment
        ///     These indicate a detached S/MIME signature
        /// </summary>
        /// <param name="message">The message to check</param>
        /// <returns>True if S/MIME signature attachment exists</returns>
        public static bool HasSmimeSignatureAttachment(MsGraphMessage message)
        {
            // Exactly one attachment is required; zero, several or a null collection all return
            // false. A null message throws here.
            if (message.Attachments?.Count != 1)
            {
                return false;
            }

            var attachment = message.Attachments.First();
            // Either the name smime.p7s or a signature content type is enough; the type checks use
            // case-sensitive Contains.
            var hasSmimeName = attachment.Name?.Equals("smime.p7s", StringComparison.OrdinalIgnoreCase) == true;
            var hasSmimeType = attachment.ContentType?.Contains("application/pkcs7-signature") == true ||
                               attachment.ContentType?.Contains("multipart/signed") == true ||
                               attachment.ContentType?.Contains("application/x-pkcs7-signature") == true;

            return hasSmimeName || hasSmimeType;
        }

        /// <summary>
        ///     Gets the message class from PidTagMessageClass additional property
        ///     Common S/MIME message classes:
        ///     - IPM.Note.SMIME : S/MIME-signed message
        ///     - IPM.Note.SMIME.MultipartSigned : S/MIME multipart/signed message
        /// </summary>
        /// <param name="message">The message to check</param>
        /// <returns>Message class or null if not found</returns>
        public static string GetMessageClass(MsGraphMessage message)
        {
            // Sources are tried in order: extended property, then the AdditionalData MessageClass,
            // then the raw extended-property blobs.
            if (message == null)
            {
                return null;
            }

            var msg = GetMessageClassFromExtendedProperties(message.Message);

            if (!string.IsNullOrEmpty(msg))
            {
                return msg;
            }

            // Check for MessageClass in AdditionalData
            object messageClassKey = null;
            if (message.AdditionalData?.TryGetValue("MessageClass@odata.type", out messageClassKey) == true)
            {
                var messageClass = messageClassKey?.ToString();
                if (!string.IsNullOrEmpty(messageClass))
                {
                    return messageClass;
                }
            }

            // Check for PidTagMessageClass in singleValueExtendedProperties
            object singleValueProperties = null;
            // Returns the whole collection's ToString text, not an extracted message class, so the
            // callers' EndsWith and Equals tests act on that text.
            if (message.AdditionalData?.TryGetValue("singleValueExtendedProperties", out singleValueProperties) == true)
            {
                return singleValueProperties?.ToString();
            }

            // Check for PidTagMessageClass in multiValueExtendedProperties
            object multiValueProperties = null;
            if (message.AdditionalData?.TryGetValue("multiValueExtendedProperties", out multiValueProperties) == true)
            {
                return multiValueProperties?.ToString();
            }

            return null;
        }

        public static string GetMessageClassFromExtendedProperties(Message message)
        {
            if (message?.SingleValueExtendedProperties == null || !message.SingleValueExtendedProperties.Any())
            {
                return null;
            }

            // Matches any property whose Id contains "0x001A" (ignoring case) and takes the first
            // match.
            var properties = message.SingleValueExtendedProperties.FirstOrDefault(x => x.Id != null && x.Id.IndexOf("0x001A", StringComparison.OrdinalIgnoreCase) >= 0);
                
            return properties?.Value;
        }

        /// <summary>
        ///     Checks if a message class string indicates S/MIME
        /// </summary>
        /// <param name="messageClass">Message class string</param>
        /// <returns>True if S/MIME</returns>
        public static bool IsSmimeMessageClass(string messageClass)
        {
            // Null or empty input is never treated as S/MIME.
            if (string.IsNullOrEmpty(messageClass))
            {
                return false;
            }

            // S/MIME message classes typically start with "IPM.Note.SMIME"
            return messageClass.StartsWith("IPM.Note.SMIME", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Looks only at extended properties and ignores attachments; a null message gives false.
        /// </summary>
        public static bool IsSmimeMessage(Message message)
        {
            var messageClass = GetMessageClassFromExtendedProperties(message);
            return IsSmimeMessageClass(messageClass);
        }

        /// <summary>
        ///     Validates if a message has proper S/MIME structure
        ///     True if message has a single S/MIME signature attachment
        /// </summary>
        /// <param name="message">Message to validate</param>
        /// <returns>True if valid S/MIME structure</returns>
        public static bool IsValidSmimeStructure(MsGraphMessage message)
        {
            if (message == null)
            {
                return false;
            }

            // Check for S/MIME markers
            if (message.Attachments?.Count != 1)
            {
                return false;
            }

            var attachment = message.Attachments.First();
            var hasSmimeAttachment = !string.IsNullOrEmpty(attachment.Name) &&
                                      attachment.Name.Equals("smime.p7s", StringComparison.OrdinalIgnoreCase);

            var hasSmimeContentType = !string.IsNullOrEmpty(attachment.ContentType) &&
                                       (attachment.ContentType.Contains("application/pkcs7-signature") ||
                                        attachment.ContentType.Contains("multipart/signed") ||
                                        attachment.ContentType.Contains("application/x-pkcs7-signature"));

            return hasSmimeAttachment || hasSmimeContentType;
        }

        /// <summary>
        ///     Gets the S/MIME signature attachment from a message
        ///     Returns null if message is not signed or signature attachment not found
        /// </summary>
        /// <param name="message">The message to get signature attachment from</param>
        /// <returns>Signature attachment or null</returns>
        public static Attachment GetSmimeAttachment(MsGraphMessage message)
        {
            // A message can pass on its class alone, so the attachment returned here might not be
            // a signature; with no attachments it is null.
            if (!IsSmimeSignedMessage(message))
            {
                return null;
            }

            var attachments = message.Attachments;
            return attachments?.FirstOrDefault();
        }

        /// <summary>
        ///     Determines S/MIME signing type
        /// </summary>
        public static SmimeMessageType GetSmimeMessageType(MsGraphMessage message)
        {
            if (!IsSmimeSignedMessage(message))
            {
                return SmimeMessageType.NOT_SMIME;
            }

            // The ContentType checks below are case-sensitive and run in order, so a type that
            // contains several markers takes the first match.
            var attachment = message.Attachments?.FirstOrDefault();
            if (attachment?.ContentType == null)
            {
                return SmimeMessageType.UNKNOWN;
            }

            // application/pkcs7-signature = clear signing (signature only)
            if (attachment.ContentType.Contains("application/pkcs7-signature"))
            {
                return SmimeMessageType.CLEAR_SIGNED;
            }

            // application/pkcs7-mime = encrypted (not just signed)
            if (attachment.ContentType.Contains("application/pkcs7-mime"))
            {
                return SmimeMessageType.ENCRYPTED;
            }

            // multipart/signed = opaque signing (signature + data)
            if (attachment.ContentType.Contains("multipart/signed") || attachment.ContentType.Contains("application/x-pkcs7-signature"))
            {
                return SmimeMessageType.OPAQUE_SIGNED;
            }

            return SmimeMessageType.UNKNOWN;
        }
    }

    /// <summary>
    ///     Result of S/MIME detection operation
    /// </summary>
    public class SmimeDetectionResult
    {
        /// <summary>
        ///     Is the message S/MIME signed?
        /// </summary>
        public bool IsSmimeSigned { get; set; }

        /// <summary>
        ///     Type of S/MIME signing
        /// </summary>
        public SmimeMessageType MessageType { get; set; }

        /// <summary>
        ///     Attachment ID of the signature (if applicable)
        /// </summary>
        public string AttachmentId { get; set; }

        /// <summary>
        ///     Name of the signature attachment (if applicable)
        /// </summary>
        public string AttachmentName { get; set; }

        /// <summary>
        ///     Content-Type of the signature attachment
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        ///     Size of the signature attachment in bytes
        /// </summary>
        public int? AttachmentSize { get; set; }

        /// <summary>
        ///     Creates a detection result from a message
        /// </summary>
        public static SmimeDetectionResult Create(MsGraphMessage message)
        {
            // A null message gives false and NOT_SMIME, and leaves the attachment fields null.
            var isSigned = SMimeDetector.IsSmimeSignedMessage(message);
            var result = new SmimeDetectionResult
            {
                IsSmimeSigned = isSigned,
                MessageType = SMimeDetector.GetSmimeMessageType(message)
            };

            if (isSigned)
            {
                var signatureAttachment = SMimeDetector.GetSmimeAttachment(message);
                // The attachment fields are left null when a class-only match has no attachment.
                if (signatureAttachment != null)
                {
                    result.AttachmentId = signatureAttachment.Id;
                    result.AttachmentName = signatureAttachment.Name;
                    result.ContentType = signatureAttachment.ContentType;
                    result.AttachmentSize = signatureAttachment.Size;
                }
            }

            return result;
        }
    }
}
