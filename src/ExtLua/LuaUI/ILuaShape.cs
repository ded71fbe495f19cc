using System.Collections.Generic;
using System.Drawing;

namespace ExtLua.LuaUI
{
    /// <summary>
    /// 动态图形基类
    /// </summary>
    public class ILuaShape
    {
        /// <summary>
        /// 图形名称
        /// </summary>
        public string Name = "";
        /// <summary>
        /// 图形类型
        /// </summary>
        public ELuaShape Type = ELuaShape.Unknow;
        /// <summary>
        /// 父节点坐标区域
        /// </summary>
        public Rectangle ParentRect = new Rectangle();
        /// <summary>
        /// 当前节点坐标区域
        /// </summary>
        public LuaBounds CurrentRect = new LuaBounds();
        /// <summary>
        /// 摸上节点的提示
        /// </summary>
        public string Tips = "";

        /// <summary>
        /// 父节点
        /// </summary>
        public ILuaShape IParent = null;
        /// <summary>
        /// 子节点集合
        /// </summary>
        public List<ILuaShape> LChilds = new List<ILuaShape>();
    }
}
