namespace ExtLua.LuaUI.Shape
{
    /// <summary>
    /// 文字
    /// </summary>
    class CLuaText
    {
        /// <summary>
        /// 拓展
        /// </summary>
        public CLuaText()
        {

        }
    }
}
