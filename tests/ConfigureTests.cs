/*
 * Drives the plug-in's settings control without showing it, reaching its private controls by field
 * name and raising Click through the protected OnClick. It checks that the script list is filled
 * from the Plugins folder and that picked variables are added once and written into PluginTag as
 * JSON straight away. It also checks that removing one updates the tag and that saved settings are
 * loaded without being rewritten.
 */
using LitJson;
using LpAction;
using LpSdk;
using LpSdk.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PythonPlugin.Tests
{
    public class ConfigureTests
    {
        static T Field<T>(Control ui, string name)
        {
            // A field name the control lacks makes GetField return null, so the call throws and
            // the test fails rather than passing silently.
            return (T)typeof(PythonUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui);
        }

        static void Click(Control c)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void CreateUI_ListsScripts_AddsPickedVariablesOnce_AndRemovesOne()
        {
            IActionPlugin plugin = new Python();
            Plugins.Reset("one", "", "two", "");
            ShowSelectVariableFrm.VariableNames = new List<string> { "A", "B" };
            PluginAction action = new PluginAction();

            using (Control ui = plugin.CreateUI(action))
            {
                ComboBox scripts = Field<ComboBox>(ui, "cbPluginName");
                ListBox vars = Field<ListBox>(ui, "lbVarList");
                // The order in which the folder yields files is not relied on, so the items are
                // sorted before comparing.
                Assert.Equal(new object[] { "one", "two" }, scripts.Items.Cast<object>().OrderBy(u => u));
                Assert.Equal(0, scripts.SelectedIndex);
                Assert.Equal(Python.PythonExePath, Field<Label>(ui, "lbPythonPathTips").Text);

                Click(Field<Control>(ui, "select1"));
                // The picker returns A and B both times, yet only two items remain, so repeated
                // names are skipped.
                Click(Field<Control>(ui, "select1"));
                Config config = JsonMapper.ToObject<Config>(action.PluginTag);
                Assert.Equal(scripts.SelectedItem, config.FileName);
                Assert.Equal(new[] { "A", "B" }, config.VarList);
                Assert.Equal(2, vars.Items.Count);

                vars.SelectedItem = "A";
                Click(Field<Button>(ui, "btnRemove"));
                Assert.Equal(new[] { "B" }, JsonMapper.ToObject<Config>(action.PluginTag).VarList);
            }
        }

        [Fact]
        public void CreateUI_ShowsSavedSettings_AndKeepsThem()
        {
            IActionPlugin plugin = new Python();
            Plugins.Reset("one", "", "two", "");
            PluginAction action = Plugins.Action("two", "X", "Y");
            string saved = action.PluginTag;

            using (Control ui = plugin.CreateUI(action))
            {
                Assert.Equal("two", Field<ComboBox>(ui, "cbPluginName").SelectedItem);
                Assert.Equal(new object[] { "X", "Y" }, Field<ListBox>(ui, "lbVarList").Items.Cast<object>());
                // Filling the controls from the tag must not change its text.
                Assert.Equal(saved, action.PluginTag);
            }
        }
    }
}
