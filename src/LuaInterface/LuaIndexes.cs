/*
 * Names the Lua C API pseudo-indices for the registry, environment and globals tables.
 */
namespace LuaInterface
{
    internal sealed class LuaIndexes
    {
        public static int LUA_REGISTRYINDEX = -10000;
        public static int LUA_ENVIRONINDEX = -10001;
        public static int LUA_GLOBALSINDEX = -10002;
    }

}
