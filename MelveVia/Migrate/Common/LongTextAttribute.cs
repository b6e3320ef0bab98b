/*
 * A custom attribute holding one boolean flag, set by its constructor and changeable through
 * LongText. It has no behavior of its own.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public class LongTextAttribute : Attribute
    {
        private bool _longText;

        public LongTextAttribute(bool longText)
        {
            this.LongText = longText;
        }

        public bool LongText
        {
            get
            {
                return this._longText;
            }
            set
            {
                this._longText = value;
            }
        }
    }
}
