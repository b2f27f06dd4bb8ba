// Stand-in for the host program's plug-in SDK: the base classes, attributes and exceptions a plug-in builds on.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace AutoMate.Plugins
{
    public abstract class PluginInfo
    {
        public virtual string Group { get { return string.Empty; } }
    }

    public abstract class ActionInfo
    {
        public const string PSession = "SESSION";

        public virtual string CryptPassphrase { get { return string.Empty; } }

        public virtual void DeclareExceptions(IList<AutoMateException> exceptions) { }

        protected virtual Type[] GetActivityOrder() { return new Type[0]; }

        public Type[] ActivityOrder { get { return GetActivityOrder(); } }

        public virtual string UpgradeAML(string tagLine, int majorVersion, int minorVersion, int releaseVersion) { return tagLine; }

        public string GetSessionName(AmlParam p) { return p.GetString(PSession); }

        public bool HasSession(AmlParam p) { return p.Has(PSession); }

        public void SetSessionName(AmlParam p, string name) { p.Set(PSession, name); }
    }

    public abstract class ActivityInfo
    {
        public virtual void DescribeStep(DescribeStepArgs args) { }

        /// <summary>Runs the step; an activity that has no run code is not supported.</summary>
        public virtual void Execute(ExecuteArgs args) { throw new ActionNotSupportedException(); }
    }

    public class DescribeStepArgs
    {
        public GenericBinder Binder { get; set; }
        public StringBuilder Builder { get; set; }
    }

    public class ExecuteArgs
    {
        public GenericBinder Binder { get; set; }
        public IContext Context { get; set; }
    }

    public class GenericBinder : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string SessionName { get; set; }

        public virtual void Load(AmlParam p, IContext context) { }

        public virtual void Save(AmlParam p, IContext context) { }

        protected void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    public enum LicenseType { Standard }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionAttribute : Attribute
    {
        public string Tag { get; set; }
        public Type DefaultActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ParameterMapAttribute : Attribute
    {
        public string From { get; set; }
        public string To { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActionMetadataAttribute : Attribute
    {
        public Type ResourceClass { get; set; }
        public int HelpId { get; set; }
        public string TitleResource { get; set; }
        public string DescriptionResource { get; set; }
        public string KeywordsResource { get; set; }
        public string LicenseId { get; set; }
        public LicenseType LicenseNeeded { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Id { get; set; }
        public Type BinderType { get; set; }
        public Type BelongsTo { get; set; }
        public string DefaultAttribute { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityMetadataAttribute : Attribute
    {
        public Type ResourceClass { get; set; }
        public string LabelResource { get; set; }
        public string TitleResource { get; set; }
        public string CategoryResource { get; set; }
        public string KeywordsResource { get; set; }
        public int HelpId { get; set; }
        public bool CreatesSession { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class LegacyActivityAttribute : Attribute
    {
        public string ActionTag { get; set; }
        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumMarkupAttribute : Attribute
    {
        public Type ResourceClass { get; set; }
        public string Parameter { get; set; }
        public string LabelResource { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SerializableClassAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class SerializablePropertyAttribute : Attribute { }

    public class AutoMateException : Exception
    {
        public AutoMateException(int code, string message) : base(message) { Code = code; }

        public int Code { get; private set; }
    }

    public class ActionNotSupportedException : AutoMateException
    {
        public ActionNotSupportedException() : base(1001, "The activity is not supported.") { }
    }

    public class MissingRequiredParameterException : AutoMateException
    {
        public MissingRequiredParameterException() : base(1002, "A required parameter is missing.") { }
        public MissingRequiredParameterException(string key) : base(1002, "The required parameter " + key + " is missing.") { }
    }

    public class VariableNotFoundException : AutoMateException
    {
        public VariableNotFoundException() : base(1003, "The variable does not exist.") { }
    }

    public class VariableUpdateException : AutoMateException
    {
        public VariableUpdateException() : base(1004, "The variable could not be updated.") { }
    }

    public class DatasetPopulationException : AutoMateException
    {
        public DatasetPopulationException() : base(1005, "The dataset could not be populated.") { }
    }

    public class ActivityException : AutoMateException
    {
        public ActivityException(IConvertible code, string message) : base(code.ToInt32(null), message) { }
    }
}
