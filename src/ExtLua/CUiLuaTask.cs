/*
 * An editor control for one task script: the text is shown in a Scintilla editor, written back to
 * the script object and the project JSON on save, and compiled through the task on check. Run,
 * pause, resume and stop go to the CMgrLuaTask singleton with the task and script names, while
 * "运行函数" calls one named function on the script object directly. A 500 ms timer polls the manager
 * for the run state shown in the toolbar. While shown, the control hands the manager fnOnDebug and
 * the output box. Every UI update from that path goes through fnOnUi, which can be called from any
 * thread.
 */
using PRISATROBase;
using LuaInterface;
using ScintillaNET;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ExtLua
{
    /// <summary>
    /// Editor of one task script: edit, save, check, run, pause, resume, stop, run one function,
    /// and the script's output with its current line and locals.
    /// </summary>
    public class CUiLuaTask : CBaseUI
    {
        /// <summary>
        /// The buttons and the timer pass only mTask.Name and mScript.Name to the manager, which
        /// looks the running script up by those names at each click or tick.
        /// </summary>
        private CLuaTask mTask = null;
        private CLuaScript mScript = null;
        private Scintilla mscEditor = new Scintilla();
        private TextBox mtbDebug = new TextBox();
        private TextBox mtbVar = new TextBox();
        private ToolStripTextBox mtbFun = new ToolStripTextBox();
        private ToolStripTextBox mtbArgs = new ToolStripTextBox();
        private ToolStripLabel mlbState = new ToolStripLabel();
        private Timer mtState = new Timer();

        public CUiLuaTask(CLuaTask task, CLuaScript script)
        {
            mTask = task;
            mScript = script;
            mscEditor.Dock = DockStyle.Fill;
            // Edits stay in the editor until fnSave; check compiles the editor text, not the saved
            // content.
            mscEditor.Text = script.fnGetContent();
            foreach (TextBox tb in new TextBox[] { mtbDebug, mtbVar })
            {
                tb.Multiline = true;
                tb.ReadOnly = true;
                tb.ScrollBars = ScrollBars.Both;
            }
            mtbDebug.Dock = DockStyle.Fill;
            mtbVar.Dock = DockStyle.Right;
            mtbVar.Width = 200;
            // Horizontal orientation stacks the panels, so the editor is above and the output
            // below.
            SplitContainer scMain = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            scMain.Panel1.Controls.Add(mscEditor);
            scMain.Panel2.Controls.Add(mtbDebug);
            // mtbVar is added after the filling mtbDebug, so WinForms docks it first and it takes
            // its 200 pixels on the right before the fill box gets the rest.
            scMain.Panel2.Controls.Add(mtbVar);

            ToolStrip tsTool = new ToolStrip();
            tsTool.Items.Add("保存", null, (s, e) => fnSave());
            tsTool.Items.Add("检查", null, (s, e) => fnCheck());
            tsTool.Items.Add("运行", null, (s, e) => CMgrLuaTask.Instance.fnRunByName(mTask.Name, mScript.Name));
            tsTool.Items.Add("暂停", null, (s, e) => CMgrLuaTask.Instance.fnPauseByName(mTask.Name, mScript.Name));
            tsTool.Items.Add("继续", null, (s, e) => CMgrLuaTask.Instance.fnResumeByName(mTask.Name, mScript.Name));
            tsTool.Items.Add("停止", null, (s, e) => CMgrLuaTask.Instance.fnStopByName(mTask.Name, mScript.Name));
            tsTool.Items.Add(new ToolStripSeparator());
            // Under Mono an empty ToolStripTextBox is laid out at width 0; the hosted box keeps its width.
            mtbFun.TextBox.MinimumSize = new Size(100, 0);
            mtbArgs.TextBox.MinimumSize = new Size(100, 0);
            tsTool.Items.Add(new ToolStripLabel("函数"));
            tsTool.Items.Add(mtbFun);
            tsTool.Items.Add(new ToolStripLabel("参数"));
            tsTool.Items.Add(mtbArgs);
            // The argument text goes to fnRunFun as typed; any parsing is left to the script
            // object.
            tsTool.Items.Add("运行函数", null, (s, e) => mScript.fnRunFun(mtbFun.Text, mtbArgs.Text));
            tsTool.Items.Add(mlbState);
            // The toolbar is added last, so it docks to the top first and scMain fills what
            // remains below it.
            Controls.Add(scMain);
            Controls.Add(tsTool);

            mtState.Interval = 500;
            // A Windows Forms timer ticks on the UI thread, so the label can be set directly
            // without fnOnUi.
            mtState.Tick += (s, e) => mlbState.Text = "状态:" + CMgrLuaTask.Instance.fnGetTaskState(mTask.Name, mScript.Name);
            mtState.Start();
            // The timer is not a child control, so it has to be disposed here or it keeps ticking
            // after the control is gone.
            Disposed += (s, e) => mtState.Dispose();
            fnShow(true);
        }

        /// <summary>
        /// While shown, the script's output and its line hook come here; hidden, both are handed
        /// back.
        /// </summary>
        public void fnShow(bool bShow)
        {
            if (bShow)
            {
                CMgrLuaTask.Instance.fnSetDebug(mTask.Name, mScript.Name, fnOnDebug, mtbDebug);
            }
            else
            {
                CMgrLuaTask.Instance.fnSetDebug(mTask.Name, mScript.Name, null, null);
            }
        }

        public void fnSave()
        {
            mScript.fnSetContent(mscEditor.Text);
            // The content is set on the script first, so the manager's JSON includes the new text.
            CMgrLuaTask.Instance.fnToJson();
        }

        public string fnCheck()
        {
            // An empty string means the text compiled; anything else is the compiler's message.
            string sError = mTask.fnCompileScript(mScript.Name, mscEditor.Text);
            fnAppend((sError == "") ? "检查通过" : sError);
            return sError;
        }

        /// <summary>
        /// Line -2 is a run error, -1 the end of a run, any other the line about to run.
        /// </summary>
        private void fnOnDebug(int iLine, List<SDebugInfo> lDebugInfo, string sFnStack)
        {
            // For -2, sFnStack carries the error text and stack; for -1, nothing but the fact that
            // the run ended is shown.
            if (iLine == -2)
            {
                fnAppend(sFnStack);
            }
            else if (iLine == -1)
            {
                fnAppend("运行结束");
            }
            else
            {
                string sVar = "行:" + iLine;
                foreach (SDebugInfo info in lDebugInfo)
                {
                    sVar += "\r\n" + string.Join(" ", info.fnToString());
                }
                // The pane is replaced at each line, so it always shows the locals of the latest
                // line only.
                fnOnUi(() => mtbVar.Text = sVar);
            }
        }

        private void fnAppend(string sText)
        {
            // A line break goes in only when the box already has text, so the first entry has no
            // blank line before it.
            fnOnUi(() => mtbDebug.AppendText(((mtbDebug.Text.Length != 0) ? "\r\n" : "") + sText));
        }

        private void fnOnUi(Action action)
        {
            try
            {
                // Invoke waits until the UI thread has run the action, so the caller is held for
                // that long.
                if (InvokeRequired)
                {
                    Invoke(action);
                }
                else
                {
                    action();
                }
            }
            catch (Exception ex)
            {
                // A failed update is logged and dropped, so nothing is thrown back into the
                // caller.
                CLog.fnException(ex);
            }
        }
    }
}
