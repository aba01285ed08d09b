/*
 * Keeps the newest items of type T in memory under contiguous integer IDs. NewestID is the ID of
 * the last item, and the oldest item has ID NewestID - (list count - 1), so an ID maps to a list
 * index by subtraction. Add and AddRange append items, and once the list exceeds Capacity they
 * drop the oldest tenth while IDs keep counting up. Replace, Remove and Reset change items in
 * place. Each change that takes effect raises BufferChanged, and GetRecord answers ID-range
 * queries through a callback before it returns.
 */
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using FObjBase;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace LANROTEC.OBJComponents.Server
{
    /// <summary>
    /// id是递加的
    /// 没有delete，只有remove
    /// </summary>
    public class Buffer<T> : IBufferAdd<T>, INotifyPropertyChanged
    {
        /// <summary>
        /// Public so that derived classes such as BufferStorage can read it directly; index 0 holds
        /// the oldest item and the last index holds the newest.
        /// </summary>
        public List<T> list = new List<T>();

        public int NewestID { get; set; } = -1;
        /// <summary>
        /// Set to list.Count after each change this class makes.
        /// </summary>
        public int Count { get; private set; } = 0;


        public int Capacity { get; set; } = 1000;
        public event NotifyBufferChangedEventHandler<T> BufferChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public Buffer(int capacity = 1000)
        {
            Capacity = capacity;
        }
        /// <summary>
        /// Maps a list index to its ID: with NewestID 109 and 10 items the oldest ID is 100, so
        /// index 3 gives 103. Neither this method nor GetIndex checks ranges.
        /// </summary>
        public int GetID(int idx)
        {
            int oldestid = this.NewestID - (list.Count() - 1);
            return oldestid + idx;
        }

        /// <summary>
        /// Inverse of GetID: in the same case ID 105 gives index 5. An ID outside the buffer gives
        /// a negative index or one past the end, and Replace and Remove reject such an index.
        /// </summary>
        public int GetIndex(int id)
        {
            int oldestid = this.NewestID - (list.Count() - 1);
            return id - oldestid;
        }

        public void Add(T t)
        {

            list.Add(t);
            if(list.Count()> Capacity)
            {
                // Trimming removes the Capacity / 10 oldest items without touching NewestID, so
                // the remaining items keep their IDs. With Capacity 1000 and IDs 0..999, adding ID
                // 1000 leaves 901 items with IDs 100..1000.
                list.RemoveRange(0, Capacity / 10);
            }    
            NewestID++;
            Count = list.Count();
            //
            if (this.BufferChanged == null)
                return;
            this.BufferChanged(this, new NotifyBufferChangedEventArgs<T>()
            {
                Action = NotifyBufferChangedAction.Add,
                Items =new T[] { t } ,
                EndingID = NewestID,

            });
        }

        public void AddRange(IEnumerable<T> array)
        {
            list.AddRange(array);
            if (list.Count() > Capacity)
            {
                list.RemoveRange(0, Capacity / 10);
            }
            // NewestID advances by every item passed in, including any that the trim just removed,
            // so EndingID is the ID of the last item added.
            NewestID+=array.Count();
            Count = list.Count();
            this.BufferChanged?.Invoke(this, new NotifyBufferChangedEventArgs<T>()
            {
                Action = NotifyBufferChangedAction.Add,
                Items = array,
                EndingID = NewestID,
            });
        }

        public override string ToString()
        {
            return "{NewestID:"+ NewestID.ToString() + ", Count:"+Count.ToString()+"}";
        }

        public void Replace(int id, T t)
        {
            int idx = GetIndex(id);
            // An ID that is no longer or not yet in the buffer is ignored, and no event is raised.
            if (idx <0 || idx>= list.Count())
                return ;
            list[idx] = t;
            if (this.BufferChanged == null)
                return;
            this.BufferChanged(this, new NotifyBufferChangedEventArgs<T>()
            {
                Action = NotifyBufferChangedAction.Replace,
                Items = new T[] { t },
                EndingID = id,
            });
        }

        public void Remove(int id)
        {
            int idx = GetIndex(id);
            if(idx<0 ||idx >= list.Count())
                return;
            T t = list[idx];
            // IDs stay contiguous: the newer records move down one ID, the older ones keep theirs.
            list.RemoveAt(idx);
            NewestID--;
            Count--;
            if (this.BufferChanged == null)
                return;
            this.BufferChanged(this, new NotifyBufferChangedEventArgs<T>()
            {
                Action = NotifyBufferChangedAction.Remove,
                EndingID = id,
                Items = new T[] { t },

            });
        }
        public void Reset()
        {
            list.Clear();
            // Set back to -1 so that the next Add gets ID 0.
            this.NewestID = -1;
            Count = 0;
            BufferChanged?.Invoke(this, new NotifyBufferChangedEventArgs<T>() { Action = NotifyBufferChangedAction.Reset});
        }

        public void GetRecord(Int32 last_id, Int32 count, AsyncCBHandler asyncCB, object asyncContext)
        {
            if(list.Count==0)
            {
                asyncCB(asyncContext, new IService.GetRecordReponse<T>() { LastID = 0, Items = null });
                return;
            }
            Int32 start_index = last_id - count + 1;
            Int32 end_index = last_id;
            // 修正时间顺序，使旧数据ID起点为0
            Int32 oldest_id = NewestID - list.Count() + 1;
            Int32 newest_id = NewestID;
            Int32 oldest_index = -oldest_id;//oldest_id+oldest_index=0
            start_index += oldest_index;
            end_index += oldest_index;
            newest_id += oldest_index;
            oldest_id = 0;

            // A window that lies wholly before the oldest item or wholly after the newest item
            // gets the same answer as an empty buffer.
            if(end_index<0)
            {
                asyncCB(asyncContext,new IService.GetRecordReponse<T>() { LastID = 0,Items=null});
                return;
            }
            if (start_index>newest_id)
            {
                asyncCB(asyncContext, new IService.GetRecordReponse<T>() { LastID = 0, Items = null });
                return;
            }
            // A window that only partly overlaps the buffer is clamped: last_id 104 with count 20
            // becomes indices 0..4, which returns 5 items with LastID 104.
            if(start_index<0)
                start_index = 0;
            if (end_index >newest_id)
                end_index = newest_id;
            int cnt = end_index - start_index + 1;
            var arr = new T[cnt];
            for (int i = 0; i < cnt; i++)
                arr[i] = list[start_index + i];

            asyncCB(asyncContext, new IService.GetRecordReponse<T>() { LastID = end_index - oldest_index, Items = arr });
        }

        /// <summary>
        /// Ends the window at NewestID, which gives up to count of the newest items.
        /// </summary>
        public void GetRecord(Int32 count, AsyncCBHandler asyncCB, object asyncContext)
        {
            GetRecord(NewestID, count, asyncCB, asyncContext);
        }
    }
}
