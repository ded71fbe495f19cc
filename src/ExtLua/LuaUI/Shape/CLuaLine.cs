namespace ExtLua.LuaUI.Shape
{
    /// <summary>
    /// 线
    /// </summary>
    class CLuaLine
    {
        /// <summary>
        /// 拓展
        /// </summary>
        public CLuaLine()
        {

        }
    }
}
