// Stand-in for the host's base library (PRISATROBase): the members ExtLua calls, doing their work
// with .NET's own classes. The host's real library is not to be had here.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PRISATROBase
{
    /// <summary>
    /// What takes part in the message tree: messages go down to the children and up to the parent.
    /// </summary>
    public interface IBase
    {
        IBase miParent { get; set; }
        object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null);
        object fnUploadMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null);
    }

    public class CBase : IBase
    {
        private List<object> mListChild = new List<object>();
        public IBase miParent { get; set; }

        public void fnAddChild(object child)
        {
            lock (mListChild)
            {
                mListChild.Add(child);
            }
            if (child is IBase node)
            {
                node.miParent = this;
            }
        }
        public void fnRemoveChild(object child)
        {
            lock (mListChild)
            {
                mListChild.Remove(child);
            }
            if (child is IBase node && node.miParent == this)
            {
                node.miParent = null;
            }
        }
        /// <summary>
        /// Every child gets the message; the first answer that is not null is returned.
        /// </summary>
        public virtual object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            List<object> list;
            lock (mListChild)
            {
                list = new List<object>(mListChild);
            }
            object ret = null;
            foreach (object child in list)
            {
                object res = (child as IBase)?.fnSendMessage(strMsg, obj1, obj2, ob3);
                if (ret == null)
                {
                    ret = res;
                }
            }
            return ret;
        }
        public virtual object fnUploadMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            return miParent?.fnUploadMessage(strMsg, obj1, obj2, ob3);
        }
        public static void fnCreateFolder(string strFolder)
        {
            Directory.CreateDirectory(strFolder);
        }
    }

    public class IExtern : CBase
    {
        public string Name = "";
        public string Description = "";
        public string Path = "";
        public string Version = "";
    }

    public abstract class IFun : CBase
    {
        public CCfgBase m_default = new CCfgBase();
        public abstract bool fnExecute(List<CCfgBase> listParam);
        public abstract IFun fnCopy();
        /// <summary>
        /// Tells what the function runs to stop.
        /// </summary>
        public virtual void fnStop()
        {
            base.fnSendMessage("Msg_Stop");
        }
    }

    public class CFunGroup
    {
        public string Name = "";
        public List<IFun> mListFun = new List<IFun>();
    }

    public abstract class IScriptCall : CBase
    {
        public bool mbStop = false;
        public abstract IScriptCall fnCopy();
        public virtual void fnSetParam(object param)
        {
        }
    }

    public class CBaseForm : Form, IBase
    {
        private CBase mNode = new CBase();
        public ERole m_RoleEnable = ERole.Role_Developer;
        public IBase miParent { get; set; }

        public CBaseForm()
        {
            mNode.miParent = this;
            // A closed form is hidden, so the host can show it again.
            FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    fnShow(false);
                }
            };
        }
        public void fnAddChild(object child)
        {
            mNode.fnAddChild(child);
        }
        public void fnRemoveChild(object child)
        {
            mNode.fnRemoveChild(child);
        }
        public virtual object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            return mNode.fnSendMessage(strMsg, obj1, obj2, ob3);
        }
        public virtual object fnUploadMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            return miParent?.fnUploadMessage(strMsg, obj1, obj2, ob3);
        }
        public virtual void fnShow(bool bShow)
        {
            if (bShow)
            {
                Show();
                BringToFront();
            }
            else
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// The host's base for controls.
    /// </summary>
    public class CBaseUI : UserControl, IBase
    {
        public IBase miParent { get; set; }
        public virtual object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            return null;
        }
        public virtual object fnUploadMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            return miParent?.fnUploadMessage(strMsg, obj1, obj2, ob3);
        }
    }

    public enum ELEditType
    {
        HandMenu,
        ENOTEMPTYCOMBO,
        Editor_Name,
        Editor_KeyPath
    }

    public enum ERole
    {
        Role_Developer = 0
    }

    /// <summary>
    /// A node of the project tree. Saved as JSON; the editor is not saved and is set again after
    /// loading.
    /// </summary>
    public class CCfgBase
    {
        public string Name = "";
        public string Value = "";
        public string Descript = "";
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public string[] RClickMenu = new string[0];
        public List<CCfgBase> SubNodes = new List<CCfgBase>();
        [JsonIgnore]
        public ELEditType? mEditType = null;

        public CCfgBase()
        {
        }
        public CCfgBase(string sName, string sValue)
        {
            Name = sName;
            Value = sValue;
        }
        public CCfgBase(CCfgBase cfg)
        {
            fnCopy(cfg);
        }
        public void fnCopy(CCfgBase cfg)
        {
            Name = cfg.Name;
            Value = cfg.Value;
            Descript = cfg.Descript;
            Attributes = new Dictionary<string, string>(cfg.Attributes);
            RClickMenu = (string[])cfg.RClickMenu.Clone();
            mEditType = cfg.mEditType;
            SubNodes = new List<CCfgBase>();
            foreach (CCfgBase sub in cfg.SubNodes)
            {
                SubNodes.Add(new CCfgBase(sub));
            }
        }
        public CCfgBase fnGetNodeByName(string sName)
        {
            return SubNodes.Find(n => n.Name == sName);
        }
        /// <summary>
        /// Sets the value of the child of that name, adding the child where there is none.
        /// </summary>
        public CCfgBase fnSetValue(string sName, string sValue)
        {
            CCfgBase cfg = fnGetNodeByName(sName);
            if (cfg == null)
            {
                cfg = new CCfgBase(sName, sValue);
                SubNodes.Add(cfg);
            }
            cfg.Value = sValue;
            return cfg;
        }
        public void fnAddNode(CCfgBase cfg)
        {
            SubNodes.Add(cfg);
        }
        public string fnGetAttribute(string sKey)
        {
            return Attributes.TryGetValue(sKey, out string sValue) ? sValue : "";
        }
        public void fnSetAttribute(string sKey, string sValue)
        {
            Attributes[sKey] = sValue;
        }
        public void fnSetRClickMenu(string[] items)
        {
            RClickMenu = items;
        }
        public CCfgBase fnSetValueEditor(ELEditType type, string sContent = "")
        {
            mEditType = type;
            fnSetAttribute("ValueContentType", sContent);
            return this;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class DescriptAttribute : Attribute
    {
        public string msDesc = "";
        public DescriptAttribute(string sDesc)
        {
            msDesc = sDesc;
        }
    }

    /// <summary>
    /// Sign-in is not rebuilt: the one user is the one who runs the program.
    /// </summary>
    public class User
    {
        public static User Instance = new User();
        public ERole mRole = ERole.Role_Developer;
        public string mCurUser = Environment.UserName;
    }

    /// <summary>
    /// One language: the text is its own translation.
    /// </summary>
    public class CLanguage
    {
        public static string fnGet(string strText)
        {
            return strText;
        }
    }

    public class CLog
    {
        public static void fnLog(string strLog)
        {
            Console.WriteLine(DateTime.Now.ToString("[yyyyMMdd HH:mm:ss.fff] ") + strLog);
        }
        public static void fnError(string strError)
        {
            fnLog("Error: " + strError);
        }
        public static string fnException(Exception ex)
        {
            string s = ex.ToString();
            fnError(s);
            return s;
        }
    }

    public class CRegex
    {
        /// <summary>
        /// The first match and then its groups; empty where nothing matches.
        /// </summary>
        public static List<string> fnSearch(string sSrc, string sReg)
        {
            List<string> l = new List<string>();
            Match m = Regex.Match(sSrc, sReg);
            if (m.Success)
            {
                foreach (Group g in m.Groups)
                {
                    l.Add(g.Value);
                }
            }
            return l;
        }
        public static List<string> fnGrep(string sSrc, string sReg)
        {
            List<string> l = new List<string>();
            foreach (Match m in Regex.Matches(sSrc, sReg))
            {
                l.Add(m.Value);
            }
            return l;
        }
        public static string fnReplace(string sSrc, string sReg, string sNew)
        {
            return Regex.Replace(sSrc, sReg, sNew);
        }
    }

    public class CConvent
    {
        public static byte[] fnCompress(string sText)
        {
            MemoryStream ms = new MemoryStream();
            using (GZipStream gz = new GZipStream(ms, CompressionMode.Compress))
            {
                byte[] b = Encoding.UTF8.GetBytes(sText);
                gz.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }
        public static string fnDecompress(byte[] data)
        {
            using (GZipStream gz = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (StreamReader sr = new StreamReader(gz, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
        public static string fnToBase64(byte[] data)
        {
            return Convert.ToBase64String(data);
        }
        public static byte[] fnFromBase64(string sText)
        {
            return Convert.FromBase64String(sText);
        }
        public static string fnObjectToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
        /// <summary>
        /// Null for empty or bad JSON.
        /// </summary>
        public static T fnJsonToObject<T>(string sJson)
        {
            try
            {
                return string.IsNullOrEmpty(sJson) ? default(T) : JsonConvert.DeserializeObject<T>(sJson);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }
        /// <summary>
        /// Hex text such as "A1BC" to its bytes.
        /// </summary>
        public static byte[] fnStringToByte(string sHex)
        {
            byte[] b = new byte[sHex.Length / 2];
            for (int i = 0; i < b.Length; i++)
            {
                b[i] = Convert.ToByte(sHex.Substring(i * 2, 2), 16);
            }
            return b;
        }
        public static string fnByteToString(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }
    }

    /// <summary>
    /// INI files of "[section]" and "key=value" lines, in UTF-8.
    /// </summary>
    public class CIniFile
    {
        public static string fnRead(string sFile, string sSection, string sKey, string sDefault)
        {
            if (!File.Exists(sFile))
            {
                return sDefault;
            }
            string sCur = null;
            foreach (string line in File.ReadAllLines(sFile))
            {
                string s = line.Trim();
                if (s.StartsWith("[") && s.EndsWith("]"))
                {
                    sCur = s.Substring(1, s.Length - 2);
                }
                else if (sCur == sSection && s.StartsWith(sKey + "="))
                {
                    return s.Substring(sKey.Length + 1);
                }
            }
            return sDefault;
        }
        public static bool fnWrite(string sFile, string sSection, string sKey, string sValue)
        {
            try
            {
                List<string> lines = File.Exists(sFile) ? new List<string>(File.ReadAllLines(sFile)) : new List<string>();
                int iSection = lines.FindIndex(l => l.Trim() == "[" + sSection + "]");
                if (iSection < 0)
                {
                    lines.Add("[" + sSection + "]");
                    lines.Add(sKey + "=" + sValue);
                }
                else
                {
                    int i = iSection + 1;
                    while (i < lines.Count && !lines[i].Trim().StartsWith("[") && !lines[i].Trim().StartsWith(sKey + "="))
                    {
                        i++;
                    }
                    if (i < lines.Count && lines[i].Trim().StartsWith(sKey + "="))
                    {
                        lines[i] = sKey + "=" + sValue;
                    }
                    else
                    {
                        lines.Insert(i, sKey + "=" + sValue);
                    }
                }
                File.WriteAllLines(sFile, lines);
                return true;
            }
            catch (Exception ex)
            {
                CLog.fnException(ex);
                return false;
            }
        }
    }

    /// <summary>
    /// A yes/no message box. The IO pair belongs to a device, which is not rebuilt: only the
    /// buttons answer.
    /// </summary>
    public class DlgMessageBox
    {
        public static DialogResult fnShow(string sMsg, string sCaption)
        {
            return MessageBox.Show(sMsg, sCaption, MessageBoxButtons.YesNo);
        }
        public static DialogResult fnShow(string sMsg, string sCaption, string sIoYes, string sIoNo)
        {
            return fnShow(sMsg, sCaption);
        }
    }
}

namespace PRISATROBase.Base
{
    /// <summary>
    /// Asks for one line of text.
    /// </summary>
    public class CFormInput : Form
    {
        private TextBox mtbText = new TextBox();

        public CFormInput(string sPrompt, string sCaption, string sText)
        {
            Text = sCaption;
            ClientSize = new System.Drawing.Size(320, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(new Label { Text = sPrompt, Left = 10, Top = 10, Width = 300 });
            mtbText.SetBounds(10, 35, 300, 25);
            mtbText.Text = sText;
            Controls.Add(mtbText);
            Button btOk = new Button { Text = "确定", Left = 150, Top = 65, DialogResult = DialogResult.OK };
            Button btCancel = new Button { Text = "取消", Left = 235, Top = 65, DialogResult = DialogResult.Cancel };
            Controls.Add(btOk);
            Controls.Add(btCancel);
            AcceptButton = btOk;
            CancelButton = btCancel;
        }

        public static DialogResult fnShow(string sPrompt, string sCaption, ref string sText)
        {
            using (CFormInput form = new CFormInput(sPrompt, sCaption, sText))
            {
                DialogResult dr = form.ShowDialog();
                if (dr == DialogResult.OK)
                {
                    sText = form.mtbText.Text;
                }
                return dr;
            }
        }
    }
}
