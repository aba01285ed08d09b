/*
 * Holds the server's settings and saves them as indented JSON in system.json, resolved against the
 * current working directory. Construction loads the file, and if it is missing or unreadable,
 * writes the current values back.
 */
using System.IO;
using Newtonsoft.Json;

namespace LANROTEC.ZALBETO.Server
{
    public class SysParam
    {
        public int OBJ_Port { get; set; } = 20007;
        /// <summary>
        /// Blowing服务的地址
        /// </summary>
        public string BlowingAddr { get; set; } = "127.0.0.1:20006";
        /// <summary>
        /// 历史数据保存月数
        /// </summary>
        public int DBKeepMonth { get; set; } = 6;

        string file_path = "system.json";
        public SysParam()
        {
            // PopulateObject keeps the defaults for keys missing from the file, and a malformed
            // file is overwritten with the current values.
            if (Load() == false) Save();
        }
        public void Save()
        {
            // Write failures are swallowed, so the settings then exist only in memory.
            try
            {
                string s = JsonConvert.SerializeObject(this, Formatting.Indented);
                File.WriteAllText(file_path, s);
            }
            catch
            {
            }
        }
        public bool Load()
        {
            if (File.Exists(file_path))
            {
                try
                {
                    string s = File.ReadAllText(file_path);
                    JsonConvert.PopulateObject(s, this);
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }
    }

}
