/// <summary>
/// Holds a nested enum naming three resource kinds: metal, oxygen and gold.
/// </summary>
public static class CollectablesData
{
    public enum ResourceType
    {
        Metal,
        Oxygen,
        Gold,
    }
}
