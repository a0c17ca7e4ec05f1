/*
 * Asset holding one SnippetCategoryConfig per fixed SnippetCategory, each created inline so it
 * exists before anything is assigned in the Inspector; GetConfig maps an enum value to its field.
 */
using System;
using UnityEngine;

/// <summary>
/// SnippetLibrary mit FIXEN Kategorien.
/// Jede Kategorie ist ein eigenes Feld, in dem du z.B. 20 Snippets zuweisen kannst.
///
/// Bsp. in der UI: "Start" = 20 Snippets, "Loops" = 20 Snippets etc.
/// </summary>
[CreateAssetMenu(
    fileName = "SnippetLibrary",
    menuName = "Text/Snippet Library (Fixed Categories)"
)]
public class SnippetLibrary : ScriptableObject
{
    [Header("Optional: Root-Ordner für Auto-Import")]
    [Tooltip("Wenn gesetzt, nutzt 'Auto-Assign from Root Folder' diesen Pfad als Basis (z.B. Assets/Res/TextSnippets).")]
    public string snippetsRootFolder;

    [Header("Feste Kategorien")]
    public SnippetCategoryConfig start       = new SnippetCategoryConfig();
    public SnippetCategoryConfig loops       = new SnippetCategoryConfig();
    public SnippetCategoryConfig query       = new SnippetCategoryConfig();
    public SnippetCategoryConfig math        = new SnippetCategoryConfig();
    public SnippetCategoryConfig requests    = new SnippetCategoryConfig();
    public SnippetCategoryConfig logs        = new SnippetCategoryConfig();
    public SnippetCategoryConfig errors      = new SnippetCategoryConfig();
    public SnippetCategoryConfig warnings    = new SnippetCategoryConfig();
    public SnippetCategoryConfig glitched    = new SnippetCategoryConfig();

    /// <summary>
    /// Each named case returns its own field; any other value, such as an integer cast to
    /// SnippetCategory, falls back to the start config instead of throwing, so null only comes back
    /// if a field itself was set to null.
    /// </summary>
    public SnippetCategoryConfig GetConfig(SnippetCategory category)
    {
        return category switch
        {
            SnippetCategory.Start    => start,
            SnippetCategory.Loops    => loops,
            SnippetCategory.Query    => query,
            SnippetCategory.Math     => math,
            SnippetCategory.Requests => requests,
            SnippetCategory.Logs     => logs,
            SnippetCategory.Errors   => errors,
            SnippetCategory.Warnings => warnings,
            SnippetCategory.Glitched => glitched,
            _                        => start
        };
    }
}
