/*
 * Keeps an ObservableCollection holding one page of records from an IBuffer<T>, where global page
 * n covers buffer ids n*Size to n*Size+Size-1, and pages run from the oldest held id's page to the
 * newest id's page. When the buffer's Count or NewestID changes, the page bounds are recomputed at
 * once. A deferred poll step then moves the current page into range, or onto the newest page while
 * IsKeepNewest holds, and requests that page with GetRecord. The reply and later Add/Replace
 * events are merged by push, which writes items into Record by id and then trims Record to the
 * page. Record and RecordLastID are the shared state: RecordLastID is the id of Record's last
 * item, so Record spans ids RecordLastID-Count+1 to RecordLastID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/**
 * 
 *   Buffer 異動 CurrPage 將受影響 
 * Record content 晚一個 Poll週期 才會異動
 *
 * 測試情景1: 若 CurrPage > totalPage 時設為最後一頁(或內容為最新狀態), 測試寫入大量資料是否正確
 *
 * 
 * */
namespace LANROTEC.OBJComponents.Client
{
    using LANROTEC.OBJComponents.Common;
    using LANROTEC.OBJComponents.IService;
    using FObjBase;
    using PropertyChanged;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;

    /// <summary>
    /// Subscribes to the buffer's events from construction; call Dispose to remove those handlers.
    /// </summary>
    public class BufferPage<T>
        : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Identifies the deferred page adjustment when it is handed to PollModule.Poll_JustOnce
        /// together with this instance.
        /// </summary>
        const int MARKNO_UPDATE_GCURRPAGE = 1;

        public IBuffer<T> Buffer;


        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// 當期資料中最新一筆資料ID
        /// </summary>
        public int RecordLastID { get; private set; } = -1;

        /// <summary>
        /// When true, updateGCurrPage pins GCurrPage to GPageLast so the view follows new records;
        /// MovePage clears it unless the target is the last page.
        /// </summary>
        public bool IsKeepNewest { get; private set; } = false;

        /// <summary>
        /// 當前正在顯示的頁碼
        /// but, 若正被設為 islast 則永遠指向 GPageLast
        ///      正被設為 isNewest 則永遠指向 GPageLast
        /// </summary>
        public int GCurrPage { get; set; }


        private int size = 30;

        public int Size
        {
            set
            {
                if (size == value) return;
                // Values below 10 are raised to 10, so 5 becomes 10; the equality test above runs
                // before this clamp.
                if (value < 10) value = 10;
                if (size != value)
                {

                    size = value;

                }
            }
            get { return size; }
        }

        /// <summary>
        /// Example: Count 100, NewestID 249 and Size 30 give GPage1st 150/30 = 5 and GPageLast
        /// 249/30 = 8, so 4 pages; an empty buffer gives -1 - 0 + 1 = 0.
        /// </summary>
        public int TotalPages { get => GPageLast - GPage1st + 1; }

        /// <summary>
        /// 1-based position of GCurrPage among the held pages; with GPage1st 5, GCurrPage 8 gives
        /// 4.
        /// </summary>
        public int CurrentPage { get => GCurrPage - GPage1st + 1; }


        public bool IsLastPage { get => CurrentPage >= TotalPages; }


        public bool IsFirstPage { get => CurrentPage <= 1; }


        /// <summary>
        /// can't write
        /// </summary>
        public int GPage1st {
            get;
            private set;
        }

        /// <summary>
        /// can't write
        /// </summary>
        public int GPageLast {
            get;
            private set;
        }


        /// <summary>
        /// read only
        /// </summary>
        public ObservableCollection<T> Record { get; } = new ObservableCollection<T>();




        /// <summary>
        /// Page bounds and the first window request are computed before any handler is attached,
        /// with IsKeepNewest set so the view starts on the newest page.
        /// </summary>
        public BufferPage(IBuffer<T> buffer, int size = 30)
        {

            Size = size;
            Buffer = buffer;


            IsKeepNewest = true;

            updatePageInfo();
            updateGCurrPage();
            GetWindow();

            Buffer.BufferChanged += Buffer_BufferChanged;
            Buffer.PropertyChanged += Buffer_PropertyChanged;
            // Only a "Size" notification is handled; it recomputes bounds, page and window in the
            // same order as construction.
            PropertyChanged += BufferWindow_PropertyChanged;
        }




        #region 事件處理


        private void BufferWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Size")
            {
                updatePageInfo();
                updateGCurrPage();
                GetWindow();
            }
        }


        /// <summary>
        /// 輔助發送維護指令 (向 buffer 發送維護指令)
        /// </summary>
        void GetWindow()
        {
            // Page ids are clamped to what the buffer still holds: with GCurrPage 8, Size 30,
            // NewestID 249 and Count 100, the window 240..269 becomes 240..249 and count is 10.
            int firstID = GCurrPage * Size;
            int lastID = firstID + Size - 1;

            // 先將 endingID 與 count 先轉換好，便施加影響到 window 
            int endingMinID = Buffer.NewestID - Buffer.Count + 1;

            if (firstID < endingMinID) firstID = endingMinID;
            if (lastID > Buffer.NewestID) lastID = Buffer.NewestID;

            int count = lastID - firstID + 1;

            // 試圖平行發送，不需bufferWindow 狀態已經改變
            Buffer.GetRecord(lastID, count, delegate (object asyncContext, object retData)
            {
                GetRecordReponse<T> ret = retData as GetRecordReponse<T>;
                if (ret.Items == null) return;
                push(ret.LastID, ret.Items);
            }, null);
        }


        /// <summary>
        /// 查看 w.Count, w.NewestID 的異動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Buffer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Count" || e.PropertyName == "NewestID")
            {
                // Bounds are refreshed at once, but moving the page and refetching are deferred to
                // the poll module, so Record follows the buffer one poll cycle later.
                updatePageInfo();

                PollModule.Current.Poll_JustOnce(() =>
                {
                    if (updateGCurrPage())
                    {
                        GetWindow();

                    }

                }, this, MARKNO_UPDATE_GCURRPAGE);
            }
        }




        void Buffer_BufferChanged(object sender, NotifyBufferChangedEventArgs<T> e)
        {

            switch (e.Action)
            {
                case NotifyBufferChangedAction.Add:
                case NotifyBufferChangedAction.Replace:

                    // window 的末筆id在 push 中會比對
                    int items_firstID = e.EndingID;
                    // Both bounds are EndingID, so the checks below only ask whether EndingID lies
                    // inside the page; for example, page 240..269 accepts EndingID 250 and ignores
                    // 270. push then places the items and trims Record.
                    int items_lastID = e.EndingID;

                    int window_firstID = GCurrPage * Size;
                    int window_lastID = window_firstID + Size - 1;

                    // Items outside the current page are not pushed here.
                    if (items_lastID < window_firstID) return;
                    if (items_firstID > window_lastID) return;

                    push(items_lastID, (IList<T>)e.Items);

                    break;

                case NotifyBufferChangedAction.Remove:

                    // remove trims Record with FitRecord to the id range
                    // EndingID-Count+1..EndingID.
                    remove(e.EndingID, e.Count);

                    break;

                case NotifyBufferChangedAction.Reset:
                    Record.Clear();
                    // push does not read RecordLastID while Record is empty, so the next push sets
                    // it again.
                    RecordLastID = 0;
                    break;

                case NotifyBufferChangedAction.IsConnected:
                    // 再試一次 current page window
                    GetWindow();
                    break;
            }
        }


        /// <summary>
        /// Merges items whose last id is items_lastID into Record by id. An empty Record takes the
        /// items as they are. Items that leave a gap before or after Record replace it. Otherwise
        /// overlapping ids are overwritten and new ids are added at either end, and FitWindow then
        /// cuts Record back to the current page.
        /// </summary>
        void push(int items_lastID, IList<T> items)
        {
            if (Record.Count() == 0)
            {
                foreach (var w in items)
                {
                    Record.Add(w);

                }

                RecordLastID = items_lastID;
                FitWindow();
                return;
            }

            //  items_lastID >=  RecordLastID    最末筆
            //  items_db_id   ~  items_lastID    data中的4個點  一次差 1 / Count   差2/Count-2/totalwb

            int items_db_id = items_lastID - items.Count + 1;
            int items_latest_id = items_lastID;

            int rec_min_id = RecordLastID - Record.Count() + 1;
            int rec_notfetch_id = RecordLastID;

            // make items start from 0s
            int rc = 0 - rec_min_id;
            // Shifts all ids so that Record's first item is index 0; for example, Record holding
            // 240..244 and items covering 243..249 give items 3..9 and rec_notfetch_id 4.
            items_db_id = items_db_id + rc;
            items_latest_id = items_latest_id + rc;
            rec_notfetch_id = rec_notfetch_id + rc;
            rec_min_id = 0;


            // [(s, e).....] [0.......................末筆....] [...r]
            if (items_latest_id < -1)
            {
                Record.Clear();
                foreach (var w in items)
                {
                    Record.Add(w);

                }
                RecordLastID = items_lastID;
                FitWindow();
                return;
            }

            // [0..............末筆] [i][i+1].......[s....e]
            if (items_db_id > Record.Count())
            {
                Record.Clear();
                foreach (var w in items)
                {
                    Record.Add(w);

                }
                RecordLastID = items_lastID;
                FitWindow();
                return;
            }


            // item_list.count = end_at - begin_at + 1;
            for (int tar_i = items_latest_id; tar_i >= items_db_id; tar_i -= 1)
            {
                int src_i = tar_i - items_db_id;
                T item = items[src_i];

                if (tar_i > rec_notfetch_id)  // items_latest_id > frame_id_limit)   時間未超過 才允許對應到真實資料
                {
                    if (Record.Count() > rec_notfetch_id + 1)
                        Record.Insert(rec_notfetch_id + 1, item);
                    else
                        Record.Add(item);
                }
                else if (tar_i >= 0)  //  tar_i >0 保護  Record 中存在的  [0.....max] 資料區
                {
                    // Ids already in Record are replaced in place, keeping Count unchanged.
                    Record[tar_i] = item;
                }
                else
                {
                    // tar_i<0 &  tar_i<rec_min   小於資料庫的前段,就丟到末端, 超越可再忽略未超過範圍的
                    Record.Insert(0, item);
                }
            }

            // RecordLastID moves only when the items reach past it, to 249 in the example.
            if (items_latest_id > rec_notfetch_id)
                RecordLastID = items_lastID;

            FitWindow();
        }


        void remove(int items_lastID, int cnt)
        {
            if (Record.Count() == 0)
            {
                return;
            }

            //   items_lastID          最末筆
            //   items_db_id ~ items_lastID    data中的4個點  一次差 1 / Count   差2/Count

            int items_db_id = items_lastID - cnt + 1;
            int items_latest_id = items_lastID;

            FitRecord(items_db_id, items_latest_id);

        }

        #endregion
        #region 輔助對應 buffer 與 window 內容差異


        /// <summary>
        /// (tool)
        /// 由 buffer 修正 record 的界線 ( keep and remove )
        /// </summary>
        void FitWindow()
        {
            // window 的數值範圍
            int w_minpage_s = GCurrPage * Size;
            // Page range: GCurrPage 5 with Size 30 gives ids 150..179.
            int w_maxpage_e = w_minpage_s + Size - 1;

            FitRecord(w_minpage_s, w_maxpage_e);
        }


        /// <summary>
        /// (tool)
        /// content 的選範圍，只會伴隨 e.count的變動 (Pop, Push)導致變化
        /// 
        /// </summary>
        /// <param name="firstID"></param>
        /// <param name="lastID"></param>
        void FitRecord(int firstID, int lastID)
        {
            //   items_lastID   最末筆
            //   items_db_id ~ items_lastID    db item
            int rec_min_id = RecordLastID - Record.Count() + 1; // window maintain 後的最前項  fetch 到的最小 id
            // Trims the front first, then the back. Record 145..185 with range 150..179 loses 5
            // items at the front and 6 at the back, and RecordLastID becomes 179. If either trim
            // would remove every item, Record is emptied and RecordLastID is reset to -1.
            int rec_last_id = RecordLastID; // window maintain 後的最末項  


            // fetch db 後的最小值 < frame內的 需減少   擺放到最末尾
            if (rec_min_id < firstID)
            {
                int remove_cnt = firstID - rec_min_id;
                if (remove_cnt >= Record.Count())
                {
                    Record.Clear();

                    RecordLastID = -1;
                    return;
                }

                // 移除掉前段的 items  (push會集中在後段)
                for (int i = 0; i < remove_cnt; i += 1)
                    Record.RemoveAt(0);

            }

            //  fetch db 後的最大值 > frame內的 需移除 需減少   移除掉後段 items(pull可能在前段或後段)
            if (rec_last_id > lastID)
            {
                //  後端要保留 items_latest_id
                int remove_cnt = rec_last_id - lastID;
                if (remove_cnt >= Record.Count())
                {
                    Record.Clear();

                    RecordLastID = -1;
                }
                else
                {
                    for (int i = 0; i < remove_cnt; i += 1)
                        Record.RemoveAt(Record.Count() - 1);

                    RecordLastID = lastID;
                }
            }


        }


        #endregion

        #region 輔助維護狀態保持 buffer 與 window 關係連結 界線狀態

        /// <summary>
        /// [timer poll 事件發送]
        /// 檢查 buffer 與 window 關係，調整 window 至適當 page
        /// 依據 keepnewest 或 userseek 狀況限制 page++ 到不合理的起始點
        /// </summary>
        bool updateGCurrPage()
        {
            // Returns true only when the page changed, and callers request a new window only then.
            // With bounds 5..8 and IsKeepNewest false, GCurrPage 3 moves to 5 and 9 moves to 8;
            // with IsKeepNewest set, the target is always 8.
            int tarPage = GCurrPage;

            if (IsKeepNewest)
            {
                tarPage = GPageLast;
            }
            else
            {
                // 目標頁碼落在 邊界外，移往邊界上
                if (GCurrPage < GPage1st) tarPage = GPage1st;
                else if (GCurrPage > GPageLast) tarPage = GPageLast;

            }


            if (tarPage != GCurrPage)
            {

                GCurrPage = tarPage;
                return true;
            }

            return false;
        }


        /// <summary>
        /// maintain 
        /// 更新當前記錄庫的左右邊界
        /// </summary>
        void updatePageInfo()
        {
            // An empty buffer gets bounds 0 and -1 so that TotalPages is 0.
            if (Buffer.Count == 0)
            {
                GPage1st = 0;
                GPageLast = -1;
            }
            else
            {
                // Integer division maps the oldest and newest held ids to their pages.
                GPage1st = (Buffer.NewestID - (Buffer.Count - 1)) / Size;
                GPageLast = Buffer.NewestID / Size;
            }
        }

        #endregion
        #region 輔助人與window互動


        /// <summary>
        /// 到下一頁
        /// </summary>
        public void MoveNextPage()
        {
            // MovePage rejects out-of-range targets, so this does nothing on the last page, and
            // MovePrePage does nothing on the first page, where its target is 0.
            MovePage(CurrentPage + 1);
        }

        public void MovePrePage()
        {
            MovePage(CurrentPage - 1);
        }


        public void MoveNewest()
        {
            IsKeepNewest = true;
            // Refetches only when the page actually moves to GPageLast.
            if (updateGCurrPage())
                GetWindow();

        }

        /// <summary>
        /// 移往第 N 頁，若 N 超過範圍則不動作
        /// </summary>
        /// <param name="page"></param>
        public void MovePage(int page)
        {
            if (CurrentPage == page) return;
            // page is 1-based over the held pages.
            if (page > TotalPages || page <= 0) return;

            // Converts to a global page: GPage1st 5 and page 2 give GCurrPage 6. Landing on the
            // last page turns following of new records back on.
            GCurrPage = page + GPage1st - 1;
            IsKeepNewest = GCurrPage == GPageLast;
            GetWindow();

        }


        public void Dispose()
        {
            // Removes the buffer handlers added in the constructor; Record keeps its items.
            Buffer.BufferChanged -= Buffer_BufferChanged;
            Buffer.PropertyChanged -= Buffer_PropertyChanged;
        }
        #endregion


    }
}
