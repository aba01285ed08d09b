/*
 * Averages raw AD samples over a time window and keeps a time-stamped history of raw and filtered
 * values. CalSampleAD prunes old entries, appends the new sample, and averages backwards until it
 * meets an entry outside the window or a marker left by Reset.
 */
using LANROTEC.Thick.Base.IService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 原始AD滤波
    /// </summary>
    public class TempFilter2
    {
        List<TempFilterData> Datas = new List<TempFilterData>();

        TimeSpan keepTime = TimeSpan.FromMinutes(6);


        public TempFilter2()
        {
        }

        public int CalSampleAD(int ad, TimeSpan filterTime)
        {
            if (filterTime.TotalSeconds <= 0)
            {
                filterTime = TimeSpan.Zero;
            }

            //保留时间比滤波窗口大，为了温度曲线
            keepTime = TimeSpan.FromMinutes(Math.Max(6, filterTime.TotalMinutes * 3));


            var now = DateTime.Now;
            // keepTime is at least 6 minutes, or three times filterTime if that is longer; e.g. a
            // 5-minute filter keeps 15 minutes of history.
            Datas.RemoveAll(d => d.Time < now - keepTime);

            Datas.Add(new TempFilterData { Ad = ad, FilterAd = ad, Time = now });

            //取当前及以前的各取一个点，滤波结果为平均值
            double sum = 0;
            int cnt = 0;
            // The newest entry always falls inside the window, so cnt is at least 1; e.g. 100, 104
            // and 108 within the window give 104.
            for (int i = 0; i < Datas.Count(); i++)
            {
                TempFilterData data = Datas[Datas.Count() - 1 - i];
                if (data.Time >= now - filterTime && !data.IsReset)
                {//i==0表示倒数第一个数据（即当前数据）
                    sum += data.Ad;
                    cnt ++;
                }
                else
                    break;
            }

            if(cnt > 0)
                Datas.Last().FilterAd = (int)Math.Round(sum / cnt);

            return Datas.Last().FilterAd;
        }

        public void Reset()
        {
            var now = DateTime.Now;
            Datas.RemoveAll(d => d.Time < now - keepTime);

            // The marker stops the backward walk, so samples from before a reset never enter later
            // averages.
            Datas.Add(new TempFilterData { IsReset = true, Time = DateTime.Now});
        }

        public List<TempFilterData> GetDatas()
        {
            // Returns the live list, not a copy.
            return Datas;
        }
    }
    
}
