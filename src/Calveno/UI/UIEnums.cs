namespace Calveno.UI
{
    /// <summary>What a LuaMonoBehaviour event entry listens to.</summary>
    public enum EventType
    {
        Click,
        DoubleClick,
        LongPress,
        Gestures,
        Toggle,
        ToggleGroup,
        Slider,
        PopWindow,
        InputField,
        Trigger,
        InputKey,
        DropDown
    }

    /// <summary>What a LuaMonoBehaviour bind entry hands to Lua.</summary>
    public enum BindType
    {
        GameObject,
        List_GameObject,
        Spine,
        String
    }

    public enum PopType
    {
        None,
        Tabs,
        Title
    }

    public enum AnchorPresets
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleCenter,
        StretchAll
    }
}
