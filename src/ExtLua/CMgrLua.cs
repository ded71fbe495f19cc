/*
 * Manages Lua scripts stored in a project configuration tree and runs them on demand through text
 * messages. On Msg_LoadProject it finds or creates the Lua root node, reloads function
 * definitions, announces the call list and hands the task node to CMgrLuaTask.Instance. The
 * template nodes built in the constructor are returned by the right-click messages, so the editor
 * can create groups, scripts, inputs and outputs from them. Task_RunLua and CallLuaFun resolve a
 * dotted name against CFunGroupLua.Instance.mdScript. Each run uses a short-lived CExcuteLUA child
 * that is removed and released afterwards.
 */
using PRISATROBase;
using LuaInterface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace ExtLua
{
    // LUA解释器
    public class CMgrLua : PRISATROBase.CBase
    {
        // LUA调用列表
        public static List<IScriptCall> ListLuaCall = new List<IScriptCall>();

        /// <summary>
        /// Template nodes returned by the right-click messages. The root template is the base for a
        /// project that has no Lua node. The group template is offered under the root, and the
        /// script template under a group. The input and output templates are chosen by menu flag.
        /// </summary>
        private CCfgBase m_cfgDefault = new CCfgBase();
        private CCfgBase m_cfgGroup = new CCfgBase();
        private CCfgBase m_cfgScript = new CCfgBase();
        private CCfgBase m_cfgInput = new CCfgBase();
        private CCfgBase m_cfgOutput = new CCfgBase();

        public CMgrLua()
        {
            this.m_cfgDefault.Name = LuaDefine.Lua_Define;
            this.m_cfgDefault.fnSetRClickMenu(new string[] { "新建(&N)", "展开(&X)", "收缩(&O)" });

            this.m_cfgGroup.Name = LuaDefine.Lua_Group;
            this.m_cfgGroup.Value = "Group";
            this.m_cfgGroup.fnSetValueEditor(ELEditType.Editor_Name);
            this.m_cfgGroup.fnSetRClickMenu(new string[] { "新建(&N)", "展开(&X)", "收缩(&O)", "删除(&D)" });

            this.m_cfgScript.fnSetRClickMenu(new string[] { LuaDefine.Lua_Input, LuaDefine.Lua_Output, "拷贝(&C)", "插入(&I)", "删除(&D)" });
            this.m_cfgScript.Name = LuaDefine.Lua_Srcrip;
            this.m_cfgScript.Value = LuaDefine.Lua_Srcrip;
            this.m_cfgScript.fnSetValueEditor(ELEditType.Editor_Name);
            // The default script body is stored compressed and Base64-encoded in Descript, and
            // holds a main function that returns true.
            this.m_cfgScript.Descript = CConvent.fnToBase64(CConvent.fnCompress("--脚本注释\r\n" +
                                                                               "function main()\r\n" +
                                                                               "\treturn true;\r\n" +
                                                                               "end"));

            this.m_cfgInput.fnSetRClickMenu(new string[] { "拷贝(&C)", "插入(&I)", "删除(&D)" });
            this.m_cfgInput.Name = LuaDefine.Lua_Input;
            this.m_cfgInput.fnSetValueEditor(ELEditType.Editor_Name);

            this.m_cfgOutput.fnSetRClickMenu(new string[] { "拷贝(&C)", "插入(&I)", "删除(&D)" });
            this.m_cfgOutput.Name = LuaDefine.Lua_Output;
            this.m_cfgOutput.fnSetValueEditor(ELEditType.Editor_Name);
        }

        public static CMgrLua Instance = new CMgrLua();
        /// <summary>
        /// Root Lua node of the loaded project; it stays null until Msg_LoadProject receives a
        /// non-null configuration.
        /// </summary>
        public CCfgBase m_cfgRun = null;

        #region 处理消息
        /// <summary>
        /// Recursively gives a node and all its descendants the name editor, so nodes loaded from a
        /// saved project are edited the same way as nodes made from the templates.
        /// </summary>
        protected void fnSetValueEditor(CCfgBase cfg)
        {
            cfg.fnSetValueEditor(ELEditType.Editor_Name);
            foreach(CCfgBase cfgSub in cfg.SubNodes)
            {
                fnSetValueEditor(cfgSub);
            }
        }
        /// <summary>
        /// Dispatches on strMsg; only the right-click branches can return a template node, and
        /// every other path returns null.
        /// </summary>
        public override object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            if (strMsg == "Msg_LoadProject")
            {
                var cfg = (CCfgBase)obj1;
                if (null != cfg)
                {
                    // 获取保存数据
                    m_cfgRun = cfg.fnGetNodeByName(LuaDefine.Lua_Define);
                    if (null == m_cfgRun)
                    {
                        // A project without a Lua node gets one built from the default template
                        // and added to it, so the steps below can rely on m_cfgRun.
                        m_cfgRun = new CCfgBase(m_cfgDefault);
                        cfg.fnAddNode(m_cfgRun);
                    }

                    foreach (CCfgBase cfgNode in m_cfgRun.SubNodes)
                    {
                        fnSetValueEditor(cfgNode);
                    }

                    // 刷新函数定义
                    CFunGroupLua.Instance.fnReloadInterface(m_cfgRun);

                    // 调用代理事件实现
                    ListLuaCall.Clear();
                    // The list is cleared first so that reloading a project does not pile up
                    // LLuaTask entries before listeners receive the list.
                    ListLuaCall.Add(new LLuaTask());
                    this.fnUploadMessage("LUA_InitCalled", ListLuaCall);

                    // 任务数据设置
                    CCfgBase sub = m_cfgRun.fnGetNodeByName(LuaDefine.Lua_Task);
                    if (null == sub)
                    {
                        // The task node keeps the task list as JSON in its Value; when the node is
                        // missing, it is created with an empty value.
                        sub = new CCfgBase(LuaDefine.Lua_Task, "");
                        m_cfgRun.fnAddNode(sub);
                    }
                    CMgrLuaTask.Instance.fnSetConfig(sub);
                }
            }
            else if (strMsg == "RClickNew")
            {
                var cfg = (CCfgBase)obj1;
                // A new child under the root is a group, and a new child under a group is a
                // script; any other parent falls through and gets null.
                if ((null != cfg) && (cfg.Name == LuaDefine.Lua_Define))
                {
                    return m_cfgGroup;
                }
                if ((null != cfg) && (cfg.Name == LuaDefine.Lua_Group))
                {
                    return m_cfgScript;
                }
            }
            else if (strMsg == "RClickNewItems")
            {
                // obj2 carries the menu flag and must be non-null; only the input and output flags
                // yield a template.
                string sFlag = obj2.ToString();
                if (sFlag == LuaDefine.Lua_Input)
                {
                    return this.m_cfgInput;
                }
                else if (sFlag == LuaDefine.Lua_Output)
                {
                    return this.m_cfgOutput;
                }
            }
            else if (strMsg == "Task_RunLua")
            {
                fnRunLua(obj1.ToString(), obj2.ToString());
            }
            else if (strMsg == "CallLuaFun")
            {
                fnCallLuaFun(obj1.ToString(), obj2.ToString(), (List<string>)ob3);
            }

            return null;
        }
        #endregion

        #region 函数
        /// <summary>
        /// 功能函数：LUA函数调用
        /// </summary>
        /// <param name="sFun"></param>
        private void fnCallLuaFun(string sLuaName, string sFun, List<string> lParam)
        {
            // The regex collects the dot-separated segments, and the first segment is dropped. For
            // example, "Lua.Tools.Send" gives the segments Lua, Tools and Send and the key
            // "Tools.Send". A name with fewer than two segments does nothing.
            List<string> lsName = CRegex.fnGrep(sLuaName, @"[^\.]+");
            if (lsName.Count < 2) return;
            string name = "";
            for (int i = 1; i < lsName.Count; i++)
            {
                name += lsName[i] + ".";
            }
            // Trimming removes the trailing dot that the loop adds after the last segment.
            name = name.Trim(new char[] { '.' });
            if (CFunGroupLua.Instance.mdScript.ContainsKey(name))
            {
                // Each call gets its own interpreter, registered as a child under the lock while
                // it runs.
                var lua = new CExcuteLUA();
                try
                {
                    lock (this)
                    {
                        this.fnAddChild(lua);
                    }

                    lua.fnExecuteFun(CFunGroupLua.Instance.mdScript[name], sFun, lParam);
                }
                catch (Exception ex)
                {
                    CLog.fnException(ex);
                }
                // Because exceptions are caught and logged above, the interpreter is still
                // detached and released after a failed call.
                lock (this)
                {
                    fnRemoveChild(lua);
                    lua.fnRelease();
                }
            }
        }
        /// <summary>
        /// 功能函数：LUA执行
        /// </summary>
        /// <param name="strLuaName"></param>
        private void fnRunLua(string strLuaName, string strParam)
        {
            List<string> lsName = CRegex.fnGrep(strLuaName, @"[^\.]+");
            if (lsName.Count < 2) return;
            string name = "";
            for(int i = 1; i < lsName.Count; i++)
            {
                name += lsName[i] + ".";
            }
            name = name.Trim(new char[] { '.' });
            if (CFunGroupLua.Instance.mdScript.ContainsKey(name))
            {
                var lua = new CExcuteLUA();
                try
                {
                    lock (this)
                    {
                        this.fnAddChild(lua);
                    }
                    // 添加脚本参数传递
                    var svar = new List<CCfgBase>();
                    var sres = new List<CCfgBase>();
                    CCfgBase sparm = new CCfgBase("vname", strParam);
                    svar.Add(sparm);

                    lua.fnExecuteScript(name, CFunGroupLua.Instance.mdScript[name], svar, sres);
                }
                catch (Exception ex)
                {
                    CLog.fnException(ex);
                }
                lock (this)
                {
                    fnRemoveChild(lua);
                    lua.fnRelease();
                }
            }
        }
        #endregion
    }
}
