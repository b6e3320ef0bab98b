/*
 * A custom attribute pairing two Type references, both set by the constructor and later changeable
 * through properties. It acts only when read by reflection; with no AttributeUsage it fits any
 * target, once per target.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public class MappedTypeAttribute : Attribute
    {
        private Type _mappedType = null;
        private Type _interfaceType = null;

        public MappedTypeAttribute(Type mappedType, Type interfaceType)
        {
            this.MappedType = mappedType;
            this.InterfaceType = interfaceType;
        }

        public Type MappedType
        {
            get
            {
                return this._mappedType;
            }
            set
            {
                this._mappedType = value;
            }
        }

        public Type InterfaceType
        {
            get
            {
                return this._interfaceType;
            }
            set
            {
                this._interfaceType = value;
            }
        }
    }
}
