/*
 * Holds one Lua script, stored compressed and Base64-encoded, and runs a chosen function of it on
 * a background thread. fnRun and fnRunFun record the function name and its comma-separated
 * arguments, then start fnThreadRunning. That method swaps in a fresh executor registered with the
 * task manager, attaches the debug callback and text box saved by fnSetDebug, and calls
 * fnCallFunc. Pause, resume, stop and state all act on that one thread, and fnGetState reads the
 * thread's own state. The remaining methods read function names and parameter lists out of the
 * source with regular expressions.
 */
using PRISATROBase;
using LuaInterface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace ExtLua
{
    public class CLuaScript
    {
        public string msRunFun = "main";
        public string msRunArgs = "";
        public bool IsFirstLoad = false;
        public bool IsExitRun = false;
        public string Name = "";
        public string Scription ="";
        /// <summary>
        /// Only the parameterless constructor registers this executor with the task manager; each
        /// run replaces it with a new registered one.
        /// </summary>
        [JsonIgnore]
        public CExcuteLUA mExecute = new CExcuteLUA();
        [JsonIgnore]
        protected Thread mThreadRun = null;
        private CLua.fnDebugCall mpDebugCallBack = null;
        private TextBox mTbShow = null;
        public CLuaScript()
        {
            CMgrLuaTask.Instance.fnAddChild(mExecute);
        }
        public CLuaScript(string sName, string sContent = "")
        {
            Name = sName;
            fnSetContent(sContent);
        }
        public void fnSetContent(string sContent)
        {
            // Text is compressed and then Base64-encoded, so Scription is the form that gets
            // serialized; fnGetContent reverses both steps.
            Scription = CConvent.fnToBase64(CConvent.fnCompress(sContent));
        }
        public string fnGetContent()
        {
            if (Scription=="")
            {
                // An empty script is first given an empty main function and stored, so callers get
                // decodable text.
                fnSetContent("function main()\r\n\r\nend");
            }
            return CConvent.fnDecompress(CConvent.fnFromBase64(Scription));
        }
     
        protected void fnThreadRunning()
        {
            // The new executor takes the old one's place in one step, so the UI thread never
            // finds none.
            if (null != mExecute)
            {
                CMgrLuaTask.Instance.fnRemoveChild(mExecute);
            }
            mExecute = new CExcuteLUA();
            CMgrLuaTask.Instance.fnAddChild(mExecute);
            mExecute.fnSetDebug(mpDebugCallBack);
            (mExecute.mLuaCalled as LC).mtbDebug = mTbShow;   
            List <string> tArgs= new List<string>();
            if (msRunArgs != "")
            {
                // Arguments are split on commas with empty pieces dropped, so "1,,ab" gives "1"
                // and "ab".
                tArgs = CRegex.fnGrep(msRunArgs, "[^,]+");
            }
            this.fnCallFunc(msRunFun, tArgs);
            if (null != mpDebugCallBack)
            {
                // After the called function returns, the debug callback is invoked once more with
                // -1.
                mpDebugCallBack(-1, null, "");
            }
        }
        public bool fnRun()
        {
            if (null != mThreadRun)
            {
                // A running thread is left alone and reported as success; a paused or finished one
                // is aborted and replaced.
                if (fnGetState() == ELuaTaskState.Run)
                {
                    return true;
                }
                mThreadRun.Abort();
                mThreadRun = null;
            }
            // fnRun targets main with no arguments; fnRunFun is the variant that names both.
            msRunFun = "main";
            msRunArgs = "";
            mThreadRun = new Thread(fnThreadRunning);
            mThreadRun.IsBackground = true;
            mThreadRun.Start();
            return true;
        }
        public bool fnRunFun(string sFun, string sArgs)
        {
            if (null != mThreadRun)
            {
                if (fnGetState() == ELuaTaskState.Run)
                {
                    return true;
                }
                mThreadRun.Abort();
                mThreadRun = null;
            }
            msRunFun = sFun;
            msRunArgs = sArgs;
            mThreadRun = new Thread(fnThreadRunning);
            mThreadRun.IsBackground = true;
            mThreadRun.Start();
            return true;
        }
        public bool fnCallFunc(string sFunName, List<string> args)
        { 
            string strLua = fnGetContent();
            mExecute.fnExecuteFun(strLua, sFunName, args);
            return true;
        }
        public bool fnPause()
        {
            if (null != mThreadRun)
            {
                if (fnGetState() == ELuaTaskState.Run)
                {
                    // Only a thread in the Run state is suspended; any other state returns false.
                    mThreadRun.Suspend();
                    return true;
                }
            }
            return false;
        }

        public bool fnResume()
        {
            if (null != mThreadRun)
            {
                if (fnGetState() == ELuaTaskState.Pause)
                {
                    mThreadRun.Resume();
                    return true;
                }
            }
            return false;
        }
        public bool fnStop()
        {
            if (null != mThreadRun)
            {
                mThreadRun.Abort();
                mThreadRun = null;
            }
            return false;
        }
        public ELuaTaskState fnGetState()
        {
            // Suspension is tested before IsAlive because a suspended thread is still alive and
            // would otherwise read as Run. No thread, or a finished one, reads as Stop.
            if (null == mThreadRun)
            {
                return  ELuaTaskState.Stop;
            }
            else  if ((mThreadRun.ThreadState & ThreadState.Suspended) > 0)
            {
                return ELuaTaskState.Pause;
            }
            else  if (mThreadRun.IsAlive)
            {
               return ELuaTaskState.Run;
            }
            else
            {
                return ELuaTaskState.Stop;
            }
        }
        public void fnSetDebug(CLua.fnDebugCall debug,TextBox tbShow)
        {
            mpDebugCallBack = debug;
            mTbShow = tbShow;
            mExecute.fnSetDebug(debug);
            (mExecute.mLuaCalled as LC).mtbDebug = tbShow;
        }
        public string fnCompileScript(string sScript)
        {
            // Any running thread is aborted before the executor checks the new text.
            fnStop();
            return mExecute.fnCheckScript(sScript);
        }
        public List<string> fnGetScriptFunNames()
        {
            string strScript = fnGetContent();
            List<string> listFunNames = new List<string>();
            // Collects each "function name(...)" header, then pulls the name out of it, so
            // "function pick(a, b)" yields "pick"; a header whose name cannot be extracted is
            // skipped.
            List<string> listFunLine = CRegex.fnGrep(strScript, @"function.+?\((.*?)\)");
            foreach(string sLine in listFunLine)
            {
                var v = CRegex.fnSearch(sLine, @"function\s*([^\s]+?)\s*\(");
                if (v.Count==2)
                {
                    listFunNames.Add(v[1]);
                }
            }

            return listFunNames;
        }
        public List<string> fnGetFunArgs(string sFun)
        {
            string strScript = fnGetContent();
            List<string> listArgs = new List<string>();
            // The whole name is matched, so a function whose name merely ends with sFun is passed
            // over.
            var retInfo = CRegex.fnSearch(strScript, @"function\s+" + Regex.Escape(sFun) + @"\s*\((.*?)\)");
            if (retInfo.Count >= 2)
            {
                // Spaces are removed before splitting on commas, so "( a, b )" yields "a" and "b";
                // empty parentheses yield an empty list.
                var args = CRegex.fnGrep(retInfo[1].Replace(" ", ""), @"[^,\s]+");
                    listArgs.AddRange(args.ToArray());
            }

            return listArgs;
        }
    }
}
