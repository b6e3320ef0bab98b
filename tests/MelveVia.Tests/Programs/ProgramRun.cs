using System.Diagnostics;

namespace MelveVia.Tests.Programs
{
    // Starts a program of the repository from its own output folder, which the build lays beside
    // this project's (the test project references the programs for the build order only).
    internal static class ProgramRun
    {
        private static readonly string TestProject = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", ".."));

        public static string OutputFolder(string part)
        {
            return Path.GetFullPath(Path.Combine(TestProject, "..", "..", part, Path.GetRelativePath(TestProject, AppContext.BaseDirectory)));
        }

        public static Process Start(string dll, string workingDirectory, IEnumerable<string> arguments, IDictionary<string, string>? environment = null)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(dll);
            foreach (var argument in arguments)
            {
                info.ArgumentList.Add(argument);
            }

            foreach (var (name, value) in environment ?? new Dictionary<string, string>())
            {
                info.Environment[name] = value;
            }

            return Process.Start(info)!;
        }

        // Runs the program to its end; returns its exit code and what it wrote.
        public static (int ExitCode, string Output) Run(string dll, string workingDirectory, IEnumerable<string> arguments, IDictionary<string, string>? environment = null)
        {
            using var process = Start(dll, workingDirectory, arguments, environment);
            var error = process.StandardError.ReadToEndAsync();
            var output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(120_000))
            {
                process.Kill(true);
                throw new TimeoutException($"{dll} did not end.");
            }

            return (process.ExitCode, output + error.Result);
        }
    }
}
