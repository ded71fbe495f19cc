/*
 * Groups the Lua scripts of one task and forwards run, pause, resume, stop, state, debug and
 * compile requests to them by script name. Names are compared exactly. Run, state, content and
 * compile act on the first match only. Debug, pause, resume and stop act on every match, and
 * pause, resume and stop act on every script when the name is empty.
 */
using PRISATROBase;
using LuaInterface;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ExtLua
{
    public class CLuaTask
    {
        public bool IsStartRun
        {
            get;
            set;
        }
        public string Name = "";
        public bool IsBackground = false;
        public List<CLuaScript> ListScript = new List<CLuaScript>();
       
        public CLuaTask()
        {
        }
        public void fnInitData()
        {
            // A new task gets the three standard scripts, each holding an empty main function.
            ListScript.Add(new CLuaScript(LuaDefine.Lua_TaskInit, "function main()\r\n\r\nend"));
            ListScript.Add(new CLuaScript(LuaDefine.Lua_TaskRun, "function main()\r\n\r\nend"));
            ListScript.Add(new CLuaScript(LuaDefine.Lua_TaskAfter, "function main()\r\n\r\nend"));
        }
  
        public List<string> fnGetNames()
        {
            List<string> ListNames = new List<string>();
            foreach(CLuaScript item in ListScript)
            {
                ListNames.Add(item.Name);
            }
            return ListNames;
        }
        public string fnGetContent(string sName)
        {
            foreach(CLuaScript item in ListScript)
            {
                if (item.Name==sName)
                {
                    return item.fnGetContent();
                }
            }
            // An unknown name yields empty text.
            return "";
        }
        public bool fnRun(string sName)
        {
            foreach (CLuaScript item in ListScript)
            {
                if (item.Name == sName)
                {
                    return item.fnRun();
                }
            }
            // An unknown name starts nothing yet still returns true.
            return true;
        }
        public bool fnPause(string sName)
        {
            foreach (CLuaScript item in ListScript)
            {
                if (sName == "" || item.Name == sName)
                {
                    item.fnPause();
                }
            }
            // Returns true whatever each script reports.
            return true;
        }
        public bool fnResume(string sName)
        {
            foreach (CLuaScript item in ListScript)
            {
                if (sName == "" || item.Name == sName)
                {
                    item.fnResume();
                }
            }
            return true;
        }
        public bool fnStop(string sName)
        {
            foreach (CLuaScript item in ListScript)
            {
                if (sName == "" || item.Name == sName)
                {
                    item.fnStop();
                }
            }
            return true;
        }
        public ELuaTaskState fnGetState(string sName)
        {
            foreach (CLuaScript item in ListScript)
            {
                if (item.Name == sName)
                {
                    return item.fnGetState();
                }
            }
            // An unknown name reads as Stop, the same as a script whose thread has ended.
            return ELuaTaskState.Stop;
        }
        public void fnSetDebug(string sName, CLua.fnDebugCall debug, TextBox tbShow)
        {
            foreach (CLuaScript item in ListScript)
            {
                if (item.Name == sName)
                {
                    // Every script with this name gets the callback and text box, which each later
                    // run attaches to its fresh executor.
                    item.fnSetDebug(debug, tbShow);
                }
            }
        }
        public string fnCompileScript(string sName, string sScript)
        {
            foreach (CLuaScript item in ListScript)
            {
                if (item.Name == sName)
                {
                    return item.fnCompileScript(sScript);
                }
            }
            // An unknown script name gives an empty string.
            return "";
        }
    }

}
