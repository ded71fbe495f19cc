namespace ExtLua.LuaUI.Shape
{
    /// <summary>
    /// 圆
    /// </summary>
    class CLuaCircle
    {
        /// <summary>
        /// 拓展
        /// </summary>
        public CLuaCircle()
        {

        }
    }
}
