/*
 * Runs a chosen Python script from the Plugins folder as a plugin action and writes the script's
 * JSON reply back into the host's variables. The settings live as JSON in PluginTag: PythonUI
 * writes them and this class reads them back as Config. CheckAction validates the interpreter
 * path, the settings and the script file. DoAction picks the configured variables, and DoPyPlugin
 * encodes them as JSON, starts the interpreter with the script path and the data as arguments,
 * then parses its output. The interpreter path is found by a PATH scan and kept in a static field,
 * which is scanned again whenever it is still empty.
 */
using LitJson;
using LpAction;
using LpSdk;
using LpSdk.Enum;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;

namespace PythonPlugin
{
    public class Python : LpSdk.IActionPlugin
    {
        /// <summary>
        /// Full path to python.exe, empty until LoadPythonPath finds one; it is shared by all
        /// instances and shown by PythonUI.
        /// </summary>
        public static string PythonExePath = "";
        /// <summary>
        /// Runs once before the type is first used, so the path is normally set before CheckAction
        /// or the settings UI reads it.
        /// </summary>
        static Python()
        {
            LoadPythonPath();
        }

        string IActionPlugin.PluginName
        {
            get
            {
                return "Python插件";
            }
        }

        bool IActionPlugin.SuportHTTP
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the action can run, otherwise a message. The checks run in this order:
        /// interpreter, settings present, script file exists, at least one variable chosen; only
        /// the first failing check is reported.
        /// </summary>
        string IActionPlugin.CheckAction(List<VariableInfo> varInfo, PluginAction plugin)
        {
            if (String.IsNullOrEmpty(PythonExePath))
                LoadPythonPath();

            if (!File.Exists(PythonExePath))
                return "本机未安装Python环境或未配置Python 系统环境变量！";
            else if (String.IsNullOrEmpty(plugin.PluginTag))
                return "请先完成Python插件配置";
            else
            {
                Config config = JsonMapper.ToObject<Config>(plugin.PluginTag);
                // The script is found by name alone: FileName "demo" becomes <app
                // base>Plugins\demo.py, the same folder PythonUI lists.
                string pyfile = AppDomain.CurrentDomain.BaseDirectory + "Plugins" + Path.DirectorySeparatorChar + config.FileName + ".py";
                if (!File.Exists(pyfile))
                    return "找不到插件:" + pyfile;
                else if (config.VarList.Count <= 0)
                    return "请先完成Python插件配置";
                else
                    return null;
            }
        }

        UserControl IActionPlugin.CreateUI(PluginAction plugin)
        {
            return new PythonUI(plugin);
        }



        /// <summary>
        /// Unlike CheckAction, this only checks that a path was found, not that the file exists.
        /// Failures surface as exceptions from DoPyPlugin; returning at all means success.
        /// </summary>
        string IActionPlugin.DoAction(IDocument doc, List<VariableInfo> varInfo, PluginAction plugin)
        {
            if (String.IsNullOrEmpty(PythonExePath))
                LoadPythonPath();

            if (String.IsNullOrEmpty(PythonExePath))
                throw new Exception("本机未安装Python环境或未配置Python 系统环境变量！");

            Config config = JsonMapper.ToObject<Config>(plugin.PluginTag);

            List<VariableInfo> setVarInfo = new List<VariableInfo>();
            VariableInfo v;
            // Keeps the order of VarList; a configured name with no matching variable is dropped
            // without error, so a renamed variable is simply not sent.
            foreach (string item in config.VarList)
            {
                v = varInfo.FirstOrDefault(u => u.VariableName == item);
                if (v != null)
                {
                    setVarInfo.Add(v);
                }
            }
            // The full varInfo list is passed so the script can set any writable variable, not
            // only the ones sent to it.
            DoPyPlugin(varInfo, setVarInfo, AppDomain.CurrentDomain.BaseDirectory + "Plugins" + Path.DirectorySeparatorChar + config.FileName + ".py");

            return "Python插件:" + config.FileName + "执行成功！";
        }
        /// <summary>
        /// Packs the chosen variables into a JSON object keyed by variable name and runs the
        /// script. It then copies the returned JSON values onto the matching variables, checking
        /// each value against the variable's declared type.
        /// </summary>
        private static void DoPyPlugin(List<VariableInfo> varInfo, List<VariableInfo> setVarInfo, string pyfile)
        {
            JsonData v = new JsonData();
            foreach (VariableInfo variable in setVarInfo)
            {
                // Only String, Int and List values are written; a variable of any other type is
                // not sent.
                switch (variable.VariableType)
                {
                    case VariableType.String:
                        v[variable.VariableName] = variable.VariableStr;
                        break;
                    case VariableType.Int:
                        v[variable.VariableName] = variable.VariableInt;
                        break;
                    case VariableType.List:
                        v[variable.VariableName] = new JsonData();
                        v[variable.VariableName].SetJsonType(JsonType.Array);
                        foreach (string item in variable.VariableList)
                            v[variable.VariableName].Add(item);
                        break;
                }
            }

            string jsonvar = v.ToJson();

            // URL-encoding keeps quotes and other special characters out of the command line.
            // HttpUtility encodes a space as '+' and a literal '+' as %2b, so turning '+' back
            // into spaces only undoes the space encoding. Example: {"a":"x y"} becomes
            // %7b%22a%22%3a%22x y%22%7d.
            string varStr = HttpUtility.UrlEncode(jsonvar, System.Text.Encoding.UTF8);
            varStr = varStr.Replace("+", " ");
            string args = string.Format("\"{0}\"", pyfile);
            string tempfile = null;
            // Above 30000 characters the encoded data goes into a temp file, and the script gets
            // that file's path as its second argument. This keeps the command under the Windows
            // limit of 32767 characters, so the script must accept both forms.
            if (args.Length + varStr.Length > 30000)//用参数传字符串太长，用文件传递
            {
                tempfile = Path.GetTempFileName();
                Lv.IO.SaveFile(tempfile, varStr, System.Text.Encoding.UTF8);
                args += " \"" + tempfile + "\"";
            }
            else
                args += " \"" + varStr + "\"";

            string outstr = Lv.Process.StartProcess(PythonExePath, "", args, ProcessWindowStyle.Hidden, System.Text.Encoding.UTF8);

            // An empty reply counts as a script failure, and the message includes the exact
            // command so it can be rerun by hand.
            if (outstr == "")
            {
                throw new Exception("脚本错误，请命令行执行以下命令进行测试： \"" + PythonExePath + "\" " + args);
            }

            try
            {
                // Removal is best effort: any error is swallowed, so a locked temp file does not
                // fail an otherwise good run.
                if (tempfile != null && File.Exists(tempfile))
                    File.Delete(tempfile);
            }
            catch { }

            try
            {
                // The reply must be a JSON object whose keys name the variables to update;
                // read-only variables and names missing from the reply stay unchanged.
                JsonData result = JsonMapper.ToObject(outstr);
                foreach (VariableInfo variable in varInfo)
                {
                    if (variable.ReadOnly || !result.Keys.Contains(variable.VariableName))
                        continue;

                    JsonData jv = result[variable.VariableName];
                    if (jv != null)
                    {
                        switch (variable.VariableType)
                        {
                            case VariableType.String:
                                if (jv.IsString)
                                    variable.VariableStr = jv.ToString();
                                else
                                {
                                    throw new Exception(string.Format("文本变量{0}被Py处理成非文本类型", variable.VariableName));
                                }
                                break;
                            case VariableType.Int:
                                // Only values that LitJson reads as int pass; 3.0, or a number too
                                // large for int, raises the exception below.
                                if (jv.IsInt)
                                    variable.VariableInt = int.Parse(jv.ToString());
                                else
                                {
                                    throw new Exception(string.Format("计数器变量{0}被Py处理成非数字类型", variable.VariableName));
                                }
                                break;
                            case VariableType.List:
                                List<string> list = new List<string>();
                                // A non-array value is not an error here: it sets the list to
                                // empty.
                                if (jv.IsArray)
                                {
                                    foreach (JsonData item in jv)
                                        list.Add(item.ToString());
                                }
                                variable.VariableList = list;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while parsing or applying the reply, including the type-mismatch
                // exceptions above, is replaced by a message that carries the script's trimmed
                // output. A script that printed something other than JSON therefore shows that
                // text.
                if (string.IsNullOrEmpty(outstr))
                {
                    throw ex;
                }
                else
                {
                    throw new Exception("您使用的Python插件存在语法或其它问题:" + outstr.Trim());
                }
            }
        }
        /// <summary>
        /// Takes the first PATH entry that contains "python" in any letter case and holds
        /// python.exe. For C:\Python39\Scripts;C:\Python39 the Scripts entry has no python.exe, so
        /// C:\Python39\python.exe is chosen. If nothing matches, PythonExePath keeps its old value.
        /// </summary>
        public static void LoadPythonPath()
        {
            string path = Environment.GetEnvironmentVariable("Path");
            string[] splitPathStr = path.Split(';');
            List<string> pathList = splitPathStr.Where(u => u.ToLower().Contains("python")).ToList();
            foreach (string p in pathList)
            {
                string f = Path.Combine(p, "python.exe");
                if (File.Exists(f))
                {
                    PythonExePath = f;
                    return;
                }
            }
        }
    }
}
