/*
 * Attribute that carries a usage string, given in its constructor and kept in a settable property.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public class OptionAttribute : System.Attribute
    {
        private string usage;

        public OptionAttribute(string usage)
        {
            this.Usage = usage;
        }

        public string Usage
        {
            get { return usage; }
            set { usage = value; }
        }
    }
}
