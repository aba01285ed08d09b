/*
 * Exposes a reject service to remote clients as five members: PARAMS, POSINFO and three data
 * arrays, each serialized with its pack type's ToBytes. A change event is routed by property name
 * to the member that holds it, and each member is queued under its own mark so pushes for
 * different members stay separate. Only PARAMS can be written remotely, guarded by TryParse and
 * followed by Apply. The two constructors have the same effect and take the service and the id in
 * either order.
 */
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.REJECT_OBJ_INTERFACE;
using LANROTEC.Thick.Base.Server;
using FObjBase;
using Misc;
using System;
using System.ComponentModel;
using static FObjBase.PollModule;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{
	/// <summary>
	/// 远端访问在线反馈自动修正对象
	/// </summary>
	public class Reject_OBJProxy : FObj
	{
		/// <summary>
		/// There is one mark per member, matching the five branches of the change handler.
		/// </summary>
		const int MARKNO_PUSH_PARAMS = 1;
		const int MARKNO_PUSH_POSINFO = 2;
		const int MARKNO_PUSH_FILTERDATAS = 3;
		const int MARKNO_PUSH_REJECTDATAS = 4;
		const int MARKNO_PUSH_SIGMADATAS = 5;

		private LANROTEC.Thick.Base.IService.IRejectService mRejectService;

		public Reject_OBJProxy(int objsys_idx, UInt32 id,
			 LANROTEC.Thick.Base.IService.IRejectService rejectService)
			: base(objsys_idx)
		{

			mRejectService = rejectService;
			this.ID = id;
			mRejectService.PropertyChanged += mRejectService_PropertyChanged;
		}

		public Reject_OBJProxy(int objsys_idx,LANROTEC.Thick.Base.IService.IRejectService rejectService,UInt32 id)
			: base(objsys_idx)
		{

			mRejectService = rejectService;
			this.ID = id;
			mRejectService.PropertyChanged += mRejectService_PropertyChanged;
		}


		private void mRejectService_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Settings go to PARAMS, and grid position, length and target go to POSINFO. Each data
			// array has its own member, and any other property name pushes nothing.
			if (e.PropertyName == "Enable" || e.PropertyName == "ThresholdRatio" || e.PropertyName == "IsPercent" || e.PropertyName == "PSigma" || e.PropertyName == "Sigma" || e.PropertyName == "Range1"
				|| e.PropertyName == "Range2")
			{
				byte[] datas;
				PollModule.Current.Poll_JustOnce(() =>
				{
					GetValue(null, 0, (UInt16)MEMID.PARAMS, out datas);
					CurrObjSys.PushObjInfoEx(this, (UInt16)MEMID.PARAMS, datas);
				}, this, MARKNO_PUSH_PARAMS);
			}
			else if (e.PropertyName == "PosOfGrid" || e.PropertyName == "PosLen" || e.PropertyName == "Target")
			{
				byte[] datas;
				PollModule.Current.Poll_JustOnce(() =>
				{
					GetValue(null, 0, (UInt16)MEMID.POSINFO, out datas);
					CurrObjSys.PushObjInfoEx(this, (UInt16)MEMID.POSINFO, datas);
				}, this, MARKNO_PUSH_POSINFO);
			}
			else if (e.PropertyName == "FilterDatas")
			{
				byte[] datas;
				PollModule.Current.Poll_JustOnce(() =>
				{
					GetValue(null, 0, (UInt16)MEMID.FILTERDATAS, out datas);
					CurrObjSys.PushObjInfoEx(this, (UInt16)MEMID.FILTERDATAS, datas);
				}, this, MARKNO_PUSH_FILTERDATAS);
			}
			else if (e.PropertyName == "RejectDatas")
			{
				byte[] datas;
				PollModule.Current.Poll_JustOnce(() =>
				{
					GetValue(null, 0, (UInt16)MEMID.REJECTDATAS, out datas);
					CurrObjSys.PushObjInfoEx(this, (UInt16)MEMID.REJECTDATAS, datas);
				}, this, MARKNO_PUSH_REJECTDATAS);
			}
			else if (e.PropertyName == "SigmaDatas")
			{
				byte[] datas;
				PollModule.Current.Poll_JustOnce(() =>
				{
					GetValue(null, 0, (UInt16)MEMID.SIGMADATAS, out datas);
					CurrObjSys.PushObjInfoEx(this, (UInt16)MEMID.SIGMADATAS, datas);
				}, this, MARKNO_PUSH_SIGMADATAS);
			}
		}

		public override void GetValue(FObjBase.IFConn from, uint srcid, ushort memid, out byte[] infodata)
		{
			// Each case builds its pack and returns at once, and an unmatched id sets a null
			// payload.
			switch ((MEMID)memid)
			{
				case MEMID.PARAMS:
					{
						Pack_Params p = new Pack_Params
						{
							enable = mRejectService.Enable,
							threshold_ratio = mRejectService.ThresholdRatio,
							ispercent = mRejectService.IsPercent,
							sigma = mRejectService.Sigma,
							psigma = mRejectService.PSigma,
							range1 = mRejectService.Range1,
							range2 = mRejectService.Range2
						};
						infodata = p.ToBytes();
						return;
					}
				case MEMID.POSINFO:
					{
						Pack_PosInfo p = new Pack_PosInfo
						{
							posofgrid = mRejectService.PosOfGrid,
							poslen = mRejectService.PosLen,
							target = mRejectService.Target,
						};
						infodata = p.ToBytes();
						return;
					}
				case MEMID.FILTERDATAS:
					{
						// The filter, reject and sigma data share the Pack_Data wrapper and differ
						// only in member id and source property.
						Pack_Data p = new Pack_Data
						{
							data = mRejectService.FilterDatas
						};
						infodata = p.ToBytes();
						return;
					}
				case MEMID.REJECTDATAS:
					{
						Pack_Data p = new Pack_Data
						{
							data = mRejectService.RejectDatas
						};
						infodata = p.ToBytes();
						return;
					}
				case MEMID.SIGMADATAS:
					{
						Pack_Data p = new Pack_Data
						{
							data = mRejectService.SigmaDatas
						};
						infodata = p.ToBytes();
						return;
					}
				default:
					infodata = null;
					return;
			}
		}

		public override void SetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
		{
			// Writes to POSINFO or to the data members are not handled and change nothing.
			switch ((MEMID)memid)
			{
				case MEMID.PARAMS:
					{
						Pack_Params p = new Pack_Params();
						// A payload that fails TryParse returns without touching the service or
						// calling Apply.
						if (p.TryParse(infodata))
						{
							mRejectService.Enable = p.enable;
							mRejectService.ThresholdRatio = p.threshold_ratio;
							mRejectService.PSigma = p.psigma;
							mRejectService.Sigma = p.sigma;
							mRejectService.IsPercent = p.ispercent;
							mRejectService.Range1 = p.range1;
							mRejectService.Range2 = p.range2;
							// Apply runs only after all seven fields from the pack have been
							// assigned.
							mRejectService.Apply();
						}
						return;
					}
			}
		
		}
	}
}
