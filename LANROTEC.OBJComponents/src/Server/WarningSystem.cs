/*
 * Tracks active alarms by error code along with a history of alarm changes. ReasonList holds at
 * most one active entry per code: an ON adds it, an OFF removes it, and a repeated ON or an OFF
 * with nothing active is ignored without touching the history. Every accepted change is also
 * appended to NewestList, which an Init overload must set before Add is called, and IsRinging
 * stays set while any alarm is active.
 */
using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using FObjBase;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace LANROTEC.OBJComponents.Server
{
    public class WarningSystem : INotifyPropertyChanged, IWarningService
    {
        public bool Enable { get; set; }
        public bool IsRinging { get; private set; } = false;
        public IBuffer<LanrotecData_WarningHistory> ReasonList { get; private set; }
        public IBuffer<LanrotecData_WarningHistory> NewestList { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public WarningSystem()
        {
            this.Enable = true;

            // ReasonList is set only here; Add casts it to Buffer<T> to search the entries and
            // remove them by ID.
            ReasonList = new Buffer<LanrotecData_WarningHistory>(1000);
        }
        public void Init()
        {
            NewestList = new BufferStorage<LanrotecData_WarningHistory>("warning_newest.csv", 5, 1000);
        }
        /// <summary>此用于测试时使用
        /// 
        /// </summary>
        /// <param name="newestList"></param>
        public void Init(IBufferAdd<LanrotecData_WarningHistory> newestList)
        {
            NewestList = newestList;
        }
        public void Reset()
        {
            // Clearing ReasonList lets a later ON for a code that was active be accepted again.
            ReasonList.Reset();
            IsRinging = false;
        }
        public void Silence()
        {
            // Stops the ringing but keeps the active alarms; the next accepted Add while alarms
            // are active sets IsRinging again.
            IsRinging = false;
        }
        public void Add(int errcode, string description, ERR_STATE state)
        {
            Add(errcode, description, state, "");
        }
        public void Add(int errcode, string description, ERR_STATE state, string accessory)
        {
            // While disabled, calls are dropped entirely: neither list nor IsRinging changes.
            if (!Enable)
                return;

            var warn = new LanrotecData_WarningHistory();
            warn.Time = DateTime.Now;
            warn.ErrCode = errcode;
            warn.Description = description;
            warn.State = state;
            warn.Accessory = accessory;

            //查找之前是否有相同的警报
            LanrotecData_WarningHistory oldwarn = null;
            var reasons = ReasonList as Buffer<LanrotecData_WarningHistory>;
            int oldid = 0;
            if (reasons.Count > 0)
            {
                int oldindex = reasons.list.FindIndex(e => e.ErrCode == errcode);
                if (oldindex >= 0)
                {
                    // GetID turns the list position into the buffer ID that Remove needs.
                    oldid = reasons.GetID(oldindex);
                    oldwarn = reasons.list[oldindex];
                }
            }

            // For example, an ON for code 5 adds it and rings. A second ON for 5 returns early. An
            // OFF for 5 removes it, and with no alarm left Reset clears IsRinging. A state other
            // than ON or OFF changes no active alarm but is still recorded in NewestList.
            switch (state)
            {
                case ERR_STATE.ON:
                    if (oldwarn != null)
                        return;
                    reasons.Add(warn.Clone());
                    break;
                case ERR_STATE.OFF:
                    if (oldwarn == null)
                        return;
                    oldwarn.State = state;
                    reasons.Remove(oldid);
                    break;
            }

            var newest = NewestList as IBufferAdd<LanrotecData_WarningHistory>;
            newest.Add(warn);

            // Reset here only clears IsRinging, since ReasonList is already empty.
            if (reasons.Count > 0)
                IsRinging = true;
            else
                Reset();
        }
        /// <summary>
        /// PLCSwitch 到 远程对象 的所有属性名收集
        /// </summary>
        /// <returns></returns>
        public string[] GetPropertys()
        {
            // Enable is the only property listed.
            return new string[] { nameof(Enable) };
        }
    }
}
