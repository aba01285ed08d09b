/*
 * Keeps a table that maps properties of owner objects to Modbus coil or register addresses, and
 * turns blocks of raw values read from a device into property updates. MapDataToRegs adds mappings
 * and keeps DRmap sorted by area and then address. Build hands the table to the coil and register
 * area managers, and PlanMake flags the mappings in any update plan before each area manager makes
 * its own plan. SetModbusData copies changed raw values into the area managers' mappings, converts
 * each finished mapping and raises NameDataChanged. The expected order is mapping, Build, plan
 * edits, PlanMake, then data.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Linq;


namespace LANROTEC.Modbus
{
    public abstract class ModbusMapper : INotifyPropertyChanged

    {
        /// <summary>
        /// Every mapping created through MapDataToRegs, kept sorted by area and then start address.
        /// Build and PlanMake read it, and FindDataMap searches it one entry at a time.
        /// </summary>
        public List<DataToRegs> DRmap = new List<DataToRegs>();


        /// <summary>
        /// Update plans keyed by any object the caller chooses. Each list holds a mapping at most
        /// once, but a mapping may appear under several keys.
        /// </summary>
        private Dictionary<object, List<DataToRegs>> plans = new Dictionary<object, List<DataToRegs>>();


        /// <summary>
        /// Limits passed to the register and coil area constructors in the constructor below.
        /// </summary>
        const int MaxRegsOfOneRead = 100;
        const int MaxCoilsOfOneRead = 900;
        /// <summary>
        /// Holds coilData first and registerData second, so Build and PlanMake always process coils
        /// before registers.
        /// </summary>
        protected List<AreaManager> mAreaManager;//数据区/地址管理器
        protected CoilData coilData;            //线圈数据
        protected RegisterData registerData;    //寄存器数据

        private int tDRNeedUpdateCnt;
        private int tDRCnt;

        /// <summary>
        /// Supplied by the subclass to apply a value to one mapping. The public overload that takes
        /// owner and property name calls this after its lookup.
        /// </summary>
        public abstract void SetNameData(DataToRegs dr, object val);
        public event NameDataChangedEventHandler NameDataChanged;
        /// <summary>
        /// Raised by SetModbusData only after a mapping's raw value has changed and ToPropertyObj
        /// has converted it.
        /// </summary>
        protected void NotifyNameDataChanged(DataToRegs dr)
        {
            if (NameDataChanged != null)
                NameDataChanged(this, dr);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ModbusMapper()
        {
            coilData = new CoilData(PLCAddressArea.Coil, MaxCoilsOfOneRead);
            registerData = new RegisterData(PLCAddressArea.Register, MaxRegsOfOneRead);

            mAreaManager = new List<AreaManager>() { coilData, registerData };
        }
        /// <summary>
        /// 寻找 指定对象,指定属性的数据映射对象
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public DataToRegs FindDataMap(object owner, string propertyName)
        {
            // A match needs both the same property name and the same owner reference; returns null
            // when nothing matches.
            return DRmap.Find(dr => (dr.propertyName == propertyName && dr.owner == owner));
        }

        /// <summary>
        /// 映射封装
        /// </summary>
        /// <param name="dataArea"></param>
        /// <param name="addr"></param>
        /// <param name="type"></param>
        /// <param name="scale"></param>
        /// <param name="obj"></param>
        /// <param name="propertyname"></param>
        /// <returns>映射失败返回null</returns>
        public DataToRegs MapDataToRegs(PLCAddressArea dataArea, int addr, REG_TYPE type, double scale, object obj, string propertyname)
        {
            // Each owner/property pair can be mapped only once. A second request returns null and
            // leaves the existing mapping as it was.
            DataToRegs dr = FindDataMap(obj, propertyname);
            if (dr == null)
            {
                dr = new DataToRegs(this, dataArea, addr, type, scale, obj, propertyname);
                DRmap.Add(dr);
                // Sorting again after each add keeps DRmap ordered by area and then by address,
                // the order Build later hands to the area managers.
                DRmap.Sort((X, Y) =>
                {
                    int num = X.dataArea.CompareTo(Y.dataArea);
                    if (num != 0) return num; else return X.addr.CompareTo(Y.addr);
                });
                return dr;
            }
            return null;
        }


        /// <summary>
        /// 按指定属性名赋值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public virtual bool SetNameData(object obj, string propertyName, object val)
        {
            DataToRegs dr = FindDataMap(obj, propertyName);
            // Returns false without writing anything when the owner/property pair was never
            // mapped.
            if (dr == null) return false;
            SetNameData(dr, val);
            return true;
        }

        /// <summary>
        /// 按指定属性名 获取值
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public virtual object GetNameData(object obj, string propertyName)
        {
            DataToRegs dr = FindDataMap(obj, propertyName);
            // A null result can mean either an unmapped pair or a mapped value that is itself
            // null.
            if (dr == null) return null;
            return dr.value;
        }



        /// <summary>
        /// 设置plc中数据(模拟)
        /// </summary>
        /// <param name="dataarea"></param>
        /// <param name="addr"></param>
        /// <param name="value"></param>
        public virtual void SetModbusData(PLCAddressArea dataarea, int addr, object value)
        {
            switch (dataarea)
            {
                case PLCAddressArea.Register:
                    // Register data must arrive as an IEnumerable<ushort> for consecutive
                    // addresses starting at addr; endaddr is the last address it covers.
                    IEnumerable<ushort> regValues = (IEnumerable<ushort>)value;
                    int endaddr = addr + regValues.Count() - 1;
                    RegisterData rd = registerData;
                    for (int i = 0; i < rd.regs.Count(); i++)
                    {
                        DataToRegs dr = rd.regs[i];
                        // The early break relies on regs being sorted by address: once a mapping
                        // starts past the incoming block, no later mapping can overlap it.
                        if (endaddr < dr.addr) break;//查询到的片段at之后已经没有需要设置的信息了.退出函数
                        if (addr > dr.endAddr) continue;//还没有到需要设置信息的片段,继续推进

                        // Example: values for addresses 10..13 and a mapping at 12..15 give an
                        // intersection of 12..13, 2 registers, written to mapping indexes 0 and 1
                        // from value indexes 2 and 3.
                        int intersectionaddrmin = Math.Max(addr, dr.addr);//交集区间的开始地址
                        int intersectionaddrmax = Math.Min(endaddr, dr.endAddr);//交集区间的结束地址
                        int intersectioncnt = intersectionaddrmax - intersectionaddrmin + 1;//交集区间数据量
                        for (int j = 0; j < intersectioncnt; j++)
                        {
                            var indexinthis = intersectionaddrmin - dr.addr + j;//交集区域在映射对象中的索引
                            var indexinvalues = intersectionaddrmin - addr + j;//交集区域在值域中的索引
                            ushort[] plcVal = ((ushort[])dr.plcValue);
                            if (plcVal[indexinthis] != regValues.ElementAt(indexinvalues))//值不同的情况下才设置新值
                            {
                                plcVal[indexinthis] = regValues.ElementAt(indexinvalues);
                                // The flag stays set across calls, so a change seen in a partial
                                // overlap is kept until the block holding the mapping's last
                                // register arrives.
                                rd.regs[i].isPlcValueChanged = true;

                            }
                        }
                        // Conversion and notification happen only when this block reaches the
                        // mapping's end address. In the example above nothing fires until a later
                        // call covers address 15, so a value spread over two reads is converted
                        // only after its last register is copied.
                        if (intersectionaddrmax == dr.endAddr)//数据片段遍历完的情况下
                        {
                            if (dr.isPlcValueChanged == true)
                            {
                                dr.isPlcValueChanged = false;
                                dr.ToPropertyObj();
                                NotifyNameDataChanged(dr);
                            }

                        }
                    }
                    break;
                case PLCAddressArea.Coil:
                    // Each coil mapping covers one address, so only its own address is compared;
                    // mappings below the block start are skipped.
                    IEnumerable<bool> coilValues = (IEnumerable<bool>)value;
                    int endaddr1 = addr + coilValues.Count() - 1;
                    CoilData cd = coilData;
                    for (int i = 0; i < cd.regs.Count(); i++)
                    {
                        DataToRegs dr = cd.regs[i];
                        if (endaddr1 < dr.addr) break;//查询到的片段at之后已经没有需要设置的信息了.退出函数
                        if (addr > dr.addr) continue;//还没有到需要设置信息的片段,继续推进

                        var indexinthis = dr.addr;//交集区域在映射对象中的索引
                        // Example: a block from address 0 with 16 values and a coil mapped at 5
                        // reads value index 5.
                        var indexinvalues = indexinthis - addr;//交集区域在值域中的索引
                        if ((bool)dr.plcValue != coilValues.ElementAt(indexinvalues))//值不同的情况下才设置新值
                        {
                            dr.plcValue = coilValues.ElementAt(indexinvalues);
                            dr.isPlcValueChanged = true;
                        }

                        // Unlike registers, each changed coil is converted and announced at once.
                        if (dr.isPlcValueChanged)
                        {
                            dr.isPlcValueChanged = false;
                            dr.ToPropertyObj();
                            NotifyNameDataChanged(dr);
                        }
                    }
                    break;
            }
        }



        /// <summary>
        /// 数据类型占用的寄存器数量
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int RegSize(REG_TYPE type)
        {
            // Number of 16-bit registers per value type. Any type not listed, BOOL included,
            // throws NotImplementedException.
            switch (type)
            {
                case REG_TYPE.FLOAT: return 2;
                case REG_TYPE.UINT16: return 1;
                case REG_TYPE.INT32: return 2;
                case REG_TYPE.INT16: return 1;
                case REG_TYPE.UINT32: return 2;
                default:
                    throw new NotImplementedException("不支持类型 " + type.ToString());
            }
        }
        public static REG_TYPE TranslateToREG_TYPE(string typename)
        {
            // Matching ignores case, and an unrecognised name returns Unknown instead of throwing.
            typename = typename.ToLower();
            if (typename == "int32") return REG_TYPE.INT32;
            if (typename == "uint32") return REG_TYPE.UINT32;
            if (typename == "bool") return REG_TYPE.BOOL;
            if (typename == "int16") return REG_TYPE.INT16;
            if (typename == "uint16") return REG_TYPE.UINT16;
            if (typename == "float") return REG_TYPE.FLOAT;
            return REG_TYPE.Unknown;
        }

        public static PLCAddressArea TranslateToPLCAddressArea(string dm)
        {
            // Area codes "0" and "1" both select coils, and "3" and "4" both select registers; any
            // other string throws.
            if (dm.CompareTo("0") == 0) return PLCAddressArea.Coil;
            if (dm.CompareTo("1") == 0) return PLCAddressArea.Coil;
            if (dm.CompareTo("3") == 0) return PLCAddressArea.Register;
            if (dm.CompareTo("4") == 0) return PLCAddressArea.Register;
            else
            {
                throw new Exception(string.Format("{0} 不是合法的 PLCAddressArea类型", dm));
            }

        }


        #region 计划

        /// <summary>
        /// 添加一个更新计划
        /// </summary>
        /// <param name="key"></param>
        /// <param name="dr"></param>
        public void PlanAdd(object key, DataToRegs dr)
        {
            // Adding the same mapping twice under one key changes nothing; a new key starts its
            // own list.
            if (plans.ContainsKey(key))
            {
                if (!plans[key].Contains(dr))
                    plans[key].Add(dr);
                return;
            }
            plans.Add(key, new List<DataToRegs>());
            plans[key].Add(dr);
        }

        /// <summary>
        /// 移除指定 key 的计划
        /// </summary>
        /// <param name="key"></param>
        public void PlanRemove(object key)
        {
            // Removing or clearing plans leaves isNeedUpdate as it is until PlanMake runs again.
            plans.Remove(key);
        }
        /// <summary>
        /// 清除计划
        /// </summary>
        public void PlanClear()
        {
            plans.Clear();
        }


        /// <summary>
        /// 创建映射关系
        /// </summary>
        public void Build()
        {
            // Sets DRCnt, raising PropertyChanged only if the count changed, then has each area
            // manager build from the full sorted table.
            DRCnt = DRmap.Count;
            foreach (var t in mAreaManager)
            {
                t.BuildArray(DRmap);
            }

        }
        /// <summary>
        /// 制定计划
        /// 应在 Build 之后执行
        /// </summary>
        public void PlanMake()
        {
            // All flags are cleared first, so mappings whose plans were removed stop being
            // flagged. Any mapping in at least one plan is then set again.
            foreach (var dr in DRmap)
            {
                dr.isNeedUpdate = false;
            }

            foreach (var t in plans)
            {
                foreach (var dr in t.Value)
                {
                    dr.isNeedUpdate = true;
                }
            }
            // Each flagged mapping is counted once, even when it belongs to several plans.
            DRNeedUpdateCnt = DRmap.Count(dr => dr.isNeedUpdate == true);

            foreach (var t in mAreaManager)
            {
                // The area managers plan only after every flag has its final value.
                t.MakePlan();
            }
        }


        #endregion

        /// <summary>
        /// 数据需要更新的数量
        /// </summary>
        public int DRNeedUpdateCnt
        {
            get { return tDRNeedUpdateCnt; }
            private set
            {
                // PropertyChanged fires only when the value really changes; DRCnt below follows
                // the same rule.
                if (tDRNeedUpdateCnt == value) return;
                tDRNeedUpdateCnt = value;
                OnPropertyChanged(nameof(DRNeedUpdateCnt));
            }
        }
        /// <summary>
        /// 数据数量
        /// </summary>
        public int DRCnt
        {
            get { return tDRCnt; }
            private set
            {
                if (tDRCnt == value) return;
                tDRCnt = value;
                OnPropertyChanged(nameof(DRCnt));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
