/*
 * Stores JObject values by string key in memory and mirrors the whole collection to a JSON file.
 * The constructor loads the file once. After that, every SetValue adds or updates a cell, stamps
 * the time, raises ValueChanged and rewrites the file. GetValue reads only the in-memory list.
 */
using LANROTEC.OBJComponents.IService;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace LANROTEC.OBJComponents.Server
{
    // JsonDist是一个集约类，用于将数据保存到本地硬盘
    // 常用操作为保存、读取数据
    public class JsonDist :IJsonDistService
    {
        private List<DistCell> cells = new List<DistCell>();
        /// <summary>
        /// This is a relative path, so it resolves against the process's current directory.
        /// </summary>
        private string file_path = "dist.json";
        public event JsonDistValueChangedEventHandler ValueChanged;

        public JsonDist()
        {
            Load();
        }

        // 读取
        public void GetValue(string key, AsyncCBHandler asyncCB, object asyncContext)
        {
            // The cell is null when the key is missing. The callback runs synchronously, before
            // GetValue returns.
            DistCell cell = cells.Find(c => c.Key == key);
            asyncCB(asyncContext, cell);
        }

        // 写入
        public void SetValue(string key, JObject value)
        {
            DistCell result = cells.Find(c => c.Key == key);
            if (result == null)
            {
                result = new DistCell()
                {
                    Key = key,
                    Time = DateTime.Now,
                    Value = value,
                };

                cells.Add(result);
            }
            else
            {
                result.Time = DateTime.Now;
                result.Value = value;
            }

            // The event fires before the file is written, so listeners see the new value even if
            // Save throws.
            ValueChanged?.Invoke(this,new JsonDistValueValueChangedEventArgs() { key = key });
            Save();
        }

        private void Load()
        {
            if (!File.Exists(file_path)) return;
            var text = File.ReadAllText(file_path);
            // If parsing fails, the list stays empty. Invalid content is not removed until the
            // next Save overwrites it.
            try
            {
                List<DistCell> obj =  JsonConvert.DeserializeObject<List<DistCell>>(text);
                cells = obj;
            }
            catch
            {
               
            }

            // Deserializing the text "null" yields null, so this guard keeps cells usable.
            if (cells == null) cells = new List<DistCell>();
        } 

        private void Save()
        {
            var obj = JsonConvert.SerializeObject(cells, Formatting.Indented);
            // The whole list is rewritten on every SetValue.
            File.WriteAllText(file_path,obj);
        }
    }
}
