// Stand-in for the maker's utility library Misc: text <-> bytes (UTF-8) and endpoint parsing.
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace Misc
{
    public static class Converter
    {
        public static byte[] StringToBytes(this string s)
        {
            if (s == null)
                return null;
            return Encoding.UTF8.GetBytes(s);
        }

        public static string BytesToString(this byte[] b)
        {
            if (b == null)
                return null;
            return Encoding.UTF8.GetString(b);
        }

        public static string BytesToString(byte[] b, int index, int count)
        {
            if (b == null)
                return null;
            return Encoding.UTF8.GetString(b, index, count);
        }
    }

    public static class StringConverter
    {
        /// <summary>
        /// "a.b.c.d:port" 转 IPEndPoint, 不能转换返回 null
        /// </summary>
        public static IPEndPoint ToIPEndPoint(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            int i = s.LastIndexOf(':');
            if (i < 0)
                return null;
            if (!IPAddress.TryParse(s.Substring(0, i), out IPAddress addr))
                return null;
            if (!int.TryParse(s.Substring(i + 1), out int port) || port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
                return null;
            return new IPEndPoint(addr, port);
        }
    }

    /// <summary>
    /// IPEndPoint 以 "ip:port" 文本保存
    /// </summary>
    public class IPEndPointJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IPEndPoint);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return StringConverter.ToIPEndPoint(reader.Value as string);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }
    }
}
