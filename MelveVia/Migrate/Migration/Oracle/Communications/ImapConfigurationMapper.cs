/*
 * Clones a Configuration for IMAP use by saving it to a memory stream and loading that into a new
 * instance. Then, for each listed suffix, it copies one prefixed property from the original into a
 * second prefixed property on the clone and resets the first to its type's default.
 */
namespace MelveVia.Migrate.Migration.Oracle.Communications
{
using Core;
using MelveVia.Migrate.Common.Exceptions;
using Models.Wrappers;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Mail;
using NLog;
using System.Reflection;

public class ImapConfigurationMapper 
{ 

	/// <summary>
	/// Suffixes joined to two fixed prefixes to name each pair of properties.
	/// </summary>
	private static readonly String[] simpleValueTypesToClone = new[]
	{
            StringLookup.ResolveString(-633696902),
            StringLookup.ResolveString(-633697002),
            StringLookup.ResolveString(-633696985),
            StringLookup.ResolveString(-633696969),
            StringLookup.ResolveString(-633696829),
            StringLookup.ResolveString(-633696811),
            StringLookup.ResolveString(-633696798),
            StringLookup.ResolveString(-633696783),
            StringLookup.ResolveString(-633696884),
            StringLookup.ResolveString(-633696859),
            StringLookup.ResolveString(-633696846),
            StringLookup.ResolveString(-633697194),
            StringLookup.ResolveString(-633697183),
            StringLookup.ResolveString(-633697158),
            StringLookup.ResolveString(-633697251),
	};

	public static Configuration ImapConfiguration(Configuration configuration)
	{
		var imapConfiguration = new Configuration();

		using (var tempStream = new MemoryStream())
		{
			configuration.Save(tempStream);
			// Rewinds after Save so that LoadXml reads from the start of the stream.
			tempStream.Position = 0;
			imapConfiguration.LoadXml(tempStream, true, true, null);
		}

		foreach (string propertyName in simpleValueTypesToClone)
		{
			PropertyInfo source = getConfigurationProperty(StringLookup.ResolveString(-633697227) + propertyName);
			PropertyInfo target = getConfigurationProperty(StringLookup.ResolveString(-633697080) + propertyName);
			// Reads from the original, so resetting properties on the clone never changes the
			// copied value.
			target.SetValue(imapConfiguration, source.GetValue(configuration));
			// Resets the property on the clone only, and the original keeps its value.
			source.SetValue(imapConfiguration, getDefaultValue(source.PropertyType));
		}

		return imapConfiguration;
	}

	private static PropertyInfo getConfigurationProperty(string name){
		var property = typeof(Configuration).GetProperty(name);
		// Null means the composed name matches no public property, so the mapping stops with an
		// exception.
		if(property == null)
		{
			throw new ArgumentNullException(StringLookup.ResolveString(-633697069), StringLookup.ResolveString(-633697054) + name);
		}
		return property;
	}

	private static object getDefaultValue(Type type)
	{
		// Reference types default to null, and value types get their zero value from the
		// parameterless constructor.
		if (!type.GetTypeInfo().IsValueType)
		{
			return null;
		}

		return Activator.CreateInstance(type);
	}
}
}
