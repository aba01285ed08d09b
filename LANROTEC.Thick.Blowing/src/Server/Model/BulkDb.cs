/*
 * Serves thickness profiles and scan frames from the local SQLite tables and tracks the newest
 * profile and scan IDs as change-notifying properties. Init must run first: it stores the database
 * objects, restores the latest state from the tables, links the profile timing properties to
 * localDb and subscribes to shareDb events. Those events then keep the IDs, LastTimestamp and
 * localDb current. Query methods run their table lookups on a worker task and always reply through
 * the supplied callback, even when nothing matched. Temporary frames are pushed through
 * TempFrameChanged and pulled through GetTempFrameAction.
 */
using Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using NLog;
using static SQLite.SQLiteFieldTypeExtern;
using FObjBase.Reflect;
using FObjBase;
using LANROTEC.Thick.Blowing.IService;

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class BulkDb : IBulkDbService, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the current profile state, set by LocalDBLoad and the shareDb handlers; all three
        /// database references stay null until Init runs.
        /// </summary>
        private LocalDb localDb;
  
        private DbModel dbModel;

        IShareDbService shareDb;

        /// <summary>
        /// -1 means no scan row has been seen yet, either from the table at startup or from a
        /// ScanDataAdded event.
        /// </summary>
        private long lastScanDataId = -1;
        public long LastScanDataId
        {
            get { return lastScanDataId; }
            // This setter and the others below skip equal values, so PropertyChanged fires only on
            // a real change.
            private set
            {
                if (lastScanDataId == value)
                    return;
                lastScanDataId = value;
                OnPropertyChanged(nameof(LastScanDataId));
            }
        }

        private long lastProfileId = -1;
        public long LastProfileId
        {
            get { return lastProfileId; }
            private set
            {
                if (lastProfileId == value)
                    return;
                lastProfileId = value;
                OnPropertyChanged(nameof(LastProfileId));
            }
        }

        /// <summary>
        /// Refreshed on every profile change or scan addition, so it still changes when an event
        /// repeats an ID.
        /// </summary>
        private DateTime lastTimestamp;
        public DateTime LastTimestamp
        {
            get { return lastTimestamp; }
            private set
            {
                if (DateTime.Equals(lastTimestamp, value))
                    return;
                lastTimestamp = value;
                OnPropertyChanged(nameof(LastTimestamp));
            }
        }

        private DateTime startTime;
        public DateTime StartTime
        {
            get { return startTime; }
            private set
            {
                if (DateTime.Equals(startTime, value))
                    return;
                startTime = value;
                OnPropertyChanged(nameof(StartTime));
            }
        }

        private DateTime endTime;
        public DateTime EndTime
        {
            get { return endTime; }
            private set
            {
                if (DateTime.Equals(endTime, value))
                    return;
                endTime = value;
                OnPropertyChanged(nameof(EndTime));
            }
        }

        private bool isFinished;
        public bool IsFinished
        {
            get { return isFinished; }
            private set
            {
                if (isFinished == value)
                    return;
                isFinished = value;
                OnPropertyChanged(nameof(IsFinished));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Push(typeof(BulkDbTempFrameChangedEventArgs))]
        public event EventHandler TempFrameChanged;

        public BulkDb()
        {

        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only raises TempFrameChanged with the given values; nothing is stored, so GetTempFrame
        /// cannot return this frame unless GetTempFrameAction supplies it.
        /// </summary>
        public void SetTempFrame(DateTime time,DateTime endTime,int startIndex,double[] D)
        {
            TempFrameChanged?.Invoke(this, new BulkDbTempFrameChangedEventArgs()
            {
                Time = time,
                EndTime = endTime,
                StartIndex = startIndex,
                D = D
            });
        }

        /// <summary>
        /// Supplier of the current temporary frame for GetTempFrame; while unset, callers receive
        /// an empty args object.
        /// </summary>
        public Func<BulkDbTempFrameChangedEventArgs> GetTempFrameAction;

        [Call(typeof(BulkDbTempFrameChangedEventArgs))]
        public void GetTempFrame(FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            BulkDbTempFrameChangedEventArgs resul; 
            if (GetTempFrameAction != null)
                resul = GetTempFrameAction();
            else
                resul = new BulkDbTempFrameChangedEventArgs();
            asyncDelegate?.Invoke(asyncContext,resul);
        }


        /// <summary>
        /// Must be called before any query, Finish or event handler runs, because they all use the
        /// references stored here.
        /// </summary>
        public void Init(IShareDbService shareDb,LocalDb localDb,DbModel dbModel)
        {
            this.localDb = localDb;
            this.dbModel = dbModel;
            this.shareDb = shareDb;

            // Runs before the bindings and subscriptions, so localDb already holds the restored
            // profile when they are set up.
            LocalDBLoad();

            // Ties localDb's profile start, end and finished values to this object's StartTime,
            // EndTime and IsFinished.
            BindingOperations.SetBinding(localDb, "ProfileStartTime", this, "StartTime");
            BindingOperations.SetBinding(localDb, "ProfileEndTime", this, "EndTime");
            BindingOperations.SetBinding(localDb, "IsProfileFinished", this, "IsFinished");
            
            this.shareDb.ProfileChanged += ShareDB_ProfileChanged;
            this.shareDb.ScanDataAdded += ShareDB_ScanDataAdded;


        }

        /// <summary>
        /// Copies the new profile into localDb and records its ID; the cast assumes shareDb sends
        /// ProfileChangedEventArgs.
        /// </summary>
        private void ShareDB_ProfileChanged(object sender, EventArgs _e)
        {
            var e = (_e as ProfileChangedEventArgs);
            var profile = e.profile;

            localDb.CurrProfile = profile;
            localDb.ProfileStartTime = profile.StartTime;
            localDb.ProfileEndTime = profile.EndTime;
            localDb.IsProfileFinished = profile.IsFinished;

            LastProfileId = profile.ID;
            LastTimestamp = DateTime.Now;
        }

        /// <summary>
        /// Records only the new scan row's ID; the scan data itself is read from the table when
        /// requested.
        /// </summary>
        private void ShareDB_ScanDataAdded(object sender, EventArgs _e)
        {
            var e = (_e as ScanDataAddedEventArgs);
            LastScanDataId = e.scandata.ID;
            LastTimestamp = DateTime.Now;
        }
       

        private void LocalDBLoad()//程序启动从本地数据库恢复数据
        {   
            // MAX(ID) returns DBNull when the profile table is empty.
            object executeScalar = dbModel.sqliteHelper.ExecuteScalar("SELECT MAX(ID) FROM " + dbModel.TbProfile.TableName);  //获取数据库最大ID
            if (executeScalar is DBNull)
            {
                // An empty table leaves no open profile: times fall back to MinValue, the profile
                // counts as finished and LastProfileId stays -1.
                localDb.ProfileStartTime = DateTime.MinValue;
                localDb.ProfileEndTime = DateTime.MinValue;
                localDb.IsProfileFinished = true;
            }
            else
            {
                long num = Convert.ToInt64(executeScalar);
                // Reloads the row with the highest ID as the current profile.
                Db_Profile db_Profile = dbModel.TbProfile.Find(string.Format("WHERE {0} = {1}", "ID", num)).First<Db_Profile>();
                executeScalar = dbModel.sqliteHelper.ExecuteScalar("SELECT MAX(ID) FROM " + dbModel.TbScanData.TableName);
                // The scan table is read only when a profile exists, and LastScanDataId keeps -1
                // if it has no rows.
                if (!(executeScalar is DBNull))
                {
                    num = Convert.ToInt64(executeScalar);
                    LastScanDataId = num;
                }
                localDb.CurrProfile = db_Profile;
                localDb.ProfileStartTime = db_Profile.StartTime;
                localDb.ProfileEndTime = db_Profile.EndTime;
                localDb.IsProfileFinished = db_Profile.IsFinished;
                LastProfileId = db_Profile.ID;
            }
        }

        /// <summary>
        /// Replies with a response whose profile field is left unset when no row has the requested
        /// ID.
        /// </summary>
        [Call(typeof(Pack_GetProfileReponse))]
        public async void GetProfile(Pack_GetProfileRequest request, FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            Pack_GetProfileReponse reponse = new Pack_GetProfileReponse();
            reponse.Request = request;
            await Task.Factory.StartNew(() =>
            {
                var profiles = dbModel.TbProfile.Find(string.Format("WHERE {0} = {1}", "ID", request.Id));
                if (profiles.Count() == 0)
                    return;
                reponse.profile = profiles.First();
            });
            asyncDelegate(asyncContext, reponse);
        }

        /// <summary>
        /// Returns one scan frame, averaged over up to Mix consecutive rows, plus the profile whose
        /// time span covers it.
        /// </summary>
        public async void GetFrame(Pack_GetFrameRequest request, FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            Pack_GetFrameReponse reponse = new Pack_GetFrameReponse();
            reponse.Request = request;
            // Mix is clamped to the range 1 to 10 before it is used as a row limit.
            if (request.Mix > 10)
                request.Mix = 10;
            else if (request.Mix < 1)
                request.Mix = 1;

            await Task.Factory.StartNew(() =>
            {
                List<Db_ScanData> scanDatas;
                // A positive Id selects rows at or below that ID, newest first. Zero or less
                // counts back from the newest row: Id = -2, Mix = 3 skips the two newest rows and
                // takes the next three.
                if(request.Id>0)
                    scanDatas = dbModel.TbScanData.Find(string.Format("WHERE {0} <= {1}", "ID", request.Id)
                    + string.Format(" ORDER BY ID DESC LIMIT {0}", request.Mix));
                else
                    scanDatas = dbModel.TbScanData.Find("ORDER BY ID DESC"
                        + string.Format(" LIMIT {0} OFFSET {1}", request.Mix, - request.Id));
                if (scanDatas.Count() == 0)
                    return;
                var lc_scanDatas = Lc_AutoMapperProfile.Mapper.Map<List<Db_ScanData>, List<Lc_ScanData>>(scanDatas);
                Lc_ScanData lc_scanData = lc_scanDatas.First();
                // With several rows the first row keeps its ID and times, but its Thicks become
                // the element-wise mean of all the rows.
                if (lc_scanDatas.Count()>1)
                {
                    lc_scanData.Thicks = GetMixScanData(lc_scanDatas, 0, lc_scanDatas.Count());
                }
                reponse.scanData = lc_scanData;


                // Matches the profile whose StartTime to EndTime range contains the frame's
                // EndTime, preferring the highest ID if several overlap.
                var profiles = dbModel.TbProfile.Find("WHERE StartTime<=" + lc_scanData.EndTime.ToStringOfSQLiteFieldType()
                    + " AND EndTime>=" + lc_scanData.EndTime.ToStringOfSQLiteFieldType() + " ORDER BY ID DESC");
                if (profiles.Count > 0)
                {
                    reponse.profile = profiles.First();
                }
            });
            
            asyncDelegate(asyncContext, reponse);
        }

        /// <summary>
        /// Builds up to Count trend points, each the average and sigma of Mix consecutive rows
        /// taken from IDs that are multiples of Interval.
        /// </summary>
        public async void GetTrend(Pack_GetTrendRequest request, FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            Pack_GetTrendReponse reponse = new Pack_GetTrendReponse();
            reponse.Request = request;
            // Count is clamped to 1..400, Mix to 1..10 and Interval to at least 1, which bounds
            // the query size and keeps the modulo divisor above zero.
            if (request.Count > 400)
                request.Count = 400;
            else if (request.Count < 1)
                request.Count = 1;
            if (request.Mix > 10)
                request.Mix = 10;
            else if (request.Mix < 1)
                request.Mix = 1;
            if (request.Interval < 1)
                request.Interval = 1;
            await Task.Factory.StartNew(() =>
            {
               
                List<Db_ScanData> scanDatas = null;
                if (!request.IsSearchByTime)
                {
                    // Mix + Count - 1 rows are fetched so that each of Count points can average
                    // Mix rows: Count = 5, Mix = 3 fetches 7 rows, and point i uses rows i to i+2.
                    if (request.Id <= 0)
                        scanDatas = dbModel.TbScanData.Find(string.Format("WHERE {0} % {1} = 0", "ID", request.Interval)
                            + " ORDER BY ID DESC"
                        + string.Format(" LIMIT {0} OFFSET {1}", (request.Mix + request.Count - 1), -request.Id));
                    else
                        scanDatas = dbModel.TbScanData.Find(string.Format("WHERE ({0} <= {1})", "ID", request.Id)
                            + string.Format(" AND ({0} % {1} = 0)", "ID", request.Interval)
                            + " ORDER BY ID DESC" +
                        string.Format(" LIMIT {0}", (request.Mix + request.Count - 1)));
                }
                else
                {
                    // Search by time starts from the newest row with Time at or before
                    // request.Time, ignoring Id.
                    scanDatas = dbModel.TbScanData.Find("WHERE (Time <= " + request.Time.ToStringOfSQLiteFieldType() + ")"
                        + string.Format(" AND ({0} % {1} = 0)", "ID", request.Interval)
                            + " ORDER BY ID DESC" +
                        string.Format(" LIMIT {0}", (request.Mix + request.Count - 1)));
                }
                
                if (scanDatas.Count() == 0)
                    return;            
                var lc_scanDatas = Lc_AutoMapperProfile.Mapper.Map<List<Db_ScanData>, List<Lc_ScanData>>(scanDatas);
                reponse.Values = ToTrend(lc_scanDatas,request.Count,request.Mix);

                Lc_ScanData lc_scanData = lc_scanDatas.First();
                // Reports the newest row's ID so that the caller can page back from it.
                reponse.ScanDataId = lc_scanData.ID;

            });
            asyncDelegate(asyncContext, reponse);
       
        }

        /// <summary>
        /// Averages Thicks element by element over rows offset to offset+mix-1, stopping early at
        /// the list end or at the first row whose length differs from the row at offset. For
        /// example, [1,2] and [3,4] give [2,3].
        /// </summary>
        private double[] GetMixScanData(List<Lc_ScanData> lc_scanDatas,int offset,int mix)
        {  
            var lc_scanData = lc_scanDatas[offset];
            
            double[] Ds = new double[lc_scanData.Thicks.Count()];
            int Counts = 0;
            for (int index = offset; index < offset + mix
                && index < lc_scanDatas.Count();index++)
            {
                int jindex = index;
                // A row of a different length ends the averaging, so only the leading rows with
                // matching lengths count.
                if (lc_scanDatas[jindex].Thicks.Count() != Ds.Count())
                    break;
                for (int j = 0; j < Ds.Count(); j++)
                    Ds[j] += lc_scanDatas[jindex].Thicks[j];
                Counts++;
            }
            // Divides by the number of rows actually summed, which is at least one because the row
            // at offset always matches its own length.
            for (int j = 0; j < Ds.Count(); j++)
                    Ds[j] /= Counts;
            return Ds;
        }
        /// <summary>
        /// Turns newest-first rows into trend points in the same order, each holding the mean
        /// thickness, its sigma and the time of its first row.
        /// </summary>
        private List<TrendValue> ToTrend(List<Lc_ScanData> lc_scanDatas,int count,int mix)
        {
            // With Mix = 1 every fetched row becomes a point, and exactly Count rows were fetched.
            if(mix==1)
            {
                return lc_scanDatas.Select(new Func<Lc_ScanData, TrendValue>(sd=> {
                    var average = sd.Thicks.AverageNoNull();
                    var sigma = sd.Thicks.Sigma();
                    return new TrendValue()
                    {
                        Sigma = sigma,
                        Value = average,
                        Time = sd.Time
                    };
                })).ToList();
            }
            else
            {
                List<TrendValue> results = new List<TrendValue>();
                // Points near the end average fewer than Mix rows when the list runs out, so the
                // oldest points can rest on less data.
                for(int index = 0;index<lc_scanDatas.Count()&&index<count;index++)
                {
                    var thicks = GetMixScanData(lc_scanDatas, index, mix);
                    var average = thicks.AverageNoNull();
                    var sigma = thicks.Sigma();
                    results.Add(new TrendValue()
                    {
                        Sigma = sigma,
                        Value = average,
                        Time = lc_scanDatas[index].Time
                    });

                }
                return results;
            }
            
        }
        /// <summary>
        /// Passes the request to shareDb; the finished state then reaches localDb only through the
        /// ProfileChanged handler.
        /// </summary>
        public void Finish()
        {
            shareDb.FinishProfile();
        }


    }
}
