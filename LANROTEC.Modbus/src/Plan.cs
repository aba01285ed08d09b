/*
 * One read job: an area, start address, register count and in-progress flag.
 */
namespace LANROTEC.Modbus
{
    public class Plan
    {
        public PLCAddressArea area;
        public int addr;
        public int num;
        public bool isDoing;

        public Plan(PLCAddressArea area,int addr,int num)
        {
            this.area = area;this.addr = addr;this.num = num;
        }
    }
}
