using System;

namespace PelteMex.AseActionCommon
{
    /// <summary>
    /// The groups an action is listed under; an action may be in several.
    /// </summary>
    [Flags]
    public enum ActionCategory
    {
        Font = 1,
        SizePosition = 2,
        String = 4,
        System = 8,
        SystemKeyboard = 16
    }

    /// <summary>
    /// Carried as an action's tag: whether it is listed by default or only for power users, and whether a block editor may show it as a
    /// condition (bool) or a property.
    /// </summary>
    [Flags]
    public enum ActionFlags
    {
        Default = 1,
        PowerUser = 2,
        AvailableBool = 4,
        AvailableProperty = 8
    }

    /// <summary>
    /// The kind of number slider a NumSlider parameter shows; no kind is named yet, so every
    /// slider has the default.
    /// </summary>
    public enum ActionNumberSliderType
    {
    }
}
