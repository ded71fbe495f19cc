namespace ExtLua.LuaUI.Shape
{
    /// <summary>
    /// 路径
    /// </summary>
    class CLuaArc
    {
        /// <summary>
        /// 拓展
        /// </summary>
        public CLuaArc()
        {

        }
    }
}
