/*
 * Records one running profile and the scan, trend, sample and error rows taken during it into
 * SQLite tables reached through dbModel, while localDb holds the state shared across calls: the
 * current profile, its start and end times and its finished flag. Init must run before any other
 * member, since every method reads dbModel or localDb. AddProfile opens a profile, finishing an
 * unfinished one first. The Add*Data methods insert a mapped row and, when the record is newer,
 * push the profile's EndTime forward in the same command list. ProfileChanged and ScanDataAdded
 * report these changes, and KeepDbSize deletes rows older than a retention window.
 */
using LANROTEC.OBJComponents.Server;
using LANROTEC.OBJComponents.Server.Model;
using LANROTEC.Thick.Blowing.IService;
using FObjBase.Reflect;
using SQLite;
using System;
using System.Collections.Generic;
#pragma warning disable 1591

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class HistoryDb : IShareDbService
    {
        /// <summary>
        /// Shared state read and written by every profile and data method; its CurrProfile must be
        /// set before AddScanData, AddTrendData, AddSampleData or UpdateProfile, because they
        /// dereference it without a null check.
        /// </summary>
        public LocalDb localDb;
        private DbModel dbModel;
        /// <summary>
        /// Created in Init over the error table.
        /// </summary>
        public BufferError ErrorBuffer;

        /// <summary>
        /// Handlers receive ProfileChangedEventArgs, where isInsert is true only from AddProfile.
        /// </summary>
        [Push(typeof(ProfileChangedEventArgs))]
        public event EventHandler ProfileChanged;
        [Push(typeof(ScanDataAddedEventArgs))]
        public event EventHandler ScanDataAdded;

        /// <summary>
        /// Stores both models and builds ErrorBuffer over dbModel.TbError.
        /// </summary>
        public void Init(DbModel dBModel,LocalDb localDb)
        {
            this.dbModel = dBModel;
            this.localDb=localDb;
            ErrorBuffer = new BufferError();
            ErrorBuffer.Init(dBModel.TbError);
        }

        /// <summary>
        /// The retention window is clamped to at least 3 months, each counted as 30 days; for
        /// example, month 1 becomes 3, so rows older than 90 days before now are deleted. All five
        /// deletes go to QueryTran as one list.
        /// </summary>
        public void KeepDbSize(int month)
        {
            if (month <= 3)
                month = 3;
            var keepTime = DateTime.Now - TimeSpan.FromDays(month * 30);
            var stKeepTime = keepTime.ToStringOfSQLiteFieldType();
            List<string> SqlCmds = new List<string>();
            SqlCmds.Add($"DELETE FROM {dbModel.TbProfile.TableName} WHERE {nameof(Db_Profile.EndTime)} < {stKeepTime}");
            SqlCmds.Add($"DELETE FROM {dbModel.TbScanData.TableName} WHERE {nameof(Db_ScanData.Time)} < {stKeepTime}");
            SqlCmds.Add($"DELETE FROM {dbModel.TbError.TableName} WHERE {nameof(DB_Error.Time)} < {stKeepTime}");
            SqlCmds.Add($"DELETE FROM {dbModel.TbTrendData.TableName} WHERE {nameof(Db_TrendData.Time)} < {stKeepTime}");
            SqlCmds.Add($"DELETE FROM {dbModel.TbSample.TableName} WHERE {nameof(Db_Sample.Time)} < {stKeepTime}");
            dbModel.sqliteHelper.QueryTran(SqlCmds);
        }

        public void AddProfile(Db_Profile profile)
        {
            // Marks the previous profile finished in its table row before CurrProfile is replaced,
            // unless it was already finished.
            if(localDb.CurrProfile!=null && !localDb.IsProfileFinished)
            {
                FinishProfile();
            }
            // Start and end are both set to now, so a new profile spans zero time until a newer
            // data record extends its EndTime.
            localDb.ProfileStartTime= DateTime.Now;
            localDb.ProfileEndTime = DateTime.Now;
            localDb.IsProfileFinished = false;

            // Any ID and times the caller set are overwritten, with the ID taken from the table's
            // FreeID.
            profile.ID = dbModel.TbProfile.FreeID;
            profile.StartTime = localDb.ProfileStartTime;
            profile.EndTime = localDb.ProfileEndTime;

            List<string> SqlCmds = new List<string>();
            SqlCmds.Add(SQLiteHelper.GetInsertCommandText(profile));
            dbModel.sqliteHelper.QueryTranAsync(SqlCmds);
            // CurrProfile is replaced after the insert is queued, and listeners get isInsert true.
            localDb.CurrProfile=profile;
            ProfileChanged?.Invoke(this,new ProfileChangedEventArgs() { isInsert=true, profile=profile});
        }

        public void UpdateProfile(Db_Profile profile)
        {
            // The caller's ID and times are replaced with the current profile's, so an update can
            // only rewrite the current row and never changes its span.
            profile.ID = localDb.CurrProfile.ID;
            profile.StartTime = localDb.ProfileStartTime;
            profile.EndTime = localDb.ProfileEndTime;

            List<string> sqlCmds = new List<string>();
            sqlCmds.Add(
            SQLiteHelper.GetUpdateCommandText(profile, $"WHERE {nameof(Db_Profile.ID)} = {profile.ID}"));
            dbModel.sqliteHelper.QueryTranAsync(sqlCmds);
            localDb.CurrProfile = profile;
            ProfileChanged?.Invoke(this, new ProfileChangedEventArgs() { isInsert = false, profile = profile });
        }

        public void FinishProfile()
        {
            // With no current profile there is nothing to finish.
            if (localDb.CurrProfile == null)
                return;
            dbModel.sqliteHelper.ExecuteNonQuery(
                $"UPDATE {dbModel.TbProfile.TableName} SET {nameof(Db_Profile.IsFinished)} = {true} WHERE {nameof(Db_Profile.ID)} = {localDb.CurrProfile.ID}");
            // Setting IsProfileFinished keeps the next AddProfile from finishing this profile
            // again; CurrProfile itself stays set.
            localDb.IsProfileFinished = true;
            localDb.CurrProfile.IsFinished=true;
            ProfileChanged?.Invoke(this, new ProfileChangedEventArgs() { isInsert = false, profile = localDb.CurrProfile });

        }

        public void AddScanData(Lc_ScanData scanData)
        {
            bool isProfileChanged = false;
            scanData.ID = dbModel.TbScanData.FreeID;
            // EndTime only moves forward. With EndTime 10:00, a scan at 10:05 sets it to 10:05,
            // adds the profile UPDATE and raises ProfileChanged, while a scan at 09:58 produces
            // only the insert.
            if (localDb.ProfileEndTime< scanData.Time)
            {
                localDb.ProfileEndTime = scanData.Time;
                isProfileChanged = true;
            }

            List<string> SqlCmds = new List<string>();
            // The shared mapper turns arrays, lists and RPeriod into the stored column forms.
            var db_ScanData =Lc_AutoMapperProfile.Mapper.Map<Db_ScanData>(scanData);
            SqlCmds.Add(SQLiteHelper.GetInsertCommandText(db_ScanData));

            if (isProfileChanged)
            {
                SqlCmds.Add($"UPDATE {dbModel.TbProfile.TableName} SET {nameof(Db_Profile.EndTime)}=" +
                    $"{localDb.ProfileEndTime.ToStringOfSQLiteFieldType()}" +
                    $" WHERE {nameof(Db_Profile.ID)}={localDb.CurrProfile.ID}");
            }
            // The insert and the optional EndTime update go to QueryTranAsync in one list.
            dbModel.sqliteHelper.QueryTranAsync(SqlCmds);

            // Copied unconditionally, so the in-memory profile matches localDb even when
            // unchanged.
            localDb.CurrProfile.EndTime = localDb.ProfileEndTime;

            // ScanDataAdded fires for every scan, and ProfileChanged only when EndTime moved.
            ScanDataAdded?.Invoke(this, new ScanDataAddedEventArgs() { scandata = scanData });
            if (isProfileChanged)
            {
                ProfileChanged?.Invoke(this, new ProfileChangedEventArgs() { isInsert = false, profile = localDb.CurrProfile });
            }
        }

        /// <summary>
        /// Same flow as AddScanData, except that no data-added event is raised.
        /// </summary>
        public void AddTrendData(Lc_TrendData trendData)
        {
            bool isProfileChanged = false;
            trendData.ID = dbModel.TbTrendData.FreeID;
            if(localDb.ProfileEndTime < trendData.Time)
            {
                localDb.ProfileEndTime = trendData.Time;
                isProfileChanged=true;
            }

            List<string> SqlCmds = new List<string>();
            var db_TrendData = Lc_AutoMapperProfile.Mapper.Map<Db_TrendData>(trendData);
            SqlCmds.Add(SQLiteHelper.GetInsertCommandText(db_TrendData));

            if (isProfileChanged)
            {
                var stEndTime = localDb.ProfileEndTime.ToStringOfSQLiteFieldType();
                SqlCmds.Add($"UPDATE {dbModel.TbProfile.TableName} SET {nameof(Db_Profile.EndTime)}={stEndTime} " +
                    $"WHERE {nameof(Db_Profile.ID)} = {localDb.CurrProfile.ID}");
            }
            dbModel.sqliteHelper.QueryTranAsync(SqlCmds);

            localDb.CurrProfile.EndTime=localDb.ProfileEndTime;

            if (isProfileChanged)
            {
                ProfileChanged?.Invoke(this, new ProfileChangedEventArgs() { isInsert = false, profile = localDb.CurrProfile });
            }
        }

        /// <summary>
        /// Same flow as AddTrendData, for sample records.
        /// </summary>
        public void AddSampleData(Lc_Sample sampleData)
        {
            bool isProfileChanged = false;
            sampleData.ID = dbModel.TbSample.FreeID;
            if (localDb.ProfileEndTime < sampleData.Time)
            {
                localDb.ProfileEndTime = sampleData.Time;
                isProfileChanged = true;
            }

            List<string> SqlCmds = new List<string>();
            var db_Sample = Lc_AutoMapperProfile.Mapper.Map<Db_Sample>(sampleData);
            SqlCmds.Add(SQLiteHelper.GetInsertCommandText(db_Sample));
            if (isProfileChanged)
            {
                var stEndTime = localDb.ProfileEndTime.ToStringOfSQLiteFieldType();
                SqlCmds.Add($"UPDATE {dbModel.TbProfile.TableName} SET {nameof(Db_Profile.EndTime)}={stEndTime} " +
                    $"WHERE {nameof(Db_Profile.ID)} = {localDb.CurrProfile.ID}");
            }
            dbModel.sqliteHelper.QueryTranAsync(SqlCmds);

            localDb.CurrProfile.EndTime = localDb.ProfileEndTime;
            if (isProfileChanged)
            {
                ProfileChanged?.Invoke(this, new ProfileChangedEventArgs() { isInsert = false, profile = localDb.CurrProfile });
            }
        }

        /// <summary>
        /// Inserts straight into the error table; it does not touch the profile or raise an event.
        /// </summary>
        public void AddErrorData(DB_Error db_errorData)
        {
            db_errorData.ID = dbModel.TbError.FreeID;

            List<string> SqlCmds = new List<string>();
            SqlCmds.Add(SQLiteHelper.GetInsertCommandText(db_errorData));
            dbModel.sqliteHelper.QueryTranAsync(SqlCmds);
        }

        /// <summary>
        /// Answers through the callback with the current profile, or null when none exists, passing
        /// asyncContext back unchanged.
        /// </summary>
        public void GetProfile(FObjBase.AsyncCBHandler asyncDelegate, object asyncContext)
        {
            if (localDb.CurrProfile != null)
            {
                asyncDelegate.Invoke(asyncContext,localDb.CurrProfile);
            }
            else
            {
                asyncDelegate.Invoke(asyncContext, null);
            }
        }
    }

}
