namespace ToolsModule;

/// <summary>
/// When a save recomputes the AutoSize parameters; the configuration stores the member names.
/// </summary>
public enum AutoSizeUpdateOnSaveMode
{
    Never,
    OnDirtySaveOnly,
    OnEverySave,
}
