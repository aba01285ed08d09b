// Stand-in for the maker's utility library Misc: a list that keeps only its newest items.
using System.Collections.Generic;

namespace Misc
{
    public class RList<T> : List<T>
    {
        int rcapacity;
        int removedCnt;

        public RList(int capacity)
        {
            rcapacity = capacity;
        }

        /// <summary>
        /// 添加, 超过容量时删除最旧的
        /// </summary>
        public void RAdd(T item)
        {
            Add(item);
            if (Count > rcapacity)
            {
                //一次删掉多个，减少移动
                int n = Count - rcapacity + rcapacity / 10;
                if (n > Count)
                    n = Count - rcapacity;
                RemoveRange(0, n);
                removedCnt += n;
            }
        }

        /// <summary>
        /// 序号 = 已删除数量 + index
        /// </summary>
        public int Index2No(int index)
        {
            return removedCnt + index;
        }

        public int GetLastNo()
        {
            return Index2No(Count - 1);
        }
    }
}
