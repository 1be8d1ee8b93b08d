namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 序列号生成方式
    /// </summary>
    public enum SerialUtilMode
    {
        /// <summary>
        /// Upper is value 0, so an unset SerialUtilMode field defaults to Upper.
        /// </summary>
        Upper,
        Lower,
    }
}
