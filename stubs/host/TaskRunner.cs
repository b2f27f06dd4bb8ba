// Stand-in for the host's task runner: reads a task file's steps, upgrades legacy lines, finds the
// action and activity, binds, describes and runs each step, as the host program would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using AutoMate.Plugins;

namespace AutoMate.Core
{
    public class Step
    {
        public ActionInfo Action { get; set; }
        public ActivityInfo Activity { get; set; }
        public GenericBinder Binder { get; set; }
        public AmlParam Params { get; set; }
    }

    public class TaskRunner
    {
        public const string PActivity = "ACTIVITY";
        private readonly List<ActionInfo> actions;
        private readonly List<Type> activities;

        public TaskRunner(Assembly plugin)
        {
            Type[] types = plugin.GetTypes();
            actions = types.Where(t => t.IsSubclassOf(typeof(ActionInfo)) && !t.IsAbstract).Select(t => (ActionInfo)Activator.CreateInstance(t)).ToList();
            activities = types.Where(t => t.GetCustomAttribute<ActivityAttribute>() != null).ToList();
            Context = new HostContext();
        }

        public HostContext Context { get; private set; }

        public IEnumerable<ActionInfo> Actions { get { return actions; } }

        /// <summary>Reads one step element: upgrade, parameter map, action, activity, then the binder loaded.</summary>
        public Step Read(string stepText)
        {
            foreach (ActionInfo a in actions) stepText = a.UpgradeAML(stepText, 0, 0, 0);
            XElement element = XElement.Parse(stepText);
            string tag = element.Name.LocalName;
            ActionInfo action = actions.FirstOrDefault(a => tag.Equals(a.GetType().GetCustomAttribute<ActionAttribute>().Tag, StringComparison.OrdinalIgnoreCase));
            Type activity = null;
            if (action == null)
            {
                activity = activities.FirstOrDefault(t => Legacy(t) != null && tag.Equals(Legacy(t).ActionTag, StringComparison.OrdinalIgnoreCase));
                if (activity == null) throw new AutoMateException(1000, "Unknown step " + tag + ".");
                action = actions.First(a => a.GetType() == activity.GetCustomAttribute<ActivityAttribute>().BelongsTo);
            }
            foreach (ParameterMapAttribute map in action.GetType().GetCustomAttributes<ParameterMapAttribute>())
            {
                XAttribute old = element.Attributes().FirstOrDefault(x => x.Name.LocalName.Equals(map.From, StringComparison.OrdinalIgnoreCase));
                if (old != null) { old.Remove(); element.SetAttributeValue(map.To, old.Value); }
            }
            AmlParam p = new AmlParam(element);
            List<Type> own = activities.Where(t => t.GetCustomAttribute<ActivityAttribute>().BelongsTo == action.GetType()).ToList();
            if (activity == null && p.Has(PActivity))
            {
                activity = own.FirstOrDefault(t => Id(t).Equals(p.GetString(PActivity), StringComparison.OrdinalIgnoreCase));
                if (activity == null) throw new AutoMateException(1000, "Unknown activity " + p.GetString(PActivity) + ".");
            }
            if (activity == null)
                activity = own.FirstOrDefault(t => Legacy(t) != null && Legacy(t).Selector != null && Id(t).Equals(p.GetString(Legacy(t).Selector), StringComparison.OrdinalIgnoreCase))
                    ?? action.GetType().GetCustomAttribute<ActionAttribute>().DefaultActivity;
            string defaultKey = activity.GetCustomAttribute<ActivityAttribute>().DefaultAttribute;
            if (defaultKey != null && !p.Has(defaultKey) && !string.IsNullOrWhiteSpace(element.Value)) p.Set(defaultKey, element.Value.Trim());
            Step step = new Step { Action = action, Activity = (ActivityInfo)Activator.CreateInstance(activity), Params = p };
            step.Binder = Bind(step, p);
            return step;
        }

        private static string Id(Type activity) { return activity.GetCustomAttribute<ActivityAttribute>().Id; }

        private static LegacyActivityAttribute Legacy(Type activity) { return activity.GetCustomAttribute<LegacyActivityAttribute>(); }

        private GenericBinder Bind(Step step, AmlParam p)
        {
            Context.Info.Action = step.Action;
            GenericBinder binder = (GenericBinder)Activator.CreateInstance(step.Activity.GetType().GetCustomAttribute<ActivityAttribute>().BinderType);
            binder.Load(p, Context);
            return binder;
        }

        public string Describe(Step step)
        {
            Context.Info.Action = step.Action;
            StringBuilder builder = new StringBuilder();
            step.Activity.DescribeStep(new DescribeStepArgs { Binder = step.Binder, Builder = builder });
            return builder.ToString();
        }

        /// <summary>The editor's path: the binder saves the step as it would be written back to the task.</summary>
        public AmlParam Save(Step step)
        {
            Context.Info.Action = step.Action;
            AmlParam p = new AmlParam();
            p.Set(PActivity, Id(step.Activity.GetType()));
            step.Binder.Save(p, Context);
            return p;
        }

        /// <summary>Evaluates %...% in the parameter values, binds them afresh and runs the activity.</summary>
        public void Run(Step step)
        {
            XElement element = step.Params.ToElement("STEP");
            foreach (XAttribute a in element.DescendantsAndSelf().Attributes()) a.Value = Context.Evaluate(a.Value);
            GenericBinder binder = Bind(step, new AmlParam(element));
            Context.Written.Clear();
            step.Activity.Execute(new ExecuteArgs { Binder = binder, Context = Context });
        }

        public IList<AutoMateException> DeclaredExceptions(ActionInfo action)
        {
            List<AutoMateException> list = new List<AutoMateException>();
            action.DeclareExceptions(list);
            return list;
        }

        /// <summary>Runs a task file's steps in order; a failing step is reported and stops the task. Returns 0 when all ran.</summary>
        public int RunTask(string path, TextWriter output, bool run)
        {
            try
            {
                foreach (XElement element in XElement.Load(path).Elements())
                {
                    Step step = null;
                    try
                    {
                        step = Read(element.ToString());
                        output.WriteLine("- " + Describe(step));
                        if (!run) { output.WriteLine("  saved: " + Save(step).ToElement(step.Action.GetType().GetCustomAttribute<ActionAttribute>().Tag.ToUpperInvariant()).ToString(SaveOptions.DisableFormatting)); continue; }
                        Run(step);
                        foreach (string name in Context.Written.Distinct()) Print(name, output);
                    }
                    catch (Exception e)
                    {
                        AutoMateException error = (e as AutoMateException) ?? (e.InnerException as AutoMateException);
                        output.WriteLine(error != null ? "  error " + error.Code + ": " + error.Message : "  error: " + e.Message);
                        return 1;
                    }
                }
                return 0;
            }
            finally { Context.EndAllSessions(); }
        }

        /// <summary>One line per row: line breaks shown as \n, long values cut.</summary>
        private static string Shorten(string value)
        {
            value = value.Replace("\r", "").Replace("\n", "\\n").Replace("\t", " ");
            return value.Length > 120 ? value.Substring(0, 120) + "..." : value;
        }

        private void Print(string name, TextWriter output)
        {
            if (Context.Variables.ContainsKey(name)) output.WriteLine("  variable " + name + " = " + Context.Variables[name]);
            if (!Context.Datasets.ContainsKey(name)) return;
            List<object> rows = Context.Datasets[name];
            output.WriteLine("  dataset " + name + ": " + rows.Count + " row(s)");
            foreach (object row in rows)
                output.WriteLine("    " + string.Join("; ", row.GetType().GetProperties()
                    .Select(f => new { f.Name, Value = f.GetValue(row) })
                    .Where(f => f.Value != null && f.Value.ToString().Length > 0 && !(f.Value is IEnumerable && !(f.Value is string)))
                    .Select(f => f.Name + "=" + Shorten(f.Value.ToString()))));
        }
    }
}
