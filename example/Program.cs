/*
 * Plays the host for the Python plug-in from a console. It builds four host variables and shows
 * the plug-in's settings control in a modal form. It then checks and runs the action and prints
 * every variable. Settings live in PluginAction.PluginTag, which is loaded from PluginTag.json
 * beside the executable before the form opens and saved after it closes, so they carry over
 * between runs.
 */
using LpAction;
using LpSdk;
using LpSdk.Enum;
using LpSdk.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Example
{
    /// <summary>
    /// The host's part and no more: its variables, the settings dialog, then check and run.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            IActionPlugin plugin = new PythonPlugin.Python();
            List<VariableInfo> varInfo = new List<VariableInfo>
            {
                new VariableInfo { VariableName = "标题", VariableType = VariableType.String, VariableStr = "hello world" },
                new VariableInfo { VariableName = "计数", VariableType = VariableType.Int, VariableInt = 1 },
                new VariableInfo { VariableName = "列表", VariableType = VariableType.List, VariableList = new List<string> { "a", "b" } },
                new VariableInfo { VariableName = "网址", VariableType = VariableType.String, VariableStr = "http://localhost/", ReadOnly = true },
            };
            // The picker returns a copy of this list on each call, so picking in the form yields
            // these four names.
            ShowSelectVariableFrm.VariableNames = varInfo.Select(u => u.VariableName).ToList();

            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Plugins");
            string tagFile = AppDomain.CurrentDomain.BaseDirectory + "PluginTag.json";
            PluginAction action = new PluginAction();
            // Without a saved file the tag stays empty, which CheckAction reports as unconfigured.
            if (File.Exists(tagFile))
                action.PluginTag = File.ReadAllText(tagFile);

            using (Form form = new Form())
            {
                UserControl ui = plugin.CreateUI(action);
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Top = ui.Height };
                form.Text = plugin.PluginName;
                form.ClientSize = new System.Drawing.Size(ui.Width, ui.Height + ok.Height);
                form.Controls.Add(ui);
                form.Controls.Add(ok);
                form.ShowDialog();
            }
            // Saved however the dialog was closed, since the result of ShowDialog is not looked
            // at.
            File.WriteAllText(tagFile, action.PluginTag);

            string message = plugin.CheckAction(varInfo, action);
            if (message != null)
            {
                Console.WriteLine(message);
                return;
            }
            try
            {
                // doc is passed as null. Failures arrive as exceptions; on success, the writable
                // variables named in the script's output already hold the new values.
                Console.WriteLine(plugin.DoAction(null, varInfo, action));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return;
            }
            foreach (VariableInfo v in varInfo)
                Console.WriteLine("{0} = {1}", v.VariableName, v.VariableType == VariableType.Int ? v.VariableInt.ToString()
                    : v.VariableType == VariableType.List ? string.Join(", ", v.VariableList) : v.VariableStr);
        }
    }
}
