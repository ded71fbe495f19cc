namespace ExtLua.LuaUI.Shape
{
    /// <summary>
    /// 自定义图形
    /// </summary>
    class CLuaShape
    {
        /// <summary>
        /// 拓展
        /// </summary>
        public CLuaShape()
        {

        }
    }
}
