/*
 * Attribute carrying one boolean flag, AllowNull. It is true when the attribute is built without
 * arguments and otherwise takes the value passed in.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public class AllowNullAttribute : Attribute
    {
        private bool allowNull;
        
        public AllowNullAttribute()
        {
            AllowNull = true;
        }
        
        public AllowNullAttribute(bool allowNull)
        {
            AllowNull = allowNull;
        }
        
        public bool AllowNull
        {
            get { return allowNull; }
            set { allowNull = value; }
        }
    }
}
