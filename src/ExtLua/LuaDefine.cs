/*
 * Groups the string keys for Lua definitions and Lua tasks as static fields; they are not
 * readonly, so any code can reassign them at run time.
 */
namespace ExtLua
{
    /// <summary>
    /// 常用枚举定义
    /// </summary>
    public class LuaDefine
    {
        public LuaDefine()
        {

        }
        public static string Lua_Define = "Lua_Define";
        public static string Lua_Group = "Lua_Group";
        public static string Lua_Srcrip = "LuaSrcrip";
        public static string Lua_Input = "LuaInput";
        public static string Lua_Output = "LuaOutput";
        public static string Lua_Name = "LuaName";

        public static string Lua_Task = "Lua_Task";
        public static string LuaTaskFun = "LuaTaskFun";
        public static string LuaScriptName = "LuaScriptName";
        public static string LuaFun = "LuaFun";
        /// <summary>
        /// Unlike the key fields above, these three hold Chinese stage labels meaning initialize,
        /// run and after stop.
        /// </summary>
        public static string Lua_TaskInit = "初始化";
        public static string Lua_TaskRun = "运行";
        public static string Lua_TaskAfter = "停止后";


    }
}
