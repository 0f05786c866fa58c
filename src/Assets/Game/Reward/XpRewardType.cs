/// <summary>
/// Names three reward kinds; Gold is zero, so an unset value defaults to it.
/// </summary>
public enum XpRewardType
{
    Gold,
    Gems,
    Chest
}
