/*
 * Holds a furnace's temperature state as plain properties (measured and set values, PID terms, a
 * correction offset and two flags), each labelled through a Description attribute.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LANROTEC.ZALBETO.Common;

public class FurnaceOfSubdivide : INotifyPropertyChanged
{
	[Description("温度显示PV")]
	public float TempPV { get; set; }

	[Description("温度设定SV")]
	public float TempSV { get; set; }

	[Description("比例增益P")]
	public float TempP { get; set; }

	[Description("积分时间I")]
	public float TempI { get; set; }

	[Description("微分时间D")]
	public float TempD { get; set; }

	[Description("温度修正TR")]
	public float TempCorrect { get; set; }

	[Description("自整定开关")]
	public bool IsSelfAdjustingOn { get; set; }

	[Description("温度设定SV改变")]
	public bool IsTempSVChanged { get; set; }

	public event PropertyChangedEventHandler PropertyChanged;
}
