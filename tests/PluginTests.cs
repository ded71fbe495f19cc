/*
 * Runs the plug-in inside a CHost and drives it through host messages and the functions it
 * registers. Most tests build a project with fnProject, sometimes holding tasks made by fnTask,
 * and read results back with fnVar from the variable A.B that scripts set through LC.fnSetVar.
 * Loading a project fills the shared singletons CFunGroupLua, CMgrLua and CMgrLuaTask, so
 * assertions read them directly once the host exists. Work that may finish on another thread, such
 * as start tasks or a script looping until stopped, is awaited with fnWait or Thread.Join.
 */
using ExtLua;
using PRISATRO.Common;
using PRISATROBase;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using static ExtLua.Tests.Helper;

namespace ExtLua.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Shared script: main stores 'main:' plus its input in A.B and returns true and the input
        /// plus '!', while f stores its two arguments joined; input 'p' makes A.B 'main:p'.
        /// </summary>
        const string Code = "function main(a)\r\n LC.fnSetVar('A.B', 'main:' .. a)\r\n return true, a .. '!'\r\nend\r\n" +
                            "function f(x, y)\r\n LC.fnSetVar('A.B', x .. y)\r\nend";

        [Fact]
        public void LoadGivesTheFunctionGroupAndBothForms()
        {
            // Appending the extension to a temporary file name gives a path with no existing
            // project, so the defaults are what get checked.
            CHost host = new CHost(Path.GetTempFileName() + ".prisatro");
            Assert.Equal("ExtLua", host.mApi.Name);
            Assert.Equal("LUA脚本编辑", host.mApi.Description);
            Assert.Equal("Lua", host.mlFunGroup[0].Name);
            Assert.IsType<CFormLua>(host.mlForms[0]);
            Assert.IsType<CFormLuaTask>(host.mlForms[1]);
            // A new project gets the plug-in's node and an empty task list.
            CCfgBase lua = host.mcfgProject.fnGetNodeByName(LuaDefine.Lua_Define);
            Assert.NotNull(lua.fnGetNodeByName(LuaDefine.Lua_Task));
            Assert.Empty(CMgrLuaTask.Instance.mlLuaTask);
        }

        [Fact]
        public void LoadProjectMakesScriptsFunctionsAndReadsTasks()
        {
            CHost host = new CHost(fnProject(Code, fnTask("T", "r", "function main() end")));
            List<string> names = CFunGroupLua.Instance.mListFun.ConvertAll(f => f.m_default.Name);
            // The loaded script is listed first as 'G.s', ahead of three fixed functions.
            Assert.Equal(new List<string> { "G.s", "LuaStop", "RunTask", "CallTaskFun" }, names);
            CCfgBase fun = CFunGroupLua.Instance.mListFun[0].m_default;
            Assert.Equal(LuaDefine.Lua_Input, fun.fnGetNodeByName("in").Descript);
            Assert.Equal(LuaDefine.Lua_Output, fun.fnGetNodeByName("out").Descript);
            // A task loaded with the project puts an LLuaTask at the front of the static call
            // list.
            Assert.IsType<LLuaTask>(CMgrLua.ListLuaCall[0]);
            Assert.Equal("T", CMgrLuaTask.Instance.mlLuaTask[0].Name);
            // Editors are set again on the loaded nodes.
            CCfgBase group = CMgrLua.Instance.m_cfgRun.fnGetNodeByName(LuaDefine.Lua_Group);
            Assert.Equal(ELEditType.Editor_Name, group.SubNodes[0].mEditType);
            // Task edits are written back into the project.
            CMgrLuaTask.Instance.mlLuaTask[0].Name = "T2";
            // fnToJson writes the task list into the Lua_Task node's value, which is where the
            // rename is then found.
            CMgrLuaTask.Instance.fnToJson();
            Assert.Contains("\"Name\":\"T2\"", CMgrLua.Instance.m_cfgRun.fnGetNodeByName(LuaDefine.Lua_Task).Value);
        }

        [Fact]
        public void TreeTemplatesComeFromThePlugin()
        {
            CHost host = new CHost(fnProject(Code));
            CCfgBase root = CMgrLua.Instance.m_cfgRun;
            // RClickNew returns a template child suited to the clicked node: a group under the
            // root, a script under a group, and null under a script.
            CCfgBase group = (CCfgBase)host.fnUploadMessage("RClickNew", root);
            Assert.Equal(LuaDefine.Lua_Group, group.Name);
            CCfgBase script = (CCfgBase)host.fnUploadMessage("RClickNew", group);
            Assert.Equal(LuaDefine.Lua_Srcrip, script.Name);
            // The script template's text is stored compressed and base64-encoded in Descript, so
            // it is decoded before looking for the main stub.
            Assert.Contains("function main()", CConvent.fnDecompress(CConvent.fnFromBase64(script.Descript)));
            Assert.Null(host.fnUploadMessage("RClickNew", script));
            // RClickNewItems with an item kind yields an input or output item for the script.
            Assert.Equal(LuaDefine.Lua_Input, ((CCfgBase)host.fnUploadMessage("RClickNewItems", script, LuaDefine.Lua_Input)).Name);
            Assert.Equal(LuaDefine.Lua_Output, ((CCfgBase)host.fnUploadMessage("RClickNewItems", script, LuaDefine.Lua_Output)).Name);
        }

        [Fact]
        public void EditorChoicesAndArgumentRows()
        {
            CHost host = new CHost(fnProject(Code, fnTask("T", "r", "function go(a, b)\r\nend\r\nfunction main() end")));
            CCfgBase names = new CCfgBase();
            // Msg_TL_EventEditBegin fills the given node with choices for the named editor:
            // function names, task functions nested under task and script, or scripts under each
            // task.
            host.mApi.fnSendMessage("Msg_TL_EventEditBegin", LuaDefine.Lua_Name, names);
            Assert.Equal(new List<string> { "G.s", "LuaStop", "RunTask", "CallTaskFun" }, names.SubNodes.ConvertAll(n => n.Name));
            CCfgBase funs = new CCfgBase();
            host.mApi.fnSendMessage("Msg_TL_EventEditBegin", LuaDefine.LuaTaskFun, funs);
            // The task script defines go and main, listed in that order under the nodes for task T
            // and its script r.
            Assert.Equal(new List<string> { "go", "main" }, funs.SubNodes[0].SubNodes[0].SubNodes.ConvertAll(n => n.Name));
            CCfgBase scripts = new CCfgBase();
            host.mApi.fnSendMessage("Msg_TL_EventEditBegin", LuaDefine.LuaScriptName, scripts);
            Assert.Equal("r", scripts.fnGetNodeByName("T").SubNodes[0].Name);

            // A cell whose value editor is the task-function combo asks for argument rows;
            // 'T.r.go' yields rows a and b from go's parameter list.
            CCfgBase cell = new CCfgBase("任务函数", "T.r.go").fnSetValueEditor(ELEditType.ENOTEMPTYCOMBO, LuaDefine.LuaTaskFun);
            CCfgBase args = (CCfgBase)host.mApi.fnSendMessage("Msg_TL_NewArgs", cell);
            Assert.Equal(new List<string> { "a", "b" }, args.SubNodes.ConvertAll(n => n.Name));
            // The same value without that editor gives no rows.
            Assert.Null(host.mApi.fnSendMessage("Msg_TL_NewArgs", new CCfgBase("x", "T.r.go")));
        }

        [Fact]
        public void RunLuaAndCallLuaFunRunGlobalScripts()
        {
            CHost host = new CHost(fnProject(Code));
            // Task_RunLua takes 'Lua.group.script' and an input string and runs main, so A.B
            // becomes 'main:p'.
            host.mApi.fnSendMessage("Task_RunLua", "Lua.G.s", "p");
            Assert.Equal("main:p", fnVar(host, "A.B"));
            // CallLuaFun runs a named function of the same script with the list as its arguments;
            // f('1','2') stores '12'.
            host.mApi.fnSendMessage("CallLuaFun", "Lua.G.s", "f", new List<string> { "1", "2" });
            Assert.Equal("12", fnVar(host, "A.B"));
            // A name of one segment, or one not loaded, runs nothing.
            host.mApi.fnSendMessage("Task_RunLua", "G", "q");
            host.mApi.fnSendMessage("Task_RunLua", "Lua.G.none", "q");
            Assert.Equal("12", fnVar(host, "A.B"));
        }

        [Fact]
        public void InitAndExitTasksRun()
        {
            // Of the two tasks with the same script name, the test expects only S, marked
            // IsStartRun, to run at start; its value is awaited because it may arrive after the
            // host is built.
            CLuaTask start = fnTask("S", LuaDefine.Lua_TaskInit, "function main() LC.fnSetVar('A.B', 'init') end");
            start.IsStartRun = true;
            CLuaTask other = fnTask("O", LuaDefine.Lua_TaskInit, "function main() LC.fnSetVar('A.B', 'other') end");
            CLuaTask exit = fnTask("E", "x", "function main() LC.fnSetVar('A.B', 'exit') end");
            // The exit flag sits on the script rather than on the task, and the check straight
            // after fnExit expects its value to be set already.
            exit.ListScript[0].IsExitRun = true;
            CHost host = new CHost(fnProject(Code, start, other, exit));
            Assert.True(fnWait(() => fnVar(host, "A.B") == "init"));
            host.fnExit();
            Assert.Equal("exit", fnVar(host, "A.B"));
        }

        [Fact]
        public void ScriptRunsAsPlatformFunction()
        {
            CHost host = new CHost(fnProject(Code));
            // The interface is copied and attached to the host before running; the in value 'v'
            // goes to main, and its second result lands in the out row as 'v!'.
            IFun fun = ((IFun)host.fnUploadMessage("Fun_GetInterfaceByName", "Lua", "G.s")).fnCopy();
            host.fnAddChild(fun);
            List<CCfgBase> param = new List<CCfgBase> { new CCfgBase("in", "v"), new CCfgBase("out", "") };
            Assert.True(fun.fnExecute(param));
            Assert.Equal("v!", param[1].Value);
            Assert.Equal("main:v", fnVar(host, "A.B"));
            // A function whose script is gone fails.
            CFunGroupLua.Instance.mdScript.Clear();
            Assert.False(fun.fnExecute(param));
        }

        [Fact]
        public void LuaStopAndAFlowsStopEndRunningScripts()
        {
            // The script loops until LC.fnIsStop reports a stop and then returns 'stopped', so a
            // finished run shows the stop reached it.
            CHost host = new CHost(fnProject("function main(a)\r\n while not LC.fnIsStop() do LC.fnDelay(10) end\r\n return true, 'stopped'\r\nend"));
            IFun stop = CFunGroupLua.Instance.mListFun.Find(f => f.m_default.Name == "LuaStop");
            // Tries both ways of stopping: first LuaStop by script name, then the flow's own
            // fnStop on the running copy.
            foreach (bool bFlowStop in new bool[] { false, true })
            {
                IFun fun = CFunGroupLua.Instance.mListFun[0].fnCopy();
                List<CCfgBase> param = new List<CCfgBase> { new CCfgBase("in", ""), new CCfgBase("out", "") };
                // fnExecute blocks while the script loops, so it runs on its own thread; one entry
                // in mdExecuteLua shows the script has started.
                Thread run = new Thread(() => fun.fnExecute(param));
                run.Start();
                Assert.True(fnWait(() => CFunGroupLua.Instance.mdExecuteLua.Count == 1));
                // Gives the script time to enter its loop before the stop is sent.
                Thread.Sleep(50);
                if (bFlowStop)
                {
                    fun.fnStop();
                }
                else
                {
                    // A stop of another script leaves this one running.
                    stop.fnExecute(new List<CCfgBase> { new CCfgBase("LuaName", "G.x") });
                    // Join returning false after 200 ms shows the thread still runs after the stop
                    // aimed at G.x.
                    Assert.False(run.Join(200));
                    stop.fnExecute(new List<CCfgBase> { new CCfgBase("LuaName", "G.s") });
                }
                Assert.True(run.Join(5000));
                Assert.Equal("stopped", param[1].Value);
            }
        }

        [Fact]
        public void RunTaskAndCallTaskFun()
        {
            CHost host = new CHost(fnProject(Code, fnTask("T", "r", "function main() LC.fnSetVar('A.B', 'run') end\r\nfunction go(a, b) LC.fnSetVar('A.B', a .. b) end")));
            IFun runTask = CFunGroupLua.Instance.mListFun.Find(f => f.m_default.Name == "RunTask");
            // RunTask needs both task and script: 'T' alone fails, while 'T.r' starts main, whose
            // effect is awaited.
            Assert.False(runTask.fnExecute(new List<CCfgBase> { new CCfgBase("任务名称", "T") }));
            Assert.True(runTask.fnExecute(new List<CCfgBase> { new CCfgBase("任务名称", "T.r") }));
            Assert.True(fnWait(() => fnVar(host, "A.B") == "run"));

            IFun callFun = CFunGroupLua.Instance.mListFun.Find(f => f.m_default.Name == "CallTaskFun").fnCopy();
            host.fnAddChild(callFun);
            CCfgBase cfg = new CCfgBase("任务函数", "T.r.go");
            // A value starting with '#' is read from variable A.B, here 'run', while 'lit' passes
            // as plain text, so go stores 'runlit'.
            cfg.fnSetValue("a", "#A.B");
            cfg.fnSetValue("b", "lit");
            Assert.True(callFun.fnExecute(new List<CCfgBase> { cfg }));
            Assert.Equal("runlit", fnVar(host, "A.B"));
            // A name without a function part fails.
            Assert.False(callFun.fnExecute(new List<CCfgBase> { new CCfgBase("任务函数", "T.r") }));
        }
    }
}
