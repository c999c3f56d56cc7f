/*
 * Runs real Python scripts from the Plugins folder through the plug-in. The echo script reveals
 * what DoAction sends and how it applies the JSON the script prints. Chosen variables go out
 * URL-encoded, and each returned name that matches a writable variable is written back by type,
 * while read-only variables and null values are left alone. A long payload travels through a
 * temporary file that is removed afterwards. Bad output throws and leaves variables unchanged, and
 * the last test pins which Path entry supplies python.exe.
 */
using LpSdk;
using LpSdk.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PythonPlugin.Tests
{
    public class RunTests
    {
        // Adds "!" to texts, 1 to counters and "x" to lists; also names a read-only variable R,
        // a variable O that was not sent (given the first argument) and N as null.
        const string Echo = @"import json, os, sys, urllib.parse
a = sys.argv[1]
if os.path.isfile(a):
    a = open(a, encoding='utf-8-sig').read()
v = json.loads(urllib.parse.unquote(a))
out = {k: x + 1 if isinstance(x, int) else x + ['x'] if isinstance(x, list) else x + '!' for k, x in v.items()}
out.update(R='changed', O=sys.argv[1], N=None)
print(json.dumps(out))
";

        static VariableInfo Text(string name, string value, bool readOnly = false)
        {
            return new VariableInfo { VariableName = name, VariableType = VariableType.String, VariableStr = value, ReadOnly = readOnly };
        }

        [Fact]
        public void DoAction_SendsChosenVariables_AndWritesBackTheWritableOnes()
        {
            IActionPlugin plugin = new Python();
            Plugins.Reset("echo", Echo);
            // O is not among the chosen names, yet it receives the script's first argument, so
            // write-back is not limited to the variables sent. E checks that an empty list still
            // goes out and comes back.
            List<VariableInfo> vars = new List<VariableInfo>
            {
                Text("T", "a b+c \"q\" 中"),
                new VariableInfo { VariableName = "C", VariableType = VariableType.Int, VariableInt = 41 },
                new VariableInfo { VariableName = "L", VariableType = VariableType.List, VariableList = new List<string> { "1", "2" } },
                Text("R", "ro", true),
                Text("O", ""),
                Text("N", "keep"),
                new VariableInfo { VariableName = "E", VariableType = VariableType.List },
            };

            Assert.Equal("Python插件:echo执行成功！", plugin.DoAction(null, vars, Plugins.Action("echo", "T", "C", "L", "R", "N", "E")));

            Assert.Equal("a b+c \"q\" 中!", vars[0].VariableStr);
            Assert.Equal(42, vars[1].VariableInt);
            Assert.Equal(new[] { "1", "2", "x" }, vars[2].VariableList);
            Assert.Equal("ro", vars[3].VariableStr);
            // The argument starts with %7b, the percent-encoded opening brace, so the JSON is
            // URL-encoded with lowercase hex before it reaches the script.
            Assert.StartsWith("%7b", vars[4].VariableStr);
            Assert.Equal("keep", vars[5].VariableStr);
            Assert.Equal(new[] { "x" }, vars[6].VariableList);
        }

        [Fact]
        public void DoAction_PassesALongPayloadThroughATempFile_AndDeletesIt()
        {
            IActionPlugin plugin = new Python();
            Plugins.Reset("echo", Echo);
            // 30,001 characters, long enough that the argument becomes the path of a temp file,
            // which the script reads back.
            string text = new string('y', 15000) + " " + new string('z', 15000);
            List<VariableInfo> vars = new List<VariableInfo> { Text("T", text), Text("O", "") };

            plugin.DoAction(null, vars, Plugins.Action("echo", "T"));

            Assert.Equal(text + "!", vars[0].VariableStr);
            Assert.StartsWith(Path.GetTempPath(), vars[1].VariableStr);
            // The file named by the argument is gone once DoAction returns.
            Assert.False(File.Exists(vars[1].VariableStr));
        }

        [Fact]
        public void DoAction_ReportsScriptFailures()
        {
            IActionPlugin plugin = new Python();
            // silent prints nothing, text prints a non-JSON line and half prints 3.5 for an
            // integer variable. The first gives the script-error message and the other two the
            // syntax-problem message.
            Plugins.Reset("silent", "pass", "text", "print('hello')", "half", "print('{\"C\": 3.5}')");
            List<VariableInfo> vars = new List<VariableInfo> { new VariableInfo { VariableName = "C", VariableType = VariableType.Int } };

            Assert.StartsWith("脚本错误", Assert.Throws<Exception>(() => plugin.DoAction(null, vars, Plugins.Action("silent", "C"))).Message);
            Assert.StartsWith("您使用的Python插件存在语法或其它问题", Assert.Throws<Exception>(() => plugin.DoAction(null, vars, Plugins.Action("text", "C"))).Message);
            Assert.StartsWith("您使用的Python插件存在语法或其它问题", Assert.Throws<Exception>(() => plugin.DoAction(null, vars, Plugins.Action("half", "C"))).Message);
            // Even the partly valid output leaves C at 0, so nothing is written back on failure.
            Assert.Equal(0, vars[0].VariableInt);
        }

        [Fact]
        public void LoadPythonPath_TakesTheFirstPythonEntryHoldingPythonExe()
        {
            string oldPath = Environment.GetEnvironmentVariable("Path"), found = Python.PythonExePath;
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // tools holds python.exe but lacks Python in its name, and Python-empty has no
            // executable, so Python2 is the first entry that qualifies, ahead of python3.
            string[] dirs = { Path.Combine(root, "tools"), Path.Combine(root, "Python-empty"), Path.Combine(root, "Python2"), Path.Combine(root, "python3") };
            foreach (string d in dirs)
                Directory.CreateDirectory(d);
            foreach (int i in new[] { 0, 2, 3 })
                File.WriteAllText(Path.Combine(dirs[i], "python.exe"), "");
            try
            {
                Environment.SetEnvironmentVariable("Path", string.Join(";", dirs));
                Python.LoadPythonPath();
                Assert.Equal(Path.Combine(dirs[2], "python.exe"), Python.PythonExePath);
            }
            finally
            {
                Environment.SetEnvironmentVariable("Path", oldPath);
                Python.PythonExePath = found;
                Directory.Delete(root, true);
            }
        }
    }
}
