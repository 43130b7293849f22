using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// F12 on a document with no file raises DocumentBeforeSave with SaveAsUI; the add-in shows
    /// its own *.bds dialog and cancels Word's, so the path Word's dialog was given is not written.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class SaveAsTests
    {
        private static readonly Type FormsApplication = Type.GetType("System.Windows.Forms.Application, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        [Fact]
        public void F12_OnANewDocument_ShowsTheAddinsDialogInsteadOfWords()
        {
            string title = null;
            // The user cancels the add-in's dialog.
            var canceller = new System.Threading.Timer(_ =>
            {
                foreach (object form in ((System.Collections.IEnumerable)FormsApplication.GetProperty("OpenForms").GetValue(null)).Cast<object>().ToArray())
                {
                    Type type = form.GetType();
                    if (type.Name != "DialogForm" || !(bool)type.GetProperty("Visible").GetValue(form)) continue;
                    title = (string)type.GetProperty("Text").GetValue(form);
                    Action close = () => type.GetMethod("Close").Invoke(form, null);
                    type.GetMethod("BeginInvoke", new[] { typeof(Delegate) }).Invoke(form, new object[] { close });
                }
            }, null, 300, 300);
            using (var job = new SampleReportJob(app => app.Documents.Add()))
            {
                string path = Path.Combine(job.Dir, "f12.docx");
                job.Host.Run("--type", "x");
                job.Host.Run("--save-as", path);
                canceller.Dispose();
                Assert.NotNull(title);
                Assert.False(File.Exists(path));
                Assert.Equal("", job.App.ActiveDocument.Path);
            }
        }
    }
}
