/*
 * Filters a stream of raw AD samples and suppresses sudden jumps. Each CalSampleAD call measures
 * the time since the previous call and restarts the filter after a gap over 30 minutes or when no
 * previous value is held. Up to two samples that differ from the previous output by more than 1
 * percent are held back, and the third such sample in a row is accepted. Otherwise the call
 * returns a rounded moving average from the nested ring buffer. sampleFailure records whether
 * sampling has started and whether a jump was accepted.
 */
using System;

namespace LANROTEC.Thick.Base.Server
{
    /// <summary>
    /// 原始AD滤波：在大于一定范围的时候如果大于参数1认为原始AD错误了，在排除错误有效之后，有效范围内如果出现1KHZ的扫描则继续
    /// </summary>
    public class TempFilter
    {
        DateTime sampleTime;
        int sampleFailure;                      //采样失败标记 0-未失败 1-已采样中 2-已经采样失败 -1-采样结束
        int swfilterCnt;
        SWFilter swfilter;                     //温度滤波队列
        /// <summary>
        /// Counts consecutive out-of-band samples: -1 means none, while 0 and 1 mean one and two
        /// held back.
        /// </summary>
        int tempBIndex = -1;                    //原始AD过滤列表索引
        int[] tempBuf = new int[3];             //原始AD过滤列表
        int preValue;

        public TempFilter()
        {
            sampleFailure = 0;
            swfilterCnt = 3;
            tempBIndex = -1;
            // The ring buffer has 50 slots, which is why SetWindow accepts only windows below 50.
            swfilter = new SWFilter(50);
            swfilter.Clear(-1);
            preValue = -1;
        }

        public void ResetSampleFailure()
        {
            sampleFailure = 0;
        }

        /// <summary>
        /// True once a jump has been accepted, until ResetSampleFailure is called.
        /// </summary>
        public bool IsSampleFailure()
        {
            if (sampleFailure < 0) 
                return true;
            return false;
        }

        public int CalSampleAD(int ad)
        {
            int sub;
            // Same filtering; the raw value is discarded.
            return CalSampleAD(ad, out sub);
        }

        //出现异常温度尖波，1秒钟之内突然温度距离之前温度变化1%以上则自动滤除，连续3次才自动变化
        public int CalSampleAD(int ad, out int originAD)
        {
            // originAD stays 0 when a sample is held back as a spike, and is the raw ad otherwise.
            originAD = 0;
            int sub;
            TimeSpan ts = TimeSpan.MaxValue;
            DateTime now = DateTime.Now;
            switch (sampleFailure)
            {
                // On the first call after construction or after ResetSampleFailure, ts stays at
                // TimeSpan.MaxValue, which forces the restart below.
                case 0:
                    sampleTime = now;
                    sampleFailure = 1;             //采样中
                    break;
                default:
                    {
                        now = DateTime.Now;
                        ts = now.Subtract(sampleTime);
                        sampleTime = now;
                    }
                    break;
            }

            if (ts.TotalMinutes > 30 || preValue < 0)//已经是采样失败状态，或者间隔时间超过30分钟，重新开始采样
            {
                // A restart seeds the buffer with this single sample and returns it unfiltered.
                preValue = ad;
                tempBIndex = -1;
                swfilter.Clear(-1);
                swfilter.PushData(preValue);
                originAD = ad;
                return ad;
            }

            sub = Math.Abs(ad - preValue);
            // The band is 1 percent of the previous filtered output, not of the last raw sample;
            // e.g. preValue 10000 allows a difference of 100, so 10150 is out of band.
            if (sub > 0.01 * Math.Abs(preValue))//如果温度变化超过1%，不再认为采样成功了
            {
                // The first two out-of-band samples return preValue unchanged; the third in a row
                // replaces preValue and reseeds the buffer with it.
                if (tempBIndex < 1)
                {
                    tempBIndex++;
                    tempBuf[tempBIndex] = ad;
                    return preValue;
                }
                else
                {
                    preValue = ad;
                    sampleFailure = -1;//转为采样成功，采样失败清零
                    swfilter.Clear(-1);
                    swfilter.PushData(preValue);
                    originAD = ad;
                    return ad;
                }
            }
            else
            {
                // An in-band sample clears the spike count, so only consecutive jumps are
                // accepted.
                tempBIndex = -1;
                originAD = ad;

                swfilter.PushData(ad);
                // preValue becomes the rounded mean of the last swfilterCnt stored samples; e.g.
                // 100, 102 and 104 give 102.
                preValue = swfilter.CalValue(swfilterCnt);
                return preValue;
            }
        }

        public void SetWindow(int window)
        {
            // Windows of 50 or more are ignored. A window of 0 or less makes CalValue return the
            // empty marker -1, so the next call restarts.
            if(window < 50)
            swfilterCnt = window;
        }

        /// <summary>
        /// Fixed-size ring buffer in which slots equal to initvalue count as empty.
        /// </summary>
        class SWFilter
        {
            int[] buffer;                   //传感器滑动窗口
            int bufferSize;
            int lastData;
            int initvalue;
            public SWFilter(int buffersize)
            {
                bufferSize = buffersize;
                buffer = new int[buffersize];
            }

            public int CalValue(int window)
            {
                double sum = 0;
                int cntok = 0;

                // Walks backwards from the newest sample, wrapping to the end, and averages the
                // non-empty slots. Example: 100, 102 and then empty slots with window 3 give 101.
                // A real sample equal to initvalue is skipped as empty.
                int index = lastData;
                while(window>0)
                {
                    if (buffer[index] == initvalue) { }
                    else
                    {
                        sum += buffer[index];
                        cntok++;
                    }

                    index--;
                    if (index < 0) index = bufferSize - 1;
                    window--;
                }

                if (cntok == 0)
                    return initvalue;
                return (int)Math.Round(sum / cntok);
            }

            public void Clear(int initvalue)
            {
                for (int i = 0; i < bufferSize; i++)
                    buffer[i] = initvalue;
                this.initvalue = initvalue;
                // lastData points at the last slot, so the next PushData wraps to slot 0.
                lastData = bufferSize - 1;
            }

            public void PushData(int value)
            {
                lastData++;
                if (lastData >= bufferSize)
                    lastData = 0;

                buffer[lastData] = value;
            }

            /// <summary>
            /// Reallocates and clears only when the size changes, keeping the current empty marker.
            /// </summary>
            public void SetSize(int buffersize)
            {
                if (bufferSize == buffersize)
                    return;
                bufferSize = buffersize;
                buffer = new int[buffersize];
                Clear(initvalue);
            }
        }
    }
}
