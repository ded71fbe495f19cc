/*
 * Wraps one reflected C# method as a native function that Lua can call. The constructor binds
 * fnLuaCall to a luaFunction delegate. When Lua calls it, fnLuaCall converts each Lua argument to
 * the matching parameter type, invokes the method, and pushes the return value followed by every
 * Out parameter through fnReturnValue. Tables cross in both directions: fnGetTableValue turns a
 * Lua table into nested Dictionary<string, object> values, and fnPutTableValue builds a table from
 * one, using fnIsNumber to send digit keys to array slots. fnGroup and fnName give the names the
 * method is registered under.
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
    /// 回调函数，从lua到c#
    /// </summary>
    public class CFunctionInfo
    {
        /// <summary>
        /// The delegate handed to Lua as the native function; it calls fnLuaCall. It must stay
        /// referenced for as long as Lua can call it, because native code holds only a pointer that
        /// the garbage collector does not track.
        /// </summary>
        public LuaDLL.luaFunction mCallBack;
        /// <summary>
        /// Target passed to Invoke. For a static method, Invoke ignores it.
        /// </summary>
        public object mObject = null;
        public MethodInfo mFunInfo = null;

      
        public CFunctionInfo(object obj, MethodInfo info)
        {
            mObject = obj;
            mFunInfo = info;
            mCallBack = new LuaDLL.luaFunction(this.fnLuaCall);
        }

        /// <summary>
        /// Arguments are read by position, so the i-th C# parameter takes stack index i+1, chosen
        /// by an exact type match. Parameters of any type not listed below are passed as null.
        /// </summary>
        public int fnLuaCall(IntPtr Lua)
        {
            ParameterInfo[] infos = mFunInfo.GetParameters();
            object[] oArry = new object[infos.Length];
            //准备参数
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i].ParameterType == typeof(String))
                {
                    oArry[i] = LuaDLL.lua_tostring(Lua, i + 1);
                }
                else if (infos[i].ParameterType == typeof(System.Double))
                {
                    oArry[i] = LuaDLL.lua_tonumberx(Lua, i + 1, IntPtr.Zero);
                }
                else if (infos[i].ParameterType == typeof(int))
                {

                    // The cast truncates toward zero, so 3.9 arrives as 3 and -3.9 as -3.
                    oArry[i] = (int)LuaDLL.lua_tonumberx(Lua, i + 1, IntPtr.Zero);
                }
                else if (infos[i].ParameterType == typeof(Int64))
                {
                    oArry[i] = (Int64)LuaDLL.lua_tonumberx(Lua, i + 1, IntPtr.Zero);
                }
                else if (infos[i].ParameterType == typeof(bool))
                {
                    oArry[i] = LuaDLL.lua_toboolean(Lua, i + 1);
                }
                else if (infos[i].ParameterType == typeof(List<string>))
                {
                    List<string> lString = new List<string>();
                    // Iterates the table at the top of the stack (lua_gettop), not the one at
                    // index i+1. The final pop removes that table.
                    int t = LuaDLL.lua_gettop(Lua);
                    LuaDLL.lua_pushnil(Lua);
                    //遍历table
                    while (LuaDLL.lua_next(Lua, t) != 0)
                    {
                        // lua_next leaves the key at -2 and the value at -1. A value that is
                        // neither a string nor a number gives null, and the exception below aborts
                        // the call.
                        string sValue = LuaDLL.lua_tostring(Lua, -1);
                        if (sValue == null)
                            throw new Exception("数据类型不对");
                        // Only the value is popped, so the key stays on top for the next lua_next.
                        LuaDLL.lua_pop(Lua, 1);
                        lString.Add(sValue);
                    }
                    // lua_next pops the key when it returns 0, so this pop removes the table
                    // itself.
                    LuaDLL.lua_pop(Lua, 1);
                    oArry[i] = lString;
                }
                else if (infos[i].ParameterType == typeof(List<List<string>>))
                {
                    //双数组
                    List<List<string>> lArrString = new List<List<string>>();
                    int iRow = LuaDLL.lua_gettop(Lua);
                    LuaDLL.lua_pushnil(Lua);
                    while (0 != LuaDLL.lua_next(Lua, iRow))
                    {
                        // The row table just pushed as the value is now on top, and it is iterated
                        // in place.
                        int iCol = LuaDLL.lua_gettop(Lua);
                        LuaDLL.lua_pushnil(Lua);
                        List<string> lString = new List<string>();
                        while (0 != LuaDLL.lua_next(Lua, iCol))
                        {
                            string sValue = LuaDLL.lua_tostring(Lua, -1);
                            if (sValue == null)
                                throw new Exception("数据类型不对");
                            LuaDLL.lua_pop(Lua, 1);
                            lString.Add(sValue);
                        }
                        // Pops the finished row and leaves the outer key for the next outer
                        // lua_next.
                        LuaDLL.lua_pop(Lua, 1);
                        lArrString.Add(lString);
                    }
                    LuaDLL.lua_pop(Lua, 1);
                    oArry[i] = lArrString;

                }
                else if (infos[i].ParameterType == typeof(Dictionary<string, object>))
                {
                    //字典
                    oArry[i] = fnGetTableValue(Lua);
                }
                else if (infos[i].Attributes == ParameterAttributes.Out)
                {
                    // Attributes are compared with ==, so only a parameter whose attributes are
                    // exactly Out lands here. A by-ref type such as String& never equals
                    // typeof(String), so out strings reach this branch. The slot starts null, and
                    // Invoke writes the method's out value back into oArry.
                    oArry[i] = null;
                }
            }
            // Exceptions thrown by the method come out of Invoke wrapped in
            // TargetInvocationException.
            object obj = mFunInfo.Invoke(mObject, oArry);
            // Every branch pushes exactly one value, which the count below relies on: nil for a
            // void method or a null result.
            if (mFunInfo.ReturnType == typeof(void))
            {
                LuaDLL.lua_pushnil(Lua);
            }
            else if (obj == null)
            {
                LuaDLL.lua_pushnil(Lua);
            }
            else
            {
                fnReturnValue(Lua, mFunInfo.ReturnType, obj);
            }

            // The count starts at 1 for the return value, which is nil for void methods. Each Out
            // parameter adds one more, because it is pushed after the return value.
            int iNum = 1;
            for (int i = 0; i < infos.Length; i++)
            {
                if (infos[i].Attributes == ParameterAttributes.Out)
                {
                    iNum++;
                    // GetElementType turns the by-ref type, such as Int32&, into Int32 so
                    // fnReturnValue can match it.
                    fnReturnValue(Lua, infos[i].ParameterType.GetElementType(), oArry[i]);
                }
            }

            // For bool Try(string s, out int n) this returns 2: the bool, then n.
            return iNum;
        }
        /// <summary>
        /// Pushes obj as the Lua value matching type; fnLuaCall passes an Out parameter's element
        /// type. An unmatched type pushes nil, so the stack holds as many values as fnLuaCall
        /// counts.
        /// </summary>
        protected void fnReturnValue(IntPtr Lua, Type type, object obj)
        {
            if (type == typeof(string))
            {
                LuaDLL.lua_pushstring(Lua, obj.ToString());
            }
            else if (type == typeof(bool))
            {
                LuaDLL.lua_pushboolean(Lua, (bool)obj);
            }
            else if (type == typeof(double))
            {
                LuaDLL.lua_pushnumber(Lua, (double)obj);
            }
            else if (type == typeof(int))
            {
                // int and Int64 are pushed as ordinary Lua numbers. The casts unbox obj, so its
                // runtime type must match exactly.
                LuaDLL.lua_pushnumber(Lua, (int)obj);
            }
            else if (type == typeof(Int64))
            {
                LuaDLL.lua_pushnumber(Lua, (Int64)obj);
            }
            else if (type == typeof(List<string>))
            {
                List<string> l = (List<string>)obj;
                // Builds {[1]=l[0], [2]=l[1], ...}. settable at -3 reaches the table beneath the
                // pushed key and value, and pops both.
                LuaDLL.lua_newtable(Lua);
                //遍历容器
                for (int i = 0; i < l.Count; i++)
                {
                    LuaDLL.lua_pushnumber(Lua, i + 1);
                    LuaDLL.lua_pushstring(Lua, l[i]);
                    LuaDLL.lua_settable(Lua, -3);
                }

            }
            else if (type == typeof(List<List<string>>))
            {
                List<List<string>> l = (List<List<string>>)obj;
                LuaDLL.lua_newtable(Lua);
                for (int i = 0; i < l.Count; i++)
                {
                    LuaDLL.lua_pushnumber(Lua, i + 1);
                    // The row is filled while the outer key sits under it. The settable after the
                    // inner loop stores the row under that key and leaves the outer table on top.
                    LuaDLL.lua_newtable(Lua);
                    for (int j = 0; j < l[i].Count; j++)
                    {
                        LuaDLL.lua_pushnumber(Lua, j + 1);
                        LuaDLL.lua_pushstring(Lua, l[i][j]);
                        LuaDLL.lua_settable(Lua, -3);
                    }
                    LuaDLL.lua_settable(Lua, -3);
                }
            }
            else if (type == typeof(Dictionary<string, object>))
            {
                Dictionary<string, object> dic = (Dictionary<string, object>)obj;
                fnPutTableValue(Lua, dic);
            }
            else
            {
                LuaDLL.lua_pushnil(Lua);
            }
        }
        /// <summary>
        /// fnGroup gives the declaring class's name and fnName the method's name; CLua.fnRegFun
        /// registers the method under these two.
        /// </summary>
        public string fnGroup()
        {
            return mFunInfo.DeclaringType.Name;
        }
        public string fnName()
        {
            return mFunInfo.Name;
        }
        /// <summary>
        /// 传出来的table转成字典
        /// </summary>
        /// <param name="L"></param>
        protected object fnGetTableValue(IntPtr L)
        {
            // Converts the value at the top of the stack. Booleans become "True"/"False", numbers
            // become their text, functions the word function, and other non-table types their
            // LuaTypes name.
            LuaTypes iType = LuaDLL.lua_type(L, -1);
            object value = null;
            switch (iType)
            {
                case LuaTypes.LUA_TBOOLEAN:
                    value = LuaDLL.lua_toboolean(L, -1).ToString();
                    LuaDLL.lua_pop(L, 1);
                    break;
                case LuaTypes.LUA_TFUNCTION:
                    value = "function";
                    LuaDLL.lua_tocfunction(L, -1);
                    LuaDLL.lua_pop(L, 1);
                    break;
                case LuaTypes.LUA_TNIL:
                    value = "nil";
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
                    int t = LuaDLL.lua_gettop(L);
                    LuaDLL.lua_pushnil(L);
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    value = dic;
                    // Non-string keys are replaced by a running counter in lua_next order,
                    // starting at 0, instead of their own value.
                    int out_index = 0;

                    while (LuaDLL.lua_next(L, t) != 0)
                    {


                        LuaTypes ikey = LuaDLL.lua_type(L, -2);
                        LuaTypes iValue = LuaDLL.lua_type(L, -1);

                        string sKey = "";
                        // Only string keys are read with lua_tostring. Calling it on a number key
                        // would convert the key in place and break lua_next.
                        if (ikey == LuaTypes.LUA_TSTRING)
                        {
                            sKey = LuaDLL.lua_tostring(L, -2);


                        }
                        else
                        {
                            sKey = out_index.ToString();
                            out_index++;
                        }
                        // The recursive call pops the value itself; strings and numbers are popped
                        // here. A string key equal to a generated counter, as in {"a", ["0"]="b"},
                        // makes Dictionary.Add throw on the duplicate.
                        if (iValue == LuaTypes.LUA_TTABLE || iValue == LuaTypes.LUA_TBOOLEAN || iValue == LuaTypes.LUA_TFUNCTION)
                        {//递归
                            object obj = fnGetTableValue(L);

                            dic.Add(sKey, obj);
                        }
                        else
                        {

                            string sValue = LuaDLL.lua_tostring(L, -1);
                            LuaDLL.lua_pop(L, 1);
                            dic.Add(sKey, sValue);
                        }
                    }
                    // Pops the table itself, since lua_next has already removed the last key.
                    LuaDLL.lua_pop(L, 1);



                    break;
                default: value = iType.ToString(); break;
            }
            return value;
        }

        /// <summary>
        /// 字典转tabale
        /// </summary>
        /// <param name="L"></param>
        /// <param name="obj"></param>
        protected void fnPutTableValue(IntPtr L, Dictionary<string, object> obj)
        {
            // Leaves the new table on top of the stack. Digit-only keys lose their digits: their
            // values go to slots 1, 2, ... in the dictionary's enumeration order, so
            // {"0":"a","7":"b","k":"v"} becomes {[1]="a",[2]="b",k="v"}. Values that are neither
            // string nor Dictionary<string, object> are skipped.
            LuaDLL.lua_newtable(L);
            int iIndex = 1;


            foreach (KeyValuePair<string, object> pair in obj)
            {
                //iIndex遍历没变化,第N次以上是数组插入

                if (fnIsNumber(pair.Key) && pair.Value is string)
                {    //数字，内容是字符串,value存放数组，数字key本无数义
                    LuaDLL.lua_pushnumber(L, iIndex++);
                    LuaDLL.lua_pushstring(L, pair.Value.ToString());
                    LuaDLL.lua_settable(L, -3);
                }
                else if (!fnIsNumber(pair.Key) && pair.Value is string)
                {    //字符，内容是字符串，本体
                    LuaDLL.lua_pushstring(L, pair.Key);
                    LuaDLL.lua_pushstring(L, pair.Value.ToString());
                  

                    LuaDLL.lua_settable(L, -3);
                }
                else if (fnIsNumber(pair.Key) && pair.Value is Dictionary<string, object>)
                {  //数字，内容是字典，value存放数组，数字key本无数义，要小心数组相连时，iIndex的关系
                    // iIndex is shared with the string branch, so array slots stay consecutive
                    // whatever mix of strings and dictionaries comes.
                    LuaDLL.lua_pushnumber(L, iIndex++);
                    fnPutTableValue(L, (Dictionary<string, object>)pair.Value);
                    

                    LuaDLL.lua_settable(L, -3);
                }
                else if (!fnIsNumber(pair.Key) && pair.Value is Dictionary<string, object>)
                {
                    LuaDLL.lua_pushstring(L, pair.Key);
                    // The recursive call leaves the nested table on top, above the key, ready for
                    // settable.
                    fnPutTableValue(L, (Dictionary<string, object>)pair.Value);
                
                    LuaDLL.lua_settable(L, -3);
                }
            }
        }
        protected bool fnIsNumber(string sValue)
        {
            // A key counts as a number when CRegex.fnSearch yields exactly one \d+ result as long
            // as the key itself.
            List<string> lResult = CRegex.fnSearch(sValue, @"\d+");
            if (lResult.Count == 1 && lResult[0].Length == sValue.Length)
                return true;
            else
                return false;
        }
    }

}
