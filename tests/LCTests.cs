/*
 * Checks the LC and LLuaTask functions a Lua script can call by running a main in a fresh
 * interpreter attached to the host. Each main returns true followed by its results, which fill the
 * output nodes in order, and fnRun hands their Values back as strings for a single list
 * comparison. The project from Helper.fnProject supplies the variable A.B, set to "b0", and the
 * script G.s, whose main the tests call through LC.fnExecute.
 */
using ExtLua;
using PRISATRO.Common;
using PRISATROBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;
using static ExtLua.Tests.Helper;

namespace ExtLua.Tests
{
    public class LCTests
    {
        /// <summary>
        /// Runs main of a script in an interpreter of the host, as CMgrLua does, and gives its
        /// results.
        /// </summary>
        static List<string> fnRun(CHost host, string sCode, int iOut)
        {
            CExcuteLUA lua = new CExcuteLUA();
            // The interpreter is attached as a child of the host, so LC calls inside the script
            // reach that host's variables and project.
            host.fnAddChild(lua);
            List<CCfgBase> lOut = new List<CCfgBase>();
            // iOut must equal the number of values main returns after true. The nodes are named
            // o0, o1 and so on, starting empty.
            for (int i = 0; i < iOut; i++)
            {
                lOut.Add(new CCfgBase("o" + i, ""));
            }
            // The script gets no inputs, and mLastError becomes the assertion's message when
            // execution fails.
            Assert.True(lua.fnExecuteScript("t", sCode, new List<CCfgBase>(), lOut), lua.mLastError);
            lua.fnRelease();
            return lOut.ConvertAll(c => c.Value);
        }

        [Fact]
        public void ScriptsReachTheHostAndTheHelpers()
        {
            CHost host = new CHost(fnProject("function main(a) return true, a .. 'o' end\r\nfunction twice(x) return x .. x end"));
            // A 2D table D with rows r1 and r2, each holding column c1. fnGet2DRows and
            // fnGet2DCols read it back.
            CCfgBase table = host.mcfgProject.fnGetNodeByName(CHost.Data2D).fnSetValue("D", "");
            table.fnSetValue("r1", "").fnSetValue("c1", "1");
            table.fnSetValue("r2", "").fnSetValue("c1", "2");
            string sDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var r = fnRun(host, @"function main()
                LC.fnSetVar('A.B', LC.fnGetVar('A.B', 'x') .. '+')
                LC.fnSetMem('g', 'k', 'm')
                LC.fnCreateFolders('" + sDir + @"/sub')
                LC.fnLoadLua('G.s')
                local ok, outs = LC.fnExecute('Lua', 'G.s', {'in'})
                return true, LC.fnGetVar('A.B', ''), LC.fnGetVar('A.none', 'def'), table.concat(LC.fnGet2DRows('D'), ','),
                  table.concat(LC.fnGet2DCols('D'), ','), LC.fnGetMem('g', 'k', '') .. LC.fnGetMem('g', 'no', 'd'),
                  table.concat(LC.fnRegSearch('ab12cd', '(\\d)(\\d)'), ','), table.concat(LC.fnRegGrep('a1b22', '\\d+'), ','),
                  LC.fnRegReplace('a1b2', '\\d', '#'), LC.fnTableToJson(LC.fnJsonToTable('[[""x"",""y""]]')), LC.fnListToJson({'q'}),
                  table.concat(LC.fnGetFolders('" + sDir + @"'), ','), LC.fnGetCurUserRole() .. LC.fnGetRole(), LC.fnGetLanguage('中文'),
                  tostring(ok) .. #outs .. table.concat(outs, '|'), LC.fnCrc16('010300000001') .. LC.fnCrc16('123'), tostring(LC.fnIsStop()),
                  tostring(LC.fnRunTaskByName('g', 'n')), twice('w'), LC.fnGetUser()
              end", 19);
            // A few traces: A.B was "b0" and gains "+"; fnGetMem gives "m" for k and the default
            // "d" for the missing key; fnRegSearch yields the whole match, then its groups
            // ("12,1,2"); fnCrc16 returns the hex text with four hex digits appended, and nothing
            // for '123'; twice shows main can call the script's other functions.
            Assert.Equal(new List<string> { "b0+", "def", "r1,r2", "c1", "md", "12,1,2", "1,22", "a#b#", "[[\"x\",\"y\"]]", "[\"q\"]",
                "sub", "Role_Developer0.0", "中文", "true2in|ino", "010300000001840A", "false", "true", "ww", Environment.UserName }, r);
            // The fnSetVar made inside the script persists in the host after the interpreter is
            // released.
            Assert.Equal("b0+", fnVar(host, "A.B"));
        }

        [Fact]
        public void SavedAndIniBackedVariables()
        {
            CHost host = new CHost(fnProject("function main() return true end"));
            // The ini file sits beside the project file, with the same name.
            string sIni = Path.ChangeExtension(host.msProject, ".ini");
            var r = fnRun(host, @"function main()
                LC.fnSetCfgVar('A.B', 'saved')
                local first = LC.fnGetIniVar('A.B', 'd')
                LC.fnSetIniVar('A.B', 'ini')
                LC.fnSetVar('A.B', 'mem')
                return true, first, LC.fnGetIniVar('A.B', 'd'), LC.fnGetVar('A.B', ''), LC.fnReadIni('" + sIni + @"', 'Local', 'none', 'dflt')
              end", 4);
            // first is "saved" because, before any ini value exists, fnGetIniVar returns the value
            // fnSetCfgVar stored. After fnSetIniVar, fnGetVar gives "ini" even though
            // fnSetVar('mem') came later. A key missing from the ini file gives the default
            // "dflt".
            Assert.Equal(new List<string> { "saved", "ini", "ini", "dflt" }, r);
            // fnSetCfgVar also writes the project file itself.
            Assert.Contains("\"saved\"", File.ReadAllText(host.msProject));
            Assert.Contains("A.B=ini", File.ReadAllText(sIni));
        }

        [Fact]
        public void ExecuteRefusesUnknownFunctionsAndTooManyInputs()
        {
            CHost host = new CHost(fnProject("function main(a) return true, a end"));
            // An unknown function and three inputs for a script with one input both give false. An
            // input written as '#A.B' passes the variable's value, which is "b0".
            var r = fnRun(host, @"function main()
                local a = LC.fnExecute('Lua', 'none', {})
                local b = LC.fnExecute('Lua', 'G.s', {'1', '2', '3'})
                local c, outs = LC.fnExecute('Lua', 'G.s', {'#A.B'})
                local d, outs2 = LC.fnExecute('Lua', 'G.s', {})
                return true, tostring(a) .. tostring(b) .. tostring(c), outs[2] .. '|' .. outs2[2]
              end", 2);
            // An input left out of the second call keeps its declared default.
            Assert.Equal(new List<string> { "falsefalsetrue", "b0|" }, r);
        }

        [Fact]
        public void DebugTickDelayAndRandom()
        {
            CHost host = new CHost(fnProject("function main() return true end"));
            TextBox tb = new TextBox();
            // The handle is created up front so that the debug output can be written to this box.
            tb.CreateControl();
            CExcuteLUA lua = new CExcuteLUA();
            ((LC)lua.mLuaCalled).mtbDebug = tb;
            List<CCfgBase> lOut = new List<CCfgBase> { new CCfgBase("o", "") };
            Assert.True(lua.fnExecuteScript("t", @"function main()
                local t = LC.fnGetTick()
                LC.fnDelay(20)
                LC.fnDebug('一')
                LC.fnDebug('two')
                LC.fnLog('log')
                local n = LC.fnRand(3, 4)
                return true, tostring((LC.fnGetTick() - t) >= 200000) .. n
              end", new List<CCfgBase>(), lOut));
            // A 20 ms delay measured in 100 ns ticks is 200000, so the tick difference must reach
            // it. fnRand(3, 4) must give 3, which Lua turns into the text "3.0".
            Assert.Equal("true3.0", lOut[0].Value);
            // Each fnDebug line is prefixed with a bracketed eight-digit date and a time, and
            // lines are joined with CRLF. fnLog adds nothing to the box.
            Assert.Matches(@"^\[\d{8} [\d:.]+\]一\r\n\[\d{8} [\d:.]+\]two$", tb.Text);
        }

        [Fact]
        public void TaskScriptsAreRunStoppedCalledAndWatched()
        {
            CHost host = new CHost(fnProject("function main() return true end",
                fnTask("T", "r", "function main() while true do LC.fnDelay(10) end end\r\nfunction go(a, b) LC.fnSetVar('A.B', a .. b) end")));
            var r = fnRun(host, @"function main()
                local run = LLuaTask.fnRunTask('T', 'r')
                LC.fnDelay(100)
                local state = LLuaTask.fnGetTaskState('T', 'r')
                local stop = LLuaTask.fnStopTask('T', 'r')
                local call = LLuaTask.fnRunFunction('T', 'r', 'go', {'x', 'y'})
                return true, tostring(run) .. state, tostring(stop) .. LLuaTask.fnGetTaskState('T', 'r'), tostring(call), LLuaTask.fnGetTaskState('N', 'r')
              end", 4);
            // After 100 ms the task reports Run, and after the stop it reports Stop. An unknown
            // task reports "Unknow".
            Assert.Equal(new List<string> { "trueRun", "trueStop", "true", "Unknow" }, r);
            // fnRunFunction passed {'x', 'y'} to go, which set A.B on this host.
            Assert.Equal("xy", fnVar(host, "A.B"));
        }
    }
}
