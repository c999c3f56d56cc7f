/*
 * Settings for a Python action, stored as JSON in the action's tag.
 */
using System.Collections.Generic;

namespace PythonPlugin
{
    public class Config
    {
        public string FileName = "";
        public List<string> VarList = new List<string>();
        public int FileType = 0;
    }
}
