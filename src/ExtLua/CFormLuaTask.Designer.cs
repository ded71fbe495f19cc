namespace ExtLua
{
    partial class CFormLuaTask
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CFormLuaTask));
            this.LuaTask = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuCreateScript = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTaskDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTaskStartRun = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTaskRename = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tvTaskConfig = new System.Windows.Forms.TreeView();
            this.TreeTask = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuCreateTask = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCreateTool = new System.Windows.Forms.ToolStripMenuItem();
            this.ilTask = new System.Windows.Forms.ImageList(this.components);
            this.tcTaskEditor = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.TaskConfig = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuScriptDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuScriptRename = new System.Windows.Forms.ToolStripMenuItem();
            this.menuScriptFirstLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExitRun = new System.Windows.Forms.ToolStripMenuItem();
            this.LuaTask.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.TreeTask.SuspendLayout();
            this.TaskConfig.SuspendLayout();
            this.SuspendLayout();
            // 
            // LuaTask
            // 
            this.LuaTask.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.LuaTask.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuCreateScript,
            this.menuTaskDelete,
            this.menuTaskStartRun,
            this.menuTaskRename});
            this.LuaTask.Name = "LuaTask";
            this.LuaTask.Size = new System.Drawing.Size(169, 100);
            this.LuaTask.Opening += new System.ComponentModel.CancelEventHandler(this.LuaTask_Opening);
            // 
            // menuCreateScript
            // 
            this.menuCreateScript.Name = "menuCreateScript";
            this.menuCreateScript.Size = new System.Drawing.Size(168, 24);
            this.menuCreateScript.Text = "创建任务脚本";
            this.menuCreateScript.Click += new System.EventHandler(this.menuCreateScript_Click);
            // 
            // menuTaskDelete
            // 
            this.menuTaskDelete.Name = "menuTaskDelete";
            this.menuTaskDelete.Size = new System.Drawing.Size(168, 24);
            this.menuTaskDelete.Text = "删除任务";
            this.menuTaskDelete.Click += new System.EventHandler(this.menuTaskDelete_Click);
            // 
            // menuTaskStartRun
            // 
            this.menuTaskStartRun.Name = "menuTaskStartRun";
            this.menuTaskStartRun.Size = new System.Drawing.Size(168, 24);
            this.menuTaskStartRun.Text = "开机启动";
            this.menuTaskStartRun.Click += new System.EventHandler(this.menuTaskStartRun_Click);
            // 
            // menuTaskRename
            // 
            this.menuTaskRename.Name = "menuTaskRename";
            this.menuTaskRename.Size = new System.Drawing.Size(168, 24);
            this.menuTaskRename.Text = "重命名任务";
            this.menuTaskRename.Click += new System.EventHandler(this.menuTaskRename_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tvTaskConfig);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tcTaskEditor);
            this.splitContainer1.Size = new System.Drawing.Size(748, 449);
            this.splitContainer1.SplitterDistance = 249;
            this.splitContainer1.TabIndex = 0;
            // 
            // tvTaskConfig
            // 
            this.tvTaskConfig.ContextMenuStrip = this.TreeTask;
            this.tvTaskConfig.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvTaskConfig.Font = new System.Drawing.Font("宋体", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tvTaskConfig.ImageIndex = 0;
            this.tvTaskConfig.ImageList = this.ilTask;
            this.tvTaskConfig.Location = new System.Drawing.Point(0, 0);
            this.tvTaskConfig.Name = "tvTaskConfig";
            this.tvTaskConfig.SelectedImageIndex = 0;
            this.tvTaskConfig.Size = new System.Drawing.Size(249, 449);
            this.tvTaskConfig.TabIndex = 0;
            this.tvTaskConfig.DoubleClick += new System.EventHandler(this.tvTaskConfig_DoubleClick);
            // 
            // TreeTask
            // 
            this.TreeTask.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.TreeTask.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuCreateTask,
            this.menuCreateTool});
            this.TreeTask.Name = "TreeTask";
            this.TreeTask.Size = new System.Drawing.Size(154, 52);
            // 
            // menuCreateTask
            // 
            this.menuCreateTask.Name = "menuCreateTask";
            this.menuCreateTask.Size = new System.Drawing.Size(153, 24);
            this.menuCreateTask.Text = "添加任务";
            this.menuCreateTask.Click += new System.EventHandler(this.menuCreateTask_Click);
            // 
            // menuCreateTool
            // 
            this.menuCreateTool.Name = "menuCreateTool";
            this.menuCreateTool.Size = new System.Drawing.Size(153, 24);
            this.menuCreateTool.Text = "添加工具库";
            this.menuCreateTool.Click += new System.EventHandler(this.menuCreateTool_Click);
            // 
            // ilTask
            // 
            this.ilTask.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilTask.ImageStream")));
            this.ilTask.TransparentColor = System.Drawing.Color.Transparent;
            this.ilTask.Images.SetKeyName(0, "工具.png");
            this.ilTask.Images.SetKeyName(1, "任务.png");
            this.ilTask.Images.SetKeyName(2, "数据编辑.png");
            this.ilTask.Images.SetKeyName(3, "开机启动.png");
            this.ilTask.Images.SetKeyName(4, "退出.png");
            this.ilTask.Images.SetKeyName(5, "Running.png");
            // 
            // tcTaskEditor
            // 
            this.tcTaskEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcTaskEditor.Location = new System.Drawing.Point(0, 0);
            this.tcTaskEditor.Name = "tcTaskEditor";
            this.tcTaskEditor.SelectedIndex = 0;
            this.tcTaskEditor.Size = new System.Drawing.Size(495, 449);
            this.tcTaskEditor.TabIndex = 0;
            this.tcTaskEditor.DoubleClick += new System.EventHandler(this.tcTaskEditor_DoubleClick);
            // 
            // tabPage1
            // 
            this.tabPage1.Location = new System.Drawing.Point(0, 0);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(200, 100);
            this.tabPage1.TabIndex = 0;
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(0, 0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(200, 100);
            this.tabPage2.TabIndex = 0;
            // 
            // TaskConfig
            // 
            this.TaskConfig.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.TaskConfig.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuScriptDelete,
            this.menuScriptRename,
            this.menuScriptFirstLoad,
            this.menuExitRun});
            this.TaskConfig.Name = "TaskConfig";
            this.TaskConfig.Size = new System.Drawing.Size(139, 100);
            this.TaskConfig.Opening += new System.ComponentModel.CancelEventHandler(this.TaskConfig_Opening);
            // 
            // menuScriptDelete
            // 
            this.menuScriptDelete.Name = "menuScriptDelete";
            this.menuScriptDelete.Size = new System.Drawing.Size(138, 24);
            this.menuScriptDelete.Text = "删除";
            this.menuScriptDelete.Click += new System.EventHandler(this.menuScriptDelete_Click);
            // 
            // menuScriptRename
            // 
            this.menuScriptRename.Name = "menuScriptRename";
            this.menuScriptRename.Size = new System.Drawing.Size(138, 24);
            this.menuScriptRename.Text = "重命名";
            this.menuScriptRename.Click += new System.EventHandler(this.menuScriptRename_Click);
            // 
            // menuScriptFirstLoad
            // 
            this.menuScriptFirstLoad.Name = "menuScriptFirstLoad";
            this.menuScriptFirstLoad.Size = new System.Drawing.Size(138, 24);
            this.menuScriptFirstLoad.Text = "优先加载";
            this.menuScriptFirstLoad.Click += new System.EventHandler(this.menuScriptFirstLoad_Click);
            // 
            // menuExitRun
            // 
            this.menuExitRun.Name = "menuExitRun";
            this.menuExitRun.Size = new System.Drawing.Size(138, 24);
            this.menuExitRun.Text = "退出运行";
            this.menuExitRun.Click += new System.EventHandler(this.menuExitRun_Click);
            // 
            // CFormLuaTask
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(748, 449);
            this.Controls.Add(this.splitContainer1);
            this.Name = "CFormLuaTask";
            this.Text = "LUA任务";
            this.LuaTask.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.TreeTask.ResumeLayout(false);
            this.TaskConfig.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.TreeView tvTaskConfig;
        private System.Windows.Forms.TabControl tcTaskEditor;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ContextMenuStrip LuaTask;
        private System.Windows.Forms.ToolStripMenuItem menuCreateScript;
        private System.Windows.Forms.ContextMenuStrip TaskConfig;
        private System.Windows.Forms.ToolStripMenuItem menuScriptDelete;
        private System.Windows.Forms.ToolStripMenuItem menuScriptRename;
        private System.Windows.Forms.ContextMenuStrip TreeTask;
        private System.Windows.Forms.ToolStripMenuItem menuCreateTask;
        private System.Windows.Forms.ToolStripMenuItem menuCreateTool;
        private System.Windows.Forms.ImageList ilTask;
        private System.Windows.Forms.ToolStripMenuItem menuTaskStartRun;
        private System.Windows.Forms.ToolStripMenuItem menuTaskDelete;
        private System.Windows.Forms.ToolStripMenuItem menuTaskRename;
        private System.Windows.Forms.ToolStripMenuItem menuScriptFirstLoad;
        private System.Windows.Forms.ToolStripMenuItem menuExitRun;
    }
}
