/// <summary>
/// Serializable pair of a ResearchObj and its required integer level.
/// </summary>
[System.Serializable]
public struct ResearchRequirement
{
    public ResearchObj research;
    public int levelRequire;
}
