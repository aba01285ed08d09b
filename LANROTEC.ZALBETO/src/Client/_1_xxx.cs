/*
 * Three client-side proxies mirror remote services. Each keeps local copies of its service's
 * properties and turns its own method calls into Call requests named after the method. Every
 * property setter stores a new value and raises PropertyChanged through NotifyPropertyChanged only
 * when the value differs from the stored one, so bound views refresh only on real changes. Method
 * arguments are packed into anonymous objects whose member names come from the argument names, and
 * parameterless methods send just the name. GetHeatsFileList is the only method that takes a
 * callback and context; it hands them to Call instead of returning a value.
 */
using System;
using System.ComponentModel;
using FObjBase;
using FObjBase.Reflect;
using LANROTEC.ZALBETO.Common;
using LANROTEC.ZALBETO.IService;

namespace LANROTEC.ZALBETO.Client
{
	/// <summary>
	/// Its fields start at fixed defaults: Delay 10, Step 5, ChannelCnt 20, BoltCnt 100 and product
	/// name "default". These values hold until a setter assigns new ones.
	/// </summary>
	public class FeedbackHeatServiceClient : Reflect_SeviceClient, IFeedbackHeatService, INotifyPropertyChanged
	{
		/// <summary>
		/// Overridden so the shared base works against IFeedbackHeatService; each client in this
		/// file returns its own interface here.
		/// </summary>
		protected override Type InterfaceType => typeof(IFeedbackHeatService);

		private bool isAuto;
		/// <summary>
		/// Assigning the current value returns before NotifyPropertyChanged, so listeners get one
		/// event per actual change. Every property in this file follows this pattern, with only the
		/// equality test differing by type.
		/// </summary>
		public bool IsAuto { get => isAuto; set { if (isAuto == value) return; isAuto = value; NotifyPropertyChanged(nameof(IsAuto)); } }
		private int delay = 10;
		public int Delay { get => delay; set { if (delay == value) return; delay = value; NotifyPropertyChanged(nameof(Delay)); } }
		private int step = 5;
		public int Step { get => step; set { if (step == value) return; step = value; NotifyPropertyChanged(nameof(Step)); } }
		private int channelCnt = 20;
		public int ChannelCnt { get => channelCnt; set { if (channelCnt == value) return; channelCnt = value; NotifyPropertyChanged(nameof(ChannelCnt)); } }
		private int boltCnt = 100;
		public int BoltCnt { get => boltCnt; set { if (boltCnt == value) return; boltCnt = value; NotifyPropertyChanged(nameof(BoltCnt)); } }
		private string heatsProductName = "default";
		/// <summary>
		/// The comparison is ordinal, so a change in letter case alone still counts as a change and
		/// raises the event. Two nulls compare equal and raise nothing.
		/// </summary>
		public string HeatsProductName { get => heatsProductName; set { if (string.Equals(heatsProductName, value, StringComparison.Ordinal)) return; heatsProductName = value; NotifyPropertyChanged(nameof(HeatsProductName)); } }
		private bool isConnectedWithPLC;
		public bool IsConnectedWithPLC { get => isConnectedWithPLC; set { if (isConnectedWithPLC == value) return; isConnectedWithPLC = value; NotifyPropertyChanged(nameof(IsConnectedWithPLC)); } }
		private System.DateTime lastChangedTime = System.DateTime.MinValue;
		/// <summary>
		/// DateTime equality compares ticks and ignores Kind, so assigning the same instant with a
		/// different Kind raises no event.
		/// </summary>
		public System.DateTime LastChangedTime { get => lastChangedTime; set { if (lastChangedTime == value) return; lastChangedTime = value; NotifyPropertyChanged(nameof(LastChangedTime)); } }
		/// <summary>
		/// Both constructors only forward serviceId, and optionally connName, to the base; no other
		/// setup happens here.
		/// </summary>
		public FeedbackHeatServiceClient(uint serviceId) : base(serviceId) { }
		public FeedbackHeatServiceClient(uint serviceId, string connName) : base(serviceId, connName) { }

		public void  Apply() { Call("Apply"); }

		/// <summary>
		/// The argument travels as new { productname }, so the request carries a member named
		/// productname. Renaming this parameter renames that member too, and the same holds for
		/// DelHeatsFile and LoadHeatsFile.
		/// </summary>
		public void  SaveHeats(string productname) { Call("SaveHeats", new { productname }); }

		/// <summary>
		/// There is no parameter object, and the result is not returned here: the handler and its
		/// context go to Call along with the name. The cast gives the null a static type of object
		/// so the call binds to the overload that takes a parameter object plus callback.
		/// </summary>
		public void  GetHeatsFileList(AsyncCBHandler asyncDelegate, object asyncContext) { Call("GetHeatsFileList", (object)null, asyncDelegate, asyncContext); }

		public void  DelHeatsFile(string productname) { Call("DelHeatsFile", new { productname }); }

		public void  LoadHeatsFile(string productname) { Call("LoadHeatsFile", new { productname }); }

		private int undoIdx;
		/// <summary>
		/// undoIdx and isInUndo start at 0 and false, and undoTime starts at default(DateTime),
		/// which equals DateTime.MinValue.
		/// </summary>
		public int UndoIdx { get => undoIdx; set { if (undoIdx == value) return; undoIdx = value; NotifyPropertyChanged(nameof(UndoIdx)); } }
		private bool isInUndo;
		public bool IsInUndo { get => isInUndo; set { if (isInUndo == value) return; isInUndo = value; NotifyPropertyChanged(nameof(IsInUndo)); } }
		private System.DateTime undoTime;
		public System.DateTime UndoTime { get => undoTime; set { if (undoTime == value) return; undoTime = value; NotifyPropertyChanged(nameof(UndoTime)); } }


		/// <summary>
		/// Undo and Redo send only their names; UndoIdx is not passed along with them.
		/// </summary>
		public void  Undo() { Call("Undo"); }

		public void  Redo() { Call("Redo"); }

	}
	/// <summary>
	/// Its result fields BestOrgBoltNo, BestKp, MaxR, MaxMin, CurrR and Curr2Sigma start at -1, and
	/// Stability starts at STABILITY.IDLE, until a setter replaces them.
	/// </summary>
	public class HeatBufServiceClient : Reflect_SeviceClient, IHeatBufService, INotifyPropertyChanged
	{
		protected override Type InterfaceType => typeof(IHeatBufService);

		private int[] heatEffectCurve;
		/// <summary>
		/// Arrays do not override Equals, so this test is reference equality. Assigning a new array
		/// with identical contents still raises the event, while changing elements in place and
		/// reassigning the same array raises none. BoltIsStable behaves the same way.
		/// </summary>
		public int[] HeatEffectCurve { get => heatEffectCurve; set { if (object.Equals(heatEffectCurve, value)) return; heatEffectCurve = value; NotifyPropertyChanged(nameof(HeatEffectCurve)); } }
		private int stableRange = 2;
		public int StableRange { get => stableRange; set { if (stableRange == value) return; stableRange = value; NotifyPropertyChanged(nameof(StableRange)); } }
		private double thresholdR = 0.7;
		/// <summary>
		/// The double comparison uses ==, so a NaN value never equals itself. Assigning NaN
		/// therefore raises the event every time, while 0.7 assigned twice raises it once.
		/// </summary>
		public double ThresholdR { get => thresholdR; set { if (thresholdR == value) return; thresholdR = value; NotifyPropertyChanged(nameof(ThresholdR)); } }
		private int thresholdMaxMin = 8;
		public int ThresholdMaxMin { get => thresholdMaxMin; set { if (thresholdMaxMin == value) return; thresholdMaxMin = value; NotifyPropertyChanged(nameof(ThresholdMaxMin)); } }
		private int thresholdSigmaMax = 20;
		public int ThresholdSigmaMax { get => thresholdSigmaMax; set { if (thresholdSigmaMax == value) return; thresholdSigmaMax = value; NotifyPropertyChanged(nameof(ThresholdSigmaMax)); } }
		private double thresholdSigmaMin = 2;
		public double ThresholdSigmaMin { get => thresholdSigmaMin; set { if (thresholdSigmaMin == value) return; thresholdSigmaMin = value; NotifyPropertyChanged(nameof(ThresholdSigmaMin)); } }
		/// <summary>
		/// Unlike the int Delay of FeedbackHeatServiceClient, this Delay is a TimeSpan, starting at
		/// 100 seconds.
		/// </summary>
		private System.TimeSpan delay = System.TimeSpan.FromSeconds(100);
		public System.TimeSpan Delay { get => delay; set { if (delay == value) return; delay = value; NotifyPropertyChanged(nameof(Delay)); } }
		private int searchAngleRange = 120;
		public int SearchAngleRange { get => searchAngleRange; set { if (searchAngleRange == value) return; searchAngleRange = value; NotifyPropertyChanged(nameof(SearchAngleRange)); } }
		private int bestOrgBoltNo = -1;
		public int BestOrgBoltNo { get => bestOrgBoltNo; set { if (bestOrgBoltNo == value) return; bestOrgBoltNo = value; NotifyPropertyChanged(nameof(BestOrgBoltNo)); } }
		private double bestKp = -1;
		public double BestKp { get => bestKp; set { if (bestKp == value) return; bestKp = value; NotifyPropertyChanged(nameof(BestKp)); } }
		private double maxR = -1;
		public double MaxR { get => maxR; set { if (maxR == value) return; maxR = value; NotifyPropertyChanged(nameof(MaxR)); } }
		private int maxMin = -1;
		public int MaxMin { get => maxMin; set { if (maxMin == value) return; maxMin = value; NotifyPropertyChanged(nameof(MaxMin)); } }
		private long maxR_Id0;
		public long MaxR_Id0 { get => maxR_Id0; set { if (maxR_Id0 == value) return; maxR_Id0 = value; NotifyPropertyChanged(nameof(MaxR_Id0)); } }
		private long maxR_Id1;
		public long MaxR_Id1 { get => maxR_Id1; set { if (maxR_Id1 == value) return; maxR_Id1 = value; NotifyPropertyChanged(nameof(MaxR_Id1)); } }
		private System.DateTime maxR_Time;
		public System.DateTime MaxR_Time { get => maxR_Time; set { if (maxR_Time == value) return; maxR_Time = value; NotifyPropertyChanged(nameof(MaxR_Time)); } }
		private STABILITY stability = STABILITY.IDLE;
		public STABILITY Stability { get => stability; set { if (stability == value) return; stability = value; NotifyPropertyChanged(nameof(Stability)); } }
		private double currR = -1;
		public double CurrR { get => currR; set { if (currR == value) return; currR = value; NotifyPropertyChanged(nameof(CurrR)); } }
		private double curr2Sigma = -1;
		public double Curr2Sigma { get => curr2Sigma; set { if (curr2Sigma == value) return; curr2Sigma = value; NotifyPropertyChanged(nameof(Curr2Sigma)); } }
		private System.DateTime currTime = System.DateTime.MinValue;
		public System.DateTime CurrTime { get => currTime; set { if (currTime == value) return; currTime = value; NotifyPropertyChanged(nameof(CurrTime)); } }  //任意偏差2sigma及CurrR最近一次更新时间
		private bool[] boltIsStable;
		public bool[] BoltIsStable { get => boltIsStable; set { if (object.Equals(boltIsStable, value)) return; boltIsStable = value; NotifyPropertyChanged(nameof(BoltIsStable)); } }
		public HeatBufServiceClient(uint serviceId) : base(serviceId) { }
		public HeatBufServiceClient(uint serviceId, string connName) : base(serviceId, connName) { }

		/// <summary>
		/// Only the name is sent; none of the threshold properties above travel with this request.
		/// </summary>
		public void  Apply() { Call("Apply"); }

	}
	/// <summary>
	/// Kp starts at 3 and ThresholdHeatSigma at 10. The other fields start at their type defaults:
	/// 0, false, the enum's zero value, or null for the string and arrays.
	/// </summary>
	public class HeatCellServiceClient : Reflect_SeviceClient, IHeatCellService, INotifyPropertyChanged
	{
		protected override Type InterfaceType => typeof(IHeatCellService);

		private double kp = 3;
		public double Kp { get => kp; set { if (kp == value) return; kp = value; NotifyPropertyChanged(nameof(Kp)); } }
		private double thresholdHeatSigma = 10;
		public double ThresholdHeatSigma { get => thresholdHeatSigma; set { if (thresholdHeatSigma == value) return; thresholdHeatSigma = value; NotifyPropertyChanged(nameof(ThresholdHeatSigma)); } }
		private int ctrlLine;
		public int CtrlLine { get => ctrlLine; set { if (ctrlLine == value) return; ctrlLine = value; NotifyPropertyChanged(nameof(CtrlLine)); } }
		private int maxHeat;
		public int MaxHeat { get => maxHeat; set { if (maxHeat == value) return; maxHeat = value; NotifyPropertyChanged(nameof(MaxHeat)); } }
		private bool isAutoONo;
		public bool IsAutoONo { get => isAutoONo; set { if (isAutoONo == value) return; isAutoONo = value; NotifyPropertyChanged(nameof(IsAutoONo)); } }
		private AutoONoStatusEnum autoONoStatus;
		public AutoONoStatusEnum AutoONoStatus { get => autoONoStatus; set { if (autoONoStatus == value) return; autoONoStatus = value; NotifyPropertyChanged(nameof(AutoONoStatus)); } }
		private string autoONoMsg;
		/// <summary>
		/// AutoONoMsg starts as null. An ordinal test against null is false for any non-null
		/// string, so the first real message always raises the event.
		/// </summary>
		public string AutoONoMsg { get => autoONoMsg; set { if (string.Equals(autoONoMsg, value, StringComparison.Ordinal)) return; autoONoMsg = value; NotifyPropertyChanged(nameof(AutoONoMsg)); } }
		private long autoONoId0;
		public long AutoONoId0 { get => autoONoId0; set { if (autoONoId0 == value) return; autoONoId0 = value; NotifyPropertyChanged(nameof(AutoONoId0)); } }
		private long autoONoId1;
		public long AutoONoId1 { get => autoONoId1; set { if (autoONoId1 == value) return; autoONoId1 = value; NotifyPropertyChanged(nameof(AutoONoId1)); } }
		private double[] thickPercents;
		/// <summary>
		/// Like the other array properties here, this starts as null and changes only by reference.
		/// Readers must handle null before the first assignment.
		/// </summary>
		public double[] ThickPercents { get => thickPercents; set { if (object.Equals(thickPercents, value)) return; thickPercents = value; NotifyPropertyChanged(nameof(ThickPercents)); } }
		private int[] heats;
		public int[] Heats { get => heats; set { if (object.Equals(heats, value)) return; heats = value; NotifyPropertyChanged(nameof(Heats)); } }
		private System.DateTime hTime;
		public System.DateTime HTime { get => hTime; set { if (hTime == value) return; hTime = value; NotifyPropertyChanged(nameof(HTime)); } }
		private int[] currs;
		public int[] Currs { get => currs; set { if (object.Equals(currs, value)) return; currs = value; NotifyPropertyChanged(nameof(Currs)); } }
		private int[] offsets;
		public int[] Offsets { get => offsets; set { if (object.Equals(offsets, value)) return; offsets = value; NotifyPropertyChanged(nameof(Offsets)); } }
		private int[] preHeats;
		public int[] PreHeats { get => preHeats; set { if (object.Equals(preHeats, value)) return; preHeats = value; NotifyPropertyChanged(nameof(PreHeats)); } }
		private double maxHeatSigma;
		public double MaxHeatSigma { get => maxHeatSigma; set { if (maxHeatSigma == value) return; maxHeatSigma = value; NotifyPropertyChanged(nameof(MaxHeatSigma)); } }
		public HeatCellServiceClient(uint serviceId) : base(serviceId) { }
		public HeatCellServiceClient(uint serviceId, string connName) : base(serviceId, connName) { }

		/// <summary>
		/// Two values travel as members idx and change, taken from the parameter names; ModifyBase
		/// sends only change.
		/// </summary>
		public void  ModifyOffset(int idx, int change) { Call("ModifyOffset", new { idx, change }); }

		public void  ModifyBase(int change) { Call("ModifyBase", new { change }); }

		/// <summary>
		/// ClearOffsets, ClearPreHeats, Cal, Smooth, HeatApply and Apply carry no parameter object,
		/// only their names.
		/// </summary>
		public void  ClearOffsets() { Call("ClearOffsets"); }

		public void  ClearPreHeats() { Call("ClearPreHeats"); }

		public void  Cal() { Call("Cal"); }

		public void  Smooth() { Call("Smooth"); }

		public void  HeatApply() { Call("HeatApply"); }

		public void  Apply() { Call("Apply"); }

	}
}
