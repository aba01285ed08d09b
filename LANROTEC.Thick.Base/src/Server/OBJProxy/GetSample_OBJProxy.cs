/*
 * Exposes a sample-acquisition service to remote clients through the object system, packing its
 * configuration as JSON under the PARAMS member and its live readings under the STATE member. The
 * constructor subscribes to change events on the service and on each element of its Samples and
 * Features arrays, and each handler sorts the changed property name into either a PARAMS push or a
 * STATE push. Remote writes go through SetValue, which copies the PARAMS fields back onto the
 * service and its elements and then calls Apply. CallFunction answers its one function request
 * asynchronously with the service's result serialized as JSON.
 */
using FObjBase;

using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.OBJ_INTERFACE;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.GETSAMPLE_OBJ_INTERFACE;
using LANROTEC.Thick.Base.Server;

using Misc;
using System;
using System.ComponentModel;
using System.Linq;
using static FObjBase.PollModule;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
	public class GetSample_OBJProxy : FObj
	{
		/// <summary>
		/// These marks are handed to the poll module together with this object, one per member, so
		/// a pending PARAMS push and a pending STATE push are registered separately.
		/// </summary>
		const int MARKNO_PUSH_PARAMS = 1;
		const int MARKNO_PUSH_STATE = 2;

		private LANROTEC.Thick.Base.IService.IGetSampleService mGetSampleService;

		public GetSample_OBJProxy(int objsys_idx, UInt32 id, 
			LANROTEC.Thick.Base.IService.IGetSampleService getSampleService)
		   : base(objsys_idx)
		{
			this.ID = id;
			mGetSampleService = getSampleService;
			mGetSampleService.PropertyChanged += mGetSampleService_PropertyChanged;

			// Handlers are attached only to the array elements present at construction; SetValue
			// later reaches elements by index in the same arrays.
			for (int i = 0; i < mGetSampleService.Samples.Length; i++)
			{
				mGetSampleService.Samples[i].PropertyChanged += mSampleCell_PropertyChanged;
			}

			for(int i = 0; i < mGetSampleService.Features.Length;i++)
			{
				mGetSampleService.Features[i].PropertyChanged += mSampleFeature_PropertyChanged;
			}
		}

		private void push_params()
		{
			byte[] infodata;
			// The read and the push run inside a delegate handed to the poll module rather than
			// inline. GetValue gets a null connection and source 0 because no requesting
			// connection is involved.
			PollModule.Current.Poll_JustOnce(() =>
			{
				GetValue(null, 0, (ushort)MEMID.PARAMS, out infodata);
				CurrObjSys.PushObjInfoEx(this, (ushort)MEMID.PARAMS, infodata);
			}, this, MARKNO_PUSH_PARAMS);
		}

		private void push_state()
		{
			byte[] infodata;
			PollModule.Current.Poll_JustOnce(() =>
			{
				GetValue(null, 0, (ushort)MEMID.STATE, out infodata);
				CurrObjSys.PushObjInfoEx(this, (ushort)MEMID.STATE, infodata);
			}, this, MARKNO_PUSH_STATE);
		}

		private void mSampleFeature_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Settings of a feature go to PARAMS and its computed results go to STATE. Any other
			// property name queues no push.
			if (e.PropertyName == "Enable" || e.PropertyName == "StartPos" || e.PropertyName == "EndPos")
			{
				push_params();
			}
			else if (e.PropertyName == "MaxRelevancy" || e.PropertyName == "MaxOffset" || e.PropertyName == "ScanData")
			{
				push_state();
			}
		}

		private void mSampleCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Cell settings go to PARAMS and the measured AD and sample value go to STATE.
			if (e.PropertyName == "Enable" || e.PropertyName == "JustForCheck" || e.PropertyName == "OrgAD"
				 || e.PropertyName == "Position")
			{
				push_params();
			}
			else if (e.PropertyName == "AD" || e.PropertyName == "SampleValue")
			{
				push_state();
			}
		}

		private void mGetSampleService_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Property names that are not listed in either branch are ignored.
			if (e.PropertyName == "Enable" || e.PropertyName == "Interval" || e.PropertyName == "Velocity" || e.PropertyName == "Range" || e.PropertyName == "Window" || e.PropertyName == "IsCheckByPercent"
				|| e.PropertyName == "ErrPercent" || e.PropertyName == "ErrValue" || e.PropertyName == "Search")
			{
				push_params();
			}
			else if(e.PropertyName == "PosOfGrid")
			{
				push_state();
			}
		}

		public override void GetValue(IFConn from, UInt32 srcid, ushort memid, out byte[] infodata)
		{
			infodata = null;
			switch (memid)
			{
				case (ushort)MEMID.PARAMS:
					Pack_Params p = new Pack_Params()
					{
						enable = mGetSampleService.Enable,
						range = mGetSampleService.Range,
						velocity = mGetSampleService.Velocity,
						window = mGetSampleService.Window,
						IsCheckByPercent = mGetSampleService.IsCheckByPercent,
						ErrPercent = mGetSampleService.ErrPercent,
						ErrValue = mGetSampleService.ErrValue,
						search = mGetSampleService.Search,
					};
					// Select is deferred, so the sample and feature values are read while
					// SerializeObject enumerates them below, not at this line.
					p.samples = mGetSampleService.Samples.Select(sample => new Pack_Params_SampleCell()
					{
						enable = sample.Enable,
						justForCheck = sample.JustForCheck,
						orgad = sample.OrgAD,
						position = sample.Position
					});
					p.features = mGetSampleService.Features.Select(feature => new Pack_Params_SampleFeature()
					{
						enable = feature.Enable,
						startpos = feature.StartPos,
						endpos = feature.EndPos
					});
					// StringToBytes turns the JSON text into the payload, and SetValue reverses it
					// with BytesToString, so both directions depend on the same text conversion.
					string str = JsonConvert.SerializeObject(p);
					infodata = Converter.StringToBytes(str);
					break;
				case (ushort)MEMID.STATE:
					Pack_State s = new Pack_State
					{
						posOfGrid = mGetSampleService.PosOfGrid,
						samples = mGetSampleService.Samples.Select(sample => new Pack_State_SampleCell()
						{
							ad = sample.AD,
							value = sample.SampleValue
						}),
						features = mGetSampleService.Features.Select(feature => new Pack_State_SampleFeature()
						{
							maxRelevancy = feature.MaxRelevancy,
							maxOffset = feature.MaxOffset,
							scanData = feature.ScanData
						})
					};
					string str_state = JsonConvert.SerializeObject(s);
					infodata = Converter.StringToBytes(str_state);
					break;
				default:
					infodata = null;
					break;
			}
		}

		public override void SetValue(IFConn from, UInt32 srcid, ushort memid, byte[] infodata)
		{
			// Only PARAMS is writable. A STATE or unknown member id falls through the switch and
			// changes nothing.
			switch ((MEMID)memid)
			{
				case MEMID.PARAMS:
					{
						string str = Misc.Converter.BytesToString(infodata);
						Pack_Params p = JsonConvert.DeserializeObject<Pack_Params>(str);

						mGetSampleService.Enable = p.enable;
						mGetSampleService.Range = p.range;
						mGetSampleService.Velocity = p.velocity;
						mGetSampleService.Window = p.window;
						mGetSampleService.IsCheckByPercent = p.IsCheckByPercent;
						mGetSampleService.ErrPercent = p.ErrPercent;
						mGetSampleService.ErrValue = p.ErrValue;
						mGetSampleService.Search = p.search;

						// Incoming and local elements are paired by index, stopping at the shorter
						// list. With 4 local samples and 2 incoming, indices 0 and 1 are
						// overwritten, indices 2 and 3 keep their values, and any surplus incoming
						// entries are dropped.
						for (int i = 0; i < mGetSampleService.Samples.Count(); i++)
						{
							if (i >= p.samples.Count())
							{
								break;
							}
							Pack_Params_SampleCell s_c = p.samples.ElementAt(i);
							SampleCell sc = mGetSampleService.Samples[i];
							sc.Enable = s_c.enable;
							sc.JustForCheck = s_c.justForCheck;
							sc.OrgAD = s_c.orgad;
							sc.Position = s_c.position;
						}
						for (int i = 0; i < mGetSampleService.Features.Count(); i++)
						{
							if (i >= p.features.Count())
							{
								break;
							}
							Pack_Params_SampleFeature s_f = p.features.ElementAt(i);
							SampleFeature sf = mGetSampleService.Features[i];
							sf.Enable = s_f.enable;
							sf.StartPos = s_f.startpos;
							sf.EndPos = s_f.endpos;
						}
						// Apply runs once, after every field and element has been assigned.
						mGetSampleService.Apply();
						break;
					}
			}
		}

		public override void CallFunction(IFConn from, UInt32 srcid, UInt32 magic, ushort funcid, byte[] infodata)
		{
			switch (funcid)
			{
				case (ushort)FUNCTION.GET_TEMP_FILTERDATAS:
					// The callback captures from, srcid, magic and funcid from this call, so the
					// reply reaches the requesting connection once the service delivers its
					// result. The async state argument is not used here and is passed as null.
					mGetSampleService.GetTempFilterDatas((context, retdata) => 
					{
						String json = JsonConvert.SerializeObject(retdata);
						CurrObjSys.PushCallFunctionEx(from, srcid, ID, magic, funcid, Converter.StringToBytes(json));
					}, null);
					break;
			}
		}
	}
}
