/*
 * Describes a sized record buffer with Count, Capacity and NewestID, where records are fetched
 * only through callbacks: results arrive via AsyncCBHandler together with the caller's context
 * object.
 */
using FObjBase;
using System.ComponentModel;
using LANROTEC.OBJComponents.Common;

namespace LANROTEC.OBJComponents.IService
{
    /// <summary>
    /// 对于使用Buffer的特别注意，GetRecord SQLite会访问硬盘，应该使用Async,以避免阻塞线程
    /// </summary>
    public interface IBuffer<T> : INotifyBufferChanged<T>, INotifyPropertyChanged
    {
        int NewestID { get; }
        int Count { get; }
        int Capacity { get; set; }
        void Reset();
        void GetRecord(int last_id, int count, AsyncCBHandler asyncCB, object asyncContext);//同步请求有返回值会造成死锁
        void GetRecord(int count, AsyncCBHandler asyncCB, object asyncContext);
    }
}
