/*
 * Holds the registers of one PLC address area and a list of read plans that a caller steps through
 * one at a time. BuildArray collects this area's entries from a shared map and sorts them by
 * address. MakePlanReal copies plan_buffer into plan under a lock on plan_buffer, only when
 * isPlanChanged is set. GetNextPlan and ClearPlanState share currIndex as the cursor into plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANROTEC.Modbus
{
    public abstract class AreaManager
    {
        protected PLCAddressArea area;
        
        public List<Plan> plan = new List<Plan>();
        /// <summary>
        /// Read and cleared only inside MakePlanReal, under the same lock on plan_buffer.
        /// </summary>
        protected bool isPlanChanged=false;
        protected List<Plan> plan_buffer = new List<Plan>();//当修改线程计算好后，放这里，周期线程切换指向

        public abstract void MakePlan();

        public Plan GetNextPlan()
        {
            int count = plan.Count();
            if (count <= 0)
                return null;
            // With 3 plans the calls return plans 0, 1, 2, then null once while resetting, then
            // plan 0 again.
            if (currIndex >= count)
            {
                currIndex = 0;//下回从头开始
                return null;//本次循环
            }
            Plan p= plan.ElementAt(currIndex);
            ++currIndex;
            return p;
        }


        public void ClearPlanState()
        {
            foreach(Plan p in plan)
            {
                p.isDoing=false;
            }
            currIndex=0;
        }

        protected int currIndex = 0;
        public void BuildArray(List<DataToRegs> DRmap)
        {
            // Matches on the enum value, so entries for other areas are skipped.
            IEnumerable<DataToRegs> e=DRmap.FindAll(c=>c.dataArea == area);
            regs.Clear();
            foreach (DataToRegs c in e)
            {
                regs.Add(c);
            }
            // Ascending by start address; equal addresses compare as 0.
            regs.Sort((r1,r2)=> { if (r1.addr < r2.addr) return -1; if (r1.addr > r2.addr) return 1; return 0; });
        }
        public List<DataToRegs> regs = new List<DataToRegs>();

        protected int maxOfOneRead = 50;
        public AreaManager(PLCAddressArea area, int maxOfOneRead)
        {
            this.area = area;
            this.maxOfOneRead = maxOfOneRead;
        }
        /// <summary>
        /// 将计算好的计划放到实用区，
        /// </summary>
        public void MakePlanReal()
        {
            lock (plan_buffer)
            {
                if (isPlanChanged)
                {
                    isPlanChanged = false;
                    // Refills the same list object rather than swapping it, so any holder of a
                    // reference to plan sees the new contents.
                    plan.Clear();//也可以指向另一个
                    plan.AddRange(plan_buffer);
                }
            }
        }

  

        public void SetAllIsPlcValueChanged()
        {
            // Flags every entry, so code watching isPlcValueChanged treats all values as changed.
            foreach(DataToRegs drs in regs)
            {
                drs.isPlcValueChanged = true;
            }
        }
    }
}
