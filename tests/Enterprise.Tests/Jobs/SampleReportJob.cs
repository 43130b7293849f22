using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NetOffice.WordApi;
using WordHost;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// A copy of the shipped sample report opened in the Word stand-in, with GarteLixAddin
    /// connected by WordHost's host. Message boxes the job shows are read and closed as a user
    /// would close them (Close, which is neither Yes nor OK), or answered with the answer given.
    /// </summary>
    internal sealed class SampleReportJob : IDisposable
    {
        public readonly Application App = new Application();
        public readonly Host Host;
        public readonly string Dir;
        public readonly Document Doc;
        public readonly List<string> Messages = new List<string>();
        private readonly System.Threading.Timer closer;
        private readonly HashSet<object> seen = new HashSet<object>();
        private readonly string answer;

        public SampleReportJob(Func<Application, Document> open = null, string answer = null)
        {
            this.answer = answer;
            Dir = Path.Combine(Path.GetTempPath(), "g1job_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string report = Path.Combine(Dir, "report.docx");
            File.Copy(Sample("report.docx"), report);
            // A visible Word, as a user's: its window owns the message boxes.
            App.Visible = true;
            Doc = open != null ? open(App) : App.Documents.Open(report);
            closer = new System.Threading.Timer(_ => CloseMessageBoxes(), null, 200, 200);
            Host = new Host(App);
            Host.Connect(new GarteLix.Addin.GarteLixAddin());
        }

        public static string Sample(string name)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "002_GarteLix")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "002_GarteLix", "example", "samples", name);
        }

        public void Click(string id)
        {
            Host.Run("--click", id);
        }

        // Windows Forms is reached by reflection: the tests project does not reference it.
        private static readonly Type FormsApplication = Type.GetType("System.Windows.Forms.Application, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        private void CloseMessageBoxes()
        {
            object[] forms;
            try
            {
                forms = ((System.Collections.IEnumerable)FormsApplication.GetProperty("OpenForms").GetValue(null)).Cast<object>().ToArray();
            }
            catch
            {
                return;
            }
            foreach (var form in forms.Where(f => f.GetType().Name == "MessageBoxForm"))
            {
                var type = form.GetType();
                if (!(bool)type.GetProperty("Visible").GetValue(form)) continue;
                lock (seen)
                {
                    if (!seen.Add(form)) continue;
                }
                var text = (string)type.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                lock (Messages) Messages.Add(text);
                PropertyInfo result = type.GetProperty("DialogResult");
                Action close = answer == null ? (Action)(() => type.GetMethod("Close").Invoke(form, null))
                    : () => result.SetValue(form, Enum.Parse(result.PropertyType, answer));
                type.GetMethod("BeginInvoke", new[] { typeof(Delegate) }).Invoke(form, new object[] { close });
            }
        }

        public void Dispose()
        {
            closer.Dispose();
            Host.Shutdown();
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
