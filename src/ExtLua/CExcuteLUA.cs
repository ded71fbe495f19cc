/*
 * Runs Lua scripts on one CLua instance and builds a catalogue of host methods that scripts can
 * call, for use as editor tips. The constructor creates an LC object and a copy of each
 * CMgrLua.ListLuaCall entry. It binds each one to the interpreter, adds it as a child and
 * registers it. Reflection then records its own non-virtual public methods in mdKeywords and
 * mstrKeywords. Execution first loads the script text through fnDoString, then calls either
 * fnCallMain with config values or a named function. Failures are reported through mLastError
 * instead of being thrown.
 */
using PRISATROBase;
using LuaInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ExtLua
{
    public class CExcuteLUA : CBase
    {
        public IScriptCall mLuaCalled = null;
        /// <summary>
        /// Holds only the non-null fnCopy results of the CMgrLua.ListLuaCall entries, in list
        /// order.
        /// </summary>
        public List<IScriptCall> mListCalled = new List<IScriptCall>();

        /// <summary>
        /// The single interpreter that every script-call object is bound to and every execute,
        /// check and debug method uses.
        /// </summary>
        private CLua mLua = new CLua();

        /// <summary>
        /// Each registered key is followed by its call form and a space, e.g. "T.Get T.Get(a) ", in
        /// registration order.
        /// </summary>
        public string mstrKeywords = "";
        public Dictionary<string, CLuaMethodTips> mdKeywords = new Dictionary<string, CLuaMethodTips>();
        /// <summary>
        /// An empty string means success; the value comes from fnDoString, fnCallMain or an
        /// exception message.
        /// </summary>
        public string mLastError = "";
        /// <summary>
        /// The script a platform function runs here, as CFunGroupLua.fnGetExecute was given it.
        /// </summary>
        public string msName = "";
        /// <summary>
        /// Each fnInitCalledFun call overwrites this, so it reflects only the last object
        /// registered.
        /// </summary>
        private int miRegCount = 0;
        public CExcuteLUA()
        {
            fnCreateCallFun();
        }


        public void fnRelease()
        {
            try
            {
                mLua.fnRelease();
            }
            catch (Exception exp)
            {
                CLog.fnError(exp.Message);
            }
        }

        public void fnCreateCallFun()
        {
            
            // LC is registered first, so its methods take their keys before any copied object can.
            mLuaCalled = new LC();
            mLuaCalled.fnSetParam(mLua);

            fnAddChild(mLuaCalled);

            fnInitCalledFun(mLuaCalled, mLua);

            foreach (var v in CMgrLua.ListLuaCall)
            {
                // The list entries themselves are never bound; only their copies are, and a null
                // copy is skipped.
                IScriptCall sc = v.fnCopy();
                if (sc != null)
                {
                    mListCalled.Add(sc);
                    sc.fnSetParam(mLua);
                    fnAddChild(sc);
                    fnInitCalledFun(sc, mLua);
                }
            }
        }

        public void fnInitCalledFun(IScriptCall scall, CLua lua)
        {
            // Lua registration happens for the whole object, whatever the tip filtering below
            // keeps.
            miRegCount = lua.fnRegFunClass(scall);

            MethodInfo[] mi = scall.GetType().GetMethods();

            foreach (var v in mi)
            {

                // Virtual methods are skipped, and C# marks interface implementations virtual, so
                // only plain instance and static methods remain.
                if (((v.Attributes & MethodAttributes.Virtual) == 0))
                {
                    // Drops public methods inherited from base types; the comparison is by simple
                    // type name.
                    if (v.DeclaringType.Name == scall.GetType().Name)
                    {

                        DescriptAttribute desct = (DescriptAttribute)Attribute.GetCustomAttribute(v, typeof(DescriptAttribute));

                        string sDesc = "";
                        if (desct != null)
                        {
                            sDesc = desct.msDesc;
                        }
                        ParameterInfo[] pi = v.GetParameters();
                        string sKey = v.DeclaringType.Name + "." + v.Name;
                        string sCode = sKey + "(";
                        // For int Get(string a, out int b) on type T this gives code "T.Get(a)",
                        // declaration "Int32 T.Get(String,Int32&)" and returns "Int32,b".
                        string sDeclear = string.Format("{0} {1}(", v.ReturnType.Name, sKey);
                        string sReturnValue = string.Format("{0},", v.ReturnType.Name);
                        foreach (var p in pi)
                        {
                            // Only an exact Out flag counts; a parameter with Out plus other flags
                            // is listed as an input.
                            if (p.Attributes == ParameterAttributes.Out)
                            {
                                sReturnValue += string.Format("{0},", p.Name);
                            }
                            else
                            {
                                sCode += string.Format("{0},", p.Name);

                            }
                            sDeclear += string.Format("{0},", p.ParameterType.Name);
                        }

                        sCode = sCode.TrimEnd(',') + ")";

                        sDeclear = sDeclear.TrimEnd(',') + ")";
                        sReturnValue = sReturnValue.TrimEnd(',');

                        // Duplicate keys, such as overloads, keep the first entry, and nothing is
                        // appended to mstrKeywords for them.
                        if (mdKeywords.Keys.Contains(sKey))
                        {
                            continue;
                        }

                        mdKeywords.Add(sKey ,
                            new CLuaMethodTips(sKey, sDeclear,
                            sDesc, sReturnValue + " " + sCode));
                        mstrKeywords += sKey + " " + sCode + " ";

                    }
                    
                }
            }
        }

        public bool fnExecuteScript(string sName, string csScript, List<CCfgBase> vecInput, List<CCfgBase> vecOutput)
        {

            mLastError = "";
            try
            {

                mLastError = mLua.fnDoString(csScript);

                // A load error stops the run before fnCallMain, and outputs are left untouched.
                if (mLastError != "")
                {
                    return false;
                }

                List<string> vInput = new List<string>();

                foreach (var v in vecInput)
                {
                    vInput.Add(v.Value);
                }

                List<string> vOutput = new List<string>();

                foreach (var v in vecOutput)
                {
                    vOutput.Add(v.Value);
                }

                bool bv = mLua.fnCallMain(vInput, ref vOutput, ref mLastError);

                // Results are copied back by position. Extra results past vecOutput are dropped,
                // and items beyond the result count keep their values.
                for (int i = 0; i < vOutput.Count; i++)
                {
                    if (i < vecOutput.Count)
                    {
                        vecOutput[i].Value = vOutput[i];
                    }
                        
                }

                return bv;
            }
            catch (Exception exp)
            {
                CLog.fnLog(sName + "--Exception");
                CLog.fnException(exp);
                // Exceptions get the same contract as script errors: false, with the message in
                // mLastError.
                mLastError = exp.Message;
                return false;
            }

        }

        public void fnExecuteFun(string csScript, string sFunName, List<string> vecInput)
        {

            mLastError = "";
            try
            {

                mLastError = mLua.fnDoString(csScript);
                
                if (mLastError != "")
                {
                    return;
                }

                // The result of fnCallFunc is not checked, so mLastError reflects only load errors
                // and exceptions.
                mLua.fnCallFunc(sFunName, vecInput);
            }
            catch (Exception exp)
            {
                CLog.fnLog(sFunName+"--Exception");
                CLog.fnException(exp);
                mLastError = exp.Message;
            }

        }

        public string fnCheckScript(string csScript)
        {
            // Uses the same fnDoString on the shared interpreter as execution does, and leaves the
            // result in mLastError too.
            mLastError = mLua.fnDoString(csScript);

            return mLastError;
        }

        public void fnSetDebug(CLua.fnDebugCall debug)
        {
            mLua.fnSetDebug(debug);
        }

        public List<SDebugInfo> fnGetDebugInfo()
        {
            return mLua.fnGetDebugInfo();
        }

    }


    /// <summary>
    /// One tip per registered method; msExample holds the return list, a space, then the call form.
    /// </summary>
    public class CLuaMethodTips
    {
        public string msKey = "";
        public string msDeclear = "";
        public string msDescript = "";
        public string msExample = "";
        public CLuaMethodTips(string sKey, string sDeclear, string sDescript, string sExample="")
        {
            msKey = sKey;
            msDeclear = sDeclear;
            msDescript = sDescript;
            msExample = sExample;
        }
    }


}
