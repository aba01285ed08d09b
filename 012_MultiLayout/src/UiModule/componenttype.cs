using System;

namespace MultiLayout.UiModule
{
    /// <summary>
    /// The values are single bits, so types can be combined, e.g. Graph | Menu = 6.
    /// </summary>
    [Flags]
    public enum ComponentType
    {
        DynArea = 1,
        Graph = 2,
        Menu = 4,
    }
}
