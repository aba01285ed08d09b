// Stand-in for the maker's utility library Misc: property access by name, and property binding between objects.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Misc
{
    public interface ICopiable
    {
        void Copy(object src);
    }

    public static class PropertiesManager
    {
        public static object GetValue(this object o, string prop)
        {
            return o.GetType().GetProperty(prop).GetValue(o);
        }

        /// <summary>
        /// 设置属性, 类型不同时转换
        /// </summary>
        public static void SetValue(object o, string prop, object v)
        {
            var pi = o.GetType().GetProperty(prop);
            pi.SetValue(o, ConvertTo(v, pi.PropertyType));
        }

        public static IEnumerable<string> GetAllPropertyNames(this object o)
        {
            return o.GetType().GetProperties().Select(pi => pi.Name);
        }

        /// <summary>
        /// 复制同名属性
        /// </summary>
        public static void CopyTo(object src, object dst)
        {
            foreach (var spi in src.GetType().GetProperties())
            {
                var dpi = dst.GetType().GetProperty(spi.Name);
                if (!spi.CanRead || spi.GetIndexParameters().Length > 0 || dpi == null || !dpi.CanWrite)
                    continue;
                dpi.SetValue(dst, ConvertTo(spi.GetValue(src), dpi.PropertyType));
            }
        }

        internal static object ConvertTo(object v, Type type)
        {
            if (v == null || type.IsInstanceOfType(v))
                return v;
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(v));
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(v, type);
            return JToken.FromObject(v).ToObject(type);
        }
    }

    public static class BindingOperations
    {
        public enum BindingMode
        {
            OneWay,
            TwoWay
        }

        /// <summary>
        /// src.srcProp 复制到 dst.dstProp, 立刻一次, 之后每次改变
        /// </summary>
        public static void SetBinding(this INotifyPropertyChanged src, string srcProp, object dst, string dstProp)
        {
            SetBinding(src, srcProp, dst, dstProp, BindingMode.OneWay);
        }

        public static void SetBinding(INotifyPropertyChanged src, string srcProp, object dst, string dstProp, BindingMode mode)
        {
            Copy(src, srcProp, dst, dstProp);
            src.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == srcProp)
                    Copy(src, srcProp, dst, dstProp);
            };
            if (mode == BindingMode.TwoWay && dst is INotifyPropertyChanged ndst)
            {
                ndst.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == dstProp)
                        Copy(dst, dstProp, src, srcProp);
                };
            }
        }

        /// <summary>
        /// srcProp 改变时调用 onChanged, 绑定时也调用一次
        /// </summary>
        public static void SetBinding(INotifyPropertyChanged src, string srcProp, Action onChanged)
        {
            SetBinding(src, new string[] { srcProp }, onChanged);
        }

        public static void SetBinding(INotifyPropertyChanged src, string[] srcProps, Action onChanged)
        {
            src.PropertyChanged += (s, e) =>
            {
                if (srcProps.Contains(e.PropertyName))
                    onChanged();
            };
            onChanged();
        }

        static void Copy(object src, string srcProp, object dst, string dstProp)
        {
            var dpi = dst.GetType().GetProperty(dstProp);
            if (!dpi.CanWrite)
                return;
            object v = PropertiesManager.ConvertTo(src.GetValue(srcProp), dpi.PropertyType);
            if (!Equals(dpi.GetValue(dst), v))
                dpi.SetValue(dst, v);
        }
    }
}
