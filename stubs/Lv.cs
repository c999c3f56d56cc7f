// Stand-in for the maker's utility library Lv, which can't be had: the members the plug-in calls.
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;

namespace Lv
{
    public static class Process
    {
        /// <summary>Runs the program with no window, waits for its end and returns its standard
        /// output decoded with the encoding ("" when nothing). Standard error is not captured.</summary>
        public static string StartProcess(string fileName, string workingDirectory, string arguments, ProcessWindowStyle windowStyle, Encoding encoding)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.WorkingDirectory = workingDirectory;
            info.WindowStyle = windowStyle;
            info.CreateNoWindow = true;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.StandardOutputEncoding = encoding;
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }

    public static class IO
    {
        public static void SaveFile(string path, string text, Encoding encoding)
        {
            System.IO.File.WriteAllText(path, text, encoding);
        }
    }
}

namespace Lv.UI
{
    /// <summary>The small clickable picture beside the variable list.</summary>
    public class Select : Control
    {
    }
}
