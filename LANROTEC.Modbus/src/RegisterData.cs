/*
 * Turns registers flagged for update into ranges (Plan) of at most maxOfOneRead registers, where
 * each entry spans as many registers as its plcValue array holds. A flagged entry longer than the
 * limit is split into consecutive full-size pieces. Shorter entries are merged with the entries
 * after them while the combined span still fits.
 */
using LANROTEC.Modbus;
using System;
using System.Linq;

namespace LANROTEC.Modbus {
    public class RegisterData : AreaManager {

        /// <summary>
        /// 读写寄存器数据
        /// </summary>
        /// <param name="area">PLC地址区</param>
        /// <param name="maxOfOneRead">一次读写最大寄存器数，这和设备协议有关</param>
        public RegisterData(PLCAddressArea area, int maxOfOneRead)
            : base(area, maxOfOneRead) {
        }

        /// <summary>
        /// 制定读写的计划
        /// </summary>
        public override void MakePlan() {
            if (regs == null)
                throw new Exception("还没有执行 BuildArray()");

            lock (plan_buffer) {
                plan_buffer.Clear();

                /*
                 * 准备读写开始
                 */
                int start = -1;
                int len = 0;
                for (int i = 0; i < regs.Count(); i++) {
                    if (!regs[i].isNeedUpdate)
                        continue;

                    if (start == -1) {
                        start = regs[i].addr;

                        // plcValue must be a ushort[], and its length is the entry's width in
                        // registers.
                        ushort[] dat = (ushort[])regs[i].plcValue;
                        len = dat.Count();
                        if (len > maxOfOneRead) {
                            // For example, max 10 and a 25-register entry at 100 give (100,10),
                            // (110,10) and (120,5), then start resets so the next entry opens a
                            // new range. An entry of exactly max width stays open for merging.
                            while (len > maxOfOneRead) {
                                plan_buffer.Add(new Plan(this.area, start, maxOfOneRead));
                                start += maxOfOneRead;
                                len -= maxOfOneRead;
                            }
                            if (len > 0)
                                plan_buffer.Add(new Plan(this.area, start, len));
                            start = -1;
                        }

                    }
                    else {
                        ushort[] dat = (ushort[])regs[i].plcValue;
                        // The span from start to this entry's last register is addr plus length
                        // minus start. For example, with max 10 and start 0, an entry at 6 of 3
                        // registers gives 9 and is merged. An entry at 12 of 2 registers then
                        // gives 14, so (0,9) is stored and i-- reopens the range at 12.
                        int change_len = regs[i].addr + dat.Count() - 1 - start + 1;
                        if (change_len <= maxOfOneRead) {
                            len = change_len;
                        }
                        else {
                            plan_buffer.Add(new Plan(this.area, start, len));
                            start = -1;
                            i--;
                        }
                    }
                }
                /*
                 * 非常重要，：最后一个块需要放进去
                 */
                if (start != -1) {
                    plan_buffer.Add(new Plan(this.area, start, len));
                    start = -1;
                }
                isPlanChanged = true;
            }
        }

    }
}
