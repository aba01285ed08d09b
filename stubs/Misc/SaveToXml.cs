// Stand-in for the maker's utility library Misc: saves and loads the listed properties of an object as XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Misc
{
    public interface ISaveToXml
    {
        string[] GetSavePropertyNames();
    }

    public static class SaveToXmlHepler
    {
        static HashSet<Type> types = new HashSet<Type>();

        /// <summary>
        /// 登记 列表元素的类型
        /// </summary>
        public static void Regist(Type t)
        {
            types.Add(t);
        }

        public static bool Save(string path, ISaveToXml obj)
        {
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(dir);
                ToXml(obj.GetType().Name, obj).Save(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool Load(string path, ISaveToXml obj)
        {
            try
            {
                if (!File.Exists(path))
                    return false;
                FromXml(XElement.Load(path), obj);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static XElement ToXml(string name, ISaveToXml obj)
        {
            XElement x = new XElement(name);
            foreach (var pname in obj.GetSavePropertyNames())
            {
                //没有的属性不保存
                var pi = obj.GetType().GetProperty(pname);
                if (pi == null)
                    continue;
                object v = pi.GetValue(obj);
                if (v is ISaveToXml item)
                    x.Add(ToXml(pname, item));
                else if (v is IList list && !(v is Array))
                    x.Add(new XElement(pname, list.Cast<object>().Select(o =>
                        o is ISaveToXml oi ? ToXml("Item", oi) : new XElement("Item", ToText(o)))));
                else
                    x.Add(new XElement(pname, ToText(v)));
            }
            return x;
        }

        static void FromXml(XElement x, ISaveToXml obj)
        {
            foreach (var pname in obj.GetSavePropertyNames())
            {
                XElement e = x.Element(pname);
                var pi = obj.GetType().GetProperty(pname);
                if (e == null || pi == null)
                    continue;
                object v = pi.GetValue(obj);
                if (typeof(ISaveToXml).IsAssignableFrom(pi.PropertyType))
                {
                    if (v == null)
                    {
                        v = Activator.CreateInstance(pi.PropertyType);
                        pi.SetValue(obj, v);
                    }
                    FromXml(e, (ISaveToXml)v);
                }
                else if (typeof(IList).IsAssignableFrom(pi.PropertyType) && !pi.PropertyType.IsArray)
                {
                    //只读列表在原位置填充
                    IList list = (IList)v;
                    if (list == null)
                    {
                        list = (IList)Activator.CreateInstance(pi.PropertyType);
                        pi.SetValue(obj, list);
                    }
                    Type itemType = pi.PropertyType.IsGenericType ? pi.PropertyType.GetGenericArguments()[0] : typeof(string);
                    list.Clear();
                    foreach (var ie in e.Elements("Item"))
                    {
                        if (typeof(ISaveToXml).IsAssignableFrom(itemType))
                        {
                            var item = (ISaveToXml)Activator.CreateInstance(itemType);
                            FromXml(ie, item);
                            list.Add(item);
                        }
                        else
                        {
                            list.Add(FromText(ie.Value, itemType));
                        }
                    }
                }
                else if (pi.CanWrite)
                {
                    pi.SetValue(obj, FromText(e.Value, pi.PropertyType));
                }
            }
        }

        static string ToText(object v)
        {
            if (v == null)
                return "";
            if (v is IFormattable f)
                return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            if (v is Array a)
                return string.Join(",", a.Cast<object>().Select(ToText));
            return v.ToString();
        }

        static object FromText(string s, Type type)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            if (type == typeof(string))
                return s;
            if (type.IsEnum)
                return Enum.Parse(type, s);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(s, inv);
            if (type.IsArray)
            {
                var parts = s.Length == 0 ? new string[0] : s.Split(',');
                Array a = Array.CreateInstance(type.GetElementType(), parts.Length);
                for (int i = 0; i < parts.Length; i++)
                    a.SetValue(FromText(parts[i], type.GetElementType()), i);
                return a;
            }
            return Convert.ChangeType(s, type, inv);
        }
    }
}
