/*
 * Checks the plug-in's readiness test in each case it answers: no settings, a missing script file,
 * no chosen variables, ready, and a Python executable that cannot be found.
 */
using LpAction;
using LpSdk;
using System.Collections.Generic;
using Xunit;

namespace PythonPlugin.Tests
{
    public class CheckTests
    {
        [Fact]
        public void CheckAction_SaysWhatIsMissing_OrNullWhenReady()
        {
            IActionPlugin plugin = new Python();
            List<VariableInfo> vars = new List<VariableInfo>();
            Plugins.Reset("ok", "print('{}')");

            Assert.Equal("请先完成Python插件配置", plugin.CheckAction(vars, new PluginAction()));
            Assert.Equal("找不到插件:" + Plugins.Dir + "gone.py", plugin.CheckAction(vars, Plugins.Action("gone", "a")));
            Assert.Equal("请先完成Python插件配置", plugin.CheckAction(vars, Plugins.Action("ok")));
            Assert.Null(plugin.CheckAction(vars, Plugins.Action("ok", "a")));

            string found = Python.PythonExePath;
            // The freshly reset Plugins folder holds no python.exe, so this path fails the check.
            // The value is static and shared, hence the restore below.
            Python.PythonExePath = Plugins.Dir + "python.exe";
            try
            {
                Assert.Equal("本机未安装Python环境或未配置Python 系统环境变量！", plugin.CheckAction(vars, Plugins.Action("ok", "a")));
            }
            finally
            {
                Python.PythonExePath = found;
            }
        }
    }
}
