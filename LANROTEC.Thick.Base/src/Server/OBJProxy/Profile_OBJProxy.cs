/*
 * Exposes a profile service to remote clients, with its settings sent as the QUARE member in
 * ProfileParam's own byte form rather than JSON. Changes to the listed setting names queue a push
 * of QUARE, and remote writes are parsed with TryParse and dropped if parsing fails. Three
 * function calls list, delete or read stored profiles. The list and read calls finish
 * asynchronously, and the requester's connection, source id and magic travel in a ConnContext so
 * the callback can address its reply.
 */
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.PROFILE_OBJ_INTERFACE;
using LANROTEC.Thick.Base.Server;
using LANROTEC.Thick.Base.Common;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using static FObjBase.PollModule;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{	
	/// <summary>
	/// 远程访问IProfile对象的代理
	/// </summary>
	public class Profile_OBJProxy : FObj
	{
		private const int MARKNO_PUSH_PARAMS = 1;

		IProfileService mProfile;

		public Profile_OBJProxy(int objsys_idx, uint id, IProfileService profile) :
			base(objsys_idx)
		{
			this.ID = id;
			mProfile = profile;
			mProfile.PropertyChanged += mProfile_PropertyChanged;
		}

		private void mProfile_PropertyChanged(object sender, 
			PropertyChangedEventArgs e)
		{
			// Only these nine setting names trigger a push. Any other property name is ignored.
			if(e.PropertyName == "PName" 
				|| e.PropertyName == "Target"
				|| e.PropertyName == "Alarm" 
				|| e.PropertyName == "Comp" 
				|| e.PropertyName == "Shift" 
				|| e.PropertyName == "BeginNo" 
				|| e.PropertyName == "EndNo" 
				|| e.PropertyName == "DataBeginNo" 
				|| e.PropertyName == "DataEndNo") 
			{
				byte[] datas;
				PollModule.Current.Poll_JustOnce(() =>
				{
					// ID is passed as srcid, but GetValue does not read srcid.
					GetValue(null, ID, (UInt16)MEMID.QUARE, out datas);
					CurrObjSys.PushObjInfoEx(this, (UInt16)MEMID.QUARE, datas);
				}, this, MARKNO_PUSH_PARAMS);				
			}			
		}

		public override void GetValue(FObjBase.IFConn from, uint srcid, ushort memid, 
			out byte[] infodata)
		{
			switch (memid)
			{
				case (UInt16)MEMID.QUARE:
					ProfileParam p = new ProfileParam()
					{
						pname = mProfile.PName,
						target = mProfile.Target,
						alarm = mProfile.Alarm,
						comp = mProfile.Comp,
						shift = mProfile.Shift,
						beginNo = mProfile.BeginNo,
						endNo = mProfile.EndNo,
						dataBeginNo = mProfile.DataBeginNo,
						dataEndNo = mProfile.DataEndNo
					};
					infodata = p.ToBytes();
                    return;
				default:
					infodata = null;
					return;
			}
		}

		public override void SetValue(FObjBase.IFConn from, uint srcid, ushort memid,
			byte[] infodata)
		{
			switch (memid)
			{				
				case (UInt16)MEMID.QUARE:
					ProfileParam p = new ProfileParam();
					// A payload that fails TryParse leaves the service untouched. On success all
					// nine fields are assigned before a single Apply.
					if (!p.TryParse(infodata))
						return;
					mProfile.PName = p.pname;
					mProfile.Target = p.target;
					mProfile.Alarm = p.alarm;
					mProfile.Comp = p.comp;
					mProfile.Shift = p.shift;
					mProfile.BeginNo = p.beginNo;
					mProfile.EndNo = p.endNo;
					mProfile.DataBeginNo = p.dataBeginNo;
					mProfile.DataEndNo = p.dataEndNo;
					mProfile.Apply();
					return;				
			}
		}

		public override void CallFunction(IFConn from, uint srcid, uint magic, 
			ushort funcid, byte[] infodata)
		{
			switch (funcid)
			{
				case (UInt16)FUNCTION.GETLIST:
					mProfile.GetList((AsyncState, retdata) => 
					{
						// The ConnContext passed as the last argument of GetList comes back here
						// as AsyncState, and its fields route the reply to the caller.
						var Context = AsyncState as ConnContext;
						var list = retdata as List<string>;
						var p = new Pack_StringList();
						// retdata is cast with as, so a result of any other type leaves the pack's
						// list null.
						p.list = retdata as List<string>;
						this.CurrObjSys.PushCallFunctionEx(Context.from, Context.srcid, 
							this.ID, Context.magic, (ushort)FUNCTION.GETLIST, 
							p.ToBytes());
					}, new ConnContext(from, srcid, magic));
					break;
                case (UInt16)FUNCTION.DEL:
                    Pack_String p2 = new Pack_String();
					// A payload that cannot be parsed ends the call. This branch sends no reply,
					// whether the delete runs or not.
					if (!p2.TryParse(infodata))
						return;
                    mProfile.Del(p2.data);
					break;
				case (UInt16)FUNCTION.GET:
					Pack_String p3 = new Pack_String();
					if (!p3.TryParse(infodata))
						return;
					mProfile.Read(p3.data, (AsyncState, retdata) =>
					{
						var Context = AsyncState as ConnContext;
						// The result is cast directly to ProfileParam, so Read must deliver that
						// type to this callback.
						this.CurrObjSys.PushCallFunctionEx(Context.from, Context.srcid,
							this.ID, Context.magic, (ushort)FUNCTION.GET,
							((ProfileParam)retdata).ToBytes());
					}, new ConnContext(from, srcid, magic));
					break;				
			}
		}
	}
}
