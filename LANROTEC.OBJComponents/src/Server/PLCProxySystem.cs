/*
 * Links local objects to PLC registers over Modbus through a mapping table built from JSON config
 * files. AddConfigFile creates one ModbusMapper_Client per device, merges the named objects into
 * ObjNames and records each variable's register-to-property link in DRMap. Init then wires both
 * directions and starts the clients, so every config file must be added before Init. A mapped
 * property change is written to the PLC, and a PLC data change is written back to the property on
 * the poll module's dispatcher while isShield keeps that write from echoing back. Plans set by
 * callers attach mapped properties to mappers and are dropped by a once-per-second sweep when not
 * fed for two minutes, except plan 0.
 */
#region Using Directives

using LANROTEC.OBJComponents.IService;
using FObjBase;
using Misc;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using LANROTEC.Modbus;
using LANROTEC.Modbus.WithThread;
#endregion

//Fody 插件， 使用时最有生命验证, 否则不能接收PropertyChanged事件
namespace LANROTEC.OBJComponents.Server
{
    /// <summary>
    /// 代理系统
    /// 将PLC数据与本地对象通过映射表交换数据
    /// </summary>
    public class PLCProxySystem : IPLCProxySystemService, INotifyPropertyChanged, IPropertyOpt
    {
        /// <summary>
        /// 映射表对象
        /// </summary>
        public Dictionary<string, INotifyPropertyChanged> ObjNames { get; private set; } = new Dictionary<string, INotifyPropertyChanged>();
        /// <summary>
        /// 2022-09-07 标记是否已经连接PLC成功
        /// </summary>
        public bool IsConnectedWithPLC { get; private set; } = false;


        public event PropertyChangedEventHandler PropertyChanged;

        private NLog.ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 配置文件记录原本属性的名字(属性的定义名称)，必須从工程模块项目中调用AddLoggerIgnoreProperty设置进来, 不要直接操作这个属性
        /// </summary>
        public List<SenderProperty> IgnoreLogProperties = new List<SenderProperty>();

        /// <summary>
        /// PLC数据 与 对象属性 的映射表
        /// </summary>
        public List<DataToRegs> DRMap = new List<DataToRegs>();

        /// <summary>
        /// PLC设备列表
        /// </summary>
        public List<ModbusMapper_Client> PLCs = new List<ModbusMapper_Client>();

        /// <summary>
        /// Set only while a PLC value is being written into a property, so Obj_PropertyChanged
        /// ignores the change it triggers instead of writing the same value back to the PLC.
        /// </summary>
        private bool isShield = false;

        /// <summary>
        /// Next plan ID handed out by GetFreePlanID; it starts at 1 and 0 is skipped, which keeps
        /// generated plans out of the ID 0 exemption in ClearPlan and OnPoll_plans.
        /// </summary>
        private long freeplanid = 1;

        /// <summary>
        /// Signature of the delegate that Plc_NameDataChanged passes to Dispatcher.Invoke.
        /// </summary>
        private delegate void SetValueHandler(object owner, string propertyname, object value);

        public PLCProxySystem()
        {
        }

        /// <summary>
        /// 添加子模块配置文件
        /// </summary>
        public void AddConfigFile(string configfile, Func<PLCGroup,Dictionary<string, INotifyPropertyChanged>> addObjNames)
        {
            // PopulateObject fills the fresh PLCGroup from the JSON text; a missing file or bad
            // JSON throws here, before any PLC of this file is added.
            PLCGroup pcfg = new PLCGroup();
            string json = File.ReadAllText(configfile);
            JsonConvert.PopulateObject(json, pcfg);
            foreach (var device in pcfg.Devices)
            {
                // Clients are appended to PLCs, which keeps the devices of every file added so
                // far, in order.
                ModbusMapper_Client plc = new ModbusMapper_Client(device.EP);


                PLCs.Add(plc);
            }

            // 添加对象映射
            var _objdict = addObjNames(pcfg);
            // Merges this file's objects into the dictionary, so objects of every config file can be found by name.
            if (_objdict != ObjNames)
                foreach (var kv in _objdict) ObjNames[kv.Key] = kv.Value;
            // 绑定数据 PLC 数据 到 对应的属性
            foreach (var var in pcfg.Variables)
            {
                // DeviceIndex is checked against the whole PLCs list; a variable outside it is
                // skipped with no error.
                if (var.DeviceIndex < 0 || var.DeviceIndex >= PLCs.Count)
                {
                }
                else
                {
                    // 遍历 PLC, 收集 映射表 用于 PLC数据 到 对应 属性 数据的交换
                    var drl = DRMap;
                    var plc = PLCs[var.DeviceIndex];

                    var type = ModbusMapper.TranslateToREG_TYPE(var.Type);
                    // A type that translates to the default REG_TYPE is treated as unknown and
                    // aborts the call; clients already added by this call stay in PLCs.
                    if (type == default(REG_TYPE))
                    {
                        throw new Exception(string.Format("DeviceIndex = {0} var.Addr={1} var.Type={2} 不能转换为 C#类型", var.DeviceIndex, var.Addr, var.Type));
                    }

                    // ObjNames[var.OwnerName] throws KeyNotFoundException when the owner was not
                    // returned by addObjNames or an earlier file. A null result from MapDataToRegs
                    // is left out of DRMap.
                    var map = plc.MapDataToRegs(ModbusMapper.TranslateToPLCAddressArea(var.Mode), var.Addr, type, var.Scale, ObjNames[var.OwnerName], var.PropertyName);
                    if (map != null) drl.Add(map);

                }
            }


            // Build runs on every client in PLCs, including ones built by earlier calls, so each
            // mapper is rebuilt with all registers mapped so far.
            foreach (var plc in PLCs) plc.Build();
        }
        /// <summary>
        /// PLC模块数据初始化
        /// </summary>
        public void Init()
        {
            // Only the clients and objects present now get handlers, so every AddConfigFile call
            // must come before Init.
            foreach (var plc in PLCs)
            {
                plc.NameDataChanged += Plc_NameDataChanged;
            }
            // Only the first PLC's connection state drives IsConnectedWithPLC; with no PLC added,
            // PLCs[0] throws.
            BindingOperations.SetBinding(PLCs[0].Client, "IsConnected", () =>
            {
                this.IsConnectedWithPLC = PLCs[0].Client.IsConnected;
            });
            foreach (var iNoty in ObjNames.Values)
            {
                iNoty.PropertyChanged += Obj_PropertyChanged;
            }
            // Runs OnPoll_plans every second to expire plans that are no longer fed.
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.ADD, OnPoll_plans, TimeSpan.FromSeconds(1.0));

            // Clients start last, after both kinds of handler are attached.
            foreach (var plc in PLCs) plc.Start();
        }
        /// <summary>
        /// 记录属性值变化的日志
        /// </summary>
        private void LogProperty(object sender, string propertyName, DataToRegs dr)
        {
            // Builds one log line such as "Roll.Speed [desc] [D100] (10)->(12)": v2 is the value
            // the mapper still holds, since Obj_PropertyChanged logs before SetNameData, and v1 is
            // the new property value, so the line reads old -> new.
            var pi = sender.GetType().GetProperty(propertyName);
            var convattrs = pi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            string desc = "";
            if (convattrs.Count() > 0)
            {
                desc = (convattrs.First() as DescriptionAttribute).Description;
            }
            var v1 = pi.GetValue(sender, null);
            var v2 = dr.mapper.GetNameData(sender, propertyName);
            // The address prefix is M for the 系统存储器 area and D for any other area.
            var addr = string.Format("{0}{1}",
                dr.dataArea == PLCAddressArea.系统存储器 ? "M" : "D",
                dr.addr);
            var name = "";
            // The name is the first ObjNames key whose object is sender, or empty when there is
            // none.
            var names = ObjNames.Where(kv => kv.Value == sender).Select(kv => kv.Key);
            if (names.Count() > 0) name = names.First();
            string msg = $"{name}.{propertyName} [{desc}] [{addr}] ({v2})->({v1})";
            logger.Info(msg);
        }


        /// <summary>
        /// 响应属性变化事件
        /// </summary>
        private void Obj_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (isShield)
            {
                //界面主动获取plc数据，不再响应该plc数据绑定的属性值，当界面接收不到plc数据时即释放该PLC数据响应
                return;
            }

            var drl = DRMap;
            // 查找 DRMap与相应的object相应的属性的, 但是PLC没有设置此属性
            // 如果找到则与PLC进行交换
            var dr1 = drl.Find(_dr => _dr.propertyName == e.PropertyName && _dr.owner == sender);
            // Only the first matching entry is used.
            if (dr1 == null) return;

            // 需要记录日志
            {
                if (logger.IsInfoEnabled)
                {
                    // The ignore list is matched on the owner object and property name; the whole
                    // check is skipped when Info logging is off.
                    if (!IgnoreLogProperties.Exists(sp => sp.sender == sender && sp.propertyName == e.PropertyName))
                    {
                        LogProperty(sender, e.PropertyName, dr1);
                    }
                }
            }
            // The current value is read back from the object through PropertiesManager and handed
            // to the entry's mapper.
            dr1.mapper.SetNameData(dr1, PropertiesManager.GetValue(sender, e.PropertyName));
        }
        /// <summary>
        /// 响应PLC数据变化事件
        /// </summary>
        private void Plc_NameDataChanged(object sender, DataToRegs dr)
        {
            // Invoke blocks until the write has run on the poll module's dispatcher, so isShield
            // is back to false when this handler returns; the value comes from dr.
            PollModule.Current.Dispatcher.Invoke(new SetValueHandler((object owner, string propertyname, object value) =>
            {
                isShield = true; //后台数据，不响应到前台属性绑定中
                PropertiesManager.SetValue(dr.owner, dr.propertyName, dr.value);
                isShield = false;
            }), dr.owner, dr.propertyName, dr.value);
        }




        #region 方案管理

        /// <summary>
        /// A plan remembers which mappers it touched, so removing it calls PlanRemove and PlanMake
        /// on just those; FeedTime is the last SetPlan or FeedPlan time.
        /// </summary>
        private class Plan
        {
            public long ID;
            public DateTime FeedTime;
            public List<ModbusMapper> mappers = new List<ModbusMapper>();
        }
        List<Plan> planIDs = new List<Plan>();

        /// <summary>
        /// Creates the plan on first use or refreshes its FeedTime, so the plan exists even when no
        /// property matches. An unknown objname or a property with no DRMap entry is skipped.
        /// PlanMake then runs on every mapper the plan has touched, including ones from earlier
        /// calls.
        /// </summary>
        public void SetPlan(string objname, IEnumerable<string> propertynames, long planID)
        {
            var plan = planIDs.Find(p => p.ID == planID);
            if (plan == null)
            {
                plan = new Plan() { ID = planID, FeedTime = DateTime.Now };
                planIDs.Add(plan);
            }
            else
            {
                plan.FeedTime = DateTime.Now;
            }
            var drl = DRMap;
            //添加一批map
            foreach (var propertyname in propertynames)
            {
                if (!ObjNames.ContainsKey(objname))
                {
                }
                else
                {
                    var map = drl.Find(_dr => _dr.propertyName == propertyname && _dr.owner == ObjNames[objname]);
                    if (map == null)
                    {
                        continue;
                    }
                    else
                    {
                        // 添加一个方案
                        map.mapper.PlanAdd(planID, map);
                        if (!plan.mappers.Contains(map.mapper)) plan.mappers.Add(map.mapper);
                    }
                }
            }
            foreach (var mapper in plan.mappers)
            {
                mapper.PlanMake();
            }
        }
        /// <summary>
        /// Returns the current counter and advances it, e.g. 1 then 2; if the counter ever reaches
        /// 0 it jumps to 1, so 0 is never handed out.
        /// </summary>
        private long GetFreePlanID()
        {
            var id = freeplanid;
            freeplanid++;
            if (freeplanid == 0) freeplanid = 1;
            return id;
        }
        /// <summary>
        /// The generated ID is passed to reponseHandler with the caller's context after the plan is
        /// set up.
        /// </summary>
        public void SetPlan(string objname, IEnumerable<string> propertynames, SetPlanReponseHandler reponseHandler, object context)
        {
            var freeplanid = GetFreePlanID();
            SetPlan(objname, propertynames, freeplanid);
            reponseHandler(freeplanid, context);
        }
        /// <summary>
        /// Feeding an unknown ID does nothing; a fed plan lives for another two minutes.
        /// </summary>
        public void FeedPlan(long planID)
        {
            var plan = planIDs.Find(p => p.ID == planID);
            if (plan != null)
            {
                plan.FeedTime = DateTime.Now;
            }
        }
        public void RemovePlan(long planID)
        {
            ClearPlan(plan => plan.ID == planID);
        }
        /// <summary>
        /// Drops every plan except ID 0.
        /// </summary>
        private void ClearPlan()
        {
            ClearPlan(plan => plan.ID != 0);
        }
        private void ClearPlan(Func<Plan, bool> condition)
        {
            if (planIDs.Count() > 0)
            {
                // Where is evaluated lazily over planIDs, so the matches are copied into a list
                // before planIDs is changed; removing while enumerating would throw.
                var items = planIDs.Where(plan => condition(plan));
                if (items.Count() > 0)
                {
                    var list = new List<Plan>(items);
                    // Mappers shared by several removed plans are collected once, so PlanMake runs
                    // once per mapper after all PlanRemove calls.
                    var mapperlist = new List<ModbusMapper>();
                    foreach (var item in list)
                    {
                        planIDs.Remove(item);
                        foreach (var mapper in item.mappers)
                        {
                            mapper.PlanRemove(item.ID);
                            if (!mapperlist.Contains(mapper)) mapperlist.Add(mapper);
                        }
                    }
                    foreach (var mapper in mapperlist)
                    {
                        mapper.PlanMake();
                    }
                }
            }
        }
        /// <summary>
        /// 轮询方案表
        /// 每秒清理一次计划方案, 停止超过2分钟会丢弃方案
        /// 
        /// </summary>
        private void OnPoll_plans()
        {
            var time = DateTime.Now;
            {
                // time is taken once so all plans are judged against the same moment: a plan fed
                // 121 seconds ago is dropped, one fed 119 seconds ago stays. Plan 0 never expires.
                ClearPlan(plan => plan.ID != 0 && time - plan.FeedTime > TimeSpan.FromMinutes(2));
            }
        }

        #endregion
        /// <summary>
        /// IsConnectedWithPLC is the only property named for sync; GetNoSyncPropNames returns null.
        /// </summary>
        public string[] GetSyncPropNames()
        {
            return new string[] { nameof(IsConnectedWithPLC) };
        }

        public string[] GetNoSyncPropNames()
        {
            return null;
        }
    }
}
