/*
 * A sticky-style note record built on InternalValueBase. It holds colours, position and size, HTML
 * and plain-text bodies, a subject, a parent folder, coloured categories and flags. Every member
 * is a plain field-backed property with no cross-field checks, so callers must keep related
 * values, such as the two bodies, consistent themselves. ExtraInfo here stores whatever is
 * assigned, unlike the fixed ExtraInfo of the nickname type.
 */
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalNote : InternalValueBase, IBasicInternalItem
    {
        /// <summary>
        /// The members take the implicit values 0 to 5 in the order listed, so Blue is 0 and None
        /// is 5. Reordering them changes the stored numbers of any persisted colours.
        /// </summary>
        public enum NoteColor
        {
            Blue,
            Green,
            Pink,
            Yellow,
            White,
            None
        }

        /// <summary>
        /// No initializer is given, so a new note has default(NoteColor), which is Blue (0), not
        /// None. The same holds for iconColor, so a note built without colour data reports Blue.
        /// </summary>
        private NoteColor color;
        /// <summary>
        /// The layout fields height, leftPos, topPos and widthPost start at 0, so an unset note has
        /// zero size at the origin.
        /// </summary>
        private int height;
        private NoteColor iconColor;
        private int leftPos;
        private int topPos;
        /// <summary>
        /// This field backs the WidthPos property.
        /// </summary>
        private int widthPost;
        /// <summary>
        /// The text fields start as empty strings rather than null, so they can be read without a
        /// null check until a caller assigns null.
        /// </summary>
        private string bodyHtmlText = string.Empty;
        private string bodyPlainText = string.Empty;
        private string subject = string.Empty;
        private string parentFolder = string.Empty;
        /// <summary>
        /// Starts empty. The setter accepts null, after which iterating Categories fails.
        /// </summary>
        private List<ColoredCategory> categories = new List<ColoredCategory>();
        /// <summary>
        /// This is the only string field with no initializer, so ExtraInfo is null until it is
        /// assigned.
        /// </summary>
        private string _ExtraInfo;
        /// <summary>
        /// Left at DateTime.MinValue until it is assigned.
        /// </summary>
        private DateTime lastModifiedTime;
        private bool isAttachment;

        public InternalNote(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        public NoteColor Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public NoteColor IconColor
        {
            get
            {
                return iconColor;
            }
            set
            {
                iconColor = value;
            }
        }

        public int LeftPos
        {
            get
            {
                return leftPos;
            }
            set
            {
                leftPos = value;
            }
        }

        public int TopPos
        {
            get
            {
                return topPos;
            }
            set
            {
                topPos = value;
            }
        }

        public int WidthPos
        {
            get
            {
                return widthPost;
            }
            set
            {
                widthPost = value;
            }
        }

        [LongText(true)]
        public string BodyHtmlText
        {
            get
            {
                return bodyHtmlText;
            }
            set
            {
                bodyHtmlText = value;
            }
        }

        [LongText(true)]
        public string BodyPlainText
        {
            get
            {
                return bodyPlainText;
            }
            set
            {
                bodyPlainText = value;
            }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                subject = value;
            }
        }

        public string ParentFolder
        {
            get
            {
                return parentFolder;
            }
            set
            {
                parentFolder = value;
            }
        }

        public List<ColoredCategory> Categories
        {
            get
            {
                return categories;
            }
            set
            {
                categories = value;
            }
        }

        [NotPersistable]
        public string ExtraInfo
        {
            get
            {
                return _ExtraInfo;
            }
            set
            {
                _ExtraInfo = value;
            }
        }

        public DateTime LastModifiedTime
        {
            get
            {
                return lastModifiedTime;
            }
            set
            {
                lastModifiedTime = value;
            }
        }

        public bool IsAttachment
        {
            get
            {
                return isAttachment;
            }
            set
            {
                isAttachment = value;
            }
        }
    }
}
