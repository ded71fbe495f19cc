/*
 * Exposes a platform function that starts a Lua task script named as "Task.Script" through the Lua
 * task manager; any other number of dot-separated parts makes execution return false.
 */
using PRISATROBase;
using System.Collections.Generic;

namespace ExtLua
{
    public class CFunRunTask : IFun
    {
        public CFunRunTask()
        {
            m_default.Name = "RunTask";
            m_default.Descript = "调用Lua任务脚本";
           var cfgItem= m_default.fnSetValue("任务名称", "");
            cfgItem.fnSetValueEditor(ELEditType.ENOTEMPTYCOMBO,LuaDefine.LuaScriptName ).Descript = "任务名.脚本名";
        }
        public override bool fnExecute(List<CCfgBase> listParam)
        {
            List<string> taskInfo = CRegex.fnGrep(listParam[0].Value, @"[^\.]+");
            if (taskInfo.Count != 2)
            {
                return false;
            }

            return CMgrLuaTask.Instance.fnRunByName(taskInfo[0], taskInfo[1]);
        }

        /// <summary>
        /// Returns a fresh instance carrying the constructor's defaults, not this instance's
        /// settings.
        /// </summary>
        public override IFun fnCopy()
        {
            return new CFunRunTask();
        }
    }
}
