// The start: plays the host program for a task file.
//   dotnet run --project example -- TASK.xml              describe and run each step
//   dotnet run --project example -- --describe TASK.xml   describe each step and show it saved back
//   dotnet run --project example -- --exceptions          list each action's declared exceptions
using System;
using AutoMate.Core;
using AutoMate.Plugins;

public static class Program
{
    public static int Main(string[] args)
    {
        TaskRunner runner = new TaskRunner(typeof(AutoMate.Plugins.Email.EmailPlugin).Assembly);
        if (args.Length == 1 && args[0] == "--exceptions")
        {
            foreach (ActionInfo action in runner.Actions)
            {
                Console.WriteLine(action.GetType().Name + ":");
                foreach (AutoMateException e in runner.DeclaredExceptions(action))
                    Console.WriteLine("  " + e.Code + " " + e.GetType().Name + ": " + e.Message);
            }
            return 0;
        }
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Example [--describe] TASK.xml | --exceptions");
            return 2;
        }
        return runner.RunTask(args[args.Length - 1], Console.Out, args[0] != "--describe");
    }
}
