// Stand-in for the host program: it loads the plug-in from ExtLua.dll in its start folder, keeps the project
// file (a CCfgBase tree as JSON) and answers what the plug-in asks of the host. The host's own
// tasks, popups and UI are not rebuilt.
using Newtonsoft.Json;
using PRISATROBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace PRISATRO.Common
{
    public class CHost : CBase
    {
        /// <summary>
        /// The project's nodes of the host's variables ("Var.A.B" for the variable A.B) and of its
        /// 2D data ("Data2D.name", one sub-node a row, one sub-node of a row a column).
        /// </summary>
        public const string Var = "Var";
        public const string Data2D = "Data2D";

        public string msProject = "";
        public CCfgBase mcfgProject = null;
        public IExtern mApi = null;
        public List<CFunGroup> mlFunGroup = new List<CFunGroup>();
        public List<CBaseForm> mlForms = new List<CBaseForm>();

        public CHost(string sProject)
        {
            msProject = Path.GetFullPath(sProject);
            mcfgProject = File.Exists(msProject) ? JsonConvert.DeserializeObject<CCfgBase>(File.ReadAllText(msProject)) : new CCfgBase("Project", "");
            foreach (string sNode in new string[] { Var, Data2D })
            {
                if (mcfgProject.fnGetNodeByName(sNode) == null)
                {
                    mcfgProject.fnAddNode(new CCfgBase(sNode, ""));
                }
            }
            // The plug-in sits in the host's start folder.
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExtLua.dll"));
            mApi = (IExtern)Activator.CreateInstance(plugin.GetType("PRISATRO.StdApi"));
            fnAddChild(mApi);
            mApi.fnSendMessage("Fun_GetTypes", mlFunGroup);
            mApi.fnSendMessage("Dev_GetForms", mlForms);
            foreach (CBaseForm form in mlForms)
            {
                fnAddChild(form);
            }
            fnSendMessage("Msg_LoadProject", mcfgProject);
            mApi.fnSendMessage("Task_RunInit");
        }

        public void fnSave()
        {
            File.WriteAllText(msProject, JsonConvert.SerializeObject(mcfgProject, Formatting.Indented));
        }

        public void fnExit()
        {
            mApi.fnSendMessage("Task_RunExit");
        }

        public CCfgBase fnGetNode(string sRoot, string sPath)
        {
            CCfgBase cfg = mcfgProject.fnGetNodeByName(sRoot);
            foreach (string sName in sPath.Split('.'))
            {
                cfg = cfg?.fnGetNodeByName(sName);
            }
            return cfg;
        }

        public override object fnUploadMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            switch (strMsg)
            {
                case "Var_GetVarByName":
                    return fnGetNode(Var, obj1.ToString().TrimStart('#'));
                case "Var_Get2DByName":
                    return fnGetNode(Data2D, obj1.ToString());
                case "Var_Set1DCfgValue":
                    CCfgBase cfg = fnGetNode(Var, obj1.ToString().TrimStart('#'));
                    if (cfg != null)
                    {
                        cfg.Value = obj2.ToString();
                    }
                    break;
                case "SaveCfgData":
                    fnSave();
                    break;
                case "Msg_GetCurProject":
                    return msProject;
                case "Popup":
                    return MessageBox.Show(obj1.ToString(), "Popup", MessageBoxButtons.YesNo);
                case "Fun_GetInterfaceByName":
                    CFunGroup group = mlFunGroup.Find(g => g.Name == obj1.ToString());
                    return group?.mListFun.Find(f => f.m_default.Name == obj2.ToString());
                case "Task_RunByName":
                    CLog.fnLog("Task_RunByName " + obj1 + "." + obj2);
                    break;
                case "RClickNew":
                case "RClickNewItems":
                    return mApi.fnSendMessage(strMsg, obj1, obj2, ob3);
            }
            // LUA_InitCalled: the host adds no helpers of its own.
            return null;
        }
    }
}

namespace PRISATRO
{
    /// <summary>
    /// The main window: a button a developer form, and one that saves the project.
    /// </summary>
    public class CFormHost : Form
    {
        public CFormHost(PRISATRO.Common.CHost host)
        {
            Text = "PRISATRO " + host.msProject;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            foreach (CBaseForm form in host.mlForms)
            {
                Button btForm = new Button { Text = form.Text, AutoSize = true };
                btForm.Click += (s, e) => form.fnShow(true);
                panel.Controls.Add(btForm);
            }
            Button btSave = new Button { Text = "保存", AutoSize = true };
            btSave.Click += (s, e) => host.fnSave();
            panel.Controls.Add(btSave);
            Controls.Add(panel);
            FormClosed += (s, e) => host.fnExit();
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new CFormHost(new PRISATRO.Common.CHost(args.Length > 0 ? args[0] : "Project.prisatro")));
        }
    }
}
