using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;

namespace GarteLix.Addin
{
    /// <summary>
    /// View model of CheckResultPanel (检查和修复). Check compares the document with its standard
    /// document map and lists the mapped sections the document lacks (cut or deleted sections),
    /// under the headings that lead to them; picking a node moves the cursor there.
    /// </summary>
    internal class CheckResultViewModel : IDisposable
    {
        private readonly CheckResultPanel view;
        private Document wordDoc;

        public CheckResultViewModel(CheckResultPanel view)
        {
            this.view = view;
            view.treeView.Resources.Add(new DataTemplateKey(typeof(HeaderModel)), CreateHeaderTemplate());
            // The result tree is small, so every node is shown expanded.
            var itemStyle = new Style(typeof(TreeViewItem));
            itemStyle.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, true));
            view.treeView.ItemContainerStyle = itemStyle;
        }

        /// <summary>
        /// Runs the check on the document and shows the result in the panel's tree.
        /// </summary>
        public void Check(Document wordDoc)
        {
            if (wordDoc == null)
                return;

            // The panel keeps its own proxy, released on the next check or in Dispose.
            if (this.wordDoc != null)
            {
                try { this.wordDoc.Dispose(); } catch { }
            }
            this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);

            IList items;
            try
            {
                var problems = FindMissingSections(this.wordDoc);
                items = problems.Count > 0 ? (IList)problems : new List<string> { "检查完成，未发现缺失的章节。" };
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                items = new List<string> { "检查失败：" + ex.Message };
            }
            view.treeView.ItemsSource = items;
        }

        private static List<HeaderModel> FindMissingSections(Document wordDoc)
        {
            var result = new List<HeaderModel>();
            var docInfo = DocumentInfo.Get(wordDoc);
            var mapping = docInfo.Mapping;
            // Without a mapping or a standard map there is nothing to compare with.
            if (mapping == null || docInfo.DocumentMap == null)
                return result;

            using (new WordAppLockScreen())
            {
                var infos = DocumentMap.GetHierarchicalHeadersAndSections(wordDoc, mapping, null, docInfo.DocumentMap);
                if (infos == null)
                    return result;
                foreach (var info in infos)
                {
                    var model = new HeaderModel(info, mapping);
                    if (KeepProblems(model))
                        result.Add(model);
                }
            }
            return result;
        }

        /// <summary>
        /// Drops the branches without a missing (Deleted) section; true when the node is kept.
        /// </summary>
        private static bool KeepProblems(HeaderModel model)
        {
            foreach (var sub in model.SubHeaders.ToList())
            {
                if (!KeepProblems(sub))
                    model.SubHeaders.Remove(sub);
            }
            return model.IsDeleted || model.SubHeaders.Count > 0;
        }

        /// <summary>
        /// Moves the cursor to the start of the node. A missing section has no range in the
        /// document, so the cursor goes to the nearest heading above it that exists.
        /// </summary>
        public void Navigate(HeaderModel header)
        {
            if (wordDoc == null)
                return;
            while (header != null && (header.IsDeleted || header.Header.Range == null))
            {
                header = header.Parent;
            }
            if (header == null)
                return;

            try
            {
                using (new WordAppLockScreen())
                {
                    int start = header.Header.Range.Start;
                    using (var subRange = header.Header.Range.Duplicate)
                    {
                        subRange.SetRange(start, start);
                        using (var window = wordDoc.ActiveWindow)
                        {
                            window.ScrollIntoView(subRange, true);
                        }
                        subRange.Select();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        public void Dispose()
        {
            view.treeView.ItemsSource = null;
            if (wordDoc != null)
            {
                try { wordDoc.Dispose(); } catch { }
                wordDoc = null;
            }
        }

        private static HierarchicalDataTemplate CreateHeaderTemplate()
        {
            var template = new HierarchicalDataTemplate(typeof(HeaderModel))
            {
                ItemsSource = new Binding("SubHeaders")
            };
            var text = new FrameworkElementFactory(typeof(TextBlock), "text");
            text.SetBinding(TextBlock.TextProperty, new Binding("Text"));
            template.VisualTree = text;

            // Missing sections are shown in red.
            var missing = new DataTrigger { Binding = new Binding("IsDeleted"), Value = true };
            missing.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Red, "text"));
            template.Triggers.Add(missing);
            return template;
        }
    }
}
