/*
 * Checks each newly added scan for thickness values outside tolerance and reports the result to a
 * warning system. After Init subscribes to the shared database's scan-added event, each scan
 * (while Enable is set) triggers an asynchronous profile fetch. Check then compares the scan's
 * thicknesses with the profile target, and GetFrameCB switches the over-tolerance alarm on or off
 * and raises ScanWarningCheck. The constructor loads the settings from a JSON file, and Apply
 * writes them back.
 */
using System;
using System.ComponentModel;
using LANROTEC.Thick.Blowing.IService;
using LANROTEC.Thick.Blowing.Server;
using LANROTEC.OBJComponents.Server;
using LANROTEC.Thick.Blowing.Common;
using Misc;

namespace LANROTEC.Thick.Blowing.Server
{
    public class ScanWarning : INotifyPropertyChanged, IScanWarningService
    {
        public event ScanWarningCheckEventHandler ScanWarningCheck;

        public event PropertyChangedEventHandler PropertyChanged;

        WarningSystem mWarning;
        IShareDbService shareDb;

        /// <summary>
        /// 0: 正常
        /// 1: 公差报警
        /// </summary>
        enum CheckResult
        {
            Idle,
            ToleranceWarning,
        }

        /// <summary>
        /// Treats data as a ring and counts consecutive out-of-tolerance values. NaN entries are
        /// skipped without breaking a run, and a warning is returned as soon as a run reaches
        /// AlarmCnt_Tolerance.
        /// </summary>
        CheckResult Check(double target, double tolerancePercent, double[] data)
        {
            var avg = data.AverageNoNull();
            if (double.IsNaN(avg))
                return CheckResult.Idle;

            // With auto target the band is centred on the scan's own average instead of the
            // profile target.
            if (IsAutoTarget)
                target = avg;

            // tolerancePercent is used as a fraction: a target of 50 and 0.1 give a band of ±5.
            var offset = target * tolerancePercent;

            int warningCount = 0;
            int firstNormalPos = -1;
            for (int i = 0; i < data.Length; i++)
            {
                var value = data[i];
                if (double.IsNaN(value))
                    continue;

                var v = Math.Abs(value - target);
                if (v > offset)
                {
                    //公差报警
                    warningCount++;
                    if (warningCount >= this.AlarmCnt_Tolerance)
                        return CheckResult.ToleranceWarning;
                    continue;
                }

                //正常值
                warningCount = 0;
                if (firstNormalPos == -1)
                    firstNormalPos = i;
            }

            // A run left open at the end continues into the values before the first normal one.
            // Example: with AlarmCnt_Tolerance 10, the last 6 values out, indices 0-3 out and
            // index 4 normal, firstNormalPos is 4, so 6+4 reaches 10 and a warning is returned. If
            // no value was normal, firstNormalPos stays -1 and this pass adds nothing.
            if (warningCount > 0)
            {
                //这是在播放从左往右，将上次迭代可能未能判断出来的部分
                for (int i = 0; i < firstNormalPos; i++)
                {
                    var value = data[i];
                    if (double.IsNaN(value))
                        continue;
                    var v = Math.Abs(value - target);
                    if (v > offset)
                    {
                        //公差报警
                        warningCount++;
                        if (warningCount >= this.AlarmCnt_Tolerance)
                            return CheckResult.ToleranceWarning;
                    }
                }
            }

            return CheckResult.Idle;
        }

        /// <summary>
        /// Must run before scans arrive: until then mWarning and shareDb are null and nothing is
        /// subscribed.
        /// </summary>
        public void Init(WarningSystem warning, IShareDbService shareDB)
        {
            mWarning = warning;
            shareDb = shareDB;
            shareDb.ScanDataAdded += MshareDB_ScanDataAdded;
        }

        public bool Enable { get; set; } = false;

        public bool IsAutoTarget { get; set; } = true;

        public int AlarmCnt_Tolerance { get; set; } = 10;

        private void MshareDB_ScanDataAdded(object sender, EventArgs _e)
        {
            var e = (ScanDataAddedEventArgs)_e;
            if (!Enable)
                return;

            // The profile is fetched for each scan and the check runs in the callback, with e
            // captured so the callback checks the scan that raised the event. A result that is not
            // a Db_Profile drops the scan without any report.
            shareDb.GetProfile((asyncContext, retData) =>
            {
                var dB_Profile = retData as Model.Db_Profile;
                if (dB_Profile == null)
                    return;
                GetFrameCB(dB_Profile, e.scandata);
            }, null);
        }

        void GetFrameCB(Model.Db_Profile dB_Profile, Model.Lc_ScanData lc_ScanData)
        {
            var res = Check(dB_Profile.Target, dB_Profile.TolerancePercent, lc_ScanData.Thicks);
            // Only a warning carries extra info, the scan ID serialized as JSON.
            string info = "";
            if (res != CheckResult.Idle)
                info = Newtonsoft.Json.JsonConvert.SerializeObject(lc_ScanData.ID);
            switch (res)
            {
                case CheckResult.ToleranceWarning:
                    mWarning.Add(ERRNOs.SCAN_ERRNO_OVERTOL.Code,
                        ERRNOs.SCAN_ERRNO_OVERTOL.Descrption,
                        OBJComponents.Common.ERR_STATE.ON,
                        info);
                    break;
                case CheckResult.Idle:
                    // Idle reports the same code with OFF, so a scan within tolerance clears an
                    // earlier alarm.
                    mWarning.Add(ERRNOs.SCAN_ERRNO_OVERTOL.Code,
                        ERRNOs.SCAN_ERRNO_OVERTOL.Descrption,
                        OBJComponents.Common.ERR_STATE.OFF);
                    break;
            }

            // Raised for every scan that reaches the check, whether it warned or not.
            ScanWarningCheck?.Invoke(this, new ScanWarningCheckEventArgs
            {
                isWarning = res != CheckResult.Idle,
                profile = dB_Profile,
                scandata = lc_ScanData,
            });
        }

        /// <summary>
        /// Relative path, so it resolves against the process working directory.
        /// </summary>
        string file_path = "scanwarning.json";

        public ScanWarning()
        {
            Load();
        }

        /// <summary>
        /// Copies the saved settings onto this instance. A missing file or any read, parse or
        /// mapping error keeps the current values and returns false.
        /// </summary>
        public bool Load()
        {
            try
            {
                if (System.IO.File.Exists(file_path))
                {
                    var content = System.IO.File.ReadAllText(file_path);
                    var cfg = Newtonsoft.Json.JsonConvert.DeserializeObject<ScanWarningJsonDb>(content);
                    ScanWarningJsonDb.Mapper.Map<ScanWarningJsonDb, ScanWarning>(cfg, this);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Maps the current settings into ScanWarningJsonDb and overwrites the file. Errors are
        /// caught, and only the false return reports them.
        /// </summary>
        bool Save()
        {
            try
            {
                var cfg = ScanWarningJsonDb.Mapper.Map<ScanWarningJsonDb>(this);
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(cfg, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(file_path, json);
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// The result of Save is discarded, so a failed write goes unnoticed by the caller.
        /// </summary>
        public void Apply()
        {
            Save();
        }
    }
}
