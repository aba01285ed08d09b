/*
 * Turns flagged boolean properties of registered objects into warnings. AddErrorAction reflects
 * over an object and gives each property marked with IsErrorAttribute a byte code from one counter
 * shared by all objects. InitError then subscribes to every registered object's PropertyChanged,
 * asks the PLC proxy to watch those properties, and after a delay reports the PLC connection
 * state. All objects must be registered before InitError, because it subscribes only the objects
 * present at that moment. Each change of a flagged property is sent to WarningSystem as HAPPEN
 * when true and RESOLVE when false.
 */
using LANROTEC.OBJComponents.IService;
using FObjBase;
using Misc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace LANROTEC.OBJComponents.Server
{
    public class ErrorConf
    {
        /// <summary>
        /// Next code to hand out. If the first object has three flagged properties it gets codes 0,
        /// 1 and 2, and the second object starts at 3. Codes therefore depend on registration
        /// order.
        /// </summary>
        public byte ErrCode = 0;
        /// <summary>
        /// Maps each registered object to its flagged properties, its optional message handler and
        /// its handler state.
        /// </summary>
        private Dictionary<INotifyPropertyChanged, ErrorAction> obj_error = new Dictionary<INotifyPropertyChanged, ErrorAction>();
        private const int MARKNO_DELAY_ISCONNECTED = 4;
        private string plcName;
        private IPLCProxySystemService PLCos;
        private WarningSystem mWarning;
        public ErrorConf(IPLCProxySystemService PLCos, WarningSystem mWarning, string plcName)
        {
            this.PLCos = PLCos;
            this.mWarning = mWarning;
            this.plcName = plcName;
        }

        // 添加报警
        public void AddErrorAction(INotifyPropertyChanged sender, ErrorAction.ErrorHandler errorHandler = null, object state = null)
        {
            List<ErrorInfo> infos = new List<ErrorInfo>();
            foreach (PropertyInfo p in sender.GetType().GetProperties())
            {
                // Every flagged property must also carry a DescriptionAttribute, or First() on the
                // next line throws.
                if (p.GetCustomAttributes(typeof(Misc.IsErrorAttribute), false).Count() > 0)
                {
                    var description = (p.GetCustomAttributes(typeof(DescriptionAttribute), false).First() as DescriptionAttribute).Description;
                    ErrorInfo info = new ErrorInfo() { property = p.Name, msg = description, code = ErrCode };
                    infos.Add(info);
                    ErrCode++;
                }
            }
            // Dictionary.Add throws if the same object is registered twice.
            obj_error.Add(sender, new ErrorAction() { error_property = infos, action = errorHandler, state = state });
        }


        // 初始化报警
        public void InitError()
        {
            foreach (var sender in obj_error.Keys)
            {
                sender.PropertyChanged += Obj_PropertyChanged_ForError;
            }

            // 给obj对应的PLC名字设置监视地址
            foreach (var kv in obj_error)
            {
                // The object must appear among PLCos.ObjNames values, or First() throws.
                var name = PLCos.ObjNames.First(_kv => _kv.Value == kv.Key).Key;
                PLCos.SetPlan(name, kv.Value.error_property.Select(ei => ei.property).ToArray(), 0);
            }

            // 延时后监视连接状态
            PollModule.Current.Poll_Config(PollModule.POLL_CONFIG.LAUNCH, () =>
            {
                // 绑定连接状态
                BindingOperations.SetBinding(PLCos, nameof(PLCos.IsConnectedWithPLC), () =>
                {
                    LANROTEC.OBJComponents.Common.ERR_STATE es = PLCos.IsConnectedWithPLC ? Common.ERR_STATE.RESOLVE : Common.ERR_STATE.HAPPEN;
                    LANROTEC.OBJComponents.Common.ERRNO err = Common.PlcErrNos.ERRNO_PLC_DISCONNECTED;
                    byte code = err.Code;
                    string msg = plcName + " " + err.Descrption;
                    mWarning.Add(
                        code,
                        msg,
                        es
                        );
                });
            }, TimeSpan.FromSeconds(3), true, false, this, MARKNO_DELAY_ISCONNECTED, true);
        }

        // 复位
        public void ResetError(INotifyPropertyChanged sender)
        {
            // The object must be registered, or the dictionary lookup throws. Each flagged
            // property must have a public bool setter.
            var t = sender.GetType();
            foreach (var ei in obj_error[sender].error_property)
            {
                var p = t.GetProperty(ei.property);
                p.SetValue(sender, false);
            }
        }

        public void ResetError()
        {
            foreach (var sender in obj_error.Keys)
            {
                this.ResetError(sender);
            }
        }


        /// <summary>
        /// Looks up the registration by the sending object. Changes to properties that are not
        /// flagged are ignored.
        /// </summary>
        private void Obj_PropertyChanged_ForError(object sender, PropertyChangedEventArgs e)
        {
            ErrorAction ea = obj_error[sender as INotifyPropertyChanged];
            var collections = ea.error_property.Where(ei => ei.property == e.PropertyName);
            if (collections.Count() > 0)
            {
                // 执行错误行为
                var ei = collections.First();
                var t = sender.GetType();
                var p = t.GetProperty(ei.property);
                // The flagged property must be a bool, or this cast throws.
                bool v0 = (bool)p.GetValue(sender);
                string msg = ei.msg;
                var state = (v0 ? Common.ERR_STATE.HAPPEN : Common.ERR_STATE.RESOLVE);
                byte code = ei.code;
                string newMsg = msg;

                // The handler can rewrite the message through ref before it is posted. For
                // example, it can add details from its state object. The stored ei.msg is left
                // unchanged.
                ea.action?.Invoke(ref newMsg, ea.state);

                mWarning.Add(
                    code,
                    newMsg,
                    state
                    );
            }
        }

        /// <summary>
        /// Per-object registration data. The action and state may be null.
        /// </summary>
        public class ErrorAction
        {
            public List<ErrorInfo> error_property;
            public object state;
            public ErrorHandler action;

            /// <summary>
            /// Receives the description text by reference, together with the state given at
            /// registration.
            /// </summary>
            public delegate void ErrorHandler(ref string msg, object state);
        }

        /// <summary>
        /// One flagged property: its name, its assigned code and its description text.
        /// </summary>
        public class ErrorInfo
        {
            public string property;
            public byte code;
            public string msg;
        }
    }
}
