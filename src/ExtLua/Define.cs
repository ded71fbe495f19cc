/*
 * Loads Lua scripts from a configuration tree into a shared function group, runs them as
 * functions, and stops them by name. Reloading stores each script's text under its name, qualified
 * by its group, and builds one CFunLuaRun per script, plus the stop, task-run and task-call
 * functions. When a CFunLuaRun executes, it looks up its script, sorts the caller's parameters
 * into inputs and outputs, and keeps a CExcuteLUA in the group's running list while the script
 * runs. Stopping by name sets the stop flag on every running entry with that name.
 */
using System;
using System.Collections.Generic;
using PRISATROBase;

namespace ExtLua
{
    public class CFunGroupLua:CFunGroup
    {
        /// <summary>
        /// 存储某一个LUA的数据
        /// </summary>
        CCfgBase mcfgLua = null;
        /// <summary>
        /// 存储所有的脚本
        /// </summary>
        public Dictionary<string, string> mdScript = new Dictionary<string, string>();
        /// <summary>
        /// 存储运行列表
        /// </summary>
        public List<CExcuteLUA> mdExecuteLua = new List<CExcuteLUA>();
        /// <summary>
        /// CFunLuaRun and CFunLuaStop reach scripts and the running list only through this
        /// instance, so scripts loaded into any other instance are invisible to them.
        /// </summary>
        public static CFunGroupLua Instance = new CFunGroupLua();

        public CFunGroupLua()
        {
            Name = "Lua";
        }

        /// <summary>
        /// 重新加载所有的脚本
        /// </summary>
        public void fnReloadInterface(CCfgBase cfgLua)
        {
            // Only the scripts and the function list are cleared, so scripts that are running at
            // the time stay in mdExecuteLua.
            mcfgLua = cfgLua;
            mdScript.Clear();
            mListFun.Clear();
            // Script nodes get no group prefix, group nodes contribute their children under the
            // group's Value, and nodes with any other name are ignored.
            foreach (CCfgBase lua in cfgLua.SubNodes)
            {
                if (lua.Name == LuaDefine.Lua_Srcrip)
                    mListFun.Add(fnCreateLuaInterface("", lua));
                else if (lua.Name == LuaDefine.Lua_Group)
                {
                    //查找子节点
                    foreach (CCfgBase luaSub in lua.SubNodes)
                        mListFun.Add(fnCreateLuaInterface(lua.Value, luaSub));    
                }
            }
            // These built-in functions are appended after the scripts on every reload.
            mListFun.Add(new CFunLuaStop());
            mListFun.Add(new CFunRunTask());
            mListFun.Add(new CFunCallTaskFun());
        }

        /// <summary>
        /// 创建LUA脚本
        /// </summary>
        protected CFunLuaRun fnCreateLuaInterface(string sGroupName, CCfgBase cfg)
        {
            string sName = sGroupName + "." + cfg.Value;
            // Example: group "" with script "Init" gives ".Init", trimmed to "Init"; group "Ui"
            // gives "Ui.Init".
            sName = sName.Trim(new char[] { '.' });

            CFunLuaRun fun = new CFunLuaRun();
            fun.m_default.Name = sName;

            // Dictionary.Add throws on a repeated name, so two scripts with the same qualified
            // name make the reload fail partway through.
            mdScript.Add(sName, CConvent.fnDecompress(CConvent.fnFromBase64(cfg.Descript)));
            // Each sub-node becomes a parameter named by its Value, and its Name is stored in
            // Descript, which fnExecute later compares with Lua_Input and Lua_Output.
            for (int i = 0; i < cfg.SubNodes.Count; i++)
            {
                fun.m_default.fnSetValue(cfg.SubNodes[i].Value, "").
                                          fnSetValueEditor(ELEditType.HandMenu, "Var_MenuTypeVar").Descript=cfg.SubNodes[i].Name;
            }

            return fun;
        }

        /// <summary>
        /// 获得某个运行对象
        /// </summary>
        /// <param name="sName"></param>
        public CExcuteLUA fnGetExecute(string sName)
        {
            // All three methods lock the same object, so adding, removing and stopping entries
            // never overlap.
            lock (this)
            {
                // A new entry is made on every call, so several runs of the same script can be
                // listed at once.
                CExcuteLUA called = new CExcuteLUA();
                called.msName = sName;
                mdExecuteLua.Add(called);
                return called;
            }
        }

        /// <summary>
        /// 释放某个
        /// </summary>
        public void fnRemoveExecute(CExcuteLUA execute)
        {
            lock (this)
            {
                mdExecuteLua.Remove(execute);
            }
        }

        /// <summary>
        /// 某个脚本运行停止
        /// </summary>
        public void fnSetExecuteStop(string sName)
        {
            lock (this)
            {
                // Every entry with this name is flagged, not just one, and the method does not
                // wait for the scripts to stop.
                foreach (CExcuteLUA k in mdExecuteLua)
                {
                    if (k.msName == sName)
                    {
                        k.mLuaCalled.mbStop = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 脚本运行
    /// </summary>
    public class CFunLuaRun : IFun
    {
        public CFunLuaRun()
        {
            
        }

        public override bool fnExecute(List<CCfgBase> listParam)
        {
            // Returns false when no loaded script has this function's name.
            if (!CFunGroupLua.Instance.mdScript.ContainsKey(m_default.Name))
                return false;

            string sScript = CFunGroupLua.Instance.mdScript[m_default.Name];
            List<CCfgBase> listInput = new List<CCfgBase>();
            List<CCfgBase> listOut = new List<CCfgBase>();
         
            // listParam is indexed in step with the sub-nodes. Example: descriptors Input, Output,
            // Input put parameters 0 and 2 in listInput and parameter 1 in listOut.
            for (int i = 0; i < m_default.SubNodes.Count; i++)
            {
                if (m_default.SubNodes[i].Descript == LuaDefine.Lua_Input)//输入变量
                    listInput.Add(listParam[i]);
                else if (m_default.SubNodes[i].Descript == LuaDefine.Lua_Output)//输出变量
                    listOut.Add(listParam[i]);
            }
  

            // The entry is registered before the script runs so that fnStop and LuaStop can find
            // it while it is running.
            CExcuteLUA run = CFunGroupLua.Instance.fnGetExecute(m_default.Name);
            this.fnAddChild(run);
            bool bRet = run.fnExecuteScript(m_default.Name, sScript, listInput, listOut);
            run.fnRelease();
            CFunGroupLua.Instance.fnRemoveExecute(run);
            return bRet;
        }

        public override IFun fnCopy()
        {
            CFunLuaRun fun = new CFunLuaRun();
            fun.m_default.fnCopy(m_default);
            return fun;
        }

        public override void fnStop()
        {
            base.fnStop();
            // This also flags runs of the same script that were started by other copies of this
            // function.
            CFunGroupLua.Instance.fnSetExecuteStop(m_default.Name);
        }

        public override object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            return null;
        }
    }

    /// <summary>
    /// 停止某个Lua的执行
    /// </summary>
    public class CFunLuaStop : IFun
    {
        public CFunLuaStop()
        {
            m_default.Name = "LuaStop";
            m_default.Descript = "停止某个LUA脚本";
            m_default.fnSetValue("LuaName", "").fnSetValueEditor(ELEditType.HandMenu, LuaDefine.Lua_Name).Descript="Lua名称";
        }

        public override bool fnExecute(List<CCfgBase> listParam)
        {
            // The first parameter's Value is taken as the script name, and nothing happens if no
            // script with that name is running.
            CFunGroupLua.Instance.fnSetExecuteStop(listParam[0].Value);
            return true;
        }

        public override IFun fnCopy()
        {
            return new CFunLuaStop();
        }
    }
}
