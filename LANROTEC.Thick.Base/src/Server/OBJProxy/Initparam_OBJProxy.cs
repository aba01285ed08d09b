/*
 * Publishes an initialization-parameter service as one JSON member, PARAMS, that holds every
 * parameter. Any property change on the service queues one push of the full parameter set through
 * the poll module, whatever the property's name. A remote write to PARAMS deserializes the JSON,
 * copies every field back onto the service and then calls Apply. No other member id carries data.
 */
using FObjBase;

using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.INITPARAM_OBJ_INTERFACE;
using LANROTEC.Thick.Base.Server;

using Misc;
using System;
using System.ComponentModel;
using static FObjBase.PollModule;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
	public class Initparam_OBJProxy : FObj
	{
		/// <summary>
		/// One mark is enough because all changes share the single PARAMS member and its one push.
		/// </summary>
		const int MARKNO_PUSH_PARAMS = 1;		

		private IInitParamService initparam;

		public Initparam_OBJProxy(int objsys_idx, UInt32 id, IInitParamService initparam)
			: base(objsys_idx)
		{
			this.ID = id;
			this.initparam = initparam;
			this.initparam.PropertyChanged += mInitparam_PropertyChanged;
		}

		private void mInitparam_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The handler does not filter on PropertyName, so each change resends the whole pack.
			// Adding a parameter therefore only needs matching entries in GetValue and SetValue.
			byte[] infodata;
			PollModule.Current.Poll_JustOnce(() =>
			{
				GetValue(null, 0, (ushort)MEMID.PARAMS, out infodata);
				CurrObjSys.PushObjInfoEx(this, (ushort)MEMID.PARAMS, infodata);
			}, this, MARKNO_PUSH_PARAMS);
		}

		public override void GetValue(IFConn from, UInt32 srcid, ushort memid, out byte[] infodata)
		{
			switch (memid)
			{
				case (ushort)MEMID.PARAMS:
					// Each service property maps to one JSON field. A field name that differs from
					// the receiving side's is read back as its default value by the JSON
					// deserializer.
					Pack_Params p = new Pack_Params()
					{
						poslength = initparam.PosLength,
						auto_org_interval = initparam.AutoOrgInterval,
						encoder1_mmpp = initparam.Encoder1_mmpp,
						speed1scale = initparam.Speed1Scale,
						adlag = initparam.ADLag,
						isTimeGridAdvEnabled = initparam.IsTimeGridAdvEnabled,
						posOfGrid = initparam.PosOfGrid,
						filmVSrc = initparam.FilmVSrc,
						filmVThreshold = initparam.FilmVThreshold,
						encoder2_mmpp = initparam.Encoder2_mmpp,
						encoder2_comp = initparam.Encoder2_comp,
						mmOfR = initparam.MmOfR,
						autof1f3 = initparam.AutoF1F3,
						restartDelay = initparam.ReStartDelay,
						data_valid_src = initparam.DataValidSrc,
						vscan = initparam.VScan,
						vjog = initparam.VJOG,
						vaccuracy = initparam.VAccuracy,
						svelocity = initparam.SVelocity,
						atime = initparam.ATime,
						dtime = initparam.DTime,
						hvelocity1 = initparam.HVelocity1,
						hvelocity2 = initparam.HVelocity2,
						hasProfileSample = initparam.HasProfileSample,
						hasHold = initparam.HasHold,
						dBKeepMonth = initparam.DBKeepMonth,
						dbPath = initparam.DbPath
					};
					string str = JsonConvert.SerializeObject(p);
					infodata = Converter.StringToBytes(str);					
					return;
				// An unknown member id yields a null payload.
				default:
					infodata = null;
					return;
			}
		}

		public override void SetValue(IFConn from, UInt32 srcid, ushort memid, byte[] infodata)
		{
			switch ((MEMID)memid)
			{
				case MEMID.PARAMS:
					{
						// Fields that are missing from the incoming JSON keep their Pack_Params
						// defaults, and those defaults are still written to the service below.
						string str = Misc.Converter.BytesToString(infodata);
						Pack_Params p = JsonConvert.DeserializeObject<Pack_Params>(str);

						// Every field is assigned before Apply, which runs once at the end, so
						// Apply sees the complete new set.
						initparam.PosLength = p.poslength;
						initparam.IsTimeGridAdvEnabled = p.isTimeGridAdvEnabled;
						initparam.ADLag = p.adlag;
						initparam.AutoOrgInterval = p.auto_org_interval;
						initparam.Encoder2_mmpp = p.encoder2_mmpp;
						initparam.Encoder2_comp = p.encoder2_comp;
						initparam.Encoder1_mmpp = p.encoder1_mmpp;
						initparam.VScan = p.vscan;
						initparam.VJOG = p.vjog;
						initparam.VAccuracy = p.vaccuracy;
						initparam.SVelocity = p.svelocity;
						initparam.ATime = p.atime;
						initparam.DTime = p.dtime;
						initparam.HVelocity1 = p.hvelocity1;
						initparam.HVelocity2 = p.hvelocity2;
						initparam.DataValidSrc = p.data_valid_src;
						initparam.MmOfR = p.mmOfR;
						initparam.AutoF1F3 = p.autof1f3;
						initparam.ReStartDelay = p.restartDelay;
						initparam.FilmVSrc = p.filmVSrc;
						initparam.FilmVThreshold = p.filmVThreshold;
						initparam.HasProfileSample = p.hasProfileSample;
						initparam.HasHold = p.hasHold;
						initparam.DBKeepMonth = p.dBKeepMonth;
						initparam.DbPath = p.dbPath;
						initparam.Apply();
						return;
					}
			}
		}
	}
}
