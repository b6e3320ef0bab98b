/*
 * Exception for a missing attribute; the two-string constructor folds the property name into the
 * message as "{message} Property: {propertyName}".
 */
namespace MelveVia.Web.API.Helpers.ConfigSettings;
using System;

public class AttributeNotFoundException : Exception
{
    public AttributeNotFoundException(string message) : base(message) { }
    public AttributeNotFoundException(string message, Exception innerException) : base(message, innerException) {}
    public AttributeNotFoundException(string message, string propertyName) : base($"{message} Property: {propertyName}") {}
}
