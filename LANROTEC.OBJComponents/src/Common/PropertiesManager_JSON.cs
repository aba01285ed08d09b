/*
 * Sets a named public property on any object by reflection. When the value's type differs from the
 * property's type, it converts the value through a JSON round trip.
 */
using System;
using System.Reflection;
using System.Dynamic;
using Newtonsoft.Json;

namespace LANROTEC.OBJComponents.Common
{
    public static class PropertiesManager_JSON
    {
        public static void SetValue(object obj, string propertyName, object v)
        {
            PropertyInfo pi;
            try
            {
                // GetProperty can throw when a name matches more than one property; that error is
                // wrapped with the type and property name.
                pi = obj.GetType().GetProperty(propertyName);
            }
            catch (Exception e)
            {
                throw new Exception("PropertiesManager_JSON 类型=" + obj.GetType().ToString() + " 不能找到 属性名=" + propertyName, e);
            }
            if(pi == null)
            {
                throw new Exception("PropertiesManager_JSON 类型=" + obj.GetType().ToString() + " 不能找到 属性名=" + propertyName);
            }
            // A missing or read-only property throws, and nothing is written.
            if (!pi.CanWrite)
            {
                throw new Exception("PropertiesManager_JSON 类型=" + obj.GetType().ToString() + " 属性名=" + propertyName + " 不能set");
            }


            if (pi != null)
            {
                // Null values and values of exactly the property type are assigned directly. Any
                // other value is serialized with Json.NET and deserialized as the property type.
                // For example, the long 5 that Json.NET produces for a number becomes an int for
                // an int property, and a JObject becomes the property's class.
                if (v == null || v.GetType() == pi.PropertyType)
                {
                    pi.SetValue(obj, v, null);
                }
                else
                {
                    var json = JsonConvert.SerializeObject(v);
                    v = JsonConvert.DeserializeObject(json, pi.PropertyType);
                    pi.SetValue(obj, v, null);
                }
            }
        }
    }
}
