namespace ExtLua.LuaUI.Shape
{
    /// <summary>
    /// 矩形
    /// </summary>
    class CLuaRect
    {
        /// <summary>
        /// 拓展
        /// </summary>
        public CLuaRect()
        {

        }
    }
}
