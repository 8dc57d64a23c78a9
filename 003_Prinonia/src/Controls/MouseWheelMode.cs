namespace Prinonia.Controls
{
    /// <summary>
    /// When the mouse wheel spins a picker's number.
    /// </summary>
    public enum MouseWheelMode
    {
        Disabled,
        Enabled,
        EnabledWhenFocused
    }
}
