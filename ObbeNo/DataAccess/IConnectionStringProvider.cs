namespace ObbeNo.DataAccess;

/// <summary>
/// Reads the main database's connection string from the program's settings, where the installer
/// utilities store it encrypted.
/// </summary>
public interface IConnectionStringProvider
{
    string GetConnectionString();

    /// <summary>
    /// Encrypts a connection string into the form that <see cref="GetConnectionString"/> reads.
    /// </summary>
    string Encrypt(string connectionString);
}
