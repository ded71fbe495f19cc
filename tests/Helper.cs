using ExtLua;
using PRISATRO.Common;
using PRISATROBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ExtLua.Tests
{
    /// <summary>
    /// Builds a project file and starts the host stand-in on it, as the README's start does.
    /// </summary>
    public static class Helper
    {
        public static string fnScript(string sCode)
        {
            return CConvent.fnToBase64(CConvent.fnCompress(sCode));
        }

        /// <summary>
        /// A project with the group G holding the script s (input "in", output "out") and the given
        /// tasks.
        /// </summary>
        public static string fnProject(string sCode, params CLuaTask[] tasks)
        {
            CCfgBase root = new CCfgBase("Project", "");
            CCfgBase lua = new CCfgBase(LuaDefine.Lua_Define, "");
            CCfgBase group = new CCfgBase(LuaDefine.Lua_Group, "G");
            CCfgBase script = new CCfgBase(LuaDefine.Lua_Srcrip, "s") { Descript = fnScript(sCode) };
            script.fnAddNode(new CCfgBase(LuaDefine.Lua_Input, "in"));
            script.fnAddNode(new CCfgBase(LuaDefine.Lua_Output, "out"));
            group.fnAddNode(script);
            lua.fnAddNode(group);
            lua.fnAddNode(new CCfgBase(LuaDefine.Lua_Task, CConvent.fnObjectToJson(new List<CLuaTask>(tasks))));
            root.fnAddNode(lua);
            root.fnSetValue(CHost.Var, "").fnSetValue("A", "").fnSetValue("B", "b0");
            string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".prisatro");
            File.WriteAllText(sFile, Newtonsoft.Json.JsonConvert.SerializeObject(root));
            return sFile;
        }

        public static CLuaTask fnTask(string sName, string sScript, string sCode)
        {
            CLuaTask task = new CLuaTask { Name = sName };
            task.ListScript.Add(new CLuaScript(sScript, sCode));
            return task;
        }

        public static string fnVar(CHost host, string sPath)
        {
            return host.fnGetNode(CHost.Var, sPath)?.Value;
        }

        /// <summary>
        /// Pumps the UI until the condition holds or the seconds pass.
        /// </summary>
        public static bool fnWait(Func<bool> cond, double dSeconds = 5)
        {
            DateTime end = DateTime.Now.AddSeconds(dSeconds);
            while (!cond())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
