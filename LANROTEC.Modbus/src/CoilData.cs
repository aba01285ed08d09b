/*
 * Turns the coils flagged for update into ranges (Plan) of at most maxOfOneRead coils, stored in
 * plan_buffer. Each range runs from the first flagged address to the last flagged one that still
 * fits, so unflagged coils lying between them are included.
 */
using LANROTEC.Modbus;
using System;
using System.Linq;

namespace LANROTEC.Modbus {
    public class CoilData : AreaManager {

        /// <summary>
        /// 读写线圈数据
        /// </summary>
        /// <param name="area">PLC地址区</param>
        /// <param name="maxOfOneRead">一次读写最大线圈数，这和设备协议有关</param>
        public CoilData(PLCAddressArea area, int maxOfOneRead)
            : base(area, maxOfOneRead) {
        }
        /// <summary>
        /// 制定读写的计划
        /// </summary>
        public override void MakePlan() {
            // regs must already be built; otherwise MakePlan throws.
            if (regs == null)
                throw new Exception("还没有执行 BuildArray()");

            // The buffer is rebuilt and isPlanChanged is set inside one lock, so code that locks
            // plan_buffer never sees a half-filled plan.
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
                        len = 1;
                    }
                    else {
                        int change_len = regs[i].addr - start + 1;
                        if (change_len <= maxOfOneRead) {
                            len = change_len;
                        }
                        else {
                            plan_buffer.Add(new Plan(this.area, start, len));
                            start = -1;
                            // i-- revisits the coil that did not fit, so it opens a new range. For
                            // example, with max 4 and flagged addresses 0, 2, 5, the span reaches
                            // 3 at address 2; 5 would make it 6, so (0,3) is stored and (5,1)
                            // follows.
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
