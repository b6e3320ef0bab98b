/*
 * Plain exception for group and team failures; its message is passed through unchanged.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Exceptions;

[Serializable]
public class MicrosoftGroupTeamException : Exception
{
    public MicrosoftGroupTeamException()
    {
    }

    public MicrosoftGroupTeamException(string message) : base(message)
    {
    }

    public MicrosoftGroupTeamException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
