/*
 * Keeps the list of Lua task groups loaded from JSON in a configuration node, and routes run,
 * pause, resume, stop, debug and lookup requests to them by group and script name. CMgrLua calls
 * fnSetConfig on project load, which parses the node's Value. fnToJson writes the list back to
 * that same node, so it needs fnSetConfig to have run first. Messages start tasks at init, run
 * exit scripts at exit, and fill editor selection trees with group, script and function names.
 * Lookups pick a group by its Name and then a script inside its ListScript.
 */
using PRISATROBase;
using LuaInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExtLua
{
    public class CMgrLuaTask : CBase
    {
        /// <summary>
        /// Set by fnFromJson, which never leaves it null; each entry is a group holding its scripts
        /// in ListScript.
        /// </summary>
        public List<CLuaTask> mlLuaTask = new List<CLuaTask>();
        private CCfgBase mcfgTask = null;
        public static CMgrLuaTask Instance = new CMgrLuaTask();

        public CMgrLuaTask()
        {
        }

        #region  消息处理
        /// <summary>
        /// Handled messages still fall through to the base class, except a matched Msg_TL_NewArgs,
        /// which returns its own argument node.
        /// </summary>
        public override object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            if (strMsg == "Task_RunInit")
            {
                fnStartRun();
            }
            else if (strMsg == "Msg_TL_EventEditBegin")
            {
                string strFlag = obj1.ToString();
                if (strFlag == LuaDefine.LuaTaskFun)
                {
                    var args = (CCfgBase)obj2;
                    fnGetFunSelection(ref args);
                }
                else if (strFlag == LuaDefine.LuaScriptName)
                {
                    var args = (CCfgBase)obj2;
                    fnGetScriptSelection(ref args);
                }
            }
            else if (strMsg == "Msg_TL_NewArgs")
            {
                var cfg = (CCfgBase)obj1;
                if (cfg.fnGetAttribute("ValueContentType") == LuaDefine.LuaTaskFun)
                {
                    List<string> argsNames = fnGetFunArgs(cfg.Value);
                    var cfgArg = new CCfgBase();
                    foreach (var item in argsNames)
                    {
                        // One child per argument name, each with an empty value; for example, a
                        // function with arguments a and b gives children a and b.
                        cfgArg.fnSetValue(item, "").fnSetValueEditor(ELEditType.Editor_KeyPath, "Var_MenuTypeVar");
                    }
                    return cfgArg;
                }
            }
            else if (strMsg == "Task_RunExit")
            {
                fnRunExit();
            }

            return base.fnSendMessage(strMsg, obj1, obj2, ob3);
        }
        /// <summary>
        /// 功能函数:任务配置
        /// </summary>
        /// <param name="cfg"></param>
        public void fnSetConfig(CCfgBase cfg)
        {
            // A null node leaves the current list unchanged.
            mcfgTask = cfg;
            if (null != mcfgTask)
            {
                fnFromJson(mcfgTask.Value);
            }
        }
        #endregion

        #region  操作
        public void fnFromJson(string sJson)
        {
            // If the conversion returns null, an empty list is used instead, so the loops in the
            // other methods need no null checks.
            mlLuaTask = CConvent.fnJsonToObject<List<CLuaTask>>(sJson);
            if (mlLuaTask == null)
            {
                mlLuaTask = new List<CLuaTask>();
            }
        }
        public string fnToJson()
        {
            string str = CConvent.fnObjectToJson(mlLuaTask);
            mcfgTask.Value = str;
            return str;
        }
        /// <summary>
        /// Names come back in list order, with duplicates included.
        /// </summary>
        public List<string> fnGetNames()
        {
            List<string> lRes = new List<string>();
            foreach (var item in mlLuaTask)
            {
                lRes.Add(item.Name);
            }
            return lRes;
        }
        /// <summary>
        /// Returns an empty string when no group and script pair matches; later groups with the
        /// same name are searched too.
        /// </summary>
        public string fnGetScriptContent(string sGroup, string sName)
        {
            foreach (var item in mlLuaTask)
            {
                if (item.Name == sGroup)
                {
                    foreach (var sub in item.ListScript)
                    {
                        if (sub.Name == sName) return sub.fnGetContent();
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Only groups flagged IsStartRun are run, with the Lua_TaskInit name; the result is true
        /// regardless.
        /// </summary>
        public bool fnStartRun()
        {
            foreach (var item in mlLuaTask)
            {
                if (item.IsStartRun)
                {
                    item.fnRun(LuaDefine.Lua_TaskInit);
                }
            }
            return true;
        }
        /// <summary>
        /// Only the first group with a matching name is used. True means that group was found, not
        /// that the named script ran.
        /// </summary>
        public bool fnRunByName(string sGroup, string sName)
        {
            foreach (var item in mlLuaTask)
            {
                if (item.Name == sGroup)
                {
                    item.fnRun(sName);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the script's own call result, or false when the group or script is missing.
        /// </summary>
        public bool fnRunFunction(string sGroup, string sName, string sFunName, List<string> args)
        {
            foreach (var item in mlLuaTask)
            {
                if (item.Name == sGroup)
                {
                    foreach (var sub in item.ListScript)
                    {
                        if (sub.Name == sName)
                        {
                            return sub.fnCallFunc(sFunName, args);
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Follows the same first-match rule and return meaning as fnRunByName, as do resume and
        /// stop below.
        /// </summary>
        public bool fnPauseByName(string sGroup, string sName)
        {
            foreach (var item in mlLuaTask)
            {
                if (item.Name == sGroup)
                {
                    item.fnPause(sName);
                    return true;
                }
            }
            return false;
        }
        public bool fnResumeByName(string sGroup, string sName)
        {
            foreach (var item in mlLuaTask)
            {
                if (item.Name == sGroup)
                {
                    item.fnResume(sName);
                    return true;
                }
            }
            return false;
        }
        public bool fnStopByName(string sGroup, string sName)
        {
            foreach (var item in mlLuaTask)
            {
                if (item.Name == sGroup)
                {
                    item.fnStop(sName);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Unlike the run methods, this applies to every group with a matching name.
        /// </summary>
        public void fnSetDebug(string sGroup, string sName, CLua.fnDebugCall debug, TextBox tbShow)
        {
            foreach (var item in mlLuaTask)
            {
                if (item.Name == sGroup)
                {
                    item.fnSetDebug(sName, debug, tbShow);
                }
            }
        }
        /// <summary>
        /// Clears the debug hooks on every script of every group.
        /// </summary>
        public void fnResetDebug()
        {
            foreach (var item in mlLuaTask)
            {
                foreach (var sub in item.ListScript)
                {
                    sub.fnSetDebug(null, null);
                }
            }
        }
        /// <summary>
        /// 功能函数:获取脚本选择路径
        /// </summary>
        public void fnGetScriptSelection(ref CCfgBase cfgSel)
        {
            // The old children are cleared first so repeated edits do not duplicate entries; the
            // node returned for a group becomes the parent of its scripts.
            cfgSel.SubNodes.Clear();
            foreach (var item in mlLuaTask)
            {
                var cfgTask = cfgSel.fnSetValue(item.Name, item.Name);
                foreach (var sub in item.ListScript)
                {
                    cfgTask.fnSetValue(sub.Name, sub.Name);
                }
            }
        }
        /// <summary>
        /// 功能函数:获取脚本函数路径
        /// </summary>
        public void fnGetFunSelection(ref CCfgBase cfgSel)
        {
            // Builds a three-level tree of group, script and function, which matches the path form
            // read by fnGetFunArgs.
            cfgSel.SubNodes.Clear();
            foreach (var item in mlLuaTask)
            {
                var cfgTask = cfgSel.fnSetValue(item.Name, item.Name);
                foreach (var sub in item.ListScript)
                {
                    var cfgScript = cfgTask.fnSetValue(sub.Name, sub.Name);
                    List<string> lFun = sub.fnGetScriptFunNames();
                    foreach (var fun in lFun)
                    {
                        cfgScript.fnSetValue(fun, fun);
                    }
                }
            }
        }
        /// <summary>
        /// 功能函数:获取脚本函数参数
        /// </summary>
        /// <returns></returns>
        public List<string> fnGetFunArgs(string sPath)
        {
            // The path must have exactly three segments. For example, "Net.Client.connect" looks
            // up group Net, script Client and function connect, while "Net.Client" yields an empty
            // list.
            List<string> lsName = CRegex.fnGrep(sPath, @"[^\.]+");
            if (lsName.Count != 3)
            {
                return new List<string>();
            }
            foreach (var item in mlLuaTask)
            {
                if (item.Name == lsName[0])
                {
                    foreach (var sub in item.ListScript)
                    {
                        if (sub.Name == lsName[1])
                        {
                            return sub.fnGetFunArgs(lsName[2]);
                        }
                    }
                }
            }
            return new List<string>();
        }

        public void fnRunExit()
        {
            foreach (var item in mlLuaTask)
            {
                foreach (var script in item.ListScript)
                {
                    if (script.IsExitRun)
                    {
                        // Exit scripts have main called with no arguments.
                        script.fnCallFunc("main", new List<string>());
                    }
                }
            }
        }

        /// <summary>
        /// 功能函数:获取任务状态
        /// </summary>
        /// <param name="sGroup"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public ELuaTaskState fnGetTaskState(string sGroup, string sName)
        {
            foreach (var item in mlLuaTask)
            {
                if (item.Name == sGroup)
                {
                    return item.fnGetState(sName);
                }
            }
            // Unknow is returned only when no group matches; a missing script is left to the
            // group's fnGetState.
            return ELuaTaskState.Unknow;
        }

        #endregion
    }
}
