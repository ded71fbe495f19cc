namespace ExtLua.LuaUI.Shape
{
    /// <summary>
    /// 图片
    /// </summary>
    class CLuaImage
    {
        /// <summary>
        /// 拓展
        /// </summary>
        public CLuaImage()
        {

        }
    }
}
