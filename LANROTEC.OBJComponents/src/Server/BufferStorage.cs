/*
 * Extends the in-memory Buffer with a GB2312 text file: the constructor loads the file's records,
 * and a DispatcherTimer then saves the whole list back whenever something has changed.
 * BufferChanged only sets a dirty flag, and it is subscribed after loading, so the records read at
 * startup do not count as a change. Save rewrites the file as one header line taken from the first
 * item, followed by one ToString line per item.
 */
using LANROTEC.Thick.RemoteHistory;
using System;
using System.IO;
using System.Text;

namespace LANROTEC.OBJComponents.Server
{
    /// <summary>
    /// 使用文本文件存储数据，首行为表头，之后每行一条记录
    /// </summary>

    public class BufferStorage<T> : Buffer<T> where T : ILanrotecData, new()
    {
        /// <summary>
        /// Created only when saveInterval is positive; with 0 or less the file is loaded but never
        /// written.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer;
        string FilePath;
        TimeSpan SaveInterval = TimeSpan.FromMinutes(5);
        bool hasChanged = false;
        /// <summary>
        /// saveInterval is in minutes. A DispatcherTimer raises Tick on the dispatcher of the
        /// thread that created it, so saves run on that thread.
        /// </summary>
        public BufferStorage(string filepath, int saveInterval = 5, int capacity = 1000):base(capacity)
        {
            FilePath = filepath;
            SaveInterval = TimeSpan.FromMinutes(saveInterval);
            Load();
            if (saveInterval > 0)
            {
                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = this.SaveInterval;
                timer.Tick += timer_Tick;
                timer.Start();
            }
            BufferChanged += BufferStorage_BufferChanged;
        }
        void BufferStorage_BufferChanged(object sender, Common.NotifyBufferChangedEventArgs<T> e)
        {
            hasChanged = true;
        }
        void timer_Tick(object sender, EventArgs e)
        {
            if (hasChanged)
            {
                Save();
            }
        }



        void Load()
        {
            if (string.IsNullOrEmpty(FilePath))
                return;
            // Reset and Add raise BufferChanged before this class subscribes to it, and hasChanged
            // is cleared anyway. Add trims the oldest records when the file holds more than
            // Capacity.
            this.Reset();
            hasChanged = false;
            try
            {
                 using (StreamReader reader = new StreamReader(FilePath, Encoding.GetEncoding("GB2312")))
                {
                    string titlelist = reader.ReadLine();
                    if (string.IsNullOrEmpty(titlelist))
                        return ;
                    while (!reader.EndOfStream)
                    {
                        T t = new T();
                        // Every TryParse call gets the header line so that the record can match
                        // its fields to columns; lines that fail to parse are skipped.
                        if (t.TryParse(titlelist, reader.ReadLine()))
                        {

                            Add(t);
                        }
                    }

                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (Exception)
            {
                // The file could not be read completely; leave it untouched by later saves.
                FilePath = null;
            }
        }
        void Save()
        {
            if (string.IsNullOrEmpty(FilePath))
                return;
            if (!hasChanged)
                return;
            hasChanged = false;
            try
            {
                // An empty buffer deletes the file, since there is no first item to take a header
                // from.
                if (list.Count == 0)
                {
                    File.Delete(FilePath);
                    return;
                }
                using (StreamWriter sw = new StreamWriter(FilePath, false, Encoding.GetEncoding("GB2312")))
                {
                    sw.WriteLine(list[0].GetHeader());
                    for (int i = 0; i < list.Count; i++)
                        sw.WriteLine(list[i].ToString());
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception)
            {
                // Keep the changes pending so the next tick tries again.
                hasChanged = true;
            }
        }

    }
}
