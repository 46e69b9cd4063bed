using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace Tests
{
    // Each test runs dataRequestModule.exe under Mono, as the web site does, on its own copy of tests/data.
    public abstract class RunsTheProgram : IDisposable
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        // The days of D001's employment, 01/06/2020 to 01/20/2020, with no log in the sample explogs.dbf.
        protected static readonly string[] D001MissingLogs = { "01/08/2020", "01/11/2020", "01/12/2020", "01/13/2020", "01/14/2020", "01/16/2020", "01/17/2020", "01/18/2020", "01/19/2020" };
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "dataRequestModule-" + Guid.NewGuid());

        protected RunsTheProgram()
        {
            string data = Path.Combine(Bin, "data");
            foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Dir, file.Substring(data.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        // A line of the protocol: base64 of the URL-encoded text.
        protected static string Line(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Uri.EscapeDataString(text)));
        }

        protected static string Decode(string answer)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(answer));
        }

        // The records of an answer's JSON list.
        protected static List<Dictionary<string, object>> Records(string answer)
        {
            return new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(answer.Substring(answer.IndexOf('[')));
        }

        // Sends each text as a line on standard input; gives back the lines printed.
        protected string[] Send(params string[] texts)
        {
            return Run("", texts.Select(Line));
        }

        protected string[] Run(string argument, IEnumerable<string> input)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "dataRequestModule.exe") + "\" " + argument)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.EnvironmentVariables["VFPCMDS_ROOT"] = Dir;
            start.EnvironmentVariables["LC_ALL"] = "C";
            using (Process program = Process.Start(start))
            {
                foreach (string line in input) program.StandardInput.WriteLine(line);
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim('\uFEFF', '\r')).ToArray();
            }
        }
    }
}
