/*
 * Carries one buffer change for listeners: the action, the affected items with their ending ID and
 * count, and the buffer's newest ID and size.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace LANROTEC.OBJComponents.Common
{
    public class NotifyBufferChangedEventArgs<T> : EventArgs
    {
        public NotifyBufferChangedAction Action { get; set; }
        public IEnumerable<T> Items { get; set; }
        public int EndingID { get; set; }
        public int Count { get; set; }

        public int BufferNewestID { get; set; }
        public int BufferCount { get; set; }
    }
}
