// Stand-in for the host's run-time context: the running step's action, sessions, datasets,
// variables, %...% expressions, stored-secret encryption and the host's settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace AutoMate.Plugins
{
    public class StepInfo
    {
        public ActionInfo Action { get; set; }
    }

    public interface IContext
    {
        StepInfo Info { get; }
        string Encrypt(string text);
        string Decrypt(string text);
        /// <summary>The host's default mail server ("host" or "host:port"), empty when none is set.</summary>
        string DefaultMailServer { get; }
        void SetSession(string name, IDisposable session);
        /// <summary>Throws when no session of that name was created in this task.</summary>
        object GetSession(string name);
        void EndSession(string name);
        void SetDataset(string name, IEnumerable rows);
        void SetVariable(string name, object value);
    }

    public class HostContext : IContext
    {
        private const string Marker = "enc:";
        private static readonly Regex DateForm = new Regex(@"%DateSerial\((\d+),(\d+),(\d+)\)\+TimeSerial\((\d+),(\d+),(\d+)\)%");
        private static readonly Regex VariableForm = new Regex(@"%([A-Za-z_][A-Za-z0-9_]*)%");
        private static readonly Regex FieldForm = new Regex(@"%([A-Za-z_][A-Za-z0-9_]*)\.([A-Za-z_][A-Za-z0-9_]*)%");

        public HostContext() { Info = new StepInfo(); DefaultMailServer = Environment.GetEnvironmentVariable("AM_DEFAULT_MAIL_SERVER") ?? string.Empty; }

        public StepInfo Info { get; private set; }
        public string DefaultMailServer { get; set; }
        public Dictionary<string, IDisposable> Sessions = new Dictionary<string, IDisposable>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<object>> Datasets = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Names of the datasets and variables the running step wrote.</summary>
        public List<string> Written = new List<string>();

        public string Encrypt(string text)
        {
            string pass = Info.Action.CryptPassphrase;
            if (string.IsNullOrEmpty(pass) || string.IsNullOrEmpty(text)) return text;
            using (Aes aes = Key(pass))
                return Marker + Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV));
        }

        /// <summary>A value not written by Encrypt (typed in by hand) is read as it is.</summary>
        public string Decrypt(string text)
        {
            string pass = Info.Action.CryptPassphrase;
            if (string.IsNullOrEmpty(pass) || text == null || !text.StartsWith(Marker)) return text;
            using (Aes aes = Key(pass))
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text.Substring(Marker.Length)), aes.IV));
        }

        private static Aes Key(string pass)
        {
            Aes aes = Aes.Create();
            byte[] bytes = Rfc2898DeriveBytes.Pbkdf2(pass, Encoding.UTF8.GetBytes("host-salt"), 10000, HashAlgorithmName.SHA256, 48);
            aes.Key = bytes.Take(32).ToArray();
            aes.IV = bytes.Skip(32).ToArray();
            return aes;
        }

        public void SetSession(string name, IDisposable session) { EndSession(name); Sessions[name] = session; }

        public object GetSession(string name)
        {
            IDisposable session;
            if (name == null || !Sessions.TryGetValue(name, out session)) throw new AutoMateException(1006, "The session \"" + name + "\" does not exist.");
            return session;
        }

        public void EndSession(string name)
        {
            IDisposable session;
            if (name != null && Sessions.TryGetValue(name, out session)) { session.Dispose(); Sessions.Remove(name); }
        }

        public void EndAllSessions()
        {
            foreach (string name in Sessions.Keys.ToList()) EndSession(name);
        }

        public void SetDataset(string name, IEnumerable rows) { Datasets[name] = rows.Cast<object>().ToList(); Written.Add(name); }

        public void SetVariable(string name, object value) { Variables[name] = Convert.ToString(value); Written.Add(name); }

        /// <summary>Evaluates the date form, known variables and DATASET.FIELD of a dataset's first row; any other %...% text stays as it is.</summary>
        public string Evaluate(string text)
        {
            text = DateForm.Replace(text, m => new DateTime(N(m, 1), N(m, 2), N(m, 3), N(m, 4), N(m, 5), N(m, 6)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            text = FieldForm.Replace(text, m => Field(m.Groups[1].Value, m.Groups[2].Value) ?? m.Value);
            return VariableForm.Replace(text, m => Variables.ContainsKey(m.Groups[1].Value) ? Variables[m.Groups[1].Value] : m.Value);
        }

        private string Field(string dataset, string field)
        {
            List<object> rows;
            if (!Datasets.TryGetValue(dataset, out rows) || rows.Count == 0) return null;
            System.Reflection.PropertyInfo property = rows[0].GetType().GetProperty(field, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            return property == null ? null : Convert.ToString(property.GetValue(rows[0]));
        }

        private static int N(Match m, int group) { return int.Parse(m.Groups[group].Value, CultureInfo.InvariantCulture); }
    }
}
