using System.Reflection;

namespace FTSWTool.Tests
{
    /// <summary>
    /// Runs NUnit's console runner on this assembly from its own folder, so that
    /// Application.StartupPath, where the tool keeps its files, is the test output folder.
    /// </summary>
    static class TestMain
    {
        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern void _exit(int status);

        static int Main(string[] args)
        {
            string[] runnerArgs = new string[args.Length + 3];
            runnerArgs[0] = Assembly.GetExecutingAssembly().Location;
            runnerArgs[1] = "-nologo";
            runnerArgs[2] = "-domain=None";
            args.CopyTo(runnerArgs, 3);
            int result = NUnit.ConsoleRunner.Runner.Main(runnerArgs);
            // Threads left in native calls by the forms and the stand-in must not keep the run
            // alive, and Mono's own shutdown waits for them.
            System.Console.Out.Flush();
            _exit(result);
            return result;
        }
    }
}
