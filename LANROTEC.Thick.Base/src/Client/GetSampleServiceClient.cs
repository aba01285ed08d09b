/*
 * Mirrors a remote sampling service's settings and live state on the client side over an FObj
 * connection, exposing them as change-notifying properties. When the connection comes up,
 * ConnectNotify requests member 0 (parameters) and member 1 (state) and registers a sense
 * configuration. Replies and pushed info both pass through PushGetValue, which deserializes the
 * JSON and copies it into scalar properties and into the fixed-size Samples (3) and Features (2)
 * arrays. Apply sends the current settings back as member 0. GetTempFilterDatas calls remote
 * function 0, and its reply reaches the caller's callback through PushCallFunction.
 */
using FObjBase;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using System;
using System.Collections.Generic;
using System.Linq;
using LANROTEC.Thick.Base.IService;
using Misc;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Base.Client
{
	/// <summary>
	/// OptIn means only members marked [JsonProperty] are serialized, so the private backing fields
	/// stay out of the JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class GetSampleServiceClient : FObjServiceClient, IGetSampleService
	{
        [JsonProperty]
        public bool Enable
        {
            get { return mi; }
            set
            {
                // The equality guard makes NotifyPropertyChanged fire only on a real change, so
                // the full rewrite in PushGetValue notifies just the values that differ.
                if (mi == value) return;
                mi = value;
                NotifyPropertyChanged("Enable");
            }
        }
        [JsonProperty]
        public uint Velocity
        {
            get { return mj; }
            set
            {
                if (mj == value) return;
                mj = value;
                NotifyPropertyChanged("Velocity");
            }
        }
        [JsonProperty]
        public int Range
        {
            get { return mk; }
            set
            {
                if (mk == value) return;
                mk = value;
                NotifyPropertyChanged("Range");
            }
        }
        [JsonProperty]
        public int Window
        {
            get { return ml; }
            set
            {
                if (ml == value) return;
                ml = value;
                NotifyPropertyChanged("Window");
            }
        }

        [JsonProperty]
        public bool IsCheckByPercent
        {
            get { return mm; }
            set
            {
                if (mm == value) return;
                mm = value;
                NotifyPropertyChanged("IsCheckByPercent");
            }
        }
        /// <summary>
        /// These defaults (true, 2, 200) apply only until the first member-0 reply overwrites them.
        /// </summary>
        private bool mm = true;

        [JsonProperty]
        public double ErrPercent
        {
            get { return mn; }
            set
            {
                if (mn == value) return;
                mn = value;
                NotifyPropertyChanged("ErrPercent");
            }
        }
        private double mn = 2;

        [JsonProperty]
        public int ErrValue
        {
            get { return mo; }
            set
            {
                if (mo == value) return;
                mo = value;
                NotifyPropertyChanged("ErrValue");
            }
        }
        private int mo = 200;

        [JsonProperty]
        public SampleCell[] Samples
        {
            get { return mp; }
            set
            {
                // object.Equals compares array references here, so a change is raised only when a
                // different array instance is assigned. The in-place element updates in
                // PushGetValue never raise a Samples change.
                if (object.Equals(mp, value)) return;
                mp = value;
                NotifyPropertyChanged("Samples");
            }
        }
        /// <summary>
        /// The length of 3 caps how many sample cells are sent by Apply and taken from replies.
        /// init fills every slot.
        /// </summary>
        private SampleCell[] mp = new SampleCell[3];

        [JsonProperty]
        public int Search
        {
            get { return mq; }
            set
            {
                if (mq == value) return;
                mq = value;
                NotifyPropertyChanged("Search");
            }
        }
        int mq = 0;

        [JsonProperty]
        public SampleFeature[] Features
        {
            get { return mr; }
            set
            {
                if (object.Equals(mr, value)) return;
                mr = value;
                NotifyPropertyChanged("Features");
            }
        }
        private SampleFeature[] mr = new SampleFeature[2];

        [JsonProperty]
        public int PosOfGrid
        {
            get { return ms; }
            set
            {
                if (ms == value) return;
                ms = value;
                NotifyPropertyChanged("PosOfGrid");
            }
        }
        private int ms = 10;

        public void Apply()
        {
            // Select is deferred, so the cells are read when SerializeObject enumerates them.
            // PosOfGrid and the state-only cell fields (AD, SampleValue, MaxRelevancy and so on)
            // are not part of the parameters and are never sent.
            var pars = new GETSAMPLE_OBJ_INTERFACE.Pack_Params()
            {
                enable = this.Enable
                , velocity = this.Velocity
                , range = this.Range
                , window = this.Window
                , IsCheckByPercent = this.IsCheckByPercent
                , ErrPercent = this.ErrPercent
                , ErrValue = this.ErrValue
                , search = this.Search
                , samples = this.Samples.Select(sample => new GETSAMPLE_OBJ_INTERFACE.Pack_Params_SampleCell()
                {
                    enable = sample.Enable
                    , justForCheck = sample.JustForCheck
                    , orgad = sample.OrgAD
                    , position = sample.Position
                })
                , features = this.Features.Select(feature => new GETSAMPLE_OBJ_INTERFACE.Pack_Params_SampleFeature()
                {
                    enable = feature.Enable
                    , startpos = feature.StartPos
                    , endpos = feature.EndPos
                })
            };
            string info = JsonConvert.SerializeObject(pars);
			// Member id 0 is the same parameter member that ConnectNotify requests and case 0 of
			// PushGetValue decodes.
			CurrObjSys.SetValueEx(mConn, mServerID, ID, (ushort)0, info.StringToBytes());
		}
		
		/// <summary>
		/// Backing fields for Enable, Velocity, Range and Window, which start at their type
		/// defaults.
		/// </summary>
		private bool mi;
		private uint mj;
		private int mk;
		private int ml;
		public GetSampleServiceClient(uint id) : base(id) 
		{
            init();
		}

        public GetSampleServiceClient(uint serviceId, string connName)
            : base(serviceId, connName)
        {
            init();
        }

        void init()
        {
            // Both constructors call this so that every array slot holds an object. Without it,
            // Apply and PushGetValue would dereference null elements and throw a
            // NullReferenceException.
            for (int i = 0; i < Samples.Count(); i++) Samples[i] = new SampleCell();
            for (int i = 0; i < Features.Count(); i++) Features[i] = new SampleFeature();
        }
		public override void ConnectNotify(IFConn from)
		{
			base.ConnectNotify(from);
			if (from.IsConnected)
			{
				// Requests parameters (0) and then state (1). The answers arrive later through
				// PushGetValue, not as return values.
				CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)0);
				CurrObjSys.GetValueEx(mConn, mServerID, ID, (ushort)1);
                CurrObjSys.SenseConfigEx(mConn, mServerID, ID, uint.MaxValue, SENSE_CONFIG.ADD);
			}
		}
		/// <summary>
		/// memid 0 carries a Pack_Params JSON and memid 1 carries a Pack_State JSON. Any other id
		/// is ignored.
		/// </summary>
		public override void PushGetValue(IFConn from, uint srcid, ushort memid,byte[] infodata)
		{
			switch (memid)
			{
			    case 0:
					string info = infodata.BytesToString();
					var pars = JsonConvert.DeserializeObject<GETSAMPLE_OBJ_INTERFACE.Pack_Params>(info);
                    this.Enable = pars.enable;
                    this.Range = pars.range;
                    this.Velocity = pars.velocity;
                    this.Window = pars.window; 

                    this.IsCheckByPercent = pars.IsCheckByPercent;
                    this.ErrPercent = pars.ErrPercent;
                    this.ErrValue = pars.ErrValue;

                    // Copies only as many entries as both sides have. If 5 samples arrive, the
                    // first 3 are applied. If only 2 arrive, the third cell keeps its previous
                    // values.
                    for (int i = 0; i < Samples.Count() && i < pars.samples.Count(); i++)
                    {
                        var sample = pars.samples.ElementAt(i);
                        var sampleCell = Samples[i];
                        sampleCell.Enable = sample.enable;
                        sampleCell.JustForCheck = sample.justForCheck;
                        sampleCell.OrgAD = sample.orgad;
                        sampleCell.Position = sample.position;                        
                    }

                    // Search is set between the two loops and is not tied to either array.
                    this.Search = pars.search;

                    for (int i = 0; i < Features.Count() && i < pars.features.Count(); i++)
                    {
                        var feature = pars.features.ElementAt(i);
                        var sampleFeature = Features[i];
                        sampleFeature.Enable = feature.enable;
                        sampleFeature.StartPos = feature.startpos;
                        sampleFeature.EndPos = feature.endpos;
                    }

                    break;
                case 1:
			        string str = infodata.BytesToString();
                    var state = JsonConvert.DeserializeObject<GETSAMPLE_OBJ_INTERFACE.Pack_State>(str);
                    // State updates only the measured fields of existing cells and features; the
                    // parameter fields set by case 0 are left untouched.
                    this.PosOfGrid = state.posOfGrid;
                    for (int i = 0; i < Samples.Count() && i < state.samples.Count(); i++)
                    {
                        var sample = state.samples.ElementAt(i);
                        var sampleCell = Samples[i];
                        sampleCell.AD = sample.ad;
                        sampleCell.SampleValue = sample.value;
                    }

                    // The same bounded copy as above, limited here by the 2 Features slots.
                    for (int i = 0; i < Features.Count() && i < state.features.Count(); i++)
                    {
                        var feature = state.features.ElementAt(i);
                        var sampleFeature = Features[i];
                        sampleFeature.MaxRelevancy = feature.maxRelevancy;
                        sampleFeature.MaxOffset = feature.maxOffset;
                        sampleFeature.ScanData = feature.scanData;
                    }

                    break;
			}
        }

        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {
            // Pushed info is treated as a get reply, so an infoid of 0 or 1 updates parameters or
            // state exactly as a requested value would.
            this.PushGetValue(from, srcid, infoid, infodata);
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object AsyncDelegate, object AsyncState)
		{
			// funcid 0 matches the call made by GetTempFilterDatas. The JSON reply becomes nested
			// lists of TempFilterData and is handed to the AsyncCBHandler along with the caller's
			// original AsyncState.
			switch(funcid)
			{
                case 0:
                    {
                        string info = retdata.BytesToString();
                        var pars = JsonConvert.DeserializeObject<List<List<TempFilterData>>>(info);
                        (AsyncDelegate as AsyncCBHandler)(AsyncState, pars);
                        break;
                    }
            }
		}

        public void GetTempFilterDatas(AsyncCBHandler asyncCB, object asyncContext)
        {
            // Sends no argument data. The result is not returned here but delivered asynchronously
            // to asyncCB with asyncContext through PushCallFunction.
            CurrObjSys.CallFunctionEx(mConn, mServerID, ID, (ushort)0, null, asyncCB, asyncContext);
        }
    }
}
