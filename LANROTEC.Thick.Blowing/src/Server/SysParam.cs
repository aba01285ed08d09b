using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Blowing.Server
{
    public class SysParam
    {
        /// <summary>
        /// 服务的监听地址
        /// </summary>
        [JsonProperty("LocalEP")]
        string localEP = "0.0.0.0:20006";

        [JsonIgnore]
        public IPEndPoint LocalEP { get { return Misc.StringConverter.ToIPEndPoint(localEP); } set { localEP = value.ToString(); } }

        /// <summary>
        /// Relative path, so it resolves against the gauge directory that TDGage makes current.
        /// </summary>
        string file_path = "system.json";

        public SysParam() : this(null)
        {
        }

        public SysParam(string path)
        {
            if (!string.IsNullOrEmpty(path))
                file_path = path;
            // A missing or unreadable file is replaced by one holding the defaults.
            if (Load() == false) Save();
        }

        public void Save()
        {
            try
            {
                File.WriteAllText(file_path, JsonConvert.SerializeObject(this, Formatting.Indented));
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
                    JsonConvert.PopulateObject(File.ReadAllText(file_path), this);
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
