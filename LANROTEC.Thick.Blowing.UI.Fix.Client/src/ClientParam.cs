/*
 * Client settings holding the two service addresses as host:port strings, loaded from a JSON file
 * in the working directory.
 */
using System.IO;
using Newtonsoft.Json;

namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
    /// <summary>
    /// 服务器的地址, 保存在 client.json; 没有文件时保存默认值
    /// </summary>
    public class ClientParam
    {
        /// <summary>
        /// 测厚服务的地址
        /// </summary>
        public string BlowingAddr { get; set; } = "127.0.0.1:20006";
        /// <summary>
        /// 风环服务的地址
        /// </summary>
        public string AirRingAddr { get; set; } = "127.0.0.1:20007";

        const string file_path = "client.json";

        public static ClientParam Load()
        {
            var param = new ClientParam();
            if (File.Exists(file_path))
                JsonConvert.PopulateObject(File.ReadAllText(file_path), param);
            else
                File.WriteAllText(file_path, JsonConvert.SerializeObject(param, Formatting.Indented));
            return param;
        }
    }
}
