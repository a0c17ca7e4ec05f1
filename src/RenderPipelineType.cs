/// <summary>
/// Enum of render pipeline kinds, with Unknown as the last choice.
/// </summary>
public enum RenderPipelineType
{
    BuiltIn,
    HDRP,
    URP,
    Unknown
}
