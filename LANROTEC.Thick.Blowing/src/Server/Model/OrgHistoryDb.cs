/*
 * Writes sign and roll records into two tables reached through orgDbModel, which Init must supply
 * first. Each Add method assigns an ID from the table's FreeID, maps the record to its row form
 * with Signs as JSON, and queues the insert. KeepDbSize deletes rows older than a retention
 * window.
 */
using LANROTEC.OBJComponents.Server;
using LANROTEC.Thick.Blowing.IService;
using SQLite;
using System;
using System.Collections.Generic;

namespace LANROTEC.Thick.Blowing.Server.Model
{
    public class OrgHistoryDb
    {
        private OrgDbModel orgDbModel;

        public void Init(OrgDbModel orgDBModel)
        {
            this.orgDbModel = orgDBModel;
        }

        public void KeepDbSize(int day)
        {
            // The window is at least 2 days; for example, day 1 becomes 2, so rows older than 48
            // hours are deleted.
            if (day <= 2)
                day = 2;
            var keepTime = DateTime.Now - TimeSpan.FromDays(day);
            var stKeepTime = keepTime.ToStringOfSQLiteFieldType();
            List<string> SqlCmds = new List<string>();
            // The column is named as a literal here and must stay in step with the Time property
            // on Db_Sign and Db_Roll.
            SqlCmds.Add($"DELETE FROM {orgDbModel.TbSign.TableName} WHERE Time < {stKeepTime}");
            SqlCmds.Add($"DELETE FROM {orgDbModel.TbRoll.TableName} WHERE Time < {stKeepTime}");
            orgDbModel.sqliteHelper.QueryTran(SqlCmds);
        }

        public void AddSignData(Lc_Sign lc_Sign)
        {
            // The ID is also written back to the caller's object.
            lc_Sign.ID = orgDbModel.TbSign.FreeID;

            List<string> SqlCmds = new List<string>();
            Db_Sign db_Sign = OrgLc_AutoMapperProfile.Mapper.Map<Db_Sign>(lc_Sign);
            SqlCmds.Add(SQLiteHelper.GetInsertCommandText(db_Sign));
            orgDbModel.sqliteHelper.QueryTranAsync(SqlCmds);
        }

        public void AddRollData(Lc_Roll lc_Roll)
        {
            lc_Roll.ID = orgDbModel.TbRoll.FreeID;

            List<string> SqlCmds = new List<string>();
            Db_Roll db_Roll = OrgLc_AutoMapperProfile.Mapper.Map<Db_Roll>(lc_Roll);
            SqlCmds.Add(SQLiteHelper.GetInsertCommandText(db_Roll));
            orgDbModel.sqliteHelper.QueryTranAsync(SqlCmds);
        }

    }
}
