namespace ExtLua.LuaUI.Shape
{
    /// <summary>
    /// 按钮
    /// </summary>
    class CLuaButton
    {
        /// <summary>
        /// 拓展
        /// </summary>
        public CLuaButton()
        {

        }
    }
}
