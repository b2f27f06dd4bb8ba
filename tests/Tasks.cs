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

    /// <summary>An Exchange create step of a task in the mailbox that the step's other attributes name.</summary>
    public static string CreateTask(string mailbox, string subject, int percent)
    {
        return "<AMEXCHANGE ACTIVITY=\"create\" EXCHANGEOBJECTTYPE=\"task\" " + mailbox + ">" +
            "<PROPERTY NAME=\"Subject\" VALUE=\"" + subject + "\" /><PROPERTY NAME=\"PercentComplete\" VALUE=\"" + percent + "\" />" +
            "<PROPERTY NAME=\"StartDate\" VALUE=\"2026-12-21 09:00\" /><PROPERTY NAME=\"DueDate\" VALUE=\"2026-12-23 09:00\" /></AMEXCHANGE>";
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }
}
