/*
 * Collects readings, motion values, bolt ranges, product settings, status words and connection
 * flags in one bindable object. The PropertyChanged weaver attribute adds change notifications to
 * the setters. The class subscribes to its own event to keep SecuteLock in step with Hrs. BoltNo
 * and YRange are computed from other properties, and every other member is a plain stored value
 * with a default.
 */
using Misc;
using System;
using System.ComponentModel;
using PropertyChanged;

namespace LANROTEC.Thick.Base.Common
{
    [AddINotifyPropertyChangedInterface]
    public class DynArea : INotifyPropertyChanged
    {
        #region 属性
        public DynArea()
        {
            // Subscribing in the constructor applies the Hrs rule from the first change onward.
            // The initial Hrs of 3 raises no event, so SecuteLock starts at its field default of
            // false, which already matches.
            PropertyChanged += DynArea_PropertyChanged;
        }

        private void DynArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Hrs")
            {
                // An Hrs of exactly 0 sets SecuteLock, and any other value clears it. A direct
                // SecuteLock assignment is overwritten at the next Hrs change.
                if (this.Hrs == 0)
                {
                    this.SecuteLock = true;
                }
                else
                {
                    this.SecuteLock = false;
                }
            }
        }

        /// <summary>
        /// Thick and AD start at fixed nonzero defaults, and ADMax starts at 65535, the largest
        /// UInt16 value.
        /// </summary>
        int thick = 3210;
        public int Thick { get => thick; set => thick = value; }

        private int position;
        public int Position { get => position; set => position = value; }

        private int boltIndex;
        public int BoltIndex { get => boltIndex; set =>  boltIndex = value; }
         
        /// <summary>
        /// Adds FirstBoltNo to BoltIndex, so index 4 with FirstBoltNo 10 gives bolt 14; with the
        /// default FirstBoltNo of 0 the two are equal.
        /// </summary>
        public int BoltNo
        {
            get
            {
                return BoltIndex + FirstBoltNo;
            }
        }

        private int ad = 12345;
        public int AD { get => ad; set => ad = value; }

        private int adMax = 65535;
        public int ADMax { get => adMax; set => adMax = value; }

        private int position2;
        public int Position2 { get => position2; set => position2 = value; }

        private int[] sampleAD;
        public int[] SampleAD { get => sampleAD; set => sampleAD = value; }

        private bool dataValid;
        public bool DataValid { get => dataValid; set => dataValid = value; }

        private DIRECTION derection = DIRECTION.RIGHT;
        public DIRECTION Direction { get => derection; set => derection = value; }

        private double width = 600;
        public double Width { get => width; set => width = value; }

        private double speedfilmfront;
        public double FilmVelocity { get => speedfilmfront; set => speedfilmfront = value; }

        private double location;
        public double FilmPosition { get => location; set => location = value; }

        private double speedscan;
        public double Velocity { get => speedscan; set => speedscan = value; }

        private CTRL_STATE ctrlstate;
        public CTRL_STATE ControllerState { get => ctrlstate; set => ctrlstate = value; }

        private int autoscancounter = 5;
        public int AutoScanCounter { get => autoscancounter; set => autoscancounter = value; }

        /// <summary>
        /// Both status words default to 65535, with every bit of the UInt16 set.
        /// </summary>
        private UInt16 istatus = 65535;
        public UInt16 IStatus { get => istatus; set => istatus = value; }

        private UInt16 ostatus = 65535;
        public UInt16 OStatus { get => ostatus; set => ostatus = value; }

        private int hrs = 3;
        public int Hrs { get => hrs; set => hrs = value; }

        private bool flyadisconnect;
        public bool FLYADIsConnect { get => flyadisconnect; set => flyadisconnect = value; }

        private bool bsecutelock;
        public bool SecuteLock { get => bsecutelock; set => bsecutelock = value; }

        /// <summary>
        /// 温度异常标志
        /// </summary>
        public bool TempState { get; set; }

        public int Mix { get; set; }

        public string Version { get; set; }

        public GAGE_TYPE GageType { get; set; }

        private bool serverisconnected;
        public bool ServerIsConnected { get => serverisconnected; set => serverisconnected = value; }

        private string productname = "default";
        public string ProductName { get => productname; set => productname = value; }

        private int target = 3000;
        public int Target { get => target; set => target = value; }

        private int alarm = 100;
        public int Alarm { get => alarm; set => alarm = value; }

        /// <summary>
        /// Three times Alarm, so the default Alarm of 100 gives 300; it has no setter and follows
        /// Alarm.
        /// </summary>
        public int YRange { get { return Alarm * 3; } }

        private double comp = 1.0;
        public double Comp { get => comp; set => comp = value; }

        private int shift = 0;
        public int Shift { get => shift; set => shift = value; }

        /// <summary>
        /// The data and scan bolt ranges both default to 0..30, within a default NBolts of 50.
        /// </summary>
        private int diBoltNoBegin = 0;
        public int DataBoltNoBegin { get => diBoltNoBegin; set => diBoltNoBegin = value; }

        private int diBoltNoEnd = 30;
        public int DataBoltNoEnd { get => diBoltNoEnd; set => diBoltNoEnd = value; }

        private int scanBoltNoBegin = 0;
        public int ScanBoltNoBegin { get => scanBoltNoBegin; set => scanBoltNoBegin = value; }

        private int scanBoltNoEnd = 30;
        public int ScanBoltNoEnd { get => scanBoltNoEnd; set => scanBoltNoEnd = value; }

        private int totalBolt = 50;
        public int NBolts { get => totalBolt; set => totalBolt = value; }

        private int firstBoltNo = 0;
        public int FirstBoltNo { get => firstBoltNo; set => firstBoltNo = value; }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
