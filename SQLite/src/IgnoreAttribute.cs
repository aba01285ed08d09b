using System;

namespace SQLite
{
    /// <summary>
    /// 忽略标记
    /// </summary>
    public class IgnoreAttribute : Attribute
    {
    }
}
