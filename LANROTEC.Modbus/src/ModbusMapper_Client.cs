/*
 * Drives a Modbus TCP client from a periodic poll. Each UpdateInterval milliseconds it asks every
 * area to rebuild its read plans, then steps through the areas one request at a time and stores
 * returned coils and registers through SetModbusData. Writes queued by SetNameData are sent before
 * any read. Only one request is outstanding at once: isInCommunication is set when a request is
 * accepted and cleared in its callback, which calls NextPlan to start the next one. Connection
 * changes reset this state so that a reconnect starts a fresh cycle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace LANROTEC.Modbus
{
    public class ModbusMapper_Client : ModbusMapper
    {
        /// <summary>
        /// A pending write: the target mapping and the value handed to SetNameData.
        /// </summary>
        private class RegWrite
        {
            public DataToRegs dr;
            public object val;
            public RegWrite(DataToRegs dr, object val)
            {
                this.dr = dr;
                this.val = val;
            }
        }

        public ClientTCP mclient;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.TimeSpan actUpdateInterval;
        /// <summary>
        /// Measured time between the starts of two read cycles, which can exceed UpdateInterval
        /// when a poll arrives late.
        /// </summary>
        public System.TimeSpan ActUpdateInterval { get => actUpdateInterval;
            protected set
            {
                if (System.TimeSpan.Equals(this.actUpdateInterval, value))
                    return;
                this.actUpdateInterval = value;
                this.OnPropertyChanged(nameof(ActUpdateInterval));
            }
        }

        public int UpdateInterval = 200;

        Stopwatch mStopwatch = new Stopwatch();

        List<RegWrite> rws = new List<RegWrite>();
        int curr_area_idx = 0;
        /// <summary>
        /// True while one request is waiting for its callback; it stops NextPlan from sending
        /// another.
        /// </summary>
        bool isInCommunication = false;
        /// <summary>
        /// True from the start of a read cycle until NextPlan has walked past the last area;
        /// curr_area_idx is the area being drained.
        /// </summary>
        bool isUpdating = false;
        Plan p_doing = null;


        public ModbusMapper_Client(ClientTCP clienttcp)
        {
            this.mclient = clienttcp;

            FObjBase.PollModule.Current.Poll_Config(new FObjBase.PollModule.PollHandler(OnPoll_update));

            this.mclient.PropertyChanged += Mclient_PropertyChanged;
        }

        public override string ToString()
        {
            return mclient.ToString();
        }

        private void Mclient_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConnected")
            {
                // On disconnect, pending plans and the in-flight request are abandoned and the
                // stopwatch is stopped, so the next connection restarts timing from zero.
                if (mclient.IsConnected == false)
                {
                    foreach (var item in this.mAreaManager)
                        item.ClearPlanState();
                    this.isInCommunication = false;
                    this.p_doing = null;
                    this.isUpdating = false;
                    this.curr_area_idx = 0;
                    mStopwatch.Stop();
                }
                else
                {
                    // On reconnect every mapped value is flagged as changed, and any queued writes
                    // are discarded.
                    foreach (var item in this.mAreaManager)
                        item.SetAllIsPlcValueChanged();
                    this.rws.Clear();
                }
            }
        }

        void OnPoll_update()
        {
            if (mclient.IsConnected == false)
                return;

            if (!mStopwatch.IsRunning)
            {
                mStopwatch.Restart();
            }

            // A new cycle starts only once the interval has passed and the previous cycle has
            // finished all areas; otherwise the check repeats on the next poll.
            if (mStopwatch.ElapsedMilliseconds >= this.UpdateInterval)
            {
                if (!this.isUpdating)
                {
                    this.isUpdating = true;
                    this.ActUpdateInterval = mStopwatch.Elapsed;

                    mStopwatch.Restart();

                    foreach (var item in this.mAreaManager)
                    {
                        item.MakePlanReal();
                    }
                }
            }

            // Runs on every poll, not only at cycle start, so NextPlan gets another chance
            // whenever nothing is in flight.
            this.NextPlan();
        }

        void NextPlan()
        {
            if (this.isInCommunication)
                return;

            // Queued writes go first, one per free slot. If a write is accepted, isInCommunication
            // is set and no read is started until its callback.
            if (this.rws.Count() > 0)
                UpdateWriteData();

            if (this.isInCommunication)
                return;

            if (this.isUpdating)
            {
                this.p_doing = this.mAreaManager[this.curr_area_idx].GetNextPlan();
                if (this.p_doing != null)
                {
                    this.p_doing.isDoing = false;
                    UpdateReadData();
                }
                else
                {
                    // An area with no further plan moves the index on. The recursive call tries
                    // the next area in the same poll, and passing the last area ends the cycle and
                    // rewinds to area 0.
                    this.curr_area_idx++;
                    if (this.curr_area_idx < this.mAreaManager.Count())
                    {
                        this.NextPlan();
                    }
                    else
                    {
                        this.isUpdating = false;
                        this.curr_area_idx = 0;
                    }
                }
            }
        }

        void Do_01_callback(bool[] val, object obj)
        {
            var plan = obj as Plan;
            plan.isDoing = false;
            SetModbusData(PLCAddressArea.Coil, plan.addr, val);


            // Clearing the flag before NextPlan lets the callback chain straight into the next
            // queued write or read.
            this.isInCommunication = false;
            this.NextPlan();
        }

        void Do_03_callback(ushort[] val, object obj)
        {
            var plan = obj as Plan;
            plan.isDoing = false;
            SetModbusData(PLCAddressArea.Register, plan.addr, val);
            
            this.isInCommunication = false;
            this.NextPlan();
        }

        void Do_0F_callback(object obj)
        {
            this.isInCommunication = false;
            this.NextPlan();
        }

        void Do_10_callback(object obj)
        {
            this.isInCommunication = false;
            this.NextPlan();
        }


        public override void SetNameData(DataToRegs dr, object val)
        {
            var rw = new RegWrite(dr, val);
            this.rws.Add(rw);
        }

        void UpdateWriteData()
        {
            var reg = this.rws.First();
            this.rws.Remove(reg);
            reg.dr.isPlcValueChanged = true;
            switch (reg.dr.dataArea)
            {
                case PLCAddressArea.Coil:
                    // A nonzero return means the client did not take the request;
                    // isInCommunication stays false, so NextPlan goes on to reads.
                    if (mclient.Do_0F((ushort)reg.dr.addr, new bool[] { (bool)reg.dr.plcValue }, Do_0F_callback, null) != 0)
                        return;
                    break;
                case PLCAddressArea.Register:
                    if (mclient.Do_10((ushort)reg.dr.addr, (ushort[])reg.dr.plcValue, Do_10_callback, null) != 0)
                        return;
                    break;
            }

            this.isInCommunication = true;
        }

        void UpdateReadData()
        {
            switch (p_doing.area)
            {
                case PLCAddressArea.Coil:
                    if (mclient.Do_01((ushort)p_doing.addr, (ushort)p_doing.num, Do_01_callback, p_doing) != 0)
                        return;
                    break;
                case PLCAddressArea.Register:
                    if (mclient.Do_03((ushort)p_doing.addr, (ushort)p_doing.num, Do_03_callback, p_doing) != 0)
                        return;
                    break;
            }
            // Reached only when the client accepted the read; the plan stays marked in progress
            // until Do_01_callback or Do_03_callback clears it.
            this.p_doing.isDoing = true;
            this.isInCommunication = true;
        }
    }
}
