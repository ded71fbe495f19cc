/*
 * Provides the functions that Lua scripts call into the host. These cover debug output to a text
 * box, variable access through upload messages, INI-backed values, a process-wide temporary store,
 * regular expressions, JSON, file listings, dialogs, CRC-16 and calls into other platform
 * functions. fnSetParam must supply the Lua engine before fnLoadLua runs code, and the owning
 * script's fnSetDebug supplies mtbDebug. Variables are reached by sending messages such as
 * Var_GetVarByName upward, so every variable method depends on the owner answering them. A
 * Msg_Stop message sets the flag that scripts poll through fnIsStop.
 */
using PRISATROBase;
using LuaInterface;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
namespace ExtLua
{
    public class LC : IScriptCall
    {
        public TextBox mtbDebug { get; set; }
        /// <summary>
        /// Serializes attaching and detaching child functions in fnExecute across script threads.
        /// </summary>
        private static object mLockAddChild = new object();
        /// <summary>
        /// Static, so temporary values are shared by every script and task in the process; each
        /// use locks it.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> mdMemery = new Dictionary<string, Dictionary<string, string>>();

        private CLua mLua = null;

        public LC()
        { }
        public override void fnSetParam(object lua)
        {
            // Must be called before fnLoadLua, which runs text on this engine.
            mLua = (CLua)lua;
        }
        public override IScriptCall fnCopy()
        {
            return new LC();
        }

        public override object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            switch (strMsg)
            {
                case "Msg_Stop":
                    mbStop = true;
                    break;
            }
            return null;
        }
        [Descript("加载一个全局函数的LUA脚本,不能有main函数")]
        public void fnLoadLua(string strLua)
        {
            // A key already held by the Lua function group runs that stored text. Otherwise the
            // key is read as "Task.Script" and that script's text is run; any other form does
            // nothing.
            if(CFunGroupLua.Instance.mdScript.ContainsKey(strLua))
            {
                var script = CFunGroupLua.Instance.mdScript[strLua];
                mLua.fnDoString(script);
            }
            else
            {
                List<string> lsName = CRegex.fnGrep(strLua, @"[^\.]+");
                if (lsName.Count == 2)
                {
                    string LuaContent = CMgrLuaTask.Instance.fnGetScriptContent(lsName[0], lsName[1]);
                    mLua.fnDoString(LuaContent);
                }
            }
        }
        [Descript("判断脚本是否已经被停止")]
        public bool fnIsStop()
        {
            return mbStop;
        }

        [Descript("在调试窗口输出信息")]
        public void fnDebug(string strDebug)
        {
            if (mtbDebug != null)
            {
                // The lock serializes output from several script threads, and Invoke runs the
                // append on the text box's UI thread. A failure there is logged rather than passed
                // back to the script.
                lock (mtbDebug)
                {
                    try
                    {
                        mtbDebug.Invoke(new EventHandler((o, e) => {

                            // Lines after the first are preceded by a line break, and each line
                            // carries a bracketed timestamp down to milliseconds.
                            if (mtbDebug.Text.Length != 0)
                            {
                                mtbDebug.Text += "\r\n";
                            }
                            mtbDebug.Text += DateTime.Now.ToString("[yyyyMMdd HH:mm:ss.fff]")+strDebug;
                        }));
                    }catch(Exception ex)
                    {
                        CLog.fnException(ex);
                    }
                }
            }
        }
        [Descript("创建一个文件目录")]
        public void fnCreateFolders(string strFolder)
        {
            CBase.fnCreateFolder(strFolder);
        }

        [Descript("根据名称运行一个任务:group任务组名,name任务名")]
        public bool fnRunTaskByName(string group, string name)
        {
            // The result of the posted request is ignored and true is returned.
            fnUploadMessage("Task_RunByName", group, name);
            return true;
        }

        [Descript("获取当前时间计数器,整型,单位100ns,即得到的数值除以10000即为毫秒")]
        public string fnGetTick()
        {
            // Ticks count 100 ns steps, so a difference of 10000 between two readings is one
            // millisecond; the value is returned as a string.
            return DateTime.Now.Ticks.ToString();
        }
        [Descript("延时,单位:ms")]
        public void fnDelay(int lDelay)
        {
            // Blocks only the calling script's thread.
            Thread.Sleep(lDelay);
        }
        [Descript("打印一个日志,可从LogViewer查看")]
        public void fnLog(string strLog)
        {
            CLog.fnLog(strLog);
        }

        [Descript("获取已经定义的变量值,path变量路径,如A.B,strDefault默认值")]
        public string fnGetVar(string path, string strDefault = "")
        {
            CCfgBase item = this.fnUploadMessage("Var_GetVarByName", path) as CCfgBase;
            // A missing variable, a null value or an empty value all fall back to strDefault, and
            // a null default becomes an empty string.
            if (null != item && null != item.Value && "" != item.Value)
            {
                return item.Value;
            }
            return (null != strDefault) ? strDefault : "";
        }
        [Descript("设置已经定义的变量值,path变量路径,如A.B,strValue,被设置的值")]
        public void fnSetVar(string path, string strValue)
        {
            CCfgBase item = this.fnUploadMessage("Var_GetVarByName", path) as CCfgBase;
            // An unknown path is ignored silently.
            if (null != item)
            {
                item.Value = strValue;
            }
        }
        [Descript("设置已经定义的变量值,并保存到数据文件,path变量路径,如A.B,strValue,被设置的值.因每次调用都会操作数据文件,尽量少用")]
        public void fnSetCfgVar(string path, string strValue)
        {
            // Updates the in-memory variable first, then asks the owner to store the value and
            // save the data file, so each call writes that file.
            this.fnSetVar(path, strValue);
            this.fnUploadMessage("Var_Set1DCfgValue", path, strValue);
            this.fnUploadMessage("SaveCfgData");
        }
        [Descript("设置已经定义的变量值,并保存到INI文件,path变量路径,如A.B,strValue,被设置的值.用于保存运行时的过程记录")]
        public void fnSetIniVar(string path, string strValue)
        {
            this.fnSetVar(path, strValue);
            string projectFile = (string)this.fnUploadMessage("Msg_GetCurProject");
            // The INI file sits beside the project file, e.g. "D:\p\line.prisatro" -> "D:\p\line.ini".
            string sFile = CRegex.fnReplace(projectFile, @"\.prisatro", ".ini");
            this.fnWriteIni(sFile, "Local", path, strValue);
        }
        [Descript("从Ini文件中读取与相关变量值,如果INI文件中没有此值,则从数据文件中读取")]
        public string fnGetIniVar(string path, string sDefault)
        {
            string projectFile = (string)this.fnUploadMessage("Msg_GetCurProject");
            string sFile = CRegex.fnReplace(projectFile, @"\.prisatro", ".ini");
            string sValue = this.fnReadIni(sFile, "Local", path, "");
            // A value found in the INI file wins and is copied into the variable. Otherwise the
            // variable's value, or sDefault, is written to the INI so later reads find it there.
            if ("" != sValue)
            {
                this.fnSetVar(path, sValue);
            }
            else
            {
                sValue = this.fnGetVar(path,sDefault);
                this.fnWriteIni(sFile, "Local", path, sValue);
            }
            return sValue;
        }
        [Descript("根据数据组名,获取数据的行头列表")]
        public List<string> fnGet2DRows(string s2dName)
        {
            List<string> lRows = new List<string>();
            CCfgBase item = this.fnUploadMessage("Var_Get2DByName", s2dName) as CCfgBase;
            // A missing group, or one with no rows, gives an empty list; row names are the names
            // of the group's child nodes.
            if (null == item || item.SubNodes.Count == 0)
            {
                return lRows;
            }

            for (int i = 0; i < item.SubNodes.Count; i++)
            {
                lRows.Add(item.SubNodes[i].Name);
            }
            return lRows;
        }
        [Descript("根据数据组名,获取数据的列头列表")]
        public List<string> fnGet2DCols(string s2dName)
        {
            List<string> lCols = new List<string>();
            CCfgBase item = this.fnUploadMessage("Var_Get2DByName", s2dName) as CCfgBase;
            if (null == item || item.SubNodes.Count == 0)
            {
                return lCols;
            }

            // Column names come from the first row only, so every row is taken to share its
            // columns.
            for (int i = 0; i < item.SubNodes[0].SubNodes.Count; i++)
            {
                lCols.Add(item.SubNodes[0].SubNodes[i].Name);
            }
            return lCols;
        }
        [Descript("获取临时变量值")]
        public string fnGetMem(string Group, string Key, string sDefault)
        {
            // A missing group or key returns sDefault.
            lock (mdMemery)
            {
                if (mdMemery.ContainsKey(Group))
                {
                    if (mdMemery[Group].ContainsKey(Key))
                    {
                        return mdMemery[Group][Key];
                    }
                }
            }
            return sDefault;
        }

        [Descript("设置临时变量值")]
        public void fnSetMem(string group, string key, string sValue)
        {
            lock (mdMemery)
            {
                // Groups are created on first write, and an existing key is overwritten.
                if (!mdMemery.ContainsKey(group))
                {
                    mdMemery.Add(group, new Dictionary<string, string>());
     
                }
                if (!mdMemery[group].ContainsKey(key))
                {
                    mdMemery[group].Add(key, sValue);
                }
                else
                {
                    mdMemery[group][key] = sValue;
                }
            }
        }

        [Descript("正则式查找:sSrc源字符串,sReg正则式")]
        public List<string> fnRegSearch(string sSrc, string sReg)
        {
            return CRegex.fnSearch(sSrc, sReg);
        }
        [Descript("正则式匹配,匹配N个满足正则式的段:sSrc源字符串,sReg正则式")]
        public List<string> fnRegGrep(string sSrc, string sReg)
        {
            return CRegex.fnGrep(sSrc, sReg);
        }
        [Descript("正则式替换:sSrc源字符串,sReg正则式,sNew新字符串")]
        public string fnRegReplace(string sSrc, string sReg,string sNew)
        {

            return CRegex.fnReplace(sSrc, sReg, sNew);
        }

        [Descript("二维数据转换成Json格式的字符串")]
        public string fnTableToJson(List<List<string>> inTable)
        {
            // Serializes to nested JSON arrays, so rows ["a","b"] and ["c"] become
            // [["a","b"],["c"]].
            return JsonConvert.SerializeObject(inTable);
        }
        [Descript("一维数据转换成Json格式的字符串")]
        public string fnListToJson(List<string> inList)
        {
            return JsonConvert.SerializeObject(inList);
        }
        [Descript("Json格式的字符串转换成二维数据")]
        public List<List<string>> fnJsonToTable(string sJson)
        {
            // Expects an array of string arrays, the shape that fnTableToJson produces.
            return JsonConvert.DeserializeObject<List<List<string>>>(sJson);
        }

        [Descript("多语言的字符串转换,会根据当前所选择的语言类型,返回相应的字段")]
        public string fnGetLanguage(string strText)
        {
            return CLanguage.fnGet(strText);
        }

        [Descript("获取当前用户权限")]
        public string fnGetCurUserRole()
        {
           return PRISATROBase.User.Instance.mRole.ToString();
        }
        [Descript("调用界面配置里的弹框配置")]
        public string fnPopup(string pName)
        {
            // The owner's reply is taken as a DialogResult and returned by name, such as "OK".
            return ((DialogResult)this.fnUploadMessage("Popup", pName)).ToString();
        }

        [Descript("获取当前用户权限值,值越小权限越大")]
        public int fnGetRole()
        {
            return (int)PRISATROBase.User.Instance.mRole;
        }
        [Descript("获取当前用户名")]
        public string fnGetUser()
        {
            return PRISATROBase.User.Instance.mCurUser;
        }
        [Descript("读取ini文件的字段值")]
        public string fnReadIni(string sFile, string sSection, string sKey, string sDefault)
        {
            return PRISATROBase.CIniFile.fnRead(sFile, sSection, sKey, sDefault);
        }
        [Descript("写入ini文件的字段值")]
        public bool fnWriteIni(string sFile, string sSection, string sKey, string sValue)
        {
            return PRISATROBase.CIniFile.fnWrite(sFile, sSection, sKey, sValue);
        }
        [Descript("获取指定路径下的所有文件夹的名称")]
        public List<string> fnGetFolders(string sPath)
        {
            List<string> listFolder = new List<string>();
            try
            {
                // Only immediate subfolder names are listed, without paths; a missing or
                // unreadable path is logged and gives an empty list.
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(sPath);
                System.IO.DirectoryInfo[] folderInfo = dirInfo.GetDirectories();
                for (int i = 0; i < folderInfo.Length; i++)
                {
                    listFolder.Add(folderInfo[i].Name);
                }

            }
            catch (Exception e)
            {
                CLog.fnException(e);
            }
            return listFolder;
        }
        [Descript("获取指定目录下的所有文件名")]
        public List<string> fnGetFiles(string sPath)
        {
            List<string> listFiles = new List<string>();
            try
            {
                // Only the names of files directly in sPath are listed, without paths; any failure
                // is logged and gives an empty list.
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(sPath);
                System.IO.FileInfo[] folderInfo = dirInfo.GetFiles();
                for (int i = 0; i < folderInfo.Length; i++)
                {
                    listFiles.Add(folderInfo[i].Name);
                }
            }
            catch (Exception e)
            {
                CLog.fnException(e);
            }
            return listFiles;
        }
        [Descript("弹出一个信息框并返回所选项")]
        public bool fnMessageBox(string sMsg, string sCaption)
        {
            // True only when the dialog closes with Yes.
            return (DialogResult.Yes == DlgMessageBox.fnShow(sMsg, sCaption));
        }

        [Descript("弹框人工确认:sIoYes/sIoNo:关联IO,如果相应IO有信息,则认为是人工按下相应的按键")]
        public bool fnMessageBoxIO(string sMsg, string sCaption , string sIoYes, string sIoNo)
        {
            return (DialogResult.Yes == DlgMessageBox.fnShow(sMsg, sCaption, sIoYes, sIoNo));
        }
        [Descript("执行平台接口")]
        public bool fnExecute(string strFunGroup, string strFunName, List<string> inParamter, out List<string> outParams)
        {
            outParams = new List<string>();
            // Looks up the named platform function; an unknown one returns false with empty
            // outParams.
            IFun fun = this.fnUploadMessage("Fun_GetInterfaceByName", strFunGroup, strFunName) as IFun;
            if (null == fun)
            {
                return false;
            }
            // Parameters start as copies of the function's default nodes, so omitted trailing
            // inputs keep their defaults. Supplying more inputs than the function has parameters
            // returns false.
            List<CCfgBase> listParam = new List<CCfgBase>();

            for (int i = 0; i < fun.m_default.SubNodes.Count; i++)
            {
                listParam.Add(new CCfgBase(fun.m_default.SubNodes[i]));
            }
            if (listParam.Count < inParamter.Count)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < inParamter.Count; i++)
                {
                    // This writes into copies of the function's default nodes, so the shared
                    // instance keeps its defaults.
                    listParam[i].Value = inParamter[i];
                }
            }
            // Inputs beginning with # are replaced by the variable nodes themselves, so the
            // function can write into those variables.
            listParam = fnParseParam(listParam);
            lock (mLockAddChild)
            {
                // The function is attached as a child only while it runs, and the finally block
                // detaches it even if it throws.
                this.fnAddChild(fun);
            }
            bool bRet = false;
            try
            {
                bRet = fun.fnExecute(listParam);
                // outParams mirrors each parameter's value after execution, in parameter order.
                for (int i = 0; i < listParam.Count; i++)
                {
                    outParams.Add(listParam[i].Value);
                }
            }
            finally
            {
                lock (mLockAddChild)
                {
                    this.fnRemoveChild(fun);
                }
            }
            return bRet;
        }

        [Descript("在给出的范围内,获取一个随机数")]
        public int fnRand(int iStart,int iEnd)
        {
            // Seeds from the clock on each call; the result lies from iStart up to but not
            // including iEnd.
            Random ran = new Random((int)DateTime.Now.Ticks);
            return ran.Next(iStart,iEnd);
        }

        [Descript("计算输入字段的CRC16值,sFrom:16进制的字符串如A1BC")]
        public string fnCrc16(string sFrom)
        {
            // Input is hex text with two characters per byte, so empty or odd-length text such as
            // "A1B" gives an empty string.
            if (sFrom.Length==0 || sFrom.Length % 2 == 1)
            {
                return "";
            }
            byte[] aFrom = CConvent.fnStringToByte(sFrom);
            byte[] aTo = CRC16(aFrom);
            // Returns the input followed by the two CRC bytes as text, low byte first.
            return (sFrom + CConvent.fnByteToString(aTo));
        }
        protected byte[] CRC16(byte[] data)
        {

            int len = data.Length;
            if (len > 0)
            {
                // Reflected CRC-16: start at 0xFFFF and XOR each byte into the low bits. Then, for
                // each of eight bits, shift right and XOR with 0xA001 when the bit shifted out was
                // 1.
                ushort crc = 0xFFFF;
                byte Hi;
                byte Lo;
                for (int i = 0; i < len; i++)
                {
                    crc = (ushort)(crc ^ (data[i]));
                    for (int j = 0; j < 8; j++)
                    {
                        crc = crc % 2 == 1 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                    }
                }
                Hi = (byte)((crc & 0xFF00) >> 8);     //高位置
                Lo = (byte)(crc & 0x00FF);  //低位置
                return new byte[] { Lo, Hi };
            }
            // Empty data gives two zero bytes without running the loop.
            return new byte[2];

        }
        protected List<CCfgBase> fnParseParam(List<CCfgBase> listParam)
        {
            List<CCfgBase> listRet = new List<CCfgBase>();
            for (int i = 0; i < listParam.Count; i++)
            {
                // Only a # in the first position marks a variable reference; if the name does not
                // resolve, a copy of the original node is used instead.
                if (listParam[i].Value.IndexOf("#") == 0)
                {
                    CCfgBase cfgvar = this.fnUploadMessage("Var_GetVarByName", listParam[i].Value) as CCfgBase;
                    if (null != cfgvar)
                    {
                        listRet.Add(cfgvar);
                        continue;
                    }
                }
                listRet.Add(new CCfgBase(listParam[i]));
            }
            return listRet;
        }
    }
}
