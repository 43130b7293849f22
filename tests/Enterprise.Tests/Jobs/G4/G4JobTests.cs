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
    /// Group 4 jobs (menus, help, fonts, document labels, repurposed Paste and Delete, the caret
    /// leaving a mapped item, check-box and dropdown switches) run as WordHost joins the add-in to
    /// the Word stand-in, on copies of the shipped sample report (DEMOAR).
    /// </summary>
    [Collection(Enterprise.Tests.ContextReport.ContextDoc.Collection)]
    public class G4JobTests
    {
        private static readonly string Sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "..", "002_GarteLix", "example", "samples", "report.docx"));

        private static void Run(bool report, Action<Application, Document, Host, GarteLixAddin> job)
        {
            var app = new Application();
            if (report)
            {
                string dir = Path.Combine(Path.GetTempPath(), "g4_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                string copy = Path.Combine(dir, "report.docx");
                File.Copy(Sample, copy);
                app.Documents.Open(copy);
            }
            else
            {
                app.Documents.Add();
            }
            var host = new Host(app);
            var addin = new GarteLixAddin();
            host.Connect(addin);
            try
            {
                job(app, app.ActiveDocument, host, addin);
            }
            finally
            {
                host.Shutdown();
            }
        }

        private static ContentControl Cc(Document doc, string tag)
        {
            return doc.ContentControls.Cast<ContentControl>().First(c => c.Tag == tag);
        }

        private static RibbonControl Rc(Application app, string id)
        {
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
                Assert.Equal("楷体_GB2312", Cc(doc, "Item.CompanyName").Range.Font.Name);
                Assert.Equal("楷体_GB2312", doc.Paragraphs[1].Range.Font.Name);
                host.Run("--click", "btnChangeHuawenkaiti");
                Assert.Equal("华文楷体", Cc(doc, "Placeholder.Revenue").Range.Font.Name);
            });
        }

        [Fact]
        public void FontBoxesAndToggles_FormatTheSelection_AndFollowIt()
        {
            Run(true, (app, doc, host, addin) =>
            {
                Range name = Cc(doc, "Item.CompanyName").Range;
                host.Run("--select-at", name.Start + ":" + name.End);
                // (The font-name box is left out: its list is read once per process, when the
                // handlers are made, and another test may have made them without Word's fonts.)
                host.Run("--combo", "setFontSizeCombobox=小四");
                host.Run("--toggle", "setBoldButton=true");
                host.Run("--toggle", "setUnderlineButton=true");

                Font font = Cc(doc, "Item.CompanyName").Range.Font;
                Assert.Equal(12f, font.Size);
                Assert.NotEqual(0, font.Bold);
                Assert.Equal(WdUnderline.wdUnderlineSingle, font.Underline);
                Assert.True(addin.GetPressed(Rc(app, "setBoldButton")));

                // Elsewhere the toggles and the size box follow the new selection.
                host.Run("--select-at", "8:8");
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
                // A second place bound to the same fact (concept, context, unit), as a template may have.
                var mapping = DocumentInfo.Get(doc).Mapping;
                var first = (PRILATO.Common.XbrlMapping.Item)mapping.GetMappingById("Item.NumberOfEmployees");
                mapping.HierarchicalMappings.Add(new PRILATO.Common.XbrlMapping.Item { Id = "Item.NumberOfEmployees.Again", Concept = first.Concept, ContextRef = first.ContextRef, UnitRef = first.UnitRef, Decimals = first.Decimals });
                using (new TurnOffContentControlAddFobidden())
                {
                    doc.Content.InsertParagraphAfter();
                    Range end = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                    end.Text = "1,250";
                    doc.ContentControls.Add(WdContentControlType.wdContentControlText, doc.Range(end.Start, end.Start + 5)).Tag = "Item.NumberOfEmployees.Again";
                }
                ConsistenceHelper.ReloadMultiMappingInfo(doc);

                Range employees = Cc(doc, "Item.NumberOfEmployees").Range;
                host.Run("--select-at", employees.Start + ":" + employees.End);
                host.Run("--type", "2000");
                Assert.Equal("2000", Cc(doc, "Item.NumberOfEmployees").Range.Text);
                host.Run("--select", "Item.CompanyName");
                Assert.Equal("2,000", Cc(doc, "Item.NumberOfEmployees").Range.Text);
                Assert.Equal("2,000", Cc(doc, "Item.NumberOfEmployees.Again").Range.Text);
            });
        }

        /// <summary>
        /// Adds to the report's mapping a switch item linked to a complementary pair of sections
        /// (Sec.A for "yes", Sec.B for "no"), and puts the two sections at the end of the document.
        /// </summary>
        private static void AddSwitchedSections(Document doc, string switchId)
        {
            // Controls a template would hold; a user could not add them (E8 deletes them).
            var mapping = DocumentInfo.Get(doc).Mapping;
            mapping.HierarchicalMappings.Add(new PRILATO.Common.XbrlMapping.Item { Id = switchId, LinkTo = new System.Collections.Generic.List<string> { "Sec.A", "Sec.B" } });
            mapping.HierarchicalMappings.Add(new PRILATO.Common.XbrlMapping.Section { Id = "Sec.A", SwitchGroup = "G", SwitchCase = "1" });
            mapping.HierarchicalMappings.Add(new PRILATO.Common.XbrlMapping.Section { Id = "Sec.B", SwitchGroup = "G", SwitchCase = "2" });
            using (new TurnOffContentControlAddFobidden())
            foreach (string sec in new[] { "Sec.A", "Sec.B" })
            {
                doc.Content.InsertParagraphAfter();
                Range end = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                end.Text = sec + " text";
                ContentControl cc = doc.ContentControls.Add(WdContentControlType.wdContentControlRichText, doc.Range(end.Start, end.Start + sec.Length + 5));
                cc.Tag = sec;
            }
        }

        [Fact]
        public void ACheckBoxGroupChange_SwitchesTheLinkedSections()
        {
            Run(true, (app, doc, host, addin) =>
            {
                AddSwitchedSections(doc, "XBRL.Switch");
                ContentControl yes, no;
                using (new TurnOffContentControlAddFobidden())
                {
                    doc.Content.InsertParagraphAfter();
                    yes = doc.ContentControls.Add(WdContentControlType.wdContentControlCheckBox, doc.Range(doc.Content.End - 1, doc.Content.End - 1));
                    yes.Tag = "XBRL.Switch";
                    doc.Content.InsertParagraphAfter();
                    no = doc.ContentControls.Add(WdContentControlType.wdContentControlCheckBox, doc.Range(doc.Content.End - 1, doc.Content.End - 1));
                }
                no.Checked = true;

                // What CheckBoxHandler raises when ticking "no" has cleared "yes" (E2 -> E3).
                PRILATO.Common.WordAddin.CheckBoxHandler.CheckBoxStatusChanged(new PRILATO.Common.WordAddin.CheckBoxStatusChangedEventArgs(yes, no));

                Assert.DoesNotContain(doc.ContentControls.Cast<ContentControl>(), c => c.Tag == "Sec.A");
                Assert.Contains(doc.ContentControls.Cast<ContentControl>(), c => c.Tag == "Sec.B");
            });
        }

        [Fact]
        public void LeavingASwitchDropdown_SwitchesTheLinkedSections_OnlyWhenItsTextChanged()
        {
            Run(true, (app, doc, host, addin) =>
            {
                AddSwitchedSections(doc, "XBRL.SwitchList");
                doc.Content.InsertParagraphAfter();
                Range end = doc.Range(doc.Content.End - 1, doc.Content.End - 1);
                ContentControl list;
                using (new TurnOffContentControlAddFobidden())
                {
                    list = doc.ContentControls.Add(WdContentControlType.wdContentControlDropdownList, end);
                    list.Tag = "XBRL.SwitchList";
                    list.DropdownListEntries.Add("--请选择--");
                    list.DropdownListEntries.Add("适用");
                    list.DropdownListEntries[1].Select();
                }

                // Entering and leaving without a change switches nothing.
                host.Run("--select", "XBRL.SwitchList");
                host.Run("--select", "Item.CompanyName");
                Assert.Contains(doc.ContentControls.Cast<ContentControl>(), c => c.Tag == "Sec.A");

                // A non-default entry counts as "no": Sec.A goes, Sec.B stays.
                host.Run("--select", "XBRL.SwitchList");
                list.DropdownListEntries[2].Select();
                host.Run("--select", "Item.CompanyName");
                Assert.DoesNotContain(doc.ContentControls.Cast<ContentControl>(), c => c.Tag == "Sec.A");
                Assert.Contains(doc.ContentControls.Cast<ContentControl>(), c => c.Tag == "Sec.B");
            });
        }

        [Fact]
        public void RepurposedPasteAndDelete_AreLeftToWord_OutsideReportsAndSectionEnds()
        {
            Run(false, (app, doc, host, addin) =>
            {
                host.Run("--clipboard", "粘贴的文字");
                host.Run("--mso", "Paste");
                Assert.Contains("粘贴的文字", doc.Content.Text);
            });
            Run(true, (app, doc, host, addin) =>
            {
                host.Run("--select-at", "3:3");
                bool cancel = true;
                addin.OnDeleteAction(Rc(app, "Delete"), ref cancel);
                Assert.False(cancel);
            });
        }
    }

    /// <summary>E12: the update timer's tick against the stand-in service (it rewrites UpgradeUrl.xml
    /// beside the add-in, hence the collection).</summary>
    [Collection(Enterprise.Tests.Service.StandInService.FilesBesideTheAddIn)]
    public class G4UpdateTickTests
    {
        [Fact]
        public void UpdateTick_StopsTheTimerOnANewVersion_AndKeepsItOnTheSame()
        {
            string dir = DllPathHelper.GetDllLocation();
            string upgradeUrlXml = Path.Combine(dir, "UpgradeUrl.xml");
            string savedUrl = File.ReadAllText(upgradeUrlXml);
            try
            {
                using (var service = new Enterprise.Tests.Service.StandInService(appVersion: "1.0.0.0"))
                {
                    File.WriteAllText(upgradeUrlXml, "<upgrade><url>" + service.Server.BaseUrl + "</url></upgrade>");
                    var timer = (CheckUpgradeTimer)FormatterServices.GetUninitializedObject(typeof(CheckUpgradeTimer));
                    const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic;
                    typeof(CheckUpgradeTimer).GetMethod("StartTimer", any).Invoke(timer, null);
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
                File.WriteAllText(upgradeUrlXml, savedUrl);
            }
        }
    }
}
