/*
 * Drives menu, font, label, switch, Paste and Delete jobs of the add-in through Run, which gives
 * each job a new Application holding either a temporary copy of the sample report or a blank
 * document, connects a Host with the add-in, and shuts the host down even when an assertion fails.
 * Jobs act either through Host.Run commands (click, combo, toggle, select, type, clipboard, mso)
 * or by calling the add-in's ribbon callbacks with a RibbonControl built on the active window,
 * then check content controls by tag. UpdateTickTests builds a CheckUpgradeTimer without running
 * its constructor and calls its private timer members by reflection, restoring UpgradeUrl.xml
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using GarteLix.Addin;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.Utils;
using WordHost;
using Xunit;

namespace Enterprise.Tests.Jobs
{
    /// <summary>
    /// Jobs (menus, help, fonts, document labels, repurposed Paste and Delete, the caret
    /// leaving a mapped item, check-box and dropdown switches) run as WordHost joins the add-in to
    /// the Word stand-in, on copies of the shipped sample report (DEMOAR).
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class MenuAndSwitchJobTests
    {
        /// <summary>
        /// Fixed once, when the type is initialized: five levels up from the test output folder,
        /// then into the samples; unlike ImportJobTests it does not search upward.
        /// </summary>
        private static readonly string Sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "..", "002_GarteLix", "example", "samples", "report.docx"));

        private static void Run(bool report, Action<Application, Document, Host, GarteLixAddin> job)
        {
            string copy = null;
            if (report)
            {
                // Each report run copies the sample into its own new folder, so a job that saves
                // never changes the shipped sample.
                string dir = Path.Combine(Path.GetTempPath(), "g4_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                copy = Path.Combine(dir, "report.docx");
                File.Copy(Sample, copy);
            }
            // With report false, copy stays null and the overload adds a blank document.
            Run(copy, job);
        }

        private static void Run(string file, Action<Application, Document, Host, GarteLixAddin> job)
        {
            var app = new Application();
            if (file != null)
            {
                app.Documents.Open(file);
            }
            else
            {
                app.Documents.Add();
            }
            var host = new Host(app);
            var addin = new GarteLixAddin();
            // The document is opened or added before Connect, so the add-in finds it when it is
            // connected.
            host.Connect(addin);
            try
            {
                job(app, app.ActiveDocument, host, addin);
            }
            finally
            {
                // Runs even when the job throws, so a failing assertion does not leave Word and
                // the host running.
                host.Shutdown();
            }
        }

        private static ContentControl Cc(Document doc, string tag)
        {
            return doc.ContentControls.Cast<ContentControl>().First(c => c.Tag == tag);
        }

        private static RibbonControl Rc(Application app, string id)
        {
            // The active window is the context, so callbacks judge whatever document is active.
            return new RibbonControl(id, null, app.ActiveWindow);
        }

        [Fact]
        public void MenusAndHelpItems_AreEnabled()
        {
            Run(true, (app, doc, host, addin) =>
            {
                foreach (string menu in new[] { "btnPasteMenu", "btn_ImportMenu", "btn_ExportMenu", "cmToolboxMenu", "DeploySolution.Help" })
                {
                    Assert.True(addin.GetEnabled(Rc(app, menu)), menu);
                }
            });
        }

        [Fact]
        public void ChangeFont_SetsTheWholeDocument_IncludingLockedControls()
        {
            Run(true, (app, doc, host, addin) =>
            {
                host.Run("--click", "btnChangeKaiti");
                // The font is checked both inside a content control and in the first paragraph,
                // showing that the change covers the whole document.
                Assert.Equal("楷体_GB2312", Cc(doc, "Item.CompanyName").Range.Font.Name);
                Assert.Equal("楷体_GB2312", doc.Paragraphs[1].Range.Font.Name);
                host.Run("--click", "btnChangeHuawenkaiti");
                Assert.Equal("华文楷体", Cc(doc, "Placeholder.Revenue").Range.Font.Name);
                host.Run("--click", "btnChangeSongti");
                Assert.Equal("宋体", Cc(doc, "Item.CompanyName").Range.Font.Name);
            });
        }

        [Fact]
        public void FontBoxesAndToggles_FormatTheSelection_AndFollowIt()
        {
            Run(true, (app, doc, host, addin) =>
            {
                Range name = Cc(doc, "Item.CompanyName").Range;
                // "--select-at" takes start and end character positions; this selects the whole
                // company-name control.
                host.Run("--select-at", name.Start + ":" + name.End);
                // (The font-name box is left out: its list is read once per process, when the
                // handlers are made, and another test may have made them without Word's fonts.)
                host.Run("--combo", "setFontSizeCombobox=小四");
                host.Run("--toggle", "setBoldButton=true");
                host.Run("--toggle", "setUnderlineButton=true");

                Font font = Cc(doc, "Item.CompanyName").Range.Font;
                Assert.Equal(12f, font.Size);
                // Word reports a set Bold as a non-zero value rather than 1, so only non-zero is
                // checked.
                Assert.NotEqual(0, font.Bold);
                Assert.Equal(WdUnderline.wdUnderlineSingle, font.Underline);
                Assert.True(addin.GetPressed(Rc(app, "setBoldButton")));

                // Elsewhere the toggles and the size box follow the new selection.
                host.Run("--select-at", "17:17");
                // A collapsed caret at position 17 lies outside the formatted text, so the Bold
                // toggle is no longer pressed.
                Assert.False(addin.GetPressed(Rc(app, "setBoldButton")));
                host.Run("--select-at", name.Start + ":" + name.End);
                Assert.True(addin.GetPressed(Rc(app, "setBoldButton")));
                Assert.Equal("小四", addin.OnComboboxGetText(Rc(app, "setFontSizeCombobox")));
            });
        }

        [Fact]
        public void DocumentLabels_NameAPlainDocument_AndAreLeftToTheContextForAReport()
        {
            Run(false, (app, doc, host, addin) =>
            {
                Assert.Equal("普通文档", addin.GetLabel(Rc(app, "Docuemnt_Mark")));
                Assert.Equal("配置", addin.GetLabel(Rc(app, "Document_Config")));
                Assert.Equal("查看", addin.GetLabel(Rc(app, "Document_Relation")));
            });
            Run(true, (app, doc, host, addin) =>
            {
                // The sample has a report code, so DocumentInfoFunc answers, and it knows none of these ids.
                Assert.Null(addin.GetLabel(Rc(app, "Docuemnt_Mark")));
            });
        }

        [Fact]
        public void LeavingAMappedItem_FormatsTheTypedValue_AndCopiesItToTheOtherPlaceOfTheFact()
        {
            Run(true, (app, doc, host, addin) =>
            {
                Range employees = Cc(doc, "Item.NumberOfEmployees").Range;
                host.Run("--select-at", employees.Start + ":" + employees.End);
                // The typed "2000" stays unformatted until the caret leaves the control.
                host.Run("--type", "2000");
                Assert.Equal("2000", Cc(doc, "Item.NumberOfEmployees").Range.Text);
                // Leaving the control formats the value with a thousands separator, 2000 becoming
                // "2,000", and copies it to every other place bound to the same fact.
                host.Run("--select", "Item.CompanyName");
                Assert.Equal("2,000", Cc(doc, "Item.NumberOfEmployees").Range.Text);
                // The shipped template binds the same fact (concept, context, unit) in a second place.
                Assert.Equal("2,000", Cc(doc, "Item.NumberOfEmployees.Again").Range.Text);
            });
        }

        private static ContentControl No(Document doc, ContentControl yes)
        {
            // Finds the other check box under the same parent control as yes; the null-conditional
            // skips controls that have no parent, and the ID test keeps yes itself out.
            return doc.ContentControls.Cast<ContentControl>().First(c => c.ParentContentControl?.ID == yes.ParentContentControl.ID && c.Type == WdContentControlType.wdContentControlCheckBox && c.ID != yes.ID);
        }

        private static bool Has(Document doc, string tag)
        {
            return doc.ContentControls.Cast<ContentControl>().Any(c => c.Tag == tag);
        }

        [Fact]
        public void TickingOneBoxOfTheSwitchPair_UnticksTheOther_AndSwitchesTheLinkedSections()
        {
            // Set inside the first Run, so the second Run can reopen the saved copy in a new
            // Application.
            string saved = null;
            Run(true, (app, doc, host, addin) =>
            {
                // The sample's pair: 是 (Item.MaterialLitigation) unticked, 否 ticked, so only the
                // "no litigation" section is there.
                ContentControl yes = Cc(doc, "Item.MaterialLitigation");
                Assert.True(Has(doc, "XBRL.NoLitigation") && !Has(doc, "XBRL.Litigation"));

                // A click writes the box's bound CheckboxStatus node, which unticks 否 and
                // switches the sections from the template's building blocks.
                yes.Checked = true;
                Assert.False(No(doc, yes).Checked);
                Assert.True(Has(doc, "XBRL.Litigation") && !Has(doc, "XBRL.NoLitigation"));
                // Saving keeps the switched state, so the second half tests a report reopened from
                // disk.
                doc.Save();
                saved = doc.FullName;
            });
            // Saved and opened again, the pair still excludes.
            Run(saved, (app, doc, host, addin) =>
            {
                ContentControl yes = Cc(doc, "Item.MaterialLitigation");
                // Ticking 否 in the reopened report unticks 是 and switches back to the
                // no-litigation section.
                No(doc, yes).Checked = true;
                Assert.False(yes.Checked);
                Assert.True(Has(doc, "XBRL.NoLitigation") && !Has(doc, "XBRL.Litigation"));
            });
        }

        [Fact]
        public void LeavingASwitchDropdown_SwitchesTheLinkedSections_OnlyWhenItsTextChanged()
        {
            Run(true, (app, doc, host, addin) =>
            {
                // Entering and leaving without a change switches nothing.
                host.Run("--select", "Item.AuditOpinion");
                host.Run("--select", "Item.CompanyName");
                Assert.True(Has(doc, "XBRL.StandardOpinion") && !Has(doc, "XBRL.NonStandardOpinion"));

                // The second entry counts as "no": the second section takes the first one's place.
                host.Run("--select", "Item.AuditOpinion");
                // DropdownListEntries is 1-based, so this picks the second entry; the switch
                // happens only when the caret then leaves.
                Cc(doc, "Item.AuditOpinion").DropdownListEntries[2].Select();
                host.Run("--select", "Item.CompanyName");
                Assert.True(Has(doc, "XBRL.NonStandardOpinion") && !Has(doc, "XBRL.StandardOpinion"));
            });
        }

        [Fact]
        public void RepurposedPasteAndDelete_AreLeftToWord_OutsideReportsAndSectionEnds()
        {
            Run(false, (app, doc, host, addin) =>
            {
                host.Run("--clipboard", "粘贴的文字");
                // In a blank document the repurposed Paste is left to Word, so the clipboard text
                // is pasted unchanged.
                host.Run("--mso", "Paste");
                Assert.Contains("粘贴的文字", doc.Content.Text);
            });
            Run(true, (app, doc, host, addin) =>
            {
                host.Run("--select-at", "3:3");
                // cancel starts as true; the handler sets it to false, leaving the Delete at
                // position 3 of the report to Word.
                bool cancel = true;
                addin.OnDeleteAction(Rc(app, "Delete"), ref cancel);
                Assert.False(cancel);
            });
        }
    }

    /// <summary>The update timer's tick against the stand-in service (it rewrites UpgradeUrl.xml
    /// beside the add-in, hence the collection).</summary>
    [Collection(Enterprise.Tests.Service.StandInService.FilesBesideTheAddIn)]
    public class UpdateTickTests
    {
        [Fact]
        public void UpdateTick_StopsTheTimerOnANewVersion_AndKeepsItOnTheSame()
        {
            string dir = DllPathHelper.GetDllLocation();
            string upgradeUrlXml = Path.Combine(dir, "UpgradeUrl.xml");
            // The file is read first so the finally block can restore it whatever the test does.
            string savedUrl = File.ReadAllText(upgradeUrlXml);
            try
            {
                using (var service = new Enterprise.Tests.Service.StandInService(appVersion: "1.0.0.0"))
                {
                    // Points the add-in's upgrade check at the service's base URL.
                    File.WriteAllText(upgradeUrlXml, "<upgrade><url>" + service.Server.BaseUrl + "</url></upgrade>");
                    // The object is made without running its constructor, so its fields start at
                    // their defaults until StartTimer sets them.
                    var timer = (CheckUpgradeTimer)FormatterServices.GetUninitializedObject(typeof(CheckUpgradeTimer));
                    const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic;
                    typeof(CheckUpgradeTimer).GetMethod("StartTimer", any).Invoke(timer, null);
                    // The timer field t is read only after StartTimer, so it can be passed as the
                    // sender and its IsEnabled checked.
                    var t = (System.Windows.Threading.DispatcherTimer)typeof(CheckUpgradeTimer).GetField("t", any).GetValue(timer);
                    MethodInfo tick = typeof(CheckUpgradeTimer).GetMethod("CheckUpgrade", any);

                    tick.Invoke(timer, new object[] { t, EventArgs.Empty });
                    Assert.True(t.IsEnabled);

                    // A differing version stops the timer before the (WPF) prompt.
                    service.Server.AppVersion = "1.0.0.1";
                    tick.Invoke(timer, new object[] { t, EventArgs.Empty });
                    Assert.False(t.IsEnabled);
                }
            }
            finally
            {
                // Restores the original upgrade URL, so later tests and the add-in read the file
                // as it was.
                File.WriteAllText(upgradeUrlXml, savedUrl);
            }
        }
    }
}
