/// <summary>
/// Lists three skin tiers; Base is zero, so an unset field defaults to it.
/// </summary>
public enum SkinType
{
    Base,
    Rare,
    Legendary
}
