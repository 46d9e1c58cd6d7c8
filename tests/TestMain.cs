using System.Reflection;

namespace FTSWTool.Tests
{
    /// <summary>
    /// Runs NUnit's console runner on this assembly from its own folder, so that
    /// Application.StartupPath, where the tool keeps its files, is the test output folder.
    /// </summary>
    static class TestMain
    {
        static int Main(string[] args)
        {
            string[] runnerArgs = new string[args.Length + 3];
            runnerArgs[0] = Assembly.GetExecutingAssembly().Location;
            runnerArgs[1] = "-nologo";
            runnerArgs[2] = "-domain=None";
            args.CopyTo(runnerArgs, 3);
            int result = NUnit.ConsoleRunner.Runner.Main(runnerArgs);
            // Threads left by the forms and the pedals' readers must not keep the run alive.
            System.Environment.Exit(result);
            return result;
        }
    }
}
