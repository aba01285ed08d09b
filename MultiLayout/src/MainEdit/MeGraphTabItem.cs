/*
 * Models one tab page of a layout grid measured in cells, with RowCnt by ColCnt cells, one bool
 * entry per row and per column, and components whose Rect is given in cell units. RefreshRC(rows,
 * cols) is the resizing path. It stores the counts and grows or trims the two lists to match. When
 * either list changed, it clips every component to the new grid, drops those left wholly outside,
 * then raises RCChanged. Setting ColCnt or RowCnt directly only notifies and leaves the lists and
 * components untouched. The rect check and GetFreeLocal help place new or moved components without
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace MultiLayout.MainEdit
{
    public class MeGraphTabItem : INotifyPropertyChanged
    {
        public int ID = 0;//系统使用的默认产品页ID
        public string Title { get => title; set {
                if (string.Equals(title, value)) return;
                title = value;
                NotifyPropertyChanged(nameof(Title));
            }
        }
        private string title = "??";


        public int ColCnt { get => colcnt; set { 
                colcnt = value;
                NotifyPropertyChanged(nameof(ColCnt));
            } }
        private int colcnt = 1;

        public int RowCnt { get => rowcnt; set {
                rowcnt = value;
                NotifyPropertyChanged(nameof(RowCnt));
            } }
        private int rowcnt = 1;

        public List<bool> RowDefinitions { get; } = new List<bool>();
        public List<bool> ColumnDefinitions { get; } = new List<bool>();

        public List<MeGraphComponent> Components = new List<MeGraphComponent>();

        public event Action<MeGraphTabItem> RCChanged;
        public TabItem mTabItem;

        public MeGraphTabItem()
        {
            // Grows both empty lists to the default one row and one column; RCChanged has no
            // subscribers at this point.
            RefreshRC();
        }

        private bool refresh(List<bool> list, int cnt)
        {
            // Returns whether the list size changed. Example: a list of 3 with cnt 1 gives -2, so
            // two entries are removed starting at index 1; cnt 5 would append two false entries.
            int newcnt = cnt - list.Count();
            if (newcnt == 0) return false;
            else if (newcnt > 0) {
                for (int i = 0; i < newcnt; i++) {
                    list.Add(false);//增列
                } 
            }
            else
            {
                //newcnt<0
                list.RemoveRange(cnt, -newcnt);
            }
            return true;
        }

        private void RefreshRC()
        {
            bool bRow = refresh(RowDefinitions, RowCnt);
            bool bCol = refresh(ColumnDefinitions, ColCnt);

            //GraphTab列数改少时，data需重画
            if (bRow || bCol)
            {
                MakeComponentRectVaild();
                RCChanged?.Invoke(this);
            }
        }
        public void RefreshRC(int rowcnt, int colcnt)
        {
            RowCnt = rowcnt;
            ColCnt = colcnt;

            RefreshRC();
        }

        //检查新加component是否【越界】或【和其他冲突】
        public bool IsComponentRectVaild(System.Drawing.Rectangle rect)
        {
            return IsComponentRectVaild(rect, null);
        }
        //检查自己改动了rect是否【越界】或【和其他冲突】
        public bool IsComponentRectVaild(System.Drawing.Rectangle rect,MeGraphComponent component)
        {
            // The panel covers cells 0 to ColCnt-1 and 0 to RowCnt-1, so with 3 columns a rect at
            // X=2, Width=2 reaches past the right edge and is rejected.
            System.Drawing.Rectangle rect_panel = new System.Drawing.Rectangle(0, 0, ColCnt, RowCnt);
            if (!rect_panel.Contains(rect))
            {
                //越界
                return false;
            }
            // Rectangles that only share an edge do not count as intersecting, so components may
            // sit side by side.
            for (int a = 0; a < Components.Count(); a++)
            {
                if (ReferenceEquals(Components[a], component)) continue;//检查自己改动了rect
                if (rect.IntersectsWith(Components[a].Rect))//否则，min()出问题
                {
                    return false;
                }
            }

            return true;
        }

        private void MakeComponentRectVaild()
        {
            System.Drawing.Rectangle rect_panel = new System.Drawing.Rectangle(0, 0, ColCnt, RowCnt);
            for (int a = 0; a < Components.Count(); a++)
            {
                // Rectangle is a struct, so Intersect changes this copy and the result must be
                // written back. Example: after shrinking to 2 columns, a component at X=1, Width=2
                // becomes Width=1, and one at X=3 is removed.
                System.Drawing.Rectangle valid = Components[a].Rect;
                if (valid.IntersectsWith(rect_panel))
                {
                    valid.Intersect(rect_panel);//min() of System.Drawing.Rectangle
                    Components[a].Rect = valid;
                }
                else
                {
                    Components.RemoveAt(a);
                    // Steps back so the element that shifted into this index after RemoveAt is not
                    // skipped.
                    a--;
                }
            }
        }

        public System.Drawing.Point GetFreeLocal()
        {
            // Scans rows top to bottom and each row left to right, returning the first cell that
            // no component's Rect contains; the flag is set when some component covers the cell.
            for (int y = 0; y < RowCnt; y++)
            {
                for (int x = 0; x < ColCnt; x++)
                {
                    var point = new System.Drawing.Point(x, y);
                    bool bIslocalFree = false;
                    foreach (var e in Components)
                    {
                        if (e.Rect.Contains(point))
                        {
                            bIslocalFree = true;
                            break;
                        }
                    }
                    if (!bIslocalFree)
                        return point;
                }
            }
            return new System.Drawing.Point(-1,-1);//找不到自由local
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }
    }
}
