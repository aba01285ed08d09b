namespace LANROTEC.Thick.Blowing.Common
{
    /// <summary>
    /// 检测方式
    /// </summary>
    public enum MeasureMode
    {
        /// <summary>
        /// 边缘
        /// </summary>
        Edge = 0,
        /// <summary>
        /// 全段
        /// </summary>
        Normal,
        MM_Fixed,
    }

}
