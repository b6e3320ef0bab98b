using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    /// <summary>
    /// Provides a custom contract resolver for JSON serialization that allows filtering out specific properties and
    /// applying custom serialization rules.
    /// </summary>
    /// <remarks>Use this resolver to control which properties are included or serialized when converting
    /// objects to JSON using Newtonsoft.Json. Properties can be excluded based on their names, and serialization
    /// behavior can be customized for individual properties. This is useful when working with large or sensitive data
    /// structures, or when you need to tailor JSON output for APIs or integrations.</remarks>
    public class CustomJsonPropertiesResolver : DefaultContractResolver
    {
        #region Private members

        private readonly HashSet<string> _propNamesToIgnore;

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the CustomJsonPropertiesResolver class with the specified property names to
        /// exclude from serialization.
        /// </summary>
        /// <param name="propNamesToIgnore">A collection of property names to exclude when serializing objects to JSON. Properties with names matching
        /// any entry in this collection will be omitted.</param>
        public CustomJsonPropertiesResolver(IEnumerable<string> propNamesToIgnore)
        {
            // Matching happens case-insensitively in CreateProperty, so the set's own comparer
            // doesn't matter for lookup.
            _propNamesToIgnore = new HashSet<string>(propNamesToIgnore);
        }

        #endregion Constructors

        #region Protected Methods

        /// <inheritdoc/>
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            // Contract resolvers cache per type, so the ignore list is effectively fixed once the
            // first type has been resolved.
            var prop = base.CreateProperty(member, memberSerialization);
            // Names are compared against the JSON property name, which may differ from the CLR
            // member name when renamed by attributes.
            if (_propNamesToIgnore.Any(x => string.Compare(x, prop.PropertyName, StringComparison.InvariantCultureIgnoreCase) == 0))
                prop.ShouldSerialize = instance => { return false; };
            return prop;
        }

        #endregion Protected Methods
    }
}
