/*
 * Hosts one Lua state per CLua instance and connects it to C# code. The constructor opens the
 * state with the standard libraries. fnRegFunClass exposes an object's own public methods through
 * CFunctionInfo wrappers; then fnDoString loads script text, and fnCallMain or fnCallFunc call its
 * global functions, recording failures in msLastError. fnSetDebug installs a line hook whose
 * handler gathers the running function's locals as SDebugInfo entries, converted by
 * fnGetDebugValue, plus a traceback. It hands them to the caller's fnDebugCall delegate, which
 * also receives error messages.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;
using PRISATROBase;
using System.Runtime.InteropServices;
namespace LuaInterface
{
    /// <summary>
    /// One local variable seen at a debug stop: its name, its Lua type and the value built by
    /// fnGetDebugValue.
    /// </summary>
    public class SDebugInfo
    {
        public string Name = "";
        public LuaTypes VType = LuaTypes.LUA_TNIL;
        public object oValue;
        public List<string> fnToString()
        {
            List<string> l = new List<string>();
            l.Add(Name);
            l.Add(VType.ToString());
            // Tables arrive as List<object> and go through CConvent.fnObjectToJson. Other values
            // use ToString, so a boolean gives "True" or "False".
            if (oValue.GetType() == typeof(List<object>))
            {
                string sJson = CConvent.fnObjectToJson(oValue);
                l.Add(sJson);

            }
            else
                l.Add(oValue.ToString());
            return l;
        }
    }


    public class CLua
    {

        /// <summary>
        /// Holds the delegate passed to lua_sethook, so it stays referenced while Lua can call it.
        /// </summary>
        public LuaDLL.lua_Hook mLua_Hook;
        protected fnDebugCall mDebugCall = null;
        /// <summary>
        /// Static, so one lock serialises state creation, release and class registration across
        /// every CLua instance.
        /// </summary>
        private static readonly Object mLockFun = new object();

        /// <summary>
        /// iLine is the current line for hook stops. It is -2 for errors sent by fnShowError, which
        /// pass null locals and put the message in sFnStack.
        /// </summary>
        public delegate void fnDebugCall(int iLine, List<SDebugInfo> lDebugInfo, string sFnStack);
  
        private IntPtr mLua = IntPtr.Zero;

        /// <summary>
        /// Keeps every registered CFunctionInfo, and so its delegate, reachable for as long as this
        /// CLua lives.
        /// </summary>
        private List<CFunctionInfo> mLInfo = new List<CFunctionInfo>();
        /// <summary>
        /// The tables fnGetDebugValue is in the middle of converting, each inside the one before.
        /// </summary>
        private HashSet<IntPtr> mSetTable = new HashSet<IntPtr>();
        /// <summary>
        /// 最近一次的lua 报错串
        /// </summary>
        public string msLastError = "";


        public CLua()
        {
            lock (mLockFun)
            {
                // This create an instance of Lua
                mLua = LuaDLL.luaL_newstate();
                // This line call open base Lua library
                LuaDLL.luaopen_base(mLua);
                // Enable usage of standard libraries
                LuaDLL.luaL_openlibs(mLua);
            }
        }

        public void fnRelease()
        {
            lock (mLockFun)
            {
                LuaDLL.fnRelease(mLua);
            }
        }

    

        /// <summary>
        /// 使用 C#函数介入lua
        /// </summary>
        /// <param name="sGroup"></param>
        /// <param name="sName"></param>
        /// <param name="fun"></param>
        public void fnRegFun(string sGroup, string sName, LuaDLL.luaFunction fun)
        {

              // This overload takes no lock itself; fnRegFunClass holds mLockFun around its calls.
              LuaDLL.fnRegistFunction(mLua, sGroup, sName, fun);
           
        }
        /// <summary>
        /// 使用 C#函数介入lua
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="info"></param>
        public void fnRegFun(object obj, MethodInfo info)
        {
            CFunctionInfo cInfo = new CFunctionInfo(obj, info);
            fnRegFun(cInfo.fnGroup(), cInfo.fnName(), cInfo.mCallBack);
            mLInfo.Add(cInfo);
        }
        /// <summary>
        /// 使用 C#函数介入lua
        /// </summary>
        /// <param name="obj"></param>
        public int fnRegFunClass(object obj)
        {
            lock (mLockFun)
            {
                // GetMethods without flags returns public instance and static methods, inherited
                // ones included.
                MethodInfo[] infoArry = obj.GetType().GetMethods();
                for (int i = 0; i < infoArry.Length; i++)
                {

                    // Keeps only non-virtual methods declared by the object's own class, so
                    // ToString (virtual) and GetType (declared by Object) are not exposed. The
                    // class is matched by simple name only.
                    if ((infoArry[i].Attributes & MethodAttributes.Virtual) != MethodAttributes.Virtual
                        && infoArry[i].DeclaringType.Name == obj.GetType().Name)
                    {
                        fnRegFun(obj, infoArry[i]);

                    }
                }
                // Runs once, after all methods are registered; its result is returned unchanged.
                return LuaDLL.fnSetFunToLua(mLua);
            }

        }

        /// <summary>
        /// 操作字符串
        /// </summary>
        /// <param name="sLua"></param>
        /// <returns></returns>
        public string fnDoString(string sLua)
        {
            // On success the result is "". On failure it is the error message Lua left on top.
            int iError = LuaDLL.luaL_dostring(mLua, sLua);

            if (iError != 0)
            {
                // The error message is read and then popped.
                string sErr = LuaDLL.lua_tostring(mLua, -1);
                LuaDLL.lua_pop(mLua, 1);
                return sErr;
            }
            else
                return "";
        }
        /// <summary>
        /// 调用main
        /// </summary>
        /// <param name="lInput"></param>
        /// <param name="lOutput"></param>
        /// <param name="sError"></param>
        /// <returns></returns>
        public bool fnCallMain(List<string> lInput, ref List<string> lOutput, ref string sError)
        {


            bool bRes = false;
            try
            {
                // main is called with every input as a string argument. It must return a boolean
                // followed by one value per lOutput entry. lOutput must already hold as many items
                // as results are wanted; they are overwritten.
                LuaDLL.lua_getglobal(mLua, "main");

                for (int i = 0; i < lInput.Count; i++)
                {
                    LuaDLL.lua_pushstring(mLua, lInput[i]);

                }
                // On failure the error object is read and popped, and false is returned.
                if (LuaDLL.lua_pcallk(mLua, lInput.Count, lOutput.Count + 1, 0, IntPtr.Zero, IntPtr.Zero) != 0)
                {
                    msLastError = LuaDLL.lua_tostring(mLua, -1);
                    LuaDLL.lua_pop(mLua, 1);
                    CLog.fnError(msLastError);
                    fnShowError(msLastError);
                    return false;
                }

                for (int i = 0; i < lOutput.Count; i++)
                {
                    // With n outputs, the results sit at -n..-1 above the boolean at -n-1. For
                    // n=2, lOutput[0] reads -2, lOutput[1] reads -1 and the boolean is at -3. Lua
                    // pads missing results with nil.
                    lOutput[i] = LuaDLL.lua_tostring(mLua, i - lOutput.Count);
                }
                bRes = LuaDLL.lua_toboolean(mLua, -1 - lOutput.Count);
                // Pops the boolean and all outputs together.
                LuaDLL.lua_pop(mLua, lOutput.Count + 1);

            }
            catch (System.Exception ex)
            {
                // An exception from the interop layer leaves bRes false.
                msLastError = CLog.fnException(ex);
                fnShowError(msLastError);
            }
            return bRes;
        }

        public bool fnCallFunc(string sFunName, List<string> lInput)
        {
            bool bRes = false;
            try
            {
                // Runs a global function with string arguments and discards its results; true
                // when the call succeeds.
                LuaDLL.lua_getglobal(mLua, sFunName);
                for (int i = 0; i < lInput.Count; i++)
                {
                    LuaDLL.lua_pushstring(mLua, lInput[i]);
                }
                if (LuaDLL.lua_pcallk(mLua, lInput.Count, 0, 0, IntPtr.Zero, IntPtr.Zero) != 0)
                {
                    msLastError = LuaDLL.lua_tostring(mLua, -1);
                    LuaDLL.lua_pop(mLua, 1);
                    CLog.fnError(msLastError);
                    fnShowError(msLastError);
                    return false;
                }
                bRes = true;




            }
            catch (System.Exception ex)
            {
                msLastError = CLog.fnException(ex);
                fnShowError(msLastError);

            }
            return bRes;
        }

        public void fnPushString(string sValue)
        {
            LuaDLL.lua_pushstring(mLua, sValue);
        }

        protected void fnShowError(string sError)
        {
            if (null != mDebugCall)
            {

                mDebugCall(-2, null, sError);
            }
        }


        public void fnSetDebug(fnDebugCall DebugCall)
        {
            // Each call makes a new delegate that replaces mLua_Hook. A null callback installs it
            // with mask 0, which turns hooking off; otherwise MASKLINE calls it on every new
            // source line.
            mLua_Hook = new LuaDLL.lua_Hook(fnDebugHook);
            mDebugCall = DebugCall;
            if (null == DebugCall)
            {
                LuaDLL.lua_sethook(mLua, mLua_Hook, 0, 0);
            }
            else
            {
                LuaDLL.lua_sethook(mLua, mLua_Hook, LuaHook.MASKLINE, 0);
            }
        }

        protected void fnDebugHook(IntPtr L, lua_Debug pDebug)
        {

            try
            {
                if (null != mDebugCall)
                {
                    //最顶层函数
                    List<SDebugInfo> l = new List<SDebugInfo>();
                    lua_Debug Debug = new lua_Debug();
                    // Level 0 is the function running when the hook fires.
                    if (LuaDLL.lua_getstack(mLua, 0, ref Debug) == 0)
                    {
                        LuaDLL.lua_pushnil(mLua);
                    }
                    int iLevel = 1;
                    while (true)
                    {
                        // lua_getlocal pushes the local's value and returns its name; locals are
                        // numbered from 1. The loop stops at the first missing name or at a name
                        // starting with '(', Lua's marker for internal slots such as loop control
                        // values.
                        IntPtr p = LuaDLL.lua_getlocal(mLua, Debug, iLevel);
                        string sname = Marshal.PtrToStringAnsi(p);                  

                        if (string.IsNullOrEmpty(sname) || sname.IndexOf('(') == 0)
                        {
                            break;

                        }
                        LuaTypes iType = LuaDLL.lua_type(mLua, -1);
                        // fnGetDebugValue pops the value that lua_getlocal pushed.
                        object value = fnGetDebugValue(mLua);
                        if (null != value)
                        {
                            SDebugInfo info = new SDebugInfo();
                            info.Name = sname;
                            info.VType = iType;
                            info.oValue = value;
                            l.Add(info);
                        }

           
                        iLevel++;
                    }
                    // luaL_traceback pushes a stack trace of L as a string, which is read and
                    // popped before the callback runs.
                    LuaDLL.luaL_traceback(L, L, IntPtr.Zero, 0);
                    string sError = LuaDLL.lua_tostring(L, -1);
                    LuaDLL.lua_pop(L, 1);
                    mDebugCall(pDebug.currentline, l, sError);
                }
            }
            catch (System.Exception ex)
            {
                // Catching here keeps any exception from leaving the hook back into Lua's native
                // code.
                msLastError = CLog.fnException(ex);
                fnShowError(msLastError);
            }

        }


        /// <summary>
        /// Does the same walk as fnDebugHook, but on demand. It returns an empty list when no Lua
        /// function is active.
        /// </summary>
        public List<SDebugInfo> fnGetDebugInfo()
        {
            //最顶层函数
            List<SDebugInfo> l = new List<SDebugInfo>();
            lua_Debug Debug = new lua_Debug();
            if (LuaDLL.lua_getstack(mLua, 0, ref Debug) == 0)
            {
                return l;
            }
            int iLevel = 1;
            while (true)
            {
                IntPtr p = LuaDLL.lua_getlocal(mLua, Debug, iLevel);
                string sname = Marshal.PtrToStringAnsi(p);

                if (string.IsNullOrEmpty(sname) || sname.IndexOf('(') == 0)
                {
                    break;

                }
                LuaTypes iType = LuaDLL.lua_type(mLua, -1);
                object value = fnGetDebugValue(mLua);
                if (null != value)
                {
                    SDebugInfo info = new SDebugInfo();
                    info.Name = sname;
                    info.VType = iType;
                    info.oValue = value;
                    l.Add(info);
                }


                iLevel++;
            }
            return l;
        }
        /// <summary>
        /// Converts the value on top of the stack and pops it. Tables become a flat list in which
        /// string keys appear as "key=" entries placed before their values; a table met again
        /// inside itself is given by its type name.
        /// </summary>
        protected object fnGetDebugValue(IntPtr L)
        {
            LuaTypes iType = LuaDLL.lua_type(L, -1);
            object value = null;
            switch (iType)
            {
                case LuaTypes.LUA_TBOOLEAN:
                    // Booleans stay bool here, unlike fnGetTableValue, which turns them into text.
                    value = LuaDLL.lua_toboolean(L, -1);
                    LuaDLL.lua_pop(L, 1);
                    break;
                case LuaTypes.LUA_TFUNCTION:
                    value = "function";
                    LuaDLL.lua_tocfunction(L, -1);
                    LuaDLL.lua_pop(L, 1);
                    break;
                case LuaTypes.LUA_TNIL:
                    value = "nil";
                    LuaDLL.lua_pop(L, 1);
                    break;
                case LuaTypes.LUA_TNUMBER:
                    value = LuaDLL.lua_tostring(L, -1);
                    LuaDLL.lua_pop(L, 1);
                    break;
                case LuaTypes.LUA_TSTRING:
                    value = LuaDLL.lua_tostring(L, -1);
                    LuaDLL.lua_pop(L, 1);
                    break;
                case LuaTypes.LUA_TTABLE:
                    // mSetTable holds the tables on the current path. A table already on it, as in
                    // t.self = t, is given as "LUA_TTABLE" instead of recursing forever. Because
                    // the table is removed afterwards, a table reached twice side by side is
                    // expanded both times.
                    IntPtr pTable = LuaDLL.lua_topointer(L, -1);
                    if (!mSetTable.Add(pTable))
                    {
                        value = iType.ToString();
                        LuaDLL.lua_pop(L, 1);
                        break;
                    }
                    LuaDLL.lua_pushnil(L);
                    List<object> l = new List<object>();
                    value = l;

                    // lua_next leaves the key and value; fnGetDebugValue pops the value and keeps
                    // the key for the next step.
                    while (LuaDLL.lua_next(L, -2) != 0)
                    {


                        // Only string keys are read with lua_tostring, which would convert a
                        // number key in place. Number keys are not recorded, so {10, x=5} yields
                        // "10", "x=", "5" in lua_next order.
                        LuaTypes ty = LuaDLL.lua_type(L, -2);
                        if (ty == LuaTypes.LUA_TSTRING)
                        {
                            string sKey = LuaDLL.lua_tostring(L, -2);
                            l.Add(sKey + "=");
                        }

                        object obj = fnGetDebugValue(L);
                        l.Add(obj);
                    }
                    LuaDLL.lua_pop(L, 1);
                    mSetTable.Remove(pTable);



                    break;
                default: value = iType.ToString(); break;
            }
            return value;
        }

    }

}
