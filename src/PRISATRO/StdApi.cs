/*
 * Plugin entry point that describes this assembly to the host and answers the host's messages for
 * the Lua script features. The constructor fills Name, Path and Version from the executing
 * assembly and attaches the two Lua manager singletons as children. fnSendMessage checks the
 * message text. It adds the Lua function group or new Lua forms to lists the host passes in, or
 * clears the Lua function settings in a config when editing of a Lua event begins. In every case
 * it forwards the message to the base class and returns that result.
 */
using System;
using System.Collections.Generic;
using PRISATROBase;
using System.IO;



namespace PRISATRO
{
    public class StdApi : IExtern
    {

        public StdApi()
        {
            System.Reflection.Assembly apiAss = System.Reflection.Assembly.GetExecutingAssembly();
            Name = apiAss.GetName().Name;
            Description = "LUA脚本编辑";
            // Keeps only the part of the assembly's location after the application's startup
            // folder.
            Path = apiAss.Location.Substring(System.Windows.Forms.Application.StartupPath.Length);
            Version = apiAss.GetName().Version.ToString();

            fnAddChild(ExtLua.CMgrLua.Instance);
            fnAddChild(ExtLua.CMgrLuaTask.Instance);
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <param name="ob3"></param>
        /// <returns></returns>
        public override object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            if (strMsg == "UI_GetControlType")
            {
                List<CBaseUI> lType = (List<CBaseUI>)obj1;
                if (lType != null)
                {
                }

            }
            else if (strMsg == "Fun_GetTypes")
            {
                List<CFunGroup> lFunc = (List<CFunGroup>)obj1;

                if (lFunc != null)
                {
                    // The same singleton group is added on every request.
                    lFunc.Add(ExtLua.CFunGroupLua.Instance);
                }
            }
            else if (strMsg == "Dev_GetForms")
            {
                List<CBaseForm> lForms = (List<CBaseForm>)obj1;
                if (lForms != null)
                {
                    // Fresh form instances are created for each request.
                    lForms.Add(new ExtLua.CFormLua());
                    lForms.Add(new ExtLua.CFormLuaTask());
                }

            }
            else if (strMsg == "Msg_TL_EventEditBegin")
            {
                string sEventType = obj1.ToString();
                if (sEventType == ExtLua.LuaDefine.Lua_Name)
                {
                    CCfgBase cfg = (CCfgBase)obj2;
                    if (null != cfg)
                    {
                        //清空扩展配置

                        for (int i = 0; i < ExtLua.CFunGroupLua.Instance.mListFun.Count; i++)
                        {
                            // Writes an empty string under each Lua function's default name, so
                            // the config starts without Lua extension values.
                            cfg.fnSetValue(ExtLua.CFunGroupLua.Instance.mListFun[i].m_default.Name, "");
                        }


                    }
                }
            }
            // Handled messages are passed on too, so the base class sees every message.
            return base.fnSendMessage(strMsg, obj1, obj2, ob3);
        }


    }
}
