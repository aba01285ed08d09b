/*
 * Exposes an IScanCorrService through an FObj. GetValue turns service state into JSON text encoded
 * as bytes under member ids 1 to 9, SetValue writes the enable flag (2) and the valid range (9),
 * and CallFunction starts, clears or smooths a group. The constructor subscribes to property
 * changes on the service and on its Group0 and Group1. Each change hands PollModule an action that
 * reads the matching member with GetValue and sends it through CurrObjSys.PushObjInfoEx under the
 * same id. Push, get and set all use one numbering, so the numbers in the handlers and in the
 * switches must stay in step.
 */
using System;
using System.Linq;

using FObjBase;
using Misc;

using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.SCANCORR_OBJ_INTERFACE;
using LANROTEC.Thick.Base.Common;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
    public class ScanCorr_OBJProxy : FObjBase.FObj
    {
        /// <summary>
        /// Mark numbers passed to PollModule with each scheduled push, one per kind of pushed
        /// member. AvgAD and DataReady changes in both groups share MARKNO_PUSH_GROUP_PARAMS
        /// because member 4 carries the averages of both groups.
        /// </summary>
        const int MARKNO_PUSH_GROUP_PARAMS = 1, MARKNO_PUSH_GROUP0_FORW = 2, MARKNO_PUSH_GROUP0_BACKW = 3, MARKNO_PUSH_GROUP1_FORW = 4, MARKNO_PUSH_GROUP1_BACKW = 5;
        const int MARKNO_PUSH_PROGRESS = 6;
        const int MARKNO_PUSH_START_PARAMS = 7;
        const int MARKNO_PUSH_ENABLE = 8;
        const int MARKNO_PUSH_VALIDRANGE = 9;

        /// <summary>
        /// The service behind every get, set and call. The service and its Group0 and Group1 must
        /// be non-null when the proxy is built, because the constructor subscribes to all three.
        /// </summary>
        IScanCorrService mScanCorr;
        public ScanCorr_OBJProxy(int objsys_idx,uint id, IScanCorrService scancorr) : base(objsys_idx)
        {
            ID = id;
            mScanCorr = scancorr;
            // The group handlers attach to the Group0 and Group1 objects present at this moment; a
            // group object placed on the service later is not watched.
            mScanCorr.PropertyChanged += MScanCorr_PropertyChanged;
            mScanCorr.Group0.PropertyChanged += Group0_PropertyChanged;
            mScanCorr.Group1.PropertyChanged += Group1_PropertyChanged;
        }

        /// <summary>
        /// Maps Group0 property names to member ids: AvgAD or DataReady to 4, ForwDatas to 5 and
        /// BackwDatas to 6. Any other property name is ignored.
        /// </summary>
        private void Group0_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AvgAD" || e.PropertyName == "DataReady")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    // GetValue is called with a null connection and srcid 0 and uses neither, so
                    // the pushed bytes match what a client reading member 4 receives.
                    this.GetValue(null, 0, 4, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 4, infodata);
                }, this,MARKNO_PUSH_GROUP_PARAMS);
            }
            else if (e.PropertyName == "ForwDatas")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 5, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 5, infodata);
                }, this, MARKNO_PUSH_GROUP0_FORW);
            }
            else if (e.PropertyName == "BackwDatas")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 6, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 6, infodata);
                }, this, MARKNO_PUSH_GROUP0_BACKW);
            }
        }
        /// <summary>
        /// Works like the Group0 handler but uses member ids 7 and 8 for the forward and backward
        /// data. Member 4 is shared because it reports the averages of both groups.
        /// </summary>
        private void Group1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AvgAD" || e.PropertyName == "DataReady")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 4, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 4, infodata);
                }, this, MARKNO_PUSH_GROUP_PARAMS);
            }
            else if (e.PropertyName == "ForwDatas")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 7, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 7, infodata);
                }, this, MARKNO_PUSH_GROUP1_FORW);
            }
            else if (e.PropertyName == "BackwDatas")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 8, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 8, infodata);
                }, this, MARKNO_PUSH_GROUP1_BACKW);
            }
        }

        /// <summary>
        /// Progress or Ing pushes member 1; ScanTimer, SmoothFactor, PosLen or PosOfGrid push 3;
        /// Enable pushes 2; ValidBegin or ValidEnd push 9. Any other property name is ignored.
        /// </summary>
        private void MScanCorr_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Progress" || e.PropertyName == "Ing")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 1, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 1, infodata);
                }, this, MARKNO_PUSH_PROGRESS);
            }
            else if (e.PropertyName == "ScanTimer" || e.PropertyName == "SmoothFactor" || e.PropertyName == "PosLen" || e.PropertyName == "PosOfGrid")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 3, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 3, infodata);
                }, this, MARKNO_PUSH_START_PARAMS);
            }
            else if (e.PropertyName == "Enable")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 2, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 2, infodata);
                }, this, MARKNO_PUSH_ENABLE);
            }
            else if (e.PropertyName == "ValidBegin" || e.PropertyName == "ValidEnd")
            {
                PollModule.Current.Poll_JustOnce(() =>
                {
                    byte[] infodata;
                    this.GetValue(null, 0, 9, out infodata);
                    this.CurrObjSys.PushObjInfoEx(this, 9, infodata);
                }, this, MARKNO_PUSH_VALIDRANGE);
            }
        }
        #region ... ... ...
        /// <summary>
        /// The payload is JSON text carried as bytes. Function 1 sets SmoothFactor and ScanTimer
        /// and then starts the given group, 2 clears a group, and 3 sets SmoothFactor and smooths a
        /// group. Other function ids do nothing.
        /// </summary>
        public override void CallFunction(IFConn from, UInt32 srcid, UInt32 magic, UInt16 funcid, byte[] infodata)
        {
            switch(funcid)
            {
                case 1:
                    {
                        string infojson = Converter.BytesToString(infodata);
                        Pack_CallStart pack = JsonConvert.DeserializeObject<Pack_CallStart>(infojson);
                        mScanCorr.SmoothFactor = pack.smoothfactor;
                        mScanCorr.ScanTimer = pack.scantimer;
                        mScanCorr.Start(pack.groupindex);
                    }
                    break;
                case 2:
                    {
                        string infojson = Converter.BytesToString(infodata);
                        Pack_ClearRequest pack = JsonConvert.DeserializeObject<Pack_ClearRequest>(infojson);
                        mScanCorr.Clear(pack.groupindex);
                    }
                    break;
                case 3:
                    {
                        string infojson = Converter.BytesToString(infodata);
                        // The smooth request reuses Pack_CallStart, but only smoothfactor and
                        // groupindex are read; the service's ScanTimer is left as it was.
                        Pack_CallStart pack = JsonConvert.DeserializeObject<Pack_CallStart>(infojson);
                        mScanCorr.SmoothFactor = pack.smoothfactor;
                        mScanCorr.Smooth(pack.groupindex);
                    }
                    break;
                default:
                    infodata = null;
                    break;
                    
            }
        }
            
        /// <summary>
        /// Every member is returned as JSON text converted to bytes: 1 is progress and ing, 2 is
        /// the Enable bool on its own, 3 is the start parameters, 4 is both groups' AvgAD, 5 to 8
        /// are the forward and backward data of Group0 and then Group1, and 9 is the valid range.
        /// An unknown id yields null.
        /// </summary>
        public override void GetValue(IFConn from, UInt32 srcid, UInt16 memid, out byte[] infodata)
        {
            switch(memid)
            {
                case 1:
                    {
                        Pack_GetState pack = new Pack_GetState();
                        pack.progress = mScanCorr.Progress;
                        pack.ing = mScanCorr.Ing;
                        string infojson = JsonConvert.SerializeObject(pack);
                        infodata = Converter.StringToBytes(infojson);
                    }
                    break;
                case 2:
                    {
                        // The bool is serialized on its own as JSON true or false, the same form
                        // that SetValue member 2 parses back.
                        string infojson = JsonConvert.SerializeObject(mScanCorr.Enable);
                        infodata = Converter.StringToBytes(infojson);
                    }
                    break;
                case 3:
                    {
                        Pack_StartParams pack = new Pack_StartParams();
                        pack.scantimer = mScanCorr.ScanTimer;
                        pack.smoothfactor = mScanCorr.SmoothFactor;
                        pack.posofgrid = mScanCorr.PosOfGrid;
                        pack.poslen = mScanCorr.PosLen;
                        string infojson = JsonConvert.SerializeObject(pack);
                        infodata = Converter.StringToBytes(infojson);
                    }
                    break;
                case 4:
                    {
                        Pack_GroupParams pack = new Pack_GroupParams();
                        pack.avgad0 = mScanCorr.Group0.AvgAD;
                        pack.avgad1 = mScanCorr.Group1.AvgAD;
                        string infojson = JsonConvert.SerializeObject(pack);
                        infodata = Converter.StringToBytes(infojson);
                    }
                    break;
                case 5:
                    {
                        // The data collections are serialized whole for every read or push, so the
                        // payload size grows with the amount of collected data.
                        string infojson = JsonConvert.SerializeObject(mScanCorr.Group0.ForwDatas);
                        infodata = Converter.StringToBytes(infojson);
                    }
                    break;
                case 6:
                    {
                        string infojson = JsonConvert.SerializeObject(mScanCorr.Group0.BackwDatas);
                        infodata = Converter.StringToBytes(infojson);
                    }
                    break;
                case 7:
                    {
                        string infojson = JsonConvert.SerializeObject(mScanCorr.Group1.ForwDatas);
                        infodata = Converter.StringToBytes(infojson);
                    }
                    break;
                case 8:
                    {
                        string infojson = JsonConvert.SerializeObject(mScanCorr.Group1.BackwDatas);
                        infodata = Converter.StringToBytes(infojson);
                    }
                    break;
                case 9:
                    {
                        Pack_ValidRange v = new Pack_ValidRange();
                        v.begin = mScanCorr.ValidBegin;
                        v.end = mScanCorr.ValidEnd;
                        string infojson = JsonConvert.SerializeObject(v);
                        infodata = Converter.StringToBytes(infojson);

                    }
                    break;
                default:
                    infodata = null;
                    break;
            }
        }
        /// <summary>
        /// Only members 2 and 9 can be written, and other ids are ignored. Each write sets the
        /// properties first and then calls Apply.
        /// </summary>
        public override void SetValue(IFConn from, UInt32 srcid, UInt16 memid, byte[] infodata)
        {
            switch(memid)
            {
                case 2:
                    {
                        string infojson = Converter.BytesToString(infodata);
                        bool b = JsonConvert.DeserializeObject<bool>(infojson);
                        mScanCorr.Enable = b;
                        mScanCorr.Apply();
                    }
                    break;
                case 9:
                    {
                        string infojson = Converter.BytesToString(infodata);
                        Pack_ValidRange pack = JsonConvert.DeserializeObject<Pack_ValidRange>(infojson);
                        // Both ends are assigned before Apply is called, so Apply runs once with
                        // the new range rather than once per end.
                        mScanCorr.ValidBegin = pack.begin;
                        mScanCorr.ValidEnd = pack.end;
                        mScanCorr.Apply();
                    }
                    break;
            }
            
        }
        #endregion
    }
}
