/*
 * Pairs a LimitationState category with a message. The constructor sets both through the
 * properties, and both stay writable afterwards.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;

public class LimitationData
{
    private string message;
    private LimitationState state;

    public LimitationData(LimitationState state, string message)
    {
        State = state;
        Message = message;
    }

    public string Message
    {
        get => message;
        set => message = value;
    }

    public LimitationState State
    {
        get => state;
        set => state = value;
    }
}
