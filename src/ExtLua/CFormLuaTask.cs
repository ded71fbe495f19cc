/*
 * Shows the Lua tasks held by CMgrLuaTask.Instance as a two-level tree, with task nodes over
 * script nodes, and opens one editor tab per script. Each tree node's Tag holds its model object,
 * and the context-menu handlers check the Tag's type to tell task nodes from script nodes before
 * changing the model. Every change to a task or script is followed by
 * CMgrLuaTask.Instance.fnToJson() so that it is saved. A one-second timer redraws script icons
 * from their run state. The open CUiLuaTask editors are tracked in a list so that fnShow, project
 * reloads and tab closing all reach them.
 */
using PRISATROBase;
using PRISATROBase.Base;
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace ExtLua
{
    public partial class CFormLuaTask : CBaseForm
    {
        /// <summary>
        /// Drives fnFlushUi once per second after OnLoad sets it up.
        /// </summary>
        Timer mtFlushVar = new Timer();
        /// <summary>
        /// Holds the open script editors, one per tab page, so they can be shown, hidden and
        /// released together.
        /// </summary>
        List<CUiLuaTask> mListUiLuaTask = new List<CUiLuaTask>();
        public CFormLuaTask()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so it replaces the Name the designer set.
            Name = "Lua任务配置";
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Clears the tree first so that the list of tasks in the manager is the only source of
            // its nodes.
            tvTaskConfig.Nodes.Clear();
            foreach (CLuaTask luaTask in CMgrLuaTask.Instance.mlLuaTask)
            {
                fnAddLuaTask(luaTask);
            }
            mtFlushVar.Enabled = true;
            mtFlushVar.Interval = 1000;
            mtFlushVar.Tick += fnFlushUi;
        }
        /// <summary>
        /// Walks every task node's script children and picks an icon index in ilTask: 5 if the
        /// script reports ELuaTaskState.Run, otherwise 4 if IsExitRun is set, otherwise 2. Running
        /// takes precedence: a running script with IsExitRun true still gets 5. The icon is written
        /// only when it differs, so unchanged nodes are not touched on each tick, and any exception
        /// is logged so the timer keeps going.
        /// </summary>
        protected void fnFlushUi(object sender, EventArgs e)
        {
            try
            {
                foreach (TreeNode tnTask in tvTaskConfig.Nodes)
                {
                    foreach (TreeNode tn in tnTask.Nodes)
                    {
                        CLuaScript luaScript = (CLuaScript)tn.Tag;
                        if (luaScript != null)
                        {
                            int nIndex = luaScript.fnGetState() == ELuaTaskState.Run ? 5 : luaScript.IsExitRun ? 4 : 2;
                            if (tn.ImageIndex != nIndex)
                            {
                                tn.ImageIndex = nIndex;
                                tn.SelectedImageIndex = nIndex;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                CLog.fnException(ex);
            }
        }
        /// <summary>
        /// Passes the visibility change on to every open editor as well as to the base form.
        /// </summary>
        public override void fnShow(bool bShow)
        {
            base.fnShow(bShow);
            foreach(CUiLuaTask ui in mListUiLuaTask)
            {
                ui.fnShow(bShow);
            }
        }

        public override object fnSendMessage(string strMsg, object obj1 = null, object obj2 = null, object ob3 = null)
        {
            // On a project load the editors, tabs and tree are rebuilt from the manager's new task
            // list. Without a created handle nothing is rebuilt here, and OnLoad builds the tree
            // later.
            if (strMsg == "Msg_LoadProject")
            {
                if (CMgrLuaTask.Instance != null && IsHandleCreated)
                {
                    // The old project's editors are released with their pages.
                    foreach (CUiLuaTask ui in mListUiLuaTask)
                    {
                        // Each editor is unregistered as a child before its tab page, which is its
                        // Parent, is disposed along with it.
                        fnRemoveChild(ui);
                        ui.Parent.Dispose();
                    }
                    mListUiLuaTask.Clear();
                    tcTaskEditor.TabPages.Clear();
                    tvTaskConfig.Nodes.Clear();
                    foreach (CLuaTask luaTask in CMgrLuaTask.Instance.mlLuaTask)
                    {
                        fnAddLuaTask(luaTask);
                    }
                }
            }
            // The base form receives every message, including the one handled above.
            return base.fnSendMessage(strMsg, obj1, obj2, ob3);
        }

        /// <summary>
        /// Proposes the first free name of the form NewTask plus a number, starting at 1. For
        /// example, if NewTask1 and NewTask2 exist, the loop tests 1 and 2 and stops at 3, giving
        /// NewTask3. The user may edit the proposal, so the entered name is checked again against
        /// the same snapshot of names.
        /// </summary>
        private void menuCreateTask_Click(object sender, EventArgs e)
        {
            List<string> listNames = CMgrLuaTask.Instance.fnGetNames();
            string strName = "NewTask";
            int nCount = 1;
            while (true)
            {
                if (!listNames.Contains(strName + nCount.ToString()))
                {
                    strName += nCount;
                    break;
                }
                ++nCount;
            }
            DialogResult dr = CFormInput.fnShow(CLanguage.fnGet("输入任务名称"), CLanguage.fnGet("任务创建"), ref strName);
            if (dr == DialogResult.OK)
            {
                if (listNames.Contains(strName))
                {
                    MessageBox.Show($"任务名称[{strName}]已经存在,请再试一次");
                }
                else
                {
                    CLuaTask task = new CLuaTask();
                    task.Name = strName;
                    // The new task is initialised before it is added to the manager, shown in the
                    // tree and saved.
                    task.fnInitData();
                    CMgrLuaTask.Instance.mlLuaTask.Add(task);
                    fnAddLuaTask(task);
                    CMgrLuaTask.Instance.fnToJson();
                }
            }
        }

        private void menuCreateScript_Click(object sender, EventArgs e)
        {
            // Only a node tagged with a CLuaTask can take a new script.
            if (tvTaskConfig.SelectedNode.Tag==null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaTask))
                return;
            CLuaTask task = (CLuaTask)tvTaskConfig.SelectedNode.Tag;
            // Script names are checked only within the selected task, so two tasks may hold
            // scripts with the same name.
            List<string> listNames = task.fnGetNames();
            string strName = "NewScript";
            int nCount = 1;
            while (true)
            {
                if (!listNames.Contains(strName + nCount.ToString()))
                {
                    strName += nCount;
                    break;
                }
                ++nCount;
            }
            DialogResult dr = CFormInput.fnShow(CLanguage.fnGet("输入脚本名称"), CLanguage.fnGet("脚本创建"), ref strName);
            if (dr == DialogResult.OK)
            {
                if (listNames.Contains(strName))
                {
                    MessageBox.Show($"脚本名称[{strName}]已经存在,请再试一次");
                }
                else
                {
                    CLuaScript luaScript = new CLuaScript();
                    luaScript.Name = strName;
                    task.ListScript.Add(luaScript);
                    // The new script node is attached under the selected task node, matching the
                    // script's place in task.ListScript.
                    fnAddLuaScript(tvTaskConfig.SelectedNode, luaScript);
                    CMgrLuaTask.Instance.fnToJson();
                }
            }
        }

        private void menuTaskStartRun_Click(object sender, EventArgs e)
        {
            if (tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaTask))
                return;
            CLuaTask task = (CLuaTask)tvTaskConfig.SelectedNode.Tag;
            // Toggles the task's start-run flag. The icon (3 when set, 1 when not) and the text
            // colour (blue or black) follow the same rule as in fnAddLuaTask.
            task.IsStartRun = !task.IsStartRun;
            tvTaskConfig.SelectedNode.ImageIndex = task.IsStartRun ? 3 : 1;
            tvTaskConfig.SelectedNode.SelectedImageIndex = task.IsStartRun ? 3 : 1;
            tvTaskConfig.SelectedNode.ForeColor = task.IsStartRun ? System.Drawing.Color.Blue : System.Drawing.Color.Black;
            CMgrLuaTask.Instance.fnToJson();
        }

        private void menuTaskDelete_Click(object sender, EventArgs e)
        {
            if (tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaTask))
                return;
            CLuaTask task = (CLuaTask)tvTaskConfig.SelectedNode.Tag;
            if (MessageBox.Show("确认删除任务:"+ task.Name+"?", "", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                // The task is removed from both the model and the tree before saving.
                CMgrLuaTask.Instance.mlLuaTask.Remove(task);
                tvTaskConfig.Nodes.Remove(tvTaskConfig.SelectedNode);
                CMgrLuaTask.Instance.fnToJson();
            }
        }

        private void menuTaskRename_Click(object sender, EventArgs e)
        {
            if (tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaTask))
                return;
            CLuaTask task = (CLuaTask)tvTaskConfig.SelectedNode.Tag;
            // The list of names is taken before the rename, so it still contains the task's
            // current name.
            List<string> listNames = CMgrLuaTask.Instance.fnGetNames();
            string strName = task.Name;
            DialogResult dr = CFormInput.fnShow(CLanguage.fnGet("输入任务名称"), CLanguage.fnGet("重新命名"), ref strName);
            if (dr == DialogResult.OK)
            {
                if (listNames.Contains(strName))
                {
                    MessageBox.Show($"任务名称[{strName}]已经存在,请再试一次");
                }
                else
                {
                    task.Name = strName;
                    tvTaskConfig.SelectedNode.Text = strName;
                    CMgrLuaTask.Instance.fnToJson();
                }
            }
        }

        private void menuCreateTool_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds a task node and all its script children before adding it to the tree. The node
        /// carries the LuaTask menu, and its children carry TaskConfig, so which menu opens depends
        /// on the node's level.
        /// </summary>
        void fnAddLuaTask(CLuaTask luaTask)
        {
            var tnTask = new TreeNode(luaTask.Name);
            tnTask.Tag = luaTask;
            tnTask.ImageIndex = luaTask.IsStartRun ? 3 : 1;
            tnTask.SelectedImageIndex = luaTask.IsStartRun ? 3 : 1;
            tnTask.ContextMenuStrip = LuaTask;
            tnTask.ForeColor = luaTask.IsStartRun ? System.Drawing.Color.Blue : System.Drawing.Color.Black;
            foreach (CLuaScript luaScript in luaTask.ListScript)
            {
                fnAddLuaScript(tnTask, luaScript);
            }
            tvTaskConfig.Nodes.Add(tnTask);
        }

        /// <summary>
        /// A script node's icon is 4 when IsExitRun is set and 2 otherwise. fnFlushUi later
        /// replaces this with 5 while the script runs.
        /// </summary>
        void fnAddLuaScript(TreeNode tnParent, CLuaScript luaScript)
        {
            var tn = new TreeNode(luaScript.Name);
            tn.Tag = luaScript;
            tn.ImageIndex = luaScript.IsExitRun ? 4 : 2;
            tn.SelectedImageIndex = luaScript.IsExitRun ? 4 : 2;
            tn.ContextMenuStrip = TaskConfig;
            tnParent.Nodes.Add(tn);
        }

        /// <summary>
        /// Sets the start-run item's check mark to the selected task's current flag before the menu
        /// is shown.
        /// </summary>
        private void LuaTask_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (tvTaskConfig.SelectedNode == null || tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaTask))
                return;
            CLuaTask task = (CLuaTask)tvTaskConfig.SelectedNode.Tag;
            menuTaskStartRun.CheckState = task.IsStartRun ? CheckState.Checked : CheckState.Unchecked;
            CMgrLuaTask.Instance.fnToJson();
        }

        private void menuScriptDelete_Click(object sender, EventArgs e)
        {
            // The script node's parent is a task node, so its Tag is cast to CLuaTask to reach the
            // owning list.
            if (tvTaskConfig.SelectedNode == null || tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaScript))
                return;
            CLuaScript luaScript = (CLuaScript)tvTaskConfig.SelectedNode.Tag;
            CLuaTask  task= (CLuaTask)tvTaskConfig.SelectedNode.Parent.Tag;
            tvTaskConfig.SelectedNode.Parent.Nodes.Remove(tvTaskConfig.SelectedNode);
            task.ListScript.Remove(luaScript);
            CMgrLuaTask.Instance.fnToJson();
        }

        /// <summary>
        /// Toggles IsFirstLoad. The menu's check mark shows it the next time TaskConfig opens.
        /// </summary>
        private void menuScriptFirstLoad_Click(object sender, EventArgs e)
        {
            if (tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaScript))
                return;
            CLuaScript luaScript = (CLuaScript)tvTaskConfig.SelectedNode.Tag;
            luaScript.IsFirstLoad = !luaScript.IsFirstLoad;
            CMgrLuaTask.Instance.fnToJson();
        }

        private void menuScriptRename_Click(object sender, EventArgs e)
        {
            if (tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaScript))
                return;
            CLuaScript luaScript = (CLuaScript)tvTaskConfig.SelectedNode.Tag;
            CLuaTask task = (CLuaTask)tvTaskConfig.SelectedNode.Parent.Tag;
            List<string> listNames = task.fnGetNames();
            string strName = luaScript.Name;
            DialogResult dr = CFormInput.fnShow(CLanguage.fnGet("输入脚本名称"), CLanguage.fnGet("重新命名"), ref strName);
            if (dr == DialogResult.OK)
            {
                if (listNames.Contains(strName))
                {
                    MessageBox.Show($"脚本名称[{strName}]已经存在,请再试一次");
                }
                else
                {
                    luaScript.Name = strName;
                    tvTaskConfig.SelectedNode.Text = strName;
                    CMgrLuaTask.Instance.fnToJson();
                }
            }
        }

        /// <summary>
        /// Sets both check marks from the selected script. Renaming is disabled for scripts whose
        /// names match LuaDefine.Lua_TaskInit, Lua_TaskRun or Lua_TaskAfter.
        /// </summary>
        private void TaskConfig_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (tvTaskConfig.SelectedNode == null || tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaScript))
                return;
            var luaScript = (CLuaScript)tvTaskConfig.SelectedNode.Tag;
            menuScriptFirstLoad.CheckState = luaScript.IsFirstLoad ? CheckState.Checked : CheckState.Unchecked;
            menuExitRun.CheckState = luaScript.IsExitRun ? CheckState.Checked : CheckState.Unchecked;
            if (luaScript.Name == LuaDefine.Lua_TaskInit ||
                luaScript.Name == LuaDefine.Lua_TaskRun ||
                luaScript.Name == LuaDefine.Lua_TaskAfter)
            {
                menuScriptRename.Enabled = false;
            }
            else
            {
                menuScriptRename.Enabled = true;
            }
        }

        /// <summary>
        /// Double-clicking a script node opens its editor. Task nodes and untagged nodes are
        /// ignored.
        /// </summary>
        private void tvTaskConfig_DoubleClick(object sender, EventArgs e)
        {
            if(tvTaskConfig.SelectedNode == null || tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType()!= typeof(CLuaScript))
                return;

            var luaScript = (CLuaScript)tvTaskConfig.SelectedNode.Tag;
            var luaTask = (CLuaTask)tvTaskConfig.SelectedNode.Parent.Tag;
            fnCreateAndShowLuaTaskPage(luaTask, luaScript);
        }

        /// <summary>
        /// Tab pages are identified by the text "task.script", with leading and trailing dots
        /// trimmed. For example, task "A" and script "" give "A." and then "A". If a tab with that
        /// text exists it is selected and no second editor is made.
        /// </summary>
        void fnCreateAndShowLuaTaskPage(CLuaTask task, CLuaScript script)
        {
            string str = task.Name + "." + script.Name;
            str = str.Trim(new char[] { '.' });
            for (int i = 0; i < tcTaskEditor.TabPages.Count; ++i)
            {
                if (tcTaskEditor.TabPages[i].Text == str)
                {
                    tcTaskEditor.SelectedIndex = i;
                    return;
                }
            }
            TabPage tabPage = new TabPage(str);
            var uiLuaTask = new CUiLuaTask(task, script);
            uiLuaTask.Dock = DockStyle.Fill;
            tabPage.Controls.Add(uiLuaTask);

            tcTaskEditor.TabPages.Add(tabPage);
            // The new editor is registered as a child and in mListUiLuaTask, so fnShow and a
            // project reload can reach it.
            fnAddChild(uiLuaTask);
            mListUiLuaTask.Add(uiLuaTask);
            // The new tab is last in the collection, so this selects it.
            tcTaskEditor.SelectedIndex = tcTaskEditor.TabPages.Count - 1;
        }

        private void menuExitRun_Click(object sender, EventArgs e)
        {
            if (tvTaskConfig.SelectedNode.Tag == null || tvTaskConfig.SelectedNode.Tag.GetType() != typeof(CLuaScript))
                return;
            CLuaScript luaScript = (CLuaScript)tvTaskConfig.SelectedNode.Tag;
            // Toggles IsExitRun and sets the icon to 4 or 2 at once, without waiting for the
            // timer.
            luaScript.IsExitRun = !luaScript.IsExitRun;
            tvTaskConfig.SelectedNode.ImageIndex = luaScript.IsExitRun ? 4 : 2;
            tvTaskConfig.SelectedNode.SelectedImageIndex = luaScript.IsExitRun ? 4 : 2;
            CMgrLuaTask.Instance.fnToJson();
        }

        /// <summary>
        /// Double-clicking the tab strip closes the selected tab. Its first control is taken to be
        /// the CUiLuaTask editor.
        /// </summary>
        private void tcTaskEditor_DoubleClick(object sender, EventArgs e)
        {
            if (tcTaskEditor.SelectedTab == null)
                return;
            if (tcTaskEditor.SelectedTab.Controls.Count == 0)
                return;
            var uiLuaTask = (CUiLuaTask)tcTaskEditor.SelectedTab.Controls[0];
            if (uiLuaTask != null)
            {
                // The editor is unregistered and hidden before its tab page is removed. The tab
                // page stays its Parent after the removal, so disposing the Parent releases both
                // the page and the editor.
                fnRemoveChild(uiLuaTask);
                uiLuaTask.fnShow(false);
                mListUiLuaTask.Remove(uiLuaTask);
                tcTaskEditor.TabPages.Remove(tcTaskEditor.SelectedTab);
                uiLuaTask.Parent.Dispose();
            }
        }
    }
}
