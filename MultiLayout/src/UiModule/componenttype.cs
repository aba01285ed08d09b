using System;

namespace MultiLayout.UiModule
{
    /// <summary>
    /// DynArea, Graph and Menu are single bits, so types can be combined, e.g. Graph | Menu = 6.
    /// The other types hold one of them plus a bit of their own, so HasFlag still sorts them.
    /// </summary>
    [Flags]
    public enum ComponentType
    {
        DynArea = 1,
        Graph = 2,
        Menu = 4,
        General = DynArea | 0x10,
        Setting = Menu | 0x20,
        Unique = Graph | 0x40,
        ScanGraph = Graph | 0x80,
        Trend = Graph | 0x100,
        UiAuxiliary = Graph | 0x200,
        MixOneMutually = Graph | 0x400,
    }
}
