using LitJson;
using LpAction;
using PythonPlugin;
using System;
using System.IO;
using System.Linq;
using Xunit;

// Python.PythonExePath, `Path` and the Plugins folder are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PythonPlugin.Tests
{
    static class Plugins
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory + "Plugins" + Path.DirectorySeparatorChar;

        /// <summary>Empties Plugins, then writes the scripts given as name, code pairs.</summary>
        public static void Reset(params string[] scripts)
        {
            if (Directory.Exists(Dir))
                Directory.Delete(Dir, true);
            Directory.CreateDirectory(Dir);
            for (int i = 0; i < scripts.Length; i += 2)
                File.WriteAllText(Dir + scripts[i] + ".py", scripts[i + 1]);
        }

        public static PluginAction Action(string fileName, params string[] vars)
        {
            return new PluginAction { PluginTag = JsonMapper.ToJson(new Config { FileName = fileName, VarList = vars.ToList() }) };
        }
    }
}
