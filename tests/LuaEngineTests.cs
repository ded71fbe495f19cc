/*
 * Tests the Lua bridge from the C# side. Each test registers a TT instance on a fresh CLua, loads
 * a script that defines main, and calls main with string inputs and a pre-sized output list. The
 * test then compares the filled slots against expected text. TT's methods cover the argument and
 * result types that cross in each direction. TTCall drives a failing call through CExcuteLUA, and
 * the debug callback captures error text and per-line hook reports. Parallel test runs are
 * disabled for the assembly because tests share static state such as CMgrLua.ListLuaCall.
 */
using ExtLua;
using LuaInterface;
using PRISATROBase;
using System;
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExtLua.Tests
{
    /// <summary>
    /// Methods of each argument and result type that CFunctionInfo handles, registered as TT.*.
    /// </summary>
    public class TT
    {
        /// <summary>
        /// Holds the JSON text of the last dictionary passed to fnEcho, so a test can check after
        /// the call what arrived from Lua.
        /// </summary>
        public string msLast = "";
        /// <summary>
        /// Joins all five arguments with '|' so one string shows how each Lua value was converted;
        /// in the scalar test 7.9 arrives as 7 for the int parameter, and the bool prints as True
        /// in C# formatting.
        /// </summary>
        public string fnStr(string s, double d, int i, long l, bool b)
        {
            return s + "|" + d + "|" + i + "|" + l + "|" + b;
        }
        public double fnHalf(double d) { return d / 2; }
        public int fnLen(List<string> l) { return l.Count; }
        /// <summary>
        /// 1L &lt;&lt; 40 is 1099511627776, beyond int range, so this checks that a long survives
        /// the trip; the test expects it back as '1099511627776.0'.
        /// </summary>
        public long fnBig() { return 1L << 40; }
        public bool fnNot(bool b) { return !b; }
        /// <summary>
        /// Splits on commas, so 'a,b,c' returns three items and the third entry seen from Lua is
        /// 'c'.
        /// </summary>
        public List<string> fnSplit(string s) { return new List<string>(s.Split(',')); }
        /// <summary>
        /// Reverses each inner list in a copy, leaving the argument untouched;
        /// {{'1','2'},{'3','4'}} comes back as {{'2','1'},{'4','3'}}, so t[2][1] is '4'.
        /// </summary>
        public List<List<string>> fnFlip(List<List<string>> t)
        {
            List<List<string>> r = new List<List<string>>();
            foreach (var row in t) { var c = new List<string>(row); c.Reverse(); r.Add(c); }
            return r;
        }
        public Dictionary<string, object> fnEcho(Dictionary<string, object> d)
        {
            // Records the dictionary before returning it, letting the test check that key 'k'
            // arrived with value 'v'.
            msLast = CConvent.fnObjectToJson(d);
            return d;
        }
        /// <summary>
        /// The test expects Lua to receive the bool result followed by the out value, read as
        /// 'local ok, o = TT.fnOut('z')', so o[2] is 'zz'.
        /// </summary>
        public bool fnOut(string s, out List<string> lOut)
        {
            lOut = new List<string> { s, s + s };
            return true;
        }
        /// <summary>
        /// Same shape with a plain string out parameter; ' q ' gives ok2 true and s 'q'.
        /// </summary>
        public bool fnTrim(string s, out string sOut)
        {
            sOut = s.Trim();
            return true;
        }
        /// <summary>
        /// The null entry lets the test check that it reaches Lua as nil, giving 'nil1' once joined
        /// with n.
        /// </summary>
        public Dictionary<string, object> fnNone()
        {
            return new Dictionary<string, object> { { "k", null }, { "n", "1" } };
        }
    }

    /// <summary>
    /// Call object for CExcuteLUA; fnCopy gives a fresh instance and fnThrow raises the exception
    /// whose message the error test looks for.
    /// </summary>
    public class TTCall : IScriptCall
    {
        public override IScriptCall fnCopy() { return new TTCall(); }
        public void fnThrow() { throw new InvalidOperationException("boom"); }
    }

    public class LuaEngineTests
    {
        /// <summary>
        /// Every test builds its own engine with the TT methods registered and calls fnRelease at
        /// its end.
        /// </summary>
        static CLua fnNewLua(TT tt)
        {
            CLua lua = new CLua();
            lua.fnRegFunClass(tt);
            return lua;
        }

        /// <summary>
        /// Loads the script, treating an empty string from fnDoString as success, then calls main
        /// with lIn; the tests expect bRet true when main returns true first and false when main
        /// raises an error.
        /// </summary>
        static List<string> fnMain(CLua lua, string sScript, List<string> lIn, int iOut, out bool bRet, out string sError)
        {
            Assert.Equal("", lua.fnDoString(sScript));
            // new string[iOut] yields iOut null entries, so the output list already has the size
            // the results are matched against.
            List<string> lOut = new List<string>(new string[iOut]);
            sError = "";
            bRet = lua.fnCallMain(lIn, ref lOut, ref sError);
            return lOut;
        }

        [Fact]
        public void ScalarArgumentsAndResultsCrossBothWays()
        {
            CLua lua = fnNewLua(new TT());
            var lOut = fnMain(lua, "function main(a) return true, TT.fnStr(a, 2.5, 7.9, 3, true), TT.fnHalf(5), TT.fnBig(), tostring(TT.fnNot(false)) end",
                new List<string> { "中文" }, 4, out bool bRet, out string sError);
            Assert.True(bRet);
            // Numbers come back as Lua formats them: 5 halved is '2.5', and the long from fnBig
            // carries a trailing '.0'.
            Assert.Equal(new List<string> { "中文|2.5|7|3|True", "2.5", "1099511627776.0", "true" }, lOut);
            lua.fnRelease();
        }

        [Fact]
        public void TablesListsAndOutListsCrossBothWays()
        {
            TT tt = new TT();
            CLua lua = fnNewLua(tt);
            var lOut = fnMain(lua, @"function main()
                local l = TT.fnSplit('a,b,c')
                local t = TT.fnFlip({{'1','2'},{'3','4'}})
                local d = TT.fnEcho({k='v', sub={x='1'}, 'p', b=true})
                local ok, o = TT.fnOut('z')
                local ok2, s = TT.fnTrim(' q ')
                local e = TT.fnNone()
                return true, #l .. l[3], t[2][1], d.k .. d.sub.x .. d[1] .. d.b, tostring(ok) .. o[2], TT.fnLen({'x','y'}),
                  tostring(ok2) .. s, tostring(e.k) .. e.n
              end", new List<string>(), 7, out bool bRet, out string sError);
            Assert.True(bRet, sError);
            // Traced: #l .. l[3] is '3c'; d.k .. d.sub.x .. d[1] .. d.b gives 'v1pTrue', so the
            // array entry 'p' becomes key 1 and true returns as True; fnLen of two items reads
            // '2.0'.
            Assert.Equal(new List<string> { "3c", "4", "v1pTrue", "truezz", "2.0", "trueq", "nil1" }, lOut);
            Assert.Contains("\"k\":\"v\"", tt.msLast);
            lua.fnRelease();
        }

        [Fact]
        public void LoadAndRunErrorsAreReported()
        {
            CLua lua = fnNewLua(new TT());
            // A syntax error comes back as text headed by Lua's chunk name built from the script's
            // first line, then the line number.
            Assert.StartsWith("[string \"function main(\"]:1:", lua.fnDoString("function main("));
            string sShown = null;
            // Only callbacks with line -2 are kept; the assertion below expects them to carry the
            // runtime error text.
            lua.fnSetDebug((iLine, l, s) => { if (iLine == -2) sShown = s; });
            var lOut = fnMain(lua, "function main() error('失败') end", new List<string>(), 0, out bool bRet, out string sError);
            Assert.False(bRet);
            Assert.Contains("失败", lua.msLastError);
            Assert.Contains("失败", sShown);
            // A function run on its own tells whether it ran.
            Assert.True(lua.fnCallFunc("print", new List<string> { "x" }));
            // main raises an error here, so fnCallFunc reports false, while print with one
            // argument reports true.
            Assert.False(lua.fnCallFunc("main", new List<string>()));
            lua.fnRelease();
        }

        [Fact]
        public void ExceptionOfACalledMethodReachesTheCallersCatch()
        {
            // TTCall sits in the static list only while CExcuteLUA is built and is cleared
            // straight after, so tests that follow start with an empty list.
            CMgrLua.ListLuaCall.Add(new TTCall());
            CExcuteLUA run = new CExcuteLUA();
            CMgrLua.ListLuaCall.Clear();
            string sShown = "";
            run.fnSetDebug((iLine, l, s) => sShown += s);
            // The script calls TTCall.fnThrow, so the run must fail and the exception message must
            // appear in the debug output.
            bool bRet = run.fnExecuteScript("t", "function main() TTCall.fnThrow() return true end", new List<CCfgBase>(), new List<CCfgBase>());
            Assert.False(bRet);
            Assert.Contains("boom", sShown);
            run.fnRelease();
        }

        [Fact]
        public void HookReportsEachLineWithItsLocals()
        {
            CLua lua = fnNewLua(new TT());
            var lines = new List<int>();
            var locals = new List<string>();
            lua.fnSetDebug((iLine, l, s) =>
            {
                // Negative line numbers are left out so that only executed lines are collected.
                if (iLine < 0) return;
                lines.Add(iLine);
                foreach (var d in l) locals.Add(string.Join(" ", d.fnToString()));
            });
            fnMain(lua, "function main(a)\nlocal n = 41\nn = n + 1\nlocal c = {}\nc.__index = c\nreturn true\nend", new List<string> { "x" }, 0, out bool bRet, out string sError);
            Assert.True(bRet);
            Assert.Equal(new List<int> { 2, 3, 4, 5, 6 }, lines.GetRange(lines.Count - 5, 5));
            Assert.Contains("n LUA_TNUMBER 41", locals);
            // A table that holds itself is shown once, its own entry by type.
            Assert.Contains("c LUA_TTABLE [\"__index=\",\"LUA_TTABLE\"]", locals);
            Assert.Contains("a LUA_TSTRING x", locals);
            lua.fnRelease();
        }
    }
}
