/*
 * Defines the kinds of change a buffer can report, and the generic event and handler delegate
 * through which it sends those changes to subscribers as NotifyBufferChangedEventArgs<T>.
 */
using System;
namespace LANROTEC.OBJComponents.Common
{
    public enum NotifyBufferChangedAction : int
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Reset = 4,
        IsConnected = 5,
    }
    /// <summary>
    /// Implementing classes also implement &quot;INotifyPropertyChanged&quot;
    /// </summary>
    public interface INotifyBufferChanged<T>
    {
        event NotifyBufferChangedEventHandler<T> BufferChanged;
    }
    public delegate void NotifyBufferChangedEventHandler<T>(Object sender, NotifyBufferChangedEventArgs<T> e);
}
