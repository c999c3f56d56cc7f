// Stand-in for the host program's SDK (LpSdk, LpAction), which can't be had: only what the plug-in uses.
using LpAction;
using LpSdk.Enum;
using System.Collections.Generic;
using System.Windows.Forms;

namespace LpSdk
{
    public interface IActionPlugin
    {
        string PluginName { get; }
        bool SuportHTTP { get; }
        string CheckAction(List<VariableInfo> varInfo, PluginAction plugin);
        UserControl CreateUI(PluginAction plugin);
        string DoAction(IDocument doc, List<VariableInfo> varInfo, PluginAction plugin);
    }

    /// <summary>The host's task document; the plug-in only receives it.</summary>
    public interface IDocument
    {
    }

    public class VariableInfo
    {
        public string VariableName = "";
        public VariableType VariableType;
        public string VariableStr = "";
        public int VariableInt;
        public List<string> VariableList = new List<string>();
        public bool ReadOnly;
    }
}

namespace LpSdk.Enum
{
    public enum VariableType
    {
        String,
        Int,
        List
    }
}

namespace LpSdk.UI
{
    /// <summary>The host's variable picker: shows no form, ignores the flags and gives the names of
    /// the host's variables, which the host's part hands it.</summary>
    public static class ShowSelectVariableFrm
    {
        public static List<string> VariableNames = new List<string>();

        public static List<string> Invoke(bool flag1, bool flag2, bool flag3, bool flag4, bool flag5)
        {
            return new List<string>(VariableNames);
        }
    }
}

namespace LpAction
{
    public class PluginAction
    {
        public string PluginTag = "";
    }
}
