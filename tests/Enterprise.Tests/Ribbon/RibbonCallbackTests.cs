/*
 * Word is started visible with a fresh copy of the sample report, and GarteLixAddin is connected
 * through WordHost. Ribbon callbacks are then called directly with a RibbonControl built for a
 * control id. xUnit builds the class anew for each test, so every test gets its own Word, copy and
 * add-in, and Dispose tears them down.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections;
using GarteLix.Addin;
using NetOffice.OfficeApi;
using WordHost;
using Xunit;
using Word = NetOffice.WordApi;

namespace Enterprise.Tests.Ribbon
{
    /// <summary>
    /// GarteLixAddin as WordHost connects it: clicks and getters route by control id to the
    /// handlers; an id without a handler is answered by WordAddinBase itself.
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class RibbonCallbackTests : IDisposable
    {
        private readonly Word.Application app = new Word.Application();
        private readonly Host host;
        private readonly GarteLixAddin addin = new GarteLixAddin();
        /// <summary>
        /// A unique name for each instance, so tests never share or overwrite one copy.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "g5-ribbon-" + Guid.NewGuid().ToString("N") + ".docx");

        public RibbonCallbackTests()
        {
            // Walks up from the output folder until the sample report is found, using '/' as the
            // separator.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "002_GarteLix/example/samples/report.docx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            File.Copy(Path.Combine(dir, "002_GarteLix/example/samples/report.docx"), file);
            // A visible Word, as a user's: its window owns the message boxes.
            app.Visible = true;
            app.Documents.Open(file);
            host = new Host(app);
            // The add-in connects after the document is open, so it starts with an active document
            // and window.
            host.Connect(addin);
        }

        public void Dispose()
        {
            // The host shuts down before the copy is deleted, while Word may still hold the file.
            host.Shutdown();
            File.Delete(file);
        }

        /// <summary>
        /// The active window is passed as the control's context, as Office passes it to ribbon
        /// callbacks.
        /// </summary>
        private RibbonControl Control(string id) => new RibbonControl(id, null, app.ActiveWindow);

        [Fact]
        public void AnUnknownIdTellsTheUser()
        {
            // MessageBoxHelper shows a modal box; a WinForms timer on this thread reads and closes
            // it (the tests do not reference WinForms, so through reflection).
            Assembly forms = Assembly.Load("System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            // A WinForms timer ticks through the thread's message loop, which the modal box keeps
            // pumping, so the tick runs while OnRibbonAction is still blocked.
            Type timerType = forms.GetType("System.Windows.Forms.Timer");
            var timer = (IDisposable)Activator.CreateInstance(timerType);
            timerType.GetProperty("Interval").SetValue(timer, 200);
            string shown = null;
            timerType.GetEvent("Tick").AddEventHandler(timer, new EventHandler((s, e) =>
            {
                var openForms = (IEnumerable)forms.GetType("System.Windows.Forms.Application").GetProperty("OpenForms").GetValue(null);
                // The last modal form is taken as the box just shown.
                object box = openForms.Cast<object>().LastOrDefault(f => (bool)f.GetType().GetProperty("Modal").GetValue(f));
                if (box == null) return;
                // All private string fields are joined, so the message is found without relying on
                // one field's name.
                shown = string.Join("|", box.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                // Closing ends the modal loop and lets OnRibbonAction return.
                box.GetType().GetMethod("Close").Invoke(box, null);
            }));
            using (timer)
            {
                timerType.GetMethod("Start").Invoke(timer, null);
                addin.OnRibbonAction(Control("noSuchButton"));
            }
            Assert.Contains("找不到按钮noSuchButton的处理方法", shown);
        }

        [Fact]
        public void GettersAnswerFromTheHandler_AndForAnUnknownIdHideAndDisable()
        {
            // Known ids answer from their handlers; for an unknown id, every getter falls back to
            // null, hidden or disabled.
            Assert.True(addin.GetEnabled(Control("cmFillBlank")));
            Assert.False(addin.GetVisible(Control("TableCellAlign")));
            Assert.Null(addin.GetImage(Control("noSuchButton")));
            Assert.False(addin.GetEnabled(Control("noSuchButton")));
            Assert.False(addin.GetVisible(Control("noSuchButton")));
            Assert.Null(addin.GetLabel(Control("noSuchButton")));

            // DocInfo's labels: in a report context DocumentInfoFunc answers its own ids.
            Assert.Equal("null|null|null|退出XBRL映射展示模式|报表：演示年度报告|退出受控元素映射底纹展示", string.Join("|", new[] { "Docuemnt_Mark", "Document_Config", "Document_Relation", "SwitchRelaDisplayBtn", "InfoReportBtn", "SwitchRangeDisplayBtn" }
                .Select(id => addin.GetLabel(Control(id)) ?? "null")));
        }
    }
}
