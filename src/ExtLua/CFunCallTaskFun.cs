/*
 * Exposes a platform function that calls one named function inside a Lua task script. Its single
 * setting names the target as three dot-separated parts, its sub-nodes supply the arguments, and
 * the call is handed to the Lua task manager.
 */
using PRISATROBase;
using System.Collections.Generic;

namespace ExtLua
{
    public class CFunCallTaskFun : IFun
    {
        public CFunCallTaskFun()
        {
            m_default.Name = "CallTaskFun";
            m_default.Descript = "调用Lua任务脚本里的函数";
            var cfgItem = m_default.fnSetValue("任务函数", "");
            cfgItem.fnSetValueEditor(ELEditType.ENOTEMPTYCOMBO, LuaDefine.LuaTaskFun).Descript = "任务名.脚本名.函数名";
            cfgItem.fnSetAttribute("Msg_TL_NewArgs", "True");
        }
        public override bool fnExecute(List<CCfgBase> listParam)
        {
            List<string> args = new List<string>();
            // Splits on dots, so "Task.Script.Fun" gives three parts; "Task.Script" gives two and
            // execution returns false.
            List<string> taskInfo = CRegex.fnGrep(listParam[0].Value, @"[^\.]+");
             if (taskInfo.Count != 3)
             {
                return false;
            }

            foreach (CCfgBase child in listParam[0].SubNodes)
            {
                // An argument that names a known variable passes that variable's value; anything
                // else passes the text itself.
                var cfgArg = this.fnUploadMessage("Var_GetVarByName", child.Value) as CCfgBase;
                if (cfgArg != null)
                {
                    args.Add(cfgArg.Value);
                }
                else
                {
                    args.Add(child.Value);
                }
            }

            return CMgrLuaTask.Instance.fnRunFunction(taskInfo[0], taskInfo[1], taskInfo[2], args);
        }
        public override IFun fnCopy()
        {
            return new CFunCallTaskFun();
        }
    }
}
