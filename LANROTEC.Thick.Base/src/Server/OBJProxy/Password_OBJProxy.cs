/*
 * Mirrors a password service to remote clients as one JSON member, PW, which carries the PWs and
 * UiLvs values together. Every property change on the service queues a push of that member through
 * the poll module. A remote write replaces both values and then calls Apply.
 */
using LANROTEC.Thick.Base.IService;
using static LANROTEC.Thick.Base.OBJ_INTERFACE.PASSWORD_OBJ_INTERFACE;
using LANROTEC.Thick.Base.Server;
using FObjBase;
using Misc;
using System;
using System.ComponentModel;
using static FObjBase.PollModule;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Base.Server.OBJProxy
{	
	/// <summary>
	/// 远程访问IPassword对象的代理
	/// </summary>
	public class Password_OBJProxy : FObj
	{		
		/// <summary>
		/// This is the mark under which the queued PW push is registered with the poll module.
		/// </summary>
		private const int PUSH_PARAMS = 1;
		IPasswordService mPassword;

		public Password_OBJProxy(int objsys_idx, uint id, IPasswordService password) :
			base(objsys_idx)
		{
			this.ID = id;
			mPassword = password;
			mPassword.PropertyChanged += mPassword_PropertyChanged;
		}

		/// <summary>
		/// No property name is filtered out, so any change resends both values.
		/// </summary>
		private void mPassword_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			byte[] datas;
			PollModule.Current.Poll_JustOnce(() =>
			{
				GetValue(null , 0, (UInt16)MEMID.PW, out datas);
				this.CurrObjSys.PushObjInfoEx(this, (UInt16)MEMID.PW, datas);
			}, this, PUSH_PARAMS);
		}

		public override void GetValue(FObjBase.IFConn from, uint srcid, ushort memid, out byte[] infodata)
		{
			switch (memid)
			{		
				case (UInt16)MEMID.PW:
					Pack_Params p = new Pack_Params()
					{
						PWs = mPassword.PWs,
						UiLvs = mPassword.UiLvs,
					};
					string str = JsonConvert.SerializeObject(p);
					infodata = Converter.StringToBytes(str);
					return;
				default:
					infodata = null;
					return;
			}
		}

		public override void SetValue(FObjBase.IFConn from, uint srcid, ushort memid, byte[] infodata)
		{
			switch (memid)
			{		
				// Both values are replaced together from one payload and then applied once. Any
				// other member id is ignored.
				case (UInt16)MEMID.PW:
					{
						string str = Misc.Converter.BytesToString(infodata);
						Pack_Params p = JsonConvert.DeserializeObject<Pack_Params>(str);
						mPassword.PWs = p.PWs;
						mPassword.UiLvs = p.UiLvs;
						mPassword.Apply();
						return;
				
					}			
			}
		}
	}
}
