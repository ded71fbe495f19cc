using Newtonsoft.Json;

namespace ExtLua.LuaUI
{
    /// <summary>
    /// Kinds of drawable UI element; explicit values start at 1 so that 0 stays Unknow for unset
    /// data.
    /// </summary>
    public enum ELuaShape
    {
        /// <summary>
        /// 未知
        /// </summary>
        Unknow = 0,
        /// <summary>
        /// 形状
        /// </summary>
        Shpae = 1,
        /// <summary>
        /// 图片数据
        /// </summary>
        Img = 2,
        /// <summary>
        /// 直线
        /// </summary>
        Line = 3,
        /// <summary>
        /// 文字
        /// </summary>
        Text = 4,
        /// <summary>
        /// 圆
        /// </summary>
        Circle = 5,
        /// <summary>
        /// 弧
        /// </summary>
        Arc = 6,
        /// <summary>
        /// 按钮
        /// </summary>
        Button = 7,
        /// <summary>
        /// 矩形
        /// </summary>
        Rect = 8
    }
    /// <summary>
    /// Position and size of a shape, in float units. All fields are private and the struct has no
    /// members to read them, so only reflection or a serializer can reach them.
    /// </summary>
    public struct LuaBounds
    {
        /// <summary>
        /// x 坐标
        /// </summary>
        private float X;
        /// <summary>
        /// y 坐标
        /// </summary>
        private float Y;
        /// <summary>
        /// 宽
        /// </summary>
        private float W;
        /// <summary>
        /// 高
        /// </summary>
        private float H;
    }
}
