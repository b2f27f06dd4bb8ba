using System.IO;
using AutoMate.Core;

/// <summary>Runs steps as the example does: a task file through the host's runner.</summary>
public static class Tasks
{
    public static TaskRunner NewRunner() { return new TaskRunner(typeof(AutoMate.Plugins.Email.EmailPlugin).Assembly); }

    /// <summary>Runs the steps; Output holds what the runner printed, the runner's context what the steps wrote.</summary>
    public static TaskRunner Run(string steps, out string output, TaskRunner runner = null)
    {
        runner = runner ?? NewRunner();
        string task = Path.GetTempFileName();
        File.WriteAllText(task, "<TASK>" + steps + "</TASK>");
        StringWriter writer = new StringWriter();
        runner.RunTask(task, writer, true);
        output = writer.ToString();
        return runner;
    }

    /// <summary>Runs the steps and fails the test on a failing step.</summary>
    public static TaskRunner Run(string steps)
    {
        string output;
        TaskRunner runner = Run(steps, out output);
        Xunit.Assert.DoesNotContain("  error", output);
        return runner;
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }
}
