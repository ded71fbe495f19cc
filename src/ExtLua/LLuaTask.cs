/*
 * Exposes Lua task control to Lua scripts as thin wrappers over the Lua task manager. Scripts can
 * run a task script by group and name, call one of its functions with string arguments, stop it,
 * or read its state.
 */
using PRISATROBase;
using LuaInterface;
using System.Collections.Generic;

namespace ExtLua
{
    public class LLuaTask : IScriptCall
    {
        public override IScriptCall fnCopy()
        {
            // Returns a fresh instance; the class holds no state to copy.
            return new LLuaTask();
        } 
        [Descript("根据名称路径运行相应的LUA脚本任务,例:LLuaTask.fnRunTask(\"机械手\",\"运行\")")]
        public bool fnRunTask(string sGroup, string sTaskName)
        {

            return CMgrLuaTask.Instance.fnRunByName(sGroup, sTaskName);
        }

        [Descript("调用脚本任务里的函数,例:LLuaTask.fnRunFunction(\"机械手\",\"动作\",\"取料\",参数列表<Table>)")]
        public bool fnRunFunction(string sGroup, string sTaskName, string sFunName, List<string> lArg)
        {
            return CMgrLuaTask.Instance.fnRunFunction(sGroup, sTaskName, sFunName, lArg);
        }
        [Descript("停止任务,例:LLuaTask.fnStopTask(\"机械手\",\"运行\")")]
        public bool fnStopTask(string sGroup, string sTaskName)
        {

            return CMgrLuaTask.Instance.fnStopByName(sGroup, sTaskName);
        }
        [Descript("获取任务状态,例:LLuaTask.fnStopTask(\"机械手\",\"运行\")")]
        public string fnGetTaskState(string sGroup, string sTaskName)
        {
            // The state comes back as its enum name, such as Run, Pause or Stop.
            return CMgrLuaTask.Instance.fnGetTaskState(sGroup, sTaskName).ToString();
        }
    }
}
