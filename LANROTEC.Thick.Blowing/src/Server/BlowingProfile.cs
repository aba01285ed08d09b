/*
 * Keeps named profile settings in memory and mirrors them to a JSON file. The path-taking
 * constructor loads that file and restores into Param the entry named by the saved current name,
 * while the parameterless one starts with an empty store and never reads the file. Apply and Del
 * rewrite the whole file after each change. GetList and Read only query memory and answer through
 * the callback. Param is one instance that Copy updates in place.
 */
using LANROTEC.Thick.Base;
using LANROTEC.Thick.Blowing.Common;
using LANROTEC.Thick.Blowing.IService;
using FObjBase;
using FObjBase.Reflect;
using NLog;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace LANROTEC.Thick.Blowing.Server
{
    public class BlowingFixProfile : IBlowingFixProfileService
    {
        BlowingProfileDBJson profileDB = new BlowingProfileDBJson();
        public BlowingFixProfileParam Param { get; } = new BlowingFixProfileParam();

        string file_path = "profile.json";

        public BlowingFixProfile()
        {
        }
        public BlowingFixProfile(string path)
        {
            // A null or empty path keeps the default name profile.json, which is relative to the
            // current directory.
            if (!string.IsNullOrEmpty(path))
                file_path = path;
            Load();
        }

        public bool Load()
        {
            try
            {
                if (System.IO.File.Exists(file_path))
                {
                    var txt = System.IO.File.ReadAllText(file_path);
                    // Replaces the whole store; an empty or null file leaves the store as it was
                    // and Load returns false.
                    var db = Newtonsoft.Json.JsonConvert.DeserializeObject<BlowingProfileDBJson>(txt);
                    if (db == null)
                        return false;
                    if (db.ParamList == null)
                        db.ParamList = new List<BlowingFixProfileParam>();
                    profileDB = db;
                    //找到上次停机前的配置
                    var param = profileDB.ParamList.Find(p => p.PName == profileDB.CurrentPName);
                    // If no stored entry matches the saved current name, Param keeps its earlier
                    // values.
                    if (param != null)
                    {
                        Param.Copy(param);
                    }
                    return true;
                }
            }
            catch
            {
            }
            // A missing file, or any exception while reading or parsing, also ends here.
            return false;
        }
        private bool Save()
        {
            try
            {
                // Overwrites the file with the full store each time. Failures are swallowed, and
                // no caller checks the result.
                System.IO.File.WriteAllText(file_path, Newtonsoft.Json.JsonConvert.SerializeObject(profileDB, Newtonsoft.Json.Formatting.Indented));
                return true;
            }
            catch
            {
            }
            return false;
        }

        public void Apply(BlowingFixProfileParam param)
        {
            Param.Copy(param);

            profileDB.CurrentPName = Param.PName;

            // Adds or updates by product name. A new name stores a clone, so later changes to
            // Param do not alter the stored entry. An existing entry is overwritten through Copy,
            // and if names repeat, only the first match is updated.
            var prm = profileDB.ParamList.Find(p => p.PName == Param.PName);

            if (prm == null)
            {
                profileDB.ParamList.Add((BlowingFixProfileParam)Param.Clone());
            }
            else
            {
                prm.Copy(Param);
            }
            Save();
        }


        //获得配置列表 	
        public void GetList(AsyncCBHandler asyncDelegate, object asyncContext)
        {
            var namelist = from p in profileDB.ParamList
                           select p.PName;
            asyncDelegate(asyncContext, namelist);
        }
        //删除配置 	
        public void Del(string productname)
        {
            // Removes every entry with that name. CurrentPName and Param are left unchanged, so
            // the deleted profile stays current until the next Apply.
            profileDB.ParamList.RemoveAll(p => p.PName == productname);
            Save();
        }

        //加载配置 
        public void Read(string productname, AsyncCBHandler asyncDelegate, object asyncContext)
        {
            // The callback receives null when no entry matches.
            var plist = profileDB.ParamList.Find(_p => _p.PName == productname);
            asyncDelegate(asyncContext, plist);
        }

    }
    /// <summary>
    /// Shape that is written to and read from the JSON file.
    /// </summary>
    public class BlowingProfileDBJson
    {
        public string CurrentPName { get; set; }
        public List<BlowingFixProfileParam> ParamList { get; set; } = new List<BlowingFixProfileParam>();
    }

}
