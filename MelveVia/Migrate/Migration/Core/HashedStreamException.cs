/*
 * Signals a failure tied to a hashed stream and can carry the hash that was calculated. Error
 * handling that reads values through ICustomExceptionValueProvider gets that hash from
 * GetCustomExceptionValue.
 */
using MelveVia.Migrate.Common.Exceptions;
using JetBrains.Annotations;

namespace MelveVia.Migrate.Migration.Core;

[PublicAPI]
[Serializable]
public class HashedStreamException : Exception, ICustomExceptionValueProvider
{
    /// <summary>
    /// Stays empty unless the (message, calculatedHash) constructor is used.
    /// </summary>
    private string _calculatedHash = string.Empty;

    public HashedStreamException()
    {
    }
    
    public HashedStreamException(string message) : base(message)
    {
    }

    public HashedStreamException(string message, string calculatedHash) : base(message)
    {
        SetCalculatedHash(calculatedHash);
    }

    public HashedStreamException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public string CalculatedHash => _calculatedHash;
    private void SetCalculatedHash(string value)
    {
        _calculatedHash = value;
    }

    public object GetCustomExceptionValue()
    {
        return CalculatedHash;
    }
}
