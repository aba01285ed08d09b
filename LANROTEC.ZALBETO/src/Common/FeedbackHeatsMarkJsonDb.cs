/*
 * Keeps a current mark name and a list of FeedbackHeatsMark, saved as indented JSON in marks.json
 * under the working directory; the constructor loads the file and Save writes it back.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace LANROTEC.ZALBETO.Common
{
    public class FeedbackHeatsMarkJsonDb
    {
        public string CurrMarkName { get; set; }
        public List<FeedbackHeatsMark> Marks { get; set; }= new List<FeedbackHeatsMark>();
        string file_path = "marks.json";
        public FeedbackHeatsMarkJsonDb()
        {
            Load();
        }
        private void Load()
        {
            try
            {
                if (File.Exists(file_path))
                {
                    string content = File.ReadAllText(file_path);
                    // PopulateObject fills this instance's public properties in place; the private
                    // file_path field is not serialized.
                    JsonConvert.PopulateObject(content, this);

                    // A JSON "Marks": null would otherwise leave the list null.
                    if (Marks == null)
                        Marks = new List<FeedbackHeatsMark>();
                }
            }
            catch { return; }
        }
        /// <summary>
        /// Returns false, rather than throwing, when the write fails.
        /// </summary>
        public bool Save()
        {
            try
            {
                File.WriteAllText(this.file_path, JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));

                return true;
            }
            catch { }
            return false;
        }
    }
}
