/*
 * Attribute that carries a single integer, passed to its constructor and exposed through a
 * settable Index.
 */
using System;

namespace SQLite
{
    public class PropertyIndexAttribute : Attribute
    {
        public int Index { get; set; }

        public PropertyIndexAttribute(int index)
        {
            Index = index;
        }
    }
}
