using PRISATRO.Common;

namespace ExtLua
{
    /// <summary>
    /// Task run state; the explicit values keep Unknow as the zero default of an uninitialised
    /// field.
    /// </summary>
    public enum ELuaTaskState
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknow = 0,
        /// <summary>
        /// 停止
        /// </summary>
        Stop = 1,
        /// <summary>
        /// 暂停
        /// </summary>
        Pause = 2,
        /// <summary>
        /// 运行
        /// </summary>
        Run = 3
    }
}
