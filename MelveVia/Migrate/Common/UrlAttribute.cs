/*
 * Attaches a URL string to a code element; Url can read or replace it.
 */
using System;

namespace MelveVia.Migrate.Common;

public class UrlAttribute : Attribute
{
	private string value = "";

	public UrlAttribute(string url)
	{
		value = url;
	}

	public string Url
	{
		get
		{
			return value;
		}
		set
		{
			this.value = value;
		}
	}
}
