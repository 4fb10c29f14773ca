/*
 * Starts example.dll from the test output folder under dotnet and feeds it the whole script on
 * standard input. It reads everything the process prints and fails the test at once if that text
 * holds "Exception" or "error:". The returned Host keeps the text for All, Get, Number and Count,
 * which find each answer by the "PATH = value" line a get prints.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace FreeCameraAndCollision.Tests
{
    /// <summary>
    /// Runs the example in a fresh process with flags and a command script, as the mod's statics
    /// and patches are once a process, and reads what it prints.
    /// </summary>
    internal sealed class Host
    {
        private Host(string output)
        {
            Output = output;
        }

        public string Output { get; }

        public static Host Run(string script, params string[] flags)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "example.dll"));
            foreach (string flag in flags) start.ArgumentList.Add(flag);
            using Process process = Process.Start(start)!;
            process.StandardInput.Write(script);
            process.StandardInput.Close();
            // The output is read to its end before waiting, so a child that fills the pipe cannot
            // block both processes.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // These checks are case-sensitive, so the mod's "[Error: ..." lines that some tests
            // expect do not fail them.
            Assert.DoesNotContain("Exception", output);
            Assert.DoesNotContain("error:", output);
            return new Host(output);
        }

        /// <summary>
        /// The answers to "get PATH", in order.
        /// </summary>
        public string[] All(string path)
        {
            // The prefix includes " = ", so "a.b" does not pick up "a.b.c" lines. "Time.timeScale
            // = 0" gives "0", and a trailing \r from Windows line ends is cut.
            return Output.Split('\n').Where(l => l.StartsWith(path + " = ")).Select(l => l.Substring(path.Length + 3).TrimEnd('\r')).ToArray();
        }

        public string Get(string path, int index = 0)
        {
            string[] all = All(path);
            Assert.True(all.Length > index, "no answer " + index + " to get " + path + " in:\n" + Output);
            return all[index];
        }

        public float Number(string path, int index = 0)
        {
            // Invariant culture, so "0.6" parses the same under any locale.
            return float.Parse(Get(path, index), CultureInfo.InvariantCulture);
        }

        public int Count(string text)
        {
            return Regex.Matches(Output, Regex.Escape(text)).Count;
        }
    }
}
