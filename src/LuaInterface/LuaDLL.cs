/*
 * P/Invoke binding to the native Lua 5.3 library, plus C# forms of the lua.h macros such as
 * lua_pop, lua_newtable, luaL_dostring and lua_tostring. Text goes in as UTF-8: NUL-terminated
 * byte arrays where the C API takes a plain string, and explicit lengths for lua_tolstring and
 * lua_pushlstring. Two static dictionaries, keyed by the state pointer, hold per-state data.
 * mdPending queues C# functions from fnRegistFunction until fnSetFunToLua writes them into global
 * tables. mdKeep holds each delegate passed to native code so that it stays alive while Lua may
 * still call it. fnRelease closes the state and drops both entries, so it has to be the last call
 * made on that state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LuaInterface
{
    /// <summary>
    /// Lua 5.3 value types, as lua_type returns them.
    /// </summary>
    public enum LuaTypes
    {
        /// <summary>
        /// Returned for a stack index that holds no value.
        /// </summary>
        LUA_TNONE = -1,
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        LUA_TFUNCTION = 6,
        LUA_TUSERDATA = 7,
        LUA_TTHREAD = 8
    }

    /// <summary>
    /// The line mask of lua_sethook.
    /// </summary>
    public class LuaHook
    {
        /// <summary>
        /// Lua defines the line mask as 1 &lt;&lt; LUA_HOOKLINE, with LUA_HOOKLINE = 2, which gives
        /// 4.
        /// </summary>
        public const int MASKLINE = 4;
    }

    /// <summary>
    /// Binding to the native Lua 5.3 library. Text crosses as UTF-8 both ways; the macros of lua.h
    /// and lauxlib.h are methods over the real exports.
    /// </summary>
    public class LuaDLL
    {
        /// <summary>
        /// The runtime's loader adds the platform's file prefix and extension to this name.
        /// </summary>
        const string LUADLL = "lua53";
        /// <summary>
        /// Asks lua_pcallk to leave every result of the call on the stack.
        /// </summary>
        const int LUA_MULTRET = -1;

        /// <summary>
        /// Cdecl matches lua_CFunction, so native Lua can call these delegates directly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int luaFunction(IntPtr L);
        /// <summary>
        /// The hook as CLua writes it; Lua itself calls lua_HookNative with a pointer to the record.
        /// </summary>
        public delegate void lua_Hook(IntPtr L, lua_Debug ar);
        /// <summary>
        /// The form that native code calls; lua_sethook wraps the public lua_Hook in it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void lua_HookNative(IntPtr L, IntPtr ar);

        /// <summary>
        /// Per state: the functions registered and not yet published, and the delegates native
        /// code holds, kept alive until the state is closed.
        /// </summary>
        static Dictionary<IntPtr, List<Tuple<string, string, luaFunction>>> mdPending = new Dictionary<IntPtr, List<Tuple<string, string, luaFunction>>>();
        /// <summary>
        /// Without a reference from here, the garbage collector could free a delegate whose native
        /// thunk Lua still holds.
        /// </summary>
        static Dictionary<IntPtr, List<Delegate>> mdKeep = new Dictionary<IntPtr, List<Delegate>>();

        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr luaL_newstate();
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int luaopen_base(IntPtr L);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void luaL_openlibs(IntPtr L);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern void lua_close(IntPtr L);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern int luaL_loadstring(IntPtr L, byte[] s);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_pcallk(IntPtr L, int nargs, int nresults, int errfunc, IntPtr ctx, IntPtr k);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr lua_tolstring(IntPtr L, int idx, out UIntPtr len);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr lua_pushlstring(IntPtr L, byte[] s, UIntPtr len);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern int lua_getglobal(IntPtr L, byte[] name);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern void lua_setglobal(IntPtr L, byte[] name);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern void lua_setfield(IntPtr L, int idx, byte[] k);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern void lua_pushcclosure(IntPtr L, luaFunction fn, int n);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern void lua_settop(IntPtr L, int idx);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_gettop(IntPtr L);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool lua_toboolean(IntPtr L, int idx);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushboolean(IntPtr L, [MarshalAs(UnmanagedType.Bool)] bool b);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushnumber(IntPtr L, double n);
        /// <summary>
        /// With IntPtr.Zero for isnum, this is the lua_tonumber macro: a value that is not a number
        /// gives 0.
        /// </summary>
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern double lua_tonumberx(IntPtr L, int idx, IntPtr isnum);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushnil(IntPtr L);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern LuaTypes lua_type(IntPtr L, int idx);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_next(IntPtr L, int idx);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        static extern void lua_createtable(IntPtr L, int narr, int nrec);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_settable(IntPtr L, int idx);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr lua_tocfunction(IntPtr L, int idx);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr lua_topointer(IntPtr L, int idx);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern void luaL_traceback(IntPtr L, IntPtr L1, IntPtr msg, int level);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_getstack(IntPtr L, int level, ref lua_Debug ar);
        /// <summary>
        /// Renamed through EntryPoint so that the public wrapper can take the C name.
        /// </summary>
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_getlocal")]
        static extern IntPtr lua_getlocal_native(IntPtr L, ref lua_Debug ar, int n);
        [DllImport(LUADLL, CallingConvention = CallingConvention.Cdecl, EntryPoint = "lua_sethook")]
        static extern void lua_sethook_native(IntPtr L, lua_HookNative f, int mask, int count);

        /// <summary>
        /// NUL-terminated UTF-8, as the C API takes text.
        /// </summary>
        static byte[] fnUtf8(string s)
        {
            // The terminator is appended before encoding; for example, "ab" gives three bytes, the
            // last one zero.
            return Encoding.UTF8.GetBytes(s + "\0");
        }

        static void fnKeep(IntPtr L, Delegate d)
        {
            // The dictionaries are static and shared by every state, so each access takes the
            // lock.
            lock (mdKeep)
            {
                if (!mdKeep.ContainsKey(L))
                {
                    mdKeep.Add(L, new List<Delegate>());
                }
                mdKeep[L].Add(d);
            }
        }

        public static void fnRelease(IntPtr L)
        {
            // The state is closed before its delegates are dropped, so Lua can no longer call any
            // of them once they may be collected.
            lua_close(L);
            lock (mdKeep)
            {
                mdKeep.Remove(L);
            }
            lock (mdPending)
            {
                mdPending.Remove(L);
            }
        }

        /// <summary>
        /// Notes a function to become the field sName of the global table sGroup; fnSetFunToLua
        /// publishes it.
        /// </summary>
        public static void fnRegistFunction(IntPtr L, string sGroup, string sName, luaFunction fn)
        {
            // Nothing reaches Lua here. If a name is registered twice, both entries are queued,
            // and the one published later overwrites the earlier field.
            lock (mdPending)
            {
                if (!mdPending.ContainsKey(L))
                {
                    mdPending.Add(L, new List<Tuple<string, string, luaFunction>>());
                }
                mdPending[L].Add(Tuple.Create(sGroup, sName, fn));
            }
        }

        /// <summary>
        /// Publishes the functions registered since the last call and returns their count.
        /// </summary>
        public static int fnSetFunToLua(IntPtr L)
        {
            List<Tuple<string, string, luaFunction>> list;
            lock (mdPending)
            {
                // A state with nothing queued returns 0 without touching the Lua stack.
                if (!mdPending.TryGetValue(L, out list))
                {
                    return 0;
                }
                // The list is taken out under the lock and published outside it, so registrations
                // made during publishing start a new list for the next call.
                mdPending.Remove(L);
            }
            foreach (var item in list)
            {
                // lua_getglobal pushes the value whatever its type; nil or any other value that is
                // not a table is popped and replaced by a new global table, which is then pushed
                // again.
                if (lua_getglobal(L, item.Item1) != (int)LuaTypes.LUA_TTABLE)
                {
                    lua_pop(L, 1);
                    lua_newtable(L);
                    lua_setglobal(L, fnUtf8(item.Item1));
                    lua_getglobal(L, item.Item1);
                }
                // The delegate is kept before Lua receives it, so it is never unreferenced while
                // native code holds it.
                fnKeep(L, item.Item3);
                // No upvalues. lua_setfield stores the function in the table at -2 and pops it,
                // and the pop after it removes the table, so each item leaves the stack as it was.
                lua_pushcclosure(L, item.Item3, 0);
                lua_setfield(L, -2, fnUtf8(item.Item2));
                lua_pop(L, 1);
            }
            // The count includes duplicates, because it is the number of queued entries.
            return list.Count;
        }

        public static int luaL_dostring(IntPtr L, string s)
        {
            // A nonzero load status, such as a syntax error, is returned as it is, with Lua's
            // error message on top of the stack.
            int iRet = luaL_loadstring(L, fnUtf8(s));
            if (iRet != 0)
            {
                return iRet;
            }
            // There is no message handler (errfunc 0). On success the chunk's results stay on the
            // stack, and on failure the error message does; in both cases the caller has to pop
            // them.
            return lua_pcallk(L, 0, LUA_MULTRET, 0, IntPtr.Zero, IntPtr.Zero);
        }

        public static string lua_tostring(IntPtr L, int idx)
        {
            UIntPtr len;
            IntPtr p = lua_tolstring(L, idx, out len);
            // Zero means the value is neither a string nor a number. A number is converted to a
            // string in place on the stack.
            if (p == IntPtr.Zero)
            {
                return null;
            }
            // len excludes the terminator and counts embedded NULs, so those are kept in the
            // result.
            byte[] b = new byte[(int)len];
            Marshal.Copy(p, b, 0, b.Length);
            return Encoding.UTF8.GetString(b);
        }

        public static void lua_pushstring(IntPtr L, string s)
        {
            // A null string is pushed as nil rather than as text.
            if (s == null)
            {
                lua_pushnil(L);
                return;
            }
            // The explicit length lets the string hold NULs without any terminator.
            byte[] b = Encoding.UTF8.GetBytes(s);
            lua_pushlstring(L, b, (UIntPtr)b.Length);
        }

        public static int lua_getglobal(IntPtr L, string name)
        {
            return lua_getglobal(L, fnUtf8(name));
        }

        public static void lua_pop(IntPtr L, int n)
        {
            // For n = 1 this sets the top to -2, which removes one value.
            lua_settop(L, -n - 1);
        }

        public static void lua_newtable(IntPtr L)
        {
            // Both sizes are 0, exactly as the lua_newtable macro expands.
            lua_createtable(L, 0, 0);
        }

        /// <summary>
        /// The record goes to Lua by pointer, as the export takes it.
        /// </summary>
        public static IntPtr lua_getlocal(IntPtr L, lua_Debug ar, int n)
        {
            // Lua reads the record through the pointer. As for lua_getlocal in C, it has to come
            // from lua_getstack or from a hook for its call information to be filled.
            return lua_getlocal_native(L, ref ar, n);
        }

        /// <summary>
        /// Lua passes the hook a pointer to its record; it is read here and handed on by value.
        /// </summary>
        public static int lua_sethook(IntPtr L, lua_Hook f, int mask, int count)
        {
            lua_HookNative native = null;
            if (f != null)
            {
                // The record is copied out of native memory at each call, so the hook gets a
                // snapshot that is valid only during that call.
                native = (l, ar) => f(l, (lua_Debug)Marshal.PtrToStructure(ar, typeof(lua_Debug)));
                // Each call with a hook adds one more delegate to mdKeep; none is removed before
                // fnRelease.
                fnKeep(L, native);
            }
            // A null f passes a null function, which Lua takes as turning the hook off.
            lua_sethook_native(L, native, mask, count);
            // Returns 1 whatever the native call did.
            return 1;
        }
    }
}
