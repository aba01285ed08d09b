// Stand-in for the maker's utility library Misc: the invalid-sample marker and the bit helpers.
namespace Misc
{
    public static class MyBase
    {
        /// <summary>
        /// 无效数据
        /// </summary>
        public const int NULL_VALUE = int.MinValue;

        public static bool ISVALIDATA(this int v)
        {
            return v != NULL_VALUE;
        }

        public static uint BIT(int n)
        {
            return 1u << n;
        }

        public static bool CHECKBIT(uint v, int n)
        {
            return (v & BIT(n)) != 0;
        }

        public static bool CHECKBIT(int v, int n)
        {
            return CHECKBIT((uint)v, n);
        }

        public static void SIGNBIT(ref byte b, int n)
        {
            b |= (byte)BIT(n);
        }
    }

    /// <summary>
    /// 方向; the names of one direction share one value
    /// </summary>
    public enum DIRECTION
    {
        FORWARD = 0,
        FORW = 0,
        POSITIVE = 0,
        Positive = 0,
        MAIN = 0,
        DIR_AIRBAG = 0,
        TP_RIGHT = 0,
        BACKWARD = 1,
        Negtive = 1,
        DIR_BINARY = 1,
        TP_LEFT = 1,
        LEFT = 2,
        RIGHT = 3,
        DIR_CCW = 4,
        FROM_UPPERSIDE = 5
    }

    /// <summary>
    /// 标记 属性为报警
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class IsErrorAttribute : System.Attribute
    {
    }
}
