/// <summary>
/// A match's three phases, numbered 0 to 2 in declaration order.
/// </summary>
public enum MatchState
{
    Preparing = 0,
    InProgress = 1,
    Finished = 2
}
