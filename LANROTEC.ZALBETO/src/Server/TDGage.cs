/*
 * Sets up one gauge: gives it its own working folder, reads its settings there, connects to the
 * blowing service and opens the database, then starts history, warnings and heat feedback. The
 * constructor must switch the working directory before Init1, because SysParam reads system.json
 * by a relative path.
 */
using System;

using FObjBase;
using LANROTEC.Thick.Blowing;
using LANROTEC.Thick.Blowing.Client;

using LANROTEC.OBJComponents.Common;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.Server;
using LANROTEC.ZALBETO.Server.Model;

namespace LANROTEC.ZALBETO.Server
{
    public class TDGage
    {
        public string mParamDirectory;
        public string mName;
        public SysParam mSysParam;

        public FeedbackHeat mfeedback;

        BlowingServiceClient blowingServiceClient;
        BlowingDetectServiceClient bDetect;
        BulkDbServiceClient bulkDbServiceClient;

        public WarningSystem warning;
        public HistoryDb historyDb;
        DbModel dbModel;

        public TDGage(string nam)
        {
            mName = nam;

            mParamDirectory = mName;
            if (!System.IO.Directory.Exists(mParamDirectory))
            {
                System.IO.Directory.CreateDirectory(mParamDirectory);
            }
            // Changes the directory for the whole process, so every later relative path resolves
            // inside this folder.
            System.Environment.CurrentDirectory = mParamDirectory;

            Init1();
        }
 
        public void Init1()
        {
            mSysParam = new SysParam();

            // The three clients below reach the blowing service through the connection name
            // registered here.
            FObjServiceClientManager.Instance.ConnAddrs.Add(new ConnAddr() { ConnName = "blowing", Addr = mSysParam.BlowingAddr });
            blowingServiceClient = new BlowingServiceClient(30009, "blowing");
            bDetect = new BlowingDetectServiceClient(30010, "blowing");
            bulkDbServiceClient = new BulkDbServiceClient(30012, "blowing");

            dbModel = new DbModel();
            var ret = dbModel.Init();

            // HistoryDb is built before WarningSystem because the warning system is given the
            // history's ErrorBuffer to share.
            historyDb = new HistoryDb();
            historyDb.Init(dbModel);
            historyDb.KeepDBSize(mSysParam.DBKeepMonth);

            warning = new WarningSystem();
            warning.Init(historyDb.ErrorBuffer);
            Misc.BindingOperations.SetBinding(warning, "IsRinging", () =>
            {
                if(warning.IsRinging)
                { }
                else
                { }
            });

            mfeedback = new FeedbackHeat();
            mfeedback.Init(blowingServiceClient, bDetect, bulkDbServiceClient, warning, historyDb);
        }

    }
}
