/*
 * Drives the host's two Lua forms the way a user would and checks what they save. Each test builds
 * a project with Helper.fnProject, opens a form taken from host.mlForms, and works it in one of
 * three ways: through the tree list's menu, through its private handlers called by reflection, or
 * through menu commands whose modal dialogs a timer answers. Results are read back from the forms'
 * private controls, from the singletons CMgrLua, CMgrLuaTask and CFunGroupLua, and from a second
 * host loaded from the saved project file. Because those singletons are shared, each test reads
 * them right after its own host is built.
 */
using ExtLua;
using PRISATRO.Common;
using PRISATROBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TorvaNor;
using Xunit;
using static ExtLua.Tests.Helper;

namespace ExtLua.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Looks the field up on the runtime type only, so a private field declared in a base class
        /// is not found. A wrong name makes GetField return null, and the GetValue call on it then
        /// throws.
        /// </summary>
        static T fnField<T>(object obj, string sName)
        {
            return (T)obj.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
        }
        /// <summary>
        /// Calls a private event handler by name, passing the object itself as sender and
        /// EventArgs.Empty. The name must be unique, because GetMethod with a name alone throws
        /// when overloads exist.
        /// </summary>
        static void fnCall(object obj, string sName)
        {
            obj.GetType().GetMethod(sName, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(obj, new object[] { obj, EventArgs.Empty });
        }
        /// <summary>
        /// Calls a menu handler and answers its dialog with OK, typing sText where it asks for text.
        /// </summary>
        static void fnMenu(object form, string sName, string sText = null)
        {
            // A WinForms timer ticks only while a message loop runs. Here that is the loop a modal
            // dialog opened by the handler runs, so each tick lands inside that dialog and answers
            // it with OK.
            Timer t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                // The list is copied first because setting DialogResult closes the modal form,
                // which changes Application.OpenForms while it is being walked. Only the first
                // TextBox of each dialog gets sText.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    TextBox tb = f.Controls.OfType<TextBox>().FirstOrDefault();
                    if (tb != null && sText != null)
                    {
                        tb.Text = sText;
                    }
                    f.DialogResult = DialogResult.OK;
                }
            };
            t.Start();
            fnCall(form, sName);
            // If the handler shows no dialog, nothing pumps messages during the call, so the timer
            // never fires before it is disposed here.
            t.Dispose();
        }
        static CDataGridCell fnCell(CTreeList tl, string sValue)
        {
            // Matches on the node's Value, not on the displayed text, which shows Name when Value
            // is empty. So "" finds the first row whose node has an empty Value. First throws when
            // no row matches.
            return tl.Rows.Cast<DataGridViewRow>().Select(r => (CDataGridCell)r.Cells[0]).First(c => c.mpCurCfg.Value == sValue);
        }

        [Fact]
        public void LuaFormBuildsTheTreeAndEditsScripts()
        {
            CHost host = new CHost(fnProject("function main() return true end"));
            CFormLua form = (CFormLua)host.mlForms[0];
            form.fnShow(true);
            Assert.Equal(16, form.Icon.Width);
            Assert.Contains(fnField<ListView>(form, "mlvCallFun").Items.Cast<ListViewItem>(), i => i.Text == "LC.fnDebug" && i.SubItems[2].Text == "在调试窗口输出信息");
            CTreeList tl = fnField<CTreeList>(form, "mtlLua");
            // In the stub, an item starting with 新建 asks the form for a template through RClickNew
            // and adds a copy of it under the clicked node. This first adds a group whose Value is
            // "Group", then a script under that group.
            tl.fnMenuClick(fnCell(tl, ""), "新建(&N)");
            tl.fnMenuClick(fnCell(tl, "Group"), "新建(&N)");
            // Lua_Input matches none of the stub's prefixes, so it takes the else branch. The form
            // is asked through RClickNewItems with the item text, and the copy it returns becomes
            // a child of the script.
            tl.fnMenuClick(fnCell(tl, LuaDefine.Lua_Srcrip), LuaDefine.Lua_Input);
            tl.fnMenuClick(fnCell(tl, LuaDefine.Lua_Srcrip), LuaDefine.Lua_Output);
            CDataGridCell script = fnCell(tl, LuaDefine.Lua_Srcrip);
            // The script gets its name, and its input and output their names, in the order the two
            // menu clicks added them.
            script.mpCurCfg.Value = "new";
            script.mpCurCfg.SubNodes[0].Value = "in";
            script.mpCurCfg.SubNodes[1].Value = "out";

            // A click on the script opens its editor; a second click selects the same tab.
            TabControl tc = fnField<TabControl>(form, "mtcLua");
            // The click is made through the interface, with null event arguments, as the tree
            // list's own click would make it.
            ITreeListCellClick click = form;
            click.fnTreeListCellClick(script, null);
            click.fnTreeListCellClick(script, null);
            // The tab title joins the group's Value and the script's Value with a dot, and Single
            // proves the second click opened no second tab.
            Assert.Equal("Group.new", tc.TabPages.Cast<TabPage>().Single().Text);
            CUiLua ui = (CUiLua)tc.TabPages[0].Controls[0];
            // mscEditor is a Scintilla, and the Scintilla stub derives from TextBox, so it can be
            // read as one.
            TextBox editor = fnField<TextBox>(ui, "mscEditor");
            editor.Text = "function main(a\r\n";
            // A syntax error comes back from fnCheck and is also shown in the result box. A clean
            // check returns "" and shows 检查通过.
            Assert.Contains("')' expected", ui.fnCheck());
            Assert.Contains("')' expected", fnField<TextBox>(ui, "mtbResult").Text);
            editor.Text = "function main(a) LC.fnSetVar('A.B', 'new ' .. a) return true end";
            Assert.Equal("", ui.fnCheck());
            Assert.Equal("检查通过", fnField<TextBox>(ui, "mtbResult").Text);
            // The editor's text is saved into the script node first, then the host writes the
            // project file that the next host reloads.
            ui.fnSave();
            host.fnSave();

            // Loaded again, the saved script runs as the function Group.new with its input.
            CHost again = new CHost(host.msProject);
            // The reload fills the shared CFunGroupLua list, and fnCopy gives a fresh function to
            // attach to the new host.
            IFun fun = CFunGroupLua.Instance.mListFun.Find(f => f.m_default.Name == "Group.new").fnCopy();
            again.fnAddChild(fun);
            Assert.Equal(LuaDefine.Lua_Input, fun.m_default.SubNodes[0].Descript);
            // The input "in" carries "x", so main sets A.B to 'new ' .. 'x' and returns true,
            // which the next line reads back as "new x".
            Assert.True(fun.fnExecute(new List<CCfgBase> { new CCfgBase("in", "x"), new CCfgBase("out", "") }));
            Assert.Equal("new x", fnVar(again, "A.B"));
            form.fnShow(false);
        }

        [Fact]
        public void TaskFormEditsTasksAndScripts()
        {
            CHost host = new CHost(fnProject("function main() return true end"));
            // The second form is the task editor. Its tasks live in CMgrLuaTask.Instance, which is
            // rebuilt from the new project with no tasks.
            CFormLuaTask form = (CFormLuaTask)host.mlForms[1];
            form.fnShow(true);
            Assert.Equal(6, fnField<ImageList>(form, "ilTask").Images.Count);
            TreeView tv = fnField<TreeView>(form, "tvTaskConfig");
            // A new task gets the default name NewTask1 and three scripts, so the script created
            // next becomes Nodes[3].
            fnMenu(form, "menuCreateTask_Click");
            CLuaTask task = CMgrLuaTask.Instance.mlLuaTask.Single();
            Assert.Equal("NewTask1", task.Name);
            Assert.Equal(new List<string> { "初始化", "运行", "停止后" }, task.fnGetNames());
            tv.SelectedNode = tv.Nodes[0];
            fnMenu(form, "menuCreateScript_Click");
            fnMenu(form, "menuTaskStartRun_Click");
            // The rename dialog's text box receives "Job". The task icon then reflects the
            // start-run flag set just before it.
            fnMenu(form, "menuTaskRename_Click", "Job");
            Assert.Equal(3, tv.Nodes[0].ImageIndex);
            tv.SelectedNode = tv.Nodes[0].Nodes[3];
            fnMenu(form, "menuScriptRename_Click", "s");
            fnMenu(form, "menuExitRun_Click");
            fnMenu(form, "menuScriptFirstLoad_Click");
            Assert.Equal(4, tv.Nodes[0].Nodes[3].ImageIndex);
            // Every menu change above has already been written, as JSON, into the run config's
            // Lua_Task node, and the rest of this part reads that node back.
            string sJson = CMgrLua.Instance.m_cfgRun.fnGetNodeByName(LuaDefine.Lua_Task).Value;
            CLuaTask saved = CConvent.fnJsonToObject<List<CLuaTask>>(sJson).Single();
            Assert.Equal("Job", saved.Name);
            Assert.True(saved.IsStartRun);
            Assert.Equal("s", saved.ListScript[3].Name);
            Assert.True(saved.ListScript[3].IsExitRun && saved.ListScript[3].IsFirstLoad);

            tv.SelectedNode = tv.Nodes[0].Nodes[0];
            // The script is deleted before its task. After the task goes too, the tree is empty
            // and the stored list is "[]".
            fnMenu(form, "menuScriptDelete_Click");
            tv.SelectedNode = tv.Nodes[0];
            fnMenu(form, "menuTaskDelete_Click");
            Assert.Empty(tv.Nodes);
            Assert.Equal("[]", CMgrLua.Instance.m_cfgRun.fnGetNodeByName(LuaDefine.Lua_Task).Value);
            form.fnShow(false);
        }

        [Fact]
        public void TaskEditorSavesChecksRunsPausesAndStops()
        {
            // Two tasks are built, each with a script named r. The test works on T alone, and
            // by-name lookups must pick it.
            CHost host = new CHost(fnProject("function main() return true end",
                fnTask("T", "r", "function main() end"), fnTask("U", "r", "function main() end")));
            CFormLuaTask form = (CFormLuaTask)host.mlForms[1];
            form.fnShow(true);
            TreeView tv = fnField<TreeView>(form, "tvTaskConfig");
            TabControl tc = fnField<TabControl>(form, "tcTaskEditor");
            tv.SelectedNode = tv.Nodes[0].Nodes[0];
            fnCall(form, "tvTaskConfig_DoubleClick");
            // The second double-click adds no tab, which Single below checks.
            fnCall(form, "tvTaskConfig_DoubleClick");
            CUiLuaTask ui = (CUiLuaTask)tc.TabPages.Cast<TabPage>().Single().Controls[0];
            TextBox editor = fnField<TextBox>(ui, "mscEditor");
            TextBox output = fnField<TextBox>(ui, "mtbDebug");
            CLuaScript script = CMgrLuaTask.Instance.mlLuaTask[0].ListScript[0];

            editor.Text = "function main(\r\n";
            Assert.Contains("expected", ui.fnCheck());
            Assert.Contains("expected", output.Text);
            // main loops forever, printing a counter every 20 ms, while bad raises a Lua error
            // that carries its argument.
            editor.Text = "function main()\r\n local i = 0\r\n while true do\r\n  i = i + 1\r\n  LC.fnDebug('tick ' .. i)\r\n  LC.fnDelay(20)\r\n end\r\nend\r\n" +
                          "function bad(a) error('bad ' .. a) end";
            Assert.Equal("", ui.fnCheck());
            ui.fnSave();
            // Saving writes the script's stored text into the run config's task JSON.
            Assert.Contains(script.Scription, CMgrLua.Instance.m_cfgRun.fnGetNodeByName(LuaDefine.Lua_Task).Value);

            CMgrLuaTask.Instance.fnRunByName("T", "r");
            Assert.True(fnWait(() => output.Text.Contains("tick 2")));
            // While the script runs, the variable box lists the local i with its Lua type.
            Assert.True(fnWait(() => fnField<TextBox>(ui, "mtbVar").Text.Contains("i LUA_TNUMBER")));
            fnCall(form, "fnFlushUi");
            // fnFlushUi must be called for the tree icons to follow the run state.
            Assert.Equal(5, tv.Nodes[0].Nodes[0].ImageIndex);
            // Running the script, or one of its functions, while it runs leaves the run alone.
            Assert.True(CMgrLuaTask.Instance.fnRunByName("T", "r"));
            Assert.True(script.fnRunFun("bad", "z"));
            Assert.True(fnWait(() => output.Text.Contains("tick 4")));
            // "tick 1" appears exactly once, so the second fnRunByName did not restart the loop.
            Assert.Single(Regex.Matches(output.Text, "tick 1\r\n").Cast<Match>());
            Assert.DoesNotContain("bad z", output.Text);
            Assert.True(CMgrLuaTask.Instance.fnPauseByName("T", "r"));
            Assert.True(fnWait(() => script.fnGetState() == ELuaTaskState.Pause));
            // A condition that never holds makes fnWait a plain 0.2 s pause that keeps pumping
            // messages. The output length is then taken and checked over a further 0.3 s.
            fnWait(() => false, 0.2);
            int iLen = output.Text.Length;
            fnWait(() => false, 0.3);
            Assert.Equal(iLen, output.Text.Length);
            CMgrLuaTask.Instance.fnResumeByName("T", "r");
            // Resume sets the state at once, with no wait.
            Assert.Equal(ELuaTaskState.Run, script.fnGetState());
            Assert.True(fnWait(() => output.Text.Length > iLen));
            CMgrLuaTask.Instance.fnStopByName("T", "r");
            Assert.True(fnWait(() => script.fnGetState() == ELuaTaskState.Stop));
            fnCall(form, "fnFlushUi");
            Assert.Equal(2, tv.Nodes[0].Nodes[0].ImageIndex);

            // In a widened window, the function and its arguments are typed into the boxes where a click
            // beside 函数 and 参数 lands.
            form.Width = 1200;
            ToolStrip ts = ui.Controls.OfType<ToolStrip>().Single();
            foreach (string[] box in new[] { new[] { "函数", "bad" }, new[] { "参数", "x,y" } })
            {
                ToolStripItem label = ts.Items.Cast<ToolStripItem>().Single(i => i.Text == box[0]);
                // The point 5 px right of the label, at its vertical middle, must hit a
                // ToolStripTextBox. Assert.IsType returns that box, whose Text is then set.
                Assert.IsType<ToolStripTextBox>(ts.GetItemAt(label.Bounds.Right + 5, label.Bounds.Top + label.Height / 2)).Text = box[1];
            }
            ts.Items.Cast<ToolStripItem>().Single(i => i.Text == "运行函数").PerformClick();
            // bad takes the first of the arguments "x,y", so its error text holds "bad x". The run
            // ends with 运行结束 as the last output.
            Assert.True(fnWait(() => output.Text.Contains("bad x") && output.Text.EndsWith("运行结束")));

            // A double-click on the tab closes the editor and hands the output back.
            tc.SelectedIndex = 0;
            fnCall(form, "tcTaskEditor_DoubleClick");
            Assert.Empty(tc.TabPages);
            iLen = output.Text.Length;
            script.fnRunFun("bad", "y");
            Assert.True(fnWait(() => script.fnGetState() == ELuaTaskState.Stop));
            // With the editor closed, output from a new run no longer reaches the old debug box,
            // so its length stays the same.
            Assert.Equal(iLen, output.Text.Length);
            form.fnShow(false);
        }
    }
}
