/// <summary>
/// Where the update of one secondary machine stands (the machine update window's icon column).
/// </summary>
public enum UpdateState
{
    Pending,
    InProgress,
    Complete,
    Failed
}
