/*
 * Mirrors an object across a connection by reflecting over a shared interface type. Reflect_Proxy
 * wraps a live object. It collects the interface's property names, listens to PropertyChanged on
 * the object and on nested get-only [PropertyPush] sub-objects, and hooks [Push] events. Each
 * change or event is sent out as JSON push data. It also serves requests to read all properties,
 * set properties and invoke interface methods. Reflect_SeviceClient is subclassed by a client that
 * implements the same interface: it builds the same tables, asks for a full snapshot on connect,
 * sends its own property changes back as set requests, and routes pushed events to Trigger_
 * methods and method replies to callbacks. It raises ignoreSet while applying server data so those
 * updates are not echoed back to the server.
 */
using System.Linq;
using System.Reflection;
using Misc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FObjBase.Reflect
{
    //定义在底层对象可以引用的事件，其它对象就可以与它同步
    public class PushAttribute : System.Attribute
    {
        /// <summary>
        /// default EventArgsType = EventArgs
        /// </summary>
        public System.Type EventArgsType;//通知事件的参数对象

        /// <summary>
        /// When null or empty, the client uses "Trigger_" plus the event name, e.g. event Alarm
        /// maps to a public method Trigger_Alarm.
        /// </summary>
        public string TriggerName;//default = Trigger_XXXXX

        /// <summary>
        /// This overload leaves TriggerName null, so the default trigger name applies.
        /// </summary>
        public PushAttribute(System.Type eventArgsType)
        {
            EventArgsType = eventArgsType;
        }
        public PushAttribute(System.Type eventArgsType, string triggerName)
        {
            EventArgsType = eventArgsType;
            TriggerName = triggerName;
        }
    }

    /// <summary>
    /// Marks an interface method whose asynchronous reply the client must convert; ReponseType is
    /// the type used for that conversion, and a reply for a method without this attribute makes the
    /// client throw.
    /// </summary>
    public class CallAttribute : System.Attribute
    {


        /// <summary>
        /// 返回类型
        /// </summary>
        public System.Type ReponseType;


        public CallAttribute() { }
        public CallAttribute(System.Type reponseType)
        {
            ReponseType = reponseType;
        }
    }

    //属性推送（依赖属性推送者为 INotifyPropertyChanged）
    //pai 必须是public "{get; }" 不能包含赋值行为（只能是内嵌属性变化的通知）
    public class PropertyPushAttribute : System.Attribute
    {


        /// <summary>
        /// The attribute only takes effect on a get-only property whose type implements
        /// INotifyPropertyChanged, as checked by IsPropertyPush.
        /// </summary>
        public PropertyPushAttribute() { }
    }

    //注意: 反射实现的通信有个缺点，就是对应的对象的变动，及影响对应的客户端
    //因为很多的跨域的操作是类为大颗粒度的，
    //所以慎用OBJE_INTERFACE
    #region Reflect_OBJ_INTERFACE
    public class Reflect_OBJ_INTERFACE
    {
        /// <summary>
        /// Envelope for method calls, method replies and events: name picks the method or event,
        /// and data holds the argument object, the return value or the event arguments.
        /// </summary>
        public class ReflectData
        {
            public string name;
            public JToken data;
        }



        /// <summary>
        /// Push ids and call ids travel through different channels (PushInfo versus CallFunction
        /// and PushCallFunction), so 101 and 102 can appear in both sets without clashing.
        /// </summary>
        public const ushort PUSH_Event = 101;
        public const ushort PUSH_PropertyChanged = 102;

        /// <summary>
        /// The request carries no payload, and the reply is one flat JSON object mapping each
        /// listed property name to its value.
        /// </summary>
        public const ushort CALL_GetAllProperties = 100;
        public const ushort CALL_SetProperty = 101;
        public const ushort CALL_MethodInvoke = 102;

    }


    //JSONIgnore 可以单独名某个属性不支持反射
    //Call 主要用来获取返回值，Trigger客户端异步回调返回值

    public class Reflect_Proxy : FObj
    {
        /// <summary>
        /// Property, event and method lookups scan only this interface plus the interfaces it
        /// inherits, so members of the concrete object outside them are not exposed.
        /// </summary>
        System.Type interfaceType = null; //双方拿这个 interface 来决定如何反射。

        public bool ignoreSet = false;
        /// <summary>
        /// The served object; its values are read through obj.GetType(), so its concrete type must
        /// expose public properties with the interface's names.
        /// </summary>
        object obj;
        /// <summary>
        /// Holds the property names allowed in snapshots, incoming sets and change pushes, each
        /// name at most once.
        /// </summary>
        System.Collections.Generic.List<string> properties = new System.Collections.Generic.List<string>();
       
        /// <summary>
        /// The order matters: InitPropertyChanged fills the name list before InitPropertyPush adds
        /// the [PropertyPush] names and subscribes to sub-objects.
        /// </summary>
        public Reflect_Proxy(int objsys_idx, uint id, System.Type interfaceType, object obj)
            : base(objsys_idx)
        {
            ID = id;
            this.interfaceType = interfaceType;
            this.obj = obj;


            InitPropertyChanged();
            InitPropertyPush();
            InitEventPush();
        }


        /// <summary>
        /// Runs only when the interface derives from INotifyPropertyChanged; otherwise only the
        /// [PropertyPush] names are listed and no flat property changes are pushed.
        /// </summary>
        void InitPropertyChanged()
        {
            if (typeof(System.ComponentModel.INotifyPropertyChanged).IsAssignableFrom(interfaceType) == false) return;
            ((System.ComponentModel.INotifyPropertyChanged)obj).PropertyChanged += Obj_PropertyChanged;//所有的对象不论国内是否推送，首先属性订阅是服务对象本身干的事

            //服务对象成员属性(属性)
            System.Collections.Generic.List<System.Type> intfs = new System.Collections.Generic.List<System.Type>(); intfs.Add(interfaceType);
            // An interface's GetProperties does not return inherited members, so each base
            // interface is scanned separately.
            intfs.AddRange(interfaceType.GetInterfaces());

            var pInfos = new System.Collections.Generic.List<PropertyInfo>();
            foreach (var ex in intfs)
            {
                pInfos.AddRange(ex.GetProperties());
            }
            foreach (var p in pInfos) //这个是有个缺陷的，要求接口和对象属性(ATTRIBUTE)必须一致
            {
                // The attribute is read from the interface property, so a JsonIgnore placed only
                // on the implementation has no effect here.
                var exattri = p.GetCustomAttribute<Newtonsoft.Json.JsonIgnoreAttribute>();//是否忽略的属性
                if (exattri != null) continue;

                // A name declared in several interfaces is listed once.
                if (properties.Contains(p.Name)) continue;
                properties.Add(p.Name);
            }
        }
        /// <summary>
        /// Maps each nested notifying object instance to its dotted path from the root, e.g.
        /// "Status.Motor". Because Dictionary.Add throws on a duplicate key, one instance can be
        /// reached by only one path.
        /// </summary>
        System.Collections.Generic.Dictionary<object, string> subProperties = new System.Collections.Generic.Dictionary<object, string>();
        void InitPropertyPush()
        {
            //服务对象成员属性(属性)
            var intfs = new System.Collections.Generic.List<System.Type>(); intfs.Add(interfaceType);
            intfs.AddRange(interfaceType.GetInterfaces());

            var pInfos = new System.Collections.Generic.List<PropertyInfo>();
            foreach (var e in intfs)
                pInfos.AddRange(e.GetProperties());

            foreach (var propertyInfo in pInfos) //这个是有个缺陷的，要求接口和对象属性(ATTRIBUTE)必须一致
            {
                if (!IsPropertyPush(propertyInfo)) continue;

                // Added even when InitPropertyChanged skipped it, so the whole sub-object still
                // appears in the GetAllProperties snapshot.
                if (!properties.Contains(propertyInfo.Name))
                {
                    properties.Add(propertyInfo.Name);
                }

                // The interface property is resolved again on the concrete type so its value can
                // be read from obj.
                InitSubPropertyPush(obj.GetType().GetProperty(propertyInfo.Name), obj, null);
            }
        }

        /// <summary>
        /// True only when the property carries [PropertyPush], has no setter and has a type
        /// implementing INotifyPropertyChanged.
        /// </summary>
        bool IsPropertyPush(PropertyInfo propertyInfo)
        {
            var exattri = propertyInfo.GetCustomAttribute<PropertyPushAttribute>();
            if (exattri == null) return false;

            if (propertyInfo.CanWrite) return false;//因为是只读，只有读才需要下发属性子类的消息
            if (!typeof(System.ComponentModel.INotifyPropertyChanged).IsAssignableFrom(propertyInfo.PropertyType))
                return false;

            return true;
        }

        /// <summary>
        /// Records the path of the sub-object, subscribes to its changes, then recurses into its
        /// own [PropertyPush] properties. Example: root property A holding B gives paths "A" and
        /// "A.B".
        /// </summary>
        void InitSubPropertyPush(PropertyInfo propertyInfo, object obj, string parentName)
        {
            // The value is read once here, so only the instance present at construction is
            // watched.
            var subObj = propertyInfo.GetValue(obj); //因为是只读，一定会有值
            string pName = parentName == null ? propertyInfo.Name : parentName + "." + propertyInfo.Name;
            subProperties.Add(subObj, pName);
            ((System.ComponentModel.INotifyPropertyChanged)subObj).PropertyChanged += Sub_PropertyChanged;

            //朝下递归
            var subPropertyInfos = propertyInfo.PropertyType.GetProperties();
            // Recursion follows the declared property type, not the runtime type of the value.
            foreach (var sprop in subPropertyInfos)
            {
                if (!IsPropertyPush(sprop)) continue;
                InitSubPropertyPush(sprop, subObj, pName);
            }
        }
        /// <summary>
        /// For each [Push] event it creates an AnyEvent whose handler serializes the event
        /// arguments and pushes them as PUSH_Event.
        /// </summary>
        void InitEventPush()
        {
            //服务对象成员属性(属性)
            var intfs = new System.Collections.Generic.List<System.Type>(); intfs.Add(interfaceType);
            intfs.AddRange(interfaceType.GetInterfaces());

            var eventInfos = new System.Collections.Generic.List<EventInfo>();
            foreach (var e in intfs)
            {
                eventInfos.AddRange(e.GetEvents());
            }
            foreach (var eventInfo in eventInfos) //这个是有个缺陷的，要求接口和对象属性(ATTRIBUTE)必须一致
            {
                var exattri = eventInfo.GetCustomAttribute<PushAttribute>();
                if (exattri == null) continue;
                // An event name already hooked through another interface is skipped.
                if (anyEvents.Any(ae => ae.eventName == eventInfo.Name)) continue;

                AnyEvent ae = new AnyEvent()
                {
                    eventName = eventInfo.Name,
                    PushObjInfoEx = msg =>
                {
                    // The lambda captures this proxy, so AnyEvent can send without holding a
                    // reference to it.
                    var msgbytes = Converter.StringToBytes(msg);
                    CurrObjSys.PushObjInfoEx(this, Reflect_OBJ_INTERFACE.PUSH_Event, msgbytes);
                }
                };
                // The handler passed is a System.EventHandler, so the event's delegate type must
                // accept that handler.
                eventInfo.AddEventHandler(obj, ae.eventHandler);
                anyEvents.Add(ae);
            }
        }

        /// <summary>
        /// Dispatches on funcid; ids other than the three call ids are ignored.
        /// </summary>
        public override void CallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] infodata)
        {
            switch (funcid)
            {
                case Reflect_OBJ_INTERFACE.CALL_GetAllProperties:
                    #region 得到所有属性
                    {
                        // Builds one JSON object of every listed property, writing JSON null for
                        // null values, and replies with the caller's srcid and magic so the client
                        // can match the answer.
                        JObject playload = new JObject(); //serialize obj's properties
                        var type = this.obj.GetType();
                        foreach (var name in properties)
                        {
                            var propertyInfo = type.GetProperty(name);
                            var propertyValue = propertyInfo.GetValue(obj);
                            if (propertyValue == null) playload.Add(propertyInfo.Name, null);
                            else playload.Add(propertyInfo.Name, JToken.FromObject(propertyValue));
                        }
                        var msg = playload.ToString(Formatting.None);
                        CurrObjSys.PushCallFunctionEx(from, srcid, ID, magic, Reflect_OBJ_INTERFACE.CALL_GetAllProperties, Converter.StringToBytes(msg));
                        break;
                    }
                #endregion
                case Reflect_OBJ_INTERFACE.CALL_SetProperty:

                    #region 设置属性
                    {
                        // Drops every incoming name that is not listed, then writes the rest onto
                        // obj. Example: {"Speed":5,"Secret":1} with only Speed listed becomes
                        // {"Speed":5}.
                        var msg = Converter.BytesToString(infodata);
                        var jobj = JObject.Parse(msg);
                        // ToList copies the properties so that removing them does not disturb the
                        // enumeration.
                        foreach (var p in jobj.Properties().ToList())
                        {
                            if (!properties.Contains(p.Name))
                                p.Remove();
                        }
                        // If obj raises PropertyChanged from its setters, the new values are then
                        // pushed out again through Obj_PropertyChanged.
                        JsonConvert.PopulateObject(jobj.ToString(Formatting.None), this.obj);
                        break;
                    }
                #endregion
                case Reflect_OBJ_INTERFACE.CALL_MethodInvoke:

                    #region 调用方法
                    {
                        // The data object holds the arguments keyed by parameter name; the method
                        // is chosen by name plus the set of argument names.
                        var msg = Converter.BytesToString(infodata);
                        var rData = JsonConvert.DeserializeObject<Reflect_OBJ_INTERFACE.ReflectData>(msg);
                        var type = this.obj.GetType();
                        var methodInfo = GetMethodInfo(type, rData.name, rData.data.Children().OfType<JProperty>().Select(p => p.Name));
                        if (methodInfo == null)
                        {
                            throw new System.Exception("程序写错了, 不能找到 rData.name=" + rData.name + " 或者 参数名称不对，没法完全匹配");
                        }
                        var parameterInfos = methodInfo.GetParameters();
                        // One slot per declared parameter; the two callback parameters are filled
                        // by the proxy, the rest from the JSON.
                        object[] parameters = new object[parameterInfos.Count()];
                        for (int i = 0; i < parameters.Count(); i++)
                        {
                            var parameterType = parameterInfos[i].ParameterType;
                            var parameterName = parameterInfos[i].Name;
                            // The name match is case-insensitive; the served method receives this
                            // proxy's asyncDelegate so it can reply later.
                            if (string.Compare(parameterName, "asyncDelegate", true) == 0)
                            {
                                parameters[i] = (FObjBase.AsyncCBHandler)this.asyncDelegate;
                                continue;
                            }
                            // The context records the connection, srcid, magic and method name
                            // that asyncDelegate needs to route the reply.
                            if (string.Compare(parameterName, "asyncContext", true) == 0)
                            {
                                parameters[i] = new CC()
                                {
                                    from = from,
                                    srcid = srcid,
                                    magic = magic,
                                    methodName = rData.name
                                };
                                continue;
                            }

                            // Each remaining argument is looked up by its exact parameter name and
                            // converted to the declared type.
                            parameters[i] = (rData.data[parameterName] as JToken).ToObject(parameterType);

                        }

                        // The return value of Invoke is discarded; a result reaches the client
                        // only through asyncDelegate.
                        methodInfo.Invoke(this.obj, parameters);

                        break;
                    }
                    #endregion
            }
        }

        /// <summary>
        /// Candidates are public methods of the concrete type with the given name that also match
        /// an interface signature. A single candidate is returned without checking argument names;
        /// with overloads, the first one whose parameter names (less the two callback names) equal
        /// the sent names is returned.
        /// </summary>
        MethodInfo GetMethodInfo(System.Type type, string name, System.Collections.Generic.IEnumerable<string> parameterNames)
        {
            var containNameMethodInfos = type.GetMethods().Where(mi => mi.Name == name && IsInterfaceMethod(mi));
            if (containNameMethodInfos.Count() == 0) return null;
            if (containNameMethodInfos.Count() == 1) return containNameMethodInfos.First();

            foreach (var mi in containNameMethodInfos)
            {
                var parameterInfos = mi.GetParameters();
                var miParameterNames = parameterInfos.Select(pi => pi.Name).ToList();
                miParameterNames.Remove("asyncDelegate");
                miParameterNames.Remove("asyncContext");
                var callParameterNames = parameterNames;


                // Example: overloads Move(int pos) and Move(int pos, int speed) with sent names
                // pos and speed; only the second has two names, so it is chosen.
                if (miParameterNames.Count() != callParameterNames.Count()) continue;
                // JSON property names are distinct, so equal counts plus a full intersection mean
                // the two name sets are equal.
                var @union = callParameterNames.Intersect(miParameterNames);
                if (union.Count() != callParameterNames.Count())
                {
                    continue;
                }
                return mi;

            }
            return null;

        }
        /// <summary>
        /// True when the interface or one of its base interfaces declares a method of the same name
        /// with exactly the same parameter types in order; this limits remote calls to interface
        /// methods.
        /// </summary>
        bool IsInterfaceMethod(MethodInfo mi)
        {
            var parameterTypes = mi.GetParameters().Select(pi => pi.ParameterType).ToList();
            return new[] { interfaceType }.Concat(interfaceType.GetInterfaces())
                .SelectMany(t => t.GetMethods())
                .Any(im => im.Name == mi.Name && im.GetParameters().Select(pi => pi.ParameterType).SequenceEqual(parameterTypes));
        }
        /// <summary>
        /// Handed to served methods as their reply callback. The context must be the CC built in
        /// CallFunction, or the cast fails. The result is wrapped in ReflectData under the method
        /// name and sent back as CALL_MethodInvoke with the stored srcid and magic.
        /// </summary>
        void asyncDelegate(object asyncContext, object retData)
        {
            CC cc = (CC)asyncContext;
            Reflect_OBJ_INTERFACE.ReflectData rData = new Reflect_OBJ_INTERFACE.ReflectData()
            {
                name = cc.methodName,
                data = retData == null ? null : JToken.FromObject(retData)
            };

            var retmsgx = Newtonsoft.Json.JsonConvert.SerializeObject(rData);
            CurrObjSys.PushCallFunctionEx(cc.from, cc.srcid, ID, cc.magic, Reflect_OBJ_INTERFACE.CALL_MethodInvoke, Converter.StringToBytes(retmsgx));

        }

        #region pause task  core: msg
        /// <summary>
        /// One per forwarded event; the handler delegate is created once in the constructor, so the
        /// same instance is used when subscribing.
        /// </summary>
        class AnyEvent
        {
            public string eventName;
            public System.Action<string> PushObjInfoEx;
            public System.EventHandler eventHandler;
            public AnyEvent()
            {
                eventHandler = Obj_AnyEvent;
            }
            void Obj_AnyEvent(object sender, System.EventArgs e)
            {


                // The event arguments are serialized from their public properties into the data
                // field.
                Reflect_OBJ_INTERFACE.ReflectData rData = new Reflect_OBJ_INTERFACE.ReflectData()
                {
                    name = eventName,
                    data = JObject.FromObject(e)
                };


                var msg = Newtonsoft.Json.JsonConvert.SerializeObject(rData);
                // Nothing is sent when PushObjInfoEx is not set.
                this.PushObjInfoEx?.Invoke(msg);
            }
        }
        /// <summary>
        /// Holds the hooked events and is checked by name so each event is hooked once.
        /// </summary>
        System.Collections.Generic.List<AnyEvent> anyEvents = new System.Collections.Generic.List<AnyEvent>();
        #endregion
        /// <summary>
        /// Pushes a single {"Name":value} object for listed properties, e.g. Speed changing to 5
        /// sends {"Speed":5}; unlisted names such as JsonIgnore properties are dropped.
        /// </summary>
        void Obj_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (interfaceType == null) return;
            if (!properties.Contains(e.PropertyName)) return;
            var value = obj.GetType().GetProperty(e.PropertyName).GetValue(sender);
            JObject playload = new JObject();
            if (value == null) playload.Add(e.PropertyName, null);
            else playload.Add(e.PropertyName, JToken.FromObject(value));

            var payloadstr = playload.ToString(Formatting.None);
            byte[] msgbytes = Converter.StringToBytes(payloadstr);
            CurrObjSys.PushObjInfoEx(this, Reflect_OBJ_INTERFACE.PUSH_PropertyChanged, msgbytes);

        }
        /// <summary>
        /// Pushes a change on a nested sub-object, wrapped in one JSON level per segment of its
        /// recorded path so the client can apply it from its root.
        /// </summary>
        void Sub_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!subProperties.ContainsKey(sender)) return;
            var senderType = sender.GetType();
            var propertyInfo = senderType.GetProperty(e.PropertyName);
            if (propertyInfo == null) return;

            // JsonIgnore is checked here on the sub-object's runtime type, not on an interface.
            if (propertyInfo.GetCustomAttribute<Newtonsoft.Json.JsonIgnoreAttribute>() != null) return;


            var pathStr = subProperties[sender];
            var path = pathStr.Split('.');
            if (path.Count() == 0) return;

            var value = propertyInfo.GetValue(sender);
            JObject playload = new JObject();
            if (value == null) playload.Add(propertyInfo.Name, null);
            else playload.Add(propertyInfo.Name, JToken.FromObject(value));

            JObject rjobj = null;
            // Wraps from the innermost segment outward. Example: path "A.B" and X = 3 give
            // {"X":3}, then {"B":{"X":3}}, then {"A":{"B":{"X":3}}}.
            for (int i = 0; i < path.Count(); ++i)
            {
                int index = path.Count() - 1 - i;

                rjobj = new JObject();
                rjobj.Add(path[index], playload);
                playload = rjobj;
            }

            var payloadstr = rjobj.ToString(Formatting.None);
            byte[] msgbytes = Converter.StringToBytes(payloadstr);
            CurrObjSys.PushObjInfoEx(this, Reflect_OBJ_INTERFACE.PUSH_PropertyChanged, msgbytes);
        }
        /// <summary>
        /// Routing data for one pending method call, kept until the served method calls
        /// asyncDelegate.
        /// </summary>
        class CC
        {
            public IFConn from;
            public uint srcid;
            public uint magic;
            public string methodName;
        }
    }
    #endregion


    #region Reflect_SeviceClient
    /// <summary>
    /// Client base class: a subclass implements the interface, overrides InterfaceType and is
    /// itself the mirrored object, with its setters and events driving the traffic to the server.
    /// </summary>
    public class Reflect_SeviceClient : FObjServiceClient
    {
        /// <summary>
        /// Maps a pushed event name to the client method that handles it and the type its data is
        /// converted into.
        /// </summary>
        class AnyEvent
        {
            public string name;
            public string triggerName;
            public System.Type retType;
        }
        System.Collections.Generic.List<AnyEvent> anyEvents = new System.Collections.Generic.List<AnyEvent>();

        /// <summary>
        /// Maps a [Call] method name to the type its reply data is converted into.
        /// </summary>
        class AnyCall
        {
            public string name;
            public System.Type retType;
        }
        System.Collections.Generic.List<AnyCall> anyCalls = new System.Collections.Generic.List<AnyCall>();

        System.Collections.Generic.List<string> properties = new System.Collections.Generic.List<string>();

        /// <summary>
        /// Read during the base constructor, so the override must not depend on anything set in the
        /// derived constructor body.
        /// </summary>
        protected virtual System.Type InterfaceType { get; }
        /// <summary>
        /// Raised while server data is applied so the PropertyChanged events it causes are not sent
        /// back as SetProperty calls.
        /// </summary>
        public bool ignoreSet = false;

        public Reflect_SeviceClient(uint id) : base(id)
        {
            // Both constructors build the reflection tables immediately.
            init();
        }
        public Reflect_SeviceClient(uint serviceId, string connName) : base(serviceId, connName)
        {
            init();
        }
        /// <summary>
        /// Fills the property list first, then hooks sub-objects and records the events and calls.
        /// </summary>
        void init()
        {
            InitPropertyChanged();
            InitPropertyPush();
            InitEventPush();
            InitCall();
        }
        void InitPropertyChanged()
        {
            // When the interface derives from INotifyPropertyChanged, this client instance itself
            // must implement it for the cast to succeed.
            if (typeof(System.ComponentModel.INotifyPropertyChanged).IsAssignableFrom(InterfaceType) == false) return;
            ((System.ComponentModel.INotifyPropertyChanged)this).PropertyChanged += Obj_PropertyChanged;

            System.Collections.Generic.List<System.Type> intfs = new System.Collections.Generic.List<System.Type>(); intfs.Add(InterfaceType);
            intfs.AddRange(InterfaceType.GetInterfaces());

            var pInfos = new System.Collections.Generic.List<PropertyInfo>();
            foreach (var ex in intfs)
            {
                pInfos.AddRange(ex.GetProperties());
            }
            foreach (var p in pInfos) //这个是有个缺陷的，要求接口和对象属性(ATTRIBUTE)必须一致
            {
                var exattri = p.GetCustomAttribute<Newtonsoft.Json.JsonIgnoreAttribute>();//是否忽略的属性
                if (exattri != null) continue;

                if (properties.Contains(p.Name)) continue;
                properties.Add(p.Name);
            }
        }
        System.Collections.Generic.Dictionary<object, string> subProperties = new System.Collections.Generic.Dictionary<object, string>();

        void InitPropertyPush()
        {
            var intfs = new System.Collections.Generic.List<System.Type>(); intfs.Add(InterfaceType);
            intfs.AddRange(InterfaceType.GetInterfaces());

            var pInfos = new System.Collections.Generic.List<PropertyInfo>();
            foreach (var e in intfs)
                pInfos.AddRange(e.GetProperties());

            foreach (var propertyInfo in pInfos) //这个是有个缺陷的，要求接口和对象属性(ATTRIBUTE)必须一致
            {
                if (!IsPropertyPush(propertyInfo)) continue;

                // Unlike the proxy, the [PropertyPush] name is not added to properties here.
                InitSubPropertyPush(this.GetType().GetProperty(propertyInfo.Name), this, null);
            }
        }

        bool IsPropertyPush(PropertyInfo propertyInfo)
        {
            var exattri = propertyInfo.GetCustomAttribute<PropertyPushAttribute>();
            if (exattri == null) return false;

            if (propertyInfo.CanWrite) return false;//因为是只读，只有读才需要下发属性子类的消息
            if (!typeof(System.ComponentModel.INotifyPropertyChanged).IsAssignableFrom(propertyInfo.PropertyType))
                return false;

            return true;
        }

        void InitSubPropertyPush(PropertyInfo propertyInfo, object obj, string parentName)
        {
            var subObj = propertyInfo.GetValue(obj); //因为是只读，一定会有值

            string pName = parentName == null ? propertyInfo.Name : parentName + "." + propertyInfo.Name;
            subProperties.Add(subObj, pName);
            ((System.ComponentModel.INotifyPropertyChanged)subObj).PropertyChanged += Sub_PropertyChanged;

            //朝下递归
            var subPropertyInfos = propertyInfo.PropertyType.GetProperties();
            foreach (var sprop in subPropertyInfos)
            {
                if (!IsPropertyPush(sprop)) continue;
                InitSubPropertyPush(sprop, subObj, pName);
            }
        }

        void InitEventPush()
        {
            //服务对象成员属性(属性)
            var intfs = new System.Collections.Generic.List<System.Type>(); intfs.Add(InterfaceType);
            intfs.AddRange(InterfaceType.GetInterfaces());

            var eventInfos = new System.Collections.Generic.List<EventInfo>();
            foreach (var e in intfs)
            {
                eventInfos.AddRange(e.GetEvents());
            }
            foreach (var eventInfo in eventInfos) //这个是有个缺陷的，要求接口和对象属性(ATTRIBUTE)必须一致
            {

                var exattri = eventInfo.GetCustomAttribute<PushAttribute>();
                if (exattri == null) continue;
                if (anyEvents.Any(ae => ae.name == eventInfo.Name)) continue;

                // Example: event Alarm without a TriggerName gives "Trigger_Alarm".
                string triggerName;
                if (string.IsNullOrEmpty(exattri.TriggerName))
                    triggerName = "Trigger_" + eventInfo.Name;
                else 
                    triggerName = exattri.TriggerName;


                AnyEvent ae = new AnyEvent() { name = eventInfo.Name, triggerName = triggerName, retType = exattri.EventArgsType };
                anyEvents.Add(ae);
            }
        }
        /// <summary>
        /// Records each [Call] method name with its response type; the first method seen under a
        /// name wins, so overloads share one response type.
        /// </summary>
        void InitCall()
        {
            //服务对象成员属性(属性)
            var intfs = new System.Collections.Generic.List<System.Type>(); intfs.Add(InterfaceType);
            intfs.AddRange(InterfaceType.GetInterfaces());

            var methodInfos = new System.Collections.Generic.List<MethodInfo>();
            foreach (var e in intfs)
            {
                methodInfos.AddRange(e.GetMethods());
            }
            foreach (var methodInfo in methodInfos) //这个是有个缺陷的，要求接口和对象属性(ATTRIBUTE)必须一致
            {

                var exattri = methodInfo.GetCustomAttribute<CallAttribute>();
                if (exattri == null) continue;
                if (anyCalls.Any(ac => ac.name == methodInfo.Name)) continue;


                AnyCall ac = new AnyCall() { name = methodInfo.Name, retType = exattri.ReponseType };
                anyCalls.Add(ac);
            }
        }
        /// <summary>
        /// Sends local changes of listed properties to the server as CALL_SetProperty without a
        /// callback, but only while connected and not applying server data.
        /// </summary>
        void Obj_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!this.IsConnected) return;
            if (ignoreSet) return;
            if (InterfaceType == null) return;
            if (!properties.Contains(e.PropertyName)) return;
            var value = this.GetType().GetProperty(e.PropertyName).GetValue(sender);
            JObject playload = new JObject();
            if (value == null) playload.Add(e.PropertyName, null);
            else playload.Add(e.PropertyName, JToken.FromObject(value));

            var payloadstr = playload.ToString(Formatting.None);
            byte[] msgbytes = Converter.StringToBytes(payloadstr);
            this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, Reflect_OBJ_INTERFACE.CALL_SetProperty, msgbytes);
        }
        /// <summary>
        /// Same path wrapping as the proxy's Sub_PropertyChanged, e.g. {"A":{"B":{"X":3}}}, sent as
        /// a SetProperty call.
        /// </summary>
        void Sub_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!this.IsConnected) return;
            if (ignoreSet) return;
            if (!subProperties.ContainsKey(sender)) return;
            var senderType = sender.GetType();
            var propertyInfo = senderType.GetProperty(e.PropertyName);
            if (propertyInfo == null) return;

            if (propertyInfo.GetCustomAttribute<Newtonsoft.Json.JsonIgnoreAttribute>() != null) return;


            var pathStr = subProperties[sender];
            var path = pathStr.Split('.');
            if (path.Count() == 0) return;

            var value = propertyInfo.GetValue(sender);
            JObject playload = new JObject();
            if (value == null) playload.Add(propertyInfo.Name, null);
            else playload.Add(propertyInfo.Name, JToken.FromObject(value));

            JObject rjobj = null;
            for (int i = 0; i < path.Count(); ++i)
            {
                int index = path.Count() - 1 - i;

                rjobj = new JObject();
                rjobj.Add(path[index], playload);
                playload = rjobj;
            }

            var payloadstr = rjobj.ToString(Formatting.None);
            byte[] msgbytes = Converter.StringToBytes(payloadstr);
            this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, Reflect_OBJ_INTERFACE.CALL_SetProperty, msgbytes);
        }
        #region skip
        /// <summary>
        /// On a connected notification it asks for a full property snapshot, so the client state is
        /// refreshed whenever the connection is established.
        /// </summary>
        public override void ConnectNotify(IFConn from)
        {
            base.ConnectNotify(from);
            if (from.IsConnected)
            {
                this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, Reflect_OBJ_INTERFACE.CALL_GetAllProperties, null);
                this.CurrObjSys.SenseConfigEx(mConn, mServerID, this.ID, uint.MaxValue, 0);
            }
        }
        /// <summary>
        /// Applies property pushes onto this object and routes event pushes to the matching trigger
        /// method.
        /// </summary>
        public override void PushInfo(IFConn from, uint srcid, ushort infoid, byte[] infodata)
        {

            switch (infoid)
            {
                case Reflect_OBJ_INTERFACE.PUSH_PropertyChanged:
                    {
                        var msg = Converter.BytesToString(infodata);
                        ignoreSet = true;
                        // A nested payload produced by Sub_PropertyChanged is merged into the
                        // existing sub-objects from the root.
                        JsonConvert.PopulateObject(msg, this);
                        ignoreSet = false;
                        return;
                    }
            }

            #region PUSH_Event
            if (Reflect_OBJ_INTERFACE.PUSH_Event == infoid)
            {
                if (InterfaceType == null) return;
                var msg = Converter.BytesToString(infodata);
                var rData = JsonConvert.DeserializeObject<Reflect_OBJ_INTERFACE.ReflectData>(msg);
                var anyEvent = anyEvents.Find(ae => ae.name == rData.name);
                if (anyEvent == null) return;
                // The trigger is looked up by name on the runtime type and is invoked with a
                // single argument, the converted event data.
                var methodInfo = this.GetType().GetMethod(anyEvent.triggerName);
                if (methodInfo == null)
                {
                    throw new System.Exception("客户端 " + this.GetType() + " 忘记写 " + anyEvent.triggerName);
                }
                var retObj = rData.data.ToObject(anyEvent.retType);
                methodInfo.Invoke(this, new object[] { retObj });
            }
            #endregion
        }

        public override void PushCallFunction(IFConn from, uint srcid, uint magic, ushort funcid, byte[] retdata, object asyncDelegate, object asyncContext)
        {
            switch (funcid)
            {
                // The snapshot reply is applied with ignoreSet raised, so it is not echoed back to
                // the server.
                case Reflect_OBJ_INTERFACE.CALL_GetAllProperties:

                    #region 注册属性
                    {
                        var msg = Converter.BytesToString(retdata);
                        ignoreSet = true;
                        JsonConvert.PopulateObject(msg, this);
                        ignoreSet = false;
                        break;
                    }
                #endregion
                case Reflect_OBJ_INTERFACE.CALL_MethodInvoke:

                    #region 访问方法
                    {
                        if (InterfaceType == null) return;
                        var msg = Converter.BytesToString(retdata);

                        var reponse = JsonConvert.DeserializeObject<Reflect_OBJ_INTERFACE.ReflectData>(msg);
                        // The reply is matched to its [Call] record by method name to learn the
                        // type to convert into.
                        var anyCall = anyCalls.Find(ac => ac.name == reponse.name);
                        if (anyCall == null)
                        {
                            throw new System.Exception(reponse.name + " 异常！！！应该有[Call]注明返回的类型");
                        }
                        // The converted value is handed to the callback given to Call, together
                        // with its original context.
                        var retObj = reponse.data.ToObject(anyCall.retType);
                        ((AsyncCBHandler)asyncDelegate)(asyncContext, retObj);
                        break;
                    }
                    #endregion
            }


        }



        #endregion
        /// <summary>
        /// The parameters object is serialized into a JSON object whose property names must equal
        /// the server method's parameter names, e.g. new { pos = 1, speed = 2 } for Move sends
        /// {"name":"Move","data":{"pos":1,"speed":2}}. It must be an object with properties, not a
        /// lone primitive.
        /// </summary>
        protected void Call(string methodName, object parameters, AsyncCBHandler asyncDelegate, object asyncContext)
        {

            Reflect_OBJ_INTERFACE.ReflectData rData = new Reflect_OBJ_INTERFACE.ReflectData()
            {
                name = methodName,
                data = parameters == null ? null : JObject.FromObject(parameters)
            };

            var callmsg = Newtonsoft.Json.JsonConvert.SerializeObject(rData);
            this.CurrObjSys.CallFunctionEx(mConn, mServerID, this.ID, Reflect_OBJ_INTERFACE.CALL_MethodInvoke, Converter.StringToBytes(callmsg), asyncDelegate, asyncContext);
        }
        /// <summary>
        /// Sends a call without a reply callback.
        /// </summary>
        protected void Call(string methodName, object parameters)
        {
            this.Call(methodName, parameters, null, null);
        }
        protected void Call(string methodName)
        {
            this.Call(methodName, (object)null, null, null);
        }
        /// <summary>
        /// CallerMemberName supplies the calling method's name, so a wrapper such as Move(int pos)
        /// can just call Call(new { pos }) and the name "Move" is sent.
        /// </summary>
        protected void Call(object obj = null, AsyncCBHandler asyncDelegate = null, object asyncContext = null, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            this.Call(methodName, obj, asyncDelegate, asyncContext);
        }
    }
    #endregion
}
