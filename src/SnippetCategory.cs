/// <summary>
/// Nine snippet categories numbered from zero, with Start as the default.
/// </summary>
public enum SnippetCategory
{
    Start = 0,
    Loops = 1,
    Query = 2,
    Math = 3,
    Requests = 4,
    Logs = 5,
    Errors = 6,
    Warnings = 7,
    Glitched = 8
}
