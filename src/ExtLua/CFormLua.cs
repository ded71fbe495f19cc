/*
 * Hosts a Lua scripting window with a configuration tree and a list of callable functions on the
 * left, and one tab per opened script on the right. The tree takes its configuration from
 * CMgrLua.Instance.m_cfgRun at load and again on each Msg_LoadProject message, and each of these
 * resets closes the open script tabs. Clicking a script node in the tree's first column opens a
 * CUiLua editor tab, or reselects it if already open. The form is one shared instance that hides
 * instead of closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using PRISATROBase;
using TorvaNor;
using Newtonsoft.Json.Linq;
using ScintillaNET;

namespace ExtLua
{
    public class CFormLua : CBaseForm, ITreeListCellClick
    {
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private CTreeList mtlLua;
        private ListView mlvCallFun;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private TabControl mtcLua;
        private TabPage tabPage1;
        private TabPage tabPage2;

        /// <summary>
        /// Registers the tree and the Lua executor as children of this form and sends tree cell
        /// clicks to this form's fnTreeListCellClick.
        /// </summary>
        public CFormLua()
        {
            m_RoleEnable = ERole.Role_Developer;
            InitializeComponent();
            this.Name = "LUA";

            fnAddChild(mtlLua);

            mtlLua.SizeChanged += fnOnSizeLua;

            mtlLua.fnSetCellClicked(this);
            mLua = fnInitExecuteLua();
        }
        CExcuteLUA fnInitExecuteLua()
        {
            CExcuteLUA ret = new CExcuteLUA();
            this.fnAddChild(ret);
            return ret;
        }
        private void CFormLua_Load(object sender, EventArgs e)
        {
            this.mbLoaded = true;
            if (null != CMgrLua.Instance.m_cfgRun)
            {
                this.mtlLua.fnSetCfg(CMgrLua.Instance.m_cfgRun);
            }


            // Adds one row per keyword tip from the executor, with the name first, then the
            // declaration and description as subitems, in the order of the three column headers.
            foreach (KeyValuePair<String, CLuaMethodTips> kv in this.mLua.mdKeywords)
            {
                CLuaMethodTips mt = kv.Value;
                ListViewItem lvi =this.mlvCallFun.Items.Add(mt.msKey);
                lvi.SubItems.AddRange(new String[] { mt.msDeclear, mt.msDescript});
            }
            this.fnInitUiLua();
        }
        /// <summary>
        /// Does nothing before the form has loaded. After that it unregisters each editor, disposes
        /// the tab page holding it and clears every tab, which on first load also removes the
        /// designer's placeholder pages.
        /// </summary>
        protected void fnInitUiLua()
        {
            if (this.mbLoaded)
            {
                foreach (CUiLua ui in this.mListUiLua)
                {
                    this.fnRemoveChild(ui);
                    ui.Parent.Dispose();
                }
                this.mListUiLua.Clear();
                this.mtcLua.TabPages.Clear();
            }
        }

        private void CFormLua_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling and hiding keeps the shared Instance usable, so the form can be shown
            // again with its open tabs intact.
            e.Cancel = true;
            this.Hide();
        }
        public override object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            if (strMsg == "Msg_LoadProject")
            {
                // Without a run configuration the current tree and tabs are left as they are.
                if (null != CMgrLua.Instance.m_cfgRun)
                {
                    this.mtlLua.fnSetCfg(CMgrLua.Instance.m_cfgRun);
                    this.fnInitUiLua();
                }
            }
            return base.fnSendMessage(strMsg, obj1, obj2, ob3);
        }

        private void mlvCallFun_DoubleClick(object sender, EventArgs e)
        {

        }
        protected void fnOnSizeLua(object sender, EventArgs e)
        {
            mtlLua.fnResizeHeader();
        }

        void ITreeListCellClick.fnTreeListCellClick(CDataGridCell cell, DataGridViewCellMouseEventArgs e)
        {
            if (cell.ColumnIndex != 0)
            {
                return;
            }
            CCfgBase cc = cell.mpCurCfg;
            if (null == cc)
            {
                return;
            }

            // Only script nodes open a tab; when the parent node is a group, the group's value
            // becomes the prefix of the tab name.
            if (cc.Name == LuaDefine.Lua_Srcrip)
            {
                CCfgBase cp = cell.mpParent.mpCurCfg;
                if (cp.Name == LuaDefine.Lua_Group)
                {
                    fnAddUiLua(cc, cp.Value);
                }
                else
                {
                    fnAddUiLua(cc);
                }
            }
        }
        private void fnAddUiLua(CCfgBase cfg, string sGroup="")
        {
            string name = sGroup + "." + cfg.Value;
            // Trimming removes the stray dot when there is no group: group "" and script "main"
            // give ".main", then "main", while group "ui" gives "ui.main".
            name = name.Trim('.');
            // Tab text identifies an open script, so a repeated click selects the existing tab
            // instead of opening a duplicate.
            for (int i = 0; i < this.mtcLua.TabPages.Count; i++)
            {
                if (this.mtcLua.TabPages[i].Text == name)
                {
                    this.mtcLua.SelectedIndex = i;
                    return;
                }
            }
            TabPage tp = new TabPage(name);

            CUiLua ui = new CUiLua(cfg);

           
            ui.Dock = DockStyle.Fill;
            tp.Controls.Add(ui);
            this.mtcLua.TabPages.Add(tp);
            // Tracking the editor both as a child and in mListUiLua lets fnInitUiLua later
            // unregister and dispose it.
            this.fnAddChild(ui);
            this.mListUiLua.Add(ui);
            this.mtcLua.SelectedIndex = this.mtcLua.TabPages.Count-1;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CFormLua));
            this.splitContainer1 = new SplitContainer();
            this.splitContainer2 = new SplitContainer();
            this.mtlLua = new CTreeList();
            this.mlvCallFun = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.mtcLua = new TabControl();
            this.tabPage1 = new TabPage();
            this.tabPage2 = new TabPage();
            ((ISupportInitialize)this.splitContainer1).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize)this.splitContainer2).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.mtcLua.SuspendLayout();
            base.SuspendLayout();
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2.Controls.Add(this.mtcLua);
            this.splitContainer1.Size = new System.Drawing.Size(797, 447);
            this.splitContainer1.SplitterDistance = 158;
            this.splitContainer1.TabIndex = 0;
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = Orientation.Horizontal;
            this.splitContainer2.Panel1.Controls.Add(this.mtlLua);
            this.splitContainer2.Panel2.Controls.Add(this.mlvCallFun);
            this.splitContainer2.Size = new System.Drawing.Size(158, 447);
            this.splitContainer2.SplitterDistance = 220;
            this.splitContainer2.TabIndex = 0;
            this.mtlLua.Dock = DockStyle.Fill;
            this.mtlLua.Location = new System.Drawing.Point(0, 0);
            this.mtlLua.miParent = null;
            this.mtlLua.Name = "mtlLua";
            this.mtlLua.Size = new System.Drawing.Size(158, 220);
            this.mtlLua.TabIndex = 0;
            this.mlvCallFun.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2, this.columnHeader3 });
            this.mlvCallFun.Dock = DockStyle.Fill;
            this.mlvCallFun.FullRowSelect = true;
            this.mlvCallFun.Location = new System.Drawing.Point(0, 0);
            this.mlvCallFun.Name = "mlvCallFun";
            this.mlvCallFun.Size = new System.Drawing.Size(158, 223);
            this.mlvCallFun.TabIndex = 0;
            this.mlvCallFun.UseCompatibleStateImageBehavior = false;
            this.mlvCallFun.View = View.Details;
            this.mlvCallFun.DoubleClick += new EventHandler(this.mlvCallFun_DoubleClick);
            this.columnHeader1.Text = "函数名";
            this.columnHeader1.Width = 121;
            this.columnHeader2.Text = "使用方法";
            this.columnHeader2.Width = 115;
            this.columnHeader3.Text = "使用说明";
            this.columnHeader3.Width = 115;
            this.mtcLua.Controls.Add(this.tabPage1);
            this.mtcLua.Controls.Add(this.tabPage2);
            this.mtcLua.Dock = DockStyle.Fill;
            this.mtcLua.Location = new System.Drawing.Point(0, 0);
            this.mtcLua.Name = "mtcLua";
            this.mtcLua.SelectedIndex = 0;
            this.mtcLua.Size = new System.Drawing.Size(635, 447);
            this.mtcLua.TabIndex = 0;
            this.tabPage1.Location = new System.Drawing.Point(4, 25);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(627, 418);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            this.tabPage2.Location = new System.Drawing.Point(4, 25);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(192, 71);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            base.AutoScaleDimensions = new System.Drawing.SizeF(8f, 15f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(797, 447);
            base.Controls.Add(this.splitContainer1);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "CFormLua";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "LUA";
            base.FormClosing += new FormClosingEventHandler(this.CFormLua_FormClosing);
            base.Load += new EventHandler(this.CFormLua_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer1).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((ISupportInitialize)this.splitContainer2).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.mtcLua.ResumeLayout(false);
            base.ResumeLayout(false);
        }





        CExcuteLUA mLua = null;
        bool mbLoaded = false;
        List<CUiLua> mListUiLua = new List<CUiLua>();
        private IContainer components = null;

        /// <summary>
        /// Created when the type is first used, and kept alive because closing only hides it.
        /// </summary>
        public static CFormLua Instance = new CFormLua();
    }
}
