/*
 * Keeps a WPF tree of document headers and mapped sections in step with a Word document, and turns
 * tree commands into edits of that document. Refresh(Document) takes a duplicated proxy of the
 * document, hooks its content-control and selection events and an OLE drop target on Word's
 * working area, then rebuilds Headers from the document map and restores expand states. After
 * that, content-control add and delete events either patch the tree in place for regular reports
 * or schedule a full rebuild for other report types. A three-second timer re-reads header texts,
 * and cursor moves in Word select the matching tree item. The skipNav flag stops tree selections
 * made by code from going back to Word through Navigate, and skipRefreshTimer keeps the timer out
 * of a running rebuild.
 */
using Logger = PRILATO.Common.Utils.Logger;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using GalaSoft.MvvmLight;
using NetOffice.WordApi.Events;
using GalaSoft.MvvmLight.Command;
using System.Threading;
using NetOffice.WordApi.Enums;
using PRILATO.Common.XbrlMapping;
using System.Windows.Controls;
using GarteLix.Addin.Messaging;
using System.Threading.Tasks;
using static PRILATO.Common.WordAddin.DocumentMap;
using GalaSoft.MvvmLight.Messaging;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;

namespace GarteLix.Addin
{
    public class DocumentMappingPanelViewModel : ViewModelBase
    {
        #region Fields&&Constructors

        /// <summary>
        /// Proxy made by WordHelper.DuplicateDocProxy in Refresh. This class owns it and disposes
        /// it when another document arrives or in Dispose. Every event subscription hangs on it.
        /// </summary>
        private NetOffice.WordApi.Document wordDoc;
        private DocumentMappingPanel view;
        /// <summary>
        /// Drives RefreshMap on a pool thread. It is disposed only in Dispose.
        /// </summary>
        private Timer refreshTimer;
        /// <summary>
        /// Set for the span of a full rebuild in Refresh, so a timer tick leaves the tree alone
        /// while Headers is being replaced.
        /// </summary>
        private bool skipRefreshTimer;
        /// <summary>
        /// True while code selects tree items or swaps Headers. Navigate returns early while it is
        /// set, so those selections do not move Word's cursor.
        /// </summary>
        private bool skipNav = false;
        private DropTarget dropTarget;
        /// <summary>
        /// Mouse position at which dt_OnDragOver last moved Word's selection. It starts at (0,0),
        /// so the first drag-over far enough from the origin moves the selection at once.
        /// </summary>
        private Point startPoint;

        public DocumentMappingPanelViewModel(DocumentMappingPanel view)
        {
            // Sets the field directly, so no change notification and no visibility pass run before
            // any headers exist. Deleted sections are shown by default.
            showDeletedSections = true;

            this.view = view;

            InitCommands();

            // System.Threading.Timer calls RefreshMap first after three seconds and then every
            // three seconds. Ticks before the first Refresh do nothing because headers is still
            // null.
            this.refreshTimer = new Timer(RefreshMap);
            refreshTimer.Change(new TimeSpan(0, 0, 3), new TimeSpan(0, 0, 3));

            // Only messages whose document matches this panel's document by EqualsOnServer cause a
            // rebuild.
            Messenger.Default.Register<SectionSwitchedMessage>(this, OnSectionSwitched);
        }

        private void OnSectionSwitched(SectionSwitchedMessage msg)
        {
            if (msg.WordDoc.EqualsOnServer(wordDoc))
            {
                // Passes the field itself, so Refresh keeps the current proxy and only renews its
                // child objects and events.
                Refresh(wordDoc);
            }
        }


        #endregion

        #region Commands

        public RelayCommand<HeaderModel> SetSuitCommand { get; private set; }
        public RelayCommand<HeaderModel> SetNoSuitCommand { get; private set; }
        public RelayCommand<HeaderModel> DelSectionCommand { get; private set; }
        public RelayCommand<HeaderModel> RecoverSectionCommand { get; private set; }
        public RelayCommand<HeaderModel> InsertTupleBeforeCommand { get; private set; }
        public RelayCommand<HeaderModel> InsertTupleAfterCommand { get; private set; }
        public RelayCommand<HeaderModel> DelTupleCommand { get; private set; }
        public RelayCommand ExpandAllCommand { get; private set; }
        public RelayCommand CollapseAllCommand { get; private set; }
        public RelayCommand RefreshCommand { get; private set; }
        public RelayCommand<HeaderModel> SwitchToCase1Command { get; private set; }
        public RelayCommand<HeaderModel> SwitchToCase2Command { get; private set; }
        public RelayCommand<HeaderModel> SwitchToCase3Command { get; private set; }
        public RelayCommand<HeaderModel> SwitchToCase4Command { get; private set; }

        /// <summary>
        /// Wires each bindable command to its action method. No command has a CanExecute predicate,
        /// so the UI can invoke any of them at any time, and each action does its own type checks
        /// on the header.
        /// </summary>
        void InitCommands()
        {
            SetNoSuitCommand = new RelayCommand<HeaderModel>(SetNoSuit);
            SetSuitCommand = new RelayCommand<HeaderModel>(SetSuit);
            DelSectionCommand = new RelayCommand<HeaderModel>(DelSection);
            RecoverSectionCommand = new RelayCommand<HeaderModel>(RecoverSection);
            InsertTupleAfterCommand = new RelayCommand<HeaderModel>(InsertTupleAfter);
            InsertTupleBeforeCommand = new RelayCommand<HeaderModel>(InsertTupleBefore);
            DelTupleCommand = new RelayCommand<HeaderModel>(DelTuple);
            ExpandAllCommand = new RelayCommand(ExpandAll);
            CollapseAllCommand = new RelayCommand(CollaspeAll);
            RefreshCommand = new RelayCommand(Refresh);
            SwitchToCase1Command = new RelayCommand<HeaderModel>(SwitchToCase1);
            SwitchToCase2Command = new RelayCommand<HeaderModel>(SwitchToCase2);
            SwitchToCase3Command = new RelayCommand<HeaderModel>(SwitchToCase3);
            SwitchToCase4Command = new RelayCommand<HeaderModel>(SwitchToCase4);
        }

        void Refresh()
        {
            // The rebuild runs inside a ProcessTimer scope labelled with this method's name and
            // tied to the logger type.
            using (new ProcessTimer(typeof(Logger.LogHelper),"DocumentMappingPanelViewModel.Refresh"))
            {
                Refresh(
				    wordDoc
				);	
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Timer callback. It refreshes header texts without rebuilding the tree.
        /// </summary>
        void RefreshMap(object obj)
        {
            if (skipRefreshTimer) return;
            try
            {
                // No tree has been built yet, so the tick is skipped.
                if (headers == null) return;

                // Header texts and layout belong to the UI thread, so the work is marshalled with
                // a blocking Dispatcher.Invoke. Any exception is swallowed so the pool-thread
                // callback never throws.
                view.Dispatcher.Invoke(new Action(() =>
                {
                    Refresh(headers);
                    view.UpdateLayout();
                }));
            }
            catch { }
        }

        /// <summary>
        /// Walks the tree depth first and copies each live heading's current document text into its
        /// model.
        /// </summary>
        void Refresh(IEnumerable<HeaderModel> headers)
        {
            foreach (HeaderModel header in headers)
            {
                // Deleted headers are skipped. Only HeaderInfo items are re-read, but the
                // sub-headers of every item, sections included, are still visited.
                if (!header.IsDeleted && header.Header is HeaderInfo h)
                {
                    try
                    {
                        // A heading edited in Word therefore shows its new text within one timer
                        // period, with no full rebuild. A range that fails to read is logged and
                        // the loop goes on with the next header.
                        h.Text = h.Range.Text;
                        header.Refresh();
                    }
                    catch(Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex);
                    }
                }

                if (header.SubHeaders != null)
                {
                    Refresh(header.SubHeaders);
                }
            }

            // Runs at every recursion level, so a nested tree is laid out once per sub-list.
            view.UpdateLayout();
        }

        /// <summary>
        /// True from the moment a rebuild is scheduled by the add event until that rebuild finishes
        /// on the UI thread.
        /// </summary>
        private bool refreshing = false;
        /// <summary>
        /// Rebuilds the whole tree from the document map. Event handlers, commands and the timer
        /// all depend on the proxy and headers set here.
        /// </summary>
        public void Refresh(NetOffice.WordApi.Document wordDoc)
        {
            // A null document leaves the current proxy and tree untouched.
            if (wordDoc == null)
                return;

            // The field holds a duplicated proxy. Calls from inside this class pass that field
            // itself, which keeps the proxy, releases only the child COM objects from the last
            // pass and registers the events again. A different document disposes the old proxy and gets a fresh
            // duplicate, with events and drop target registered again.
            if (this.wordDoc != null)
            {
                if (this.wordDoc != wordDoc)
                {
                    this.wordDoc.Dispose();
                }
                else
                {
                    this.wordDoc.DisposeChildInstances();
                    RegisterEvents();
                }
            }                

            if(this.wordDoc != wordDoc)
            {
                this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);

                RegisterEvents();
                RegisterDragDrop();
            }

            // Kept so expand states can be copied from the tree being replaced.
            var oldHeaders = this.Headers;

            try
            {
                // Set inside the try block; finally clears it again even if building the map
                // fails.
                skipRefreshTimer = true;
                var docInfo = DocumentInfo.Get(this.wordDoc);
                var mapping = docInfo.Mapping;
                // The document map is read and the tree swapped while this screen-lock scope is
                // held.
                using (new WordAppLockScreen())
                {
                    var infos = DocumentMap.GetHierarchicalHeadersAndSections(
                        this.wordDoc,
                        docInfo.Mapping,
                        null,
                        docInfo.DocumentMap);
                    // When the map returns null, the view binds to an empty collection rather than
                    // null.
                    var newHeaders = new ObservableCollection<HeaderModel>();
                    if (infos != null)
                    {
                        foreach (var hi in infos)
                        {
                            newHeaders.Add(new HeaderModel(hi, mapping));
                        }
                    }

                    // Goes through the property, which raises the change notification with skipNav
                    // set.
                    Headers = newHeaders;

                    // A first build collapses every item. Later builds carry the user's expand
                    // states over, matched by text or title.
                    if (oldHeaders != null)
                    {
                        RecoverExpandStatus(oldHeaders, newHeaders);
                    }
                    else
                    {
                        CollaspeAll();
                    }

                    // Applies the current ShowDeletedSections rule to the new models.
                    SwitchDeletedSectionsVisibility();
                }
            }
            finally
            {
                skipRefreshTimer = false;
            }
        }

        /// <summary>
        /// Copies IsExpanded from the previous tree to the new one, level by level.
        /// </summary>
        void RecoverExpandStatus(
            IEnumerable<HeaderModel> lastVersionHeaders
            , IEnumerable<HeaderModel> newVersionHeaders)
        {
            foreach (var newVersionHeader in newVersionHeaders)
            {
                if (newVersionHeader.Header is HeaderInfo hi)
                {
                    // Headings are matched by text and the first match wins. If two old headings
                    // read "Notes", both new "Notes" headings take the state of the first. A
                    // renamed heading keeps its default.
                    var lastVersionHeader = lastVersionHeaders.FirstOrDefault(
                        h => h.Header is HeaderInfo lastHi && lastHi.Text == hi.Text);

                    if (lastVersionHeader != null)
                    {
                        newVersionHeader.IsExpanded = lastVersionHeader.IsExpanded;

                        if (newVersionHeader.SubHeaders != null
                            && lastVersionHeader.SubHeaders != null)
                        {
                            // Descends only into matched pairs, so the sub-items of an unmatched
                            // header keep their defaults.
                            RecoverExpandStatus(
                                lastVersionHeader.SubHeaders
                                , newVersionHeader.SubHeaders);
                        }
                    }
                }
                else if (newVersionHeader.Header is SectionInfo si)
                {
                    // Sections are matched by Title instead of text, with the same first-match
                    // rule. Headers of any other kind keep their state.
                    var lastVersionHeader = lastVersionHeaders.FirstOrDefault(
                        h => h.Header is SectionInfo lastSi && lastSi.Title == si.Title);

                    if (lastVersionHeader != null)
                    {
                        newVersionHeader.IsExpanded = lastVersionHeader.IsExpanded;

                        if (newVersionHeader.SubHeaders != null
                            && lastVersionHeader.SubHeaders != null)
                        {
                            RecoverExpandStatus(
                                lastVersionHeader.SubHeaders
                                , newVersionHeader.SubHeaders);
                        }
                    }
                }
            } // end foreach
        } // end func

        /// <summary>
        /// Unsubscribes first, so calling it on each refresh of the same proxy never stacks
        /// handlers and no event is handled twice.
        /// </summary>
        void RegisterEvents()
        {
            UnregisterEvents();

            if (wordDoc != null)
            {
                wordDoc.ContentControlAfterAddEvent += WordDoc_ContentControlAfterAddEvent;
                wordDoc.ContentControlBeforeDeleteEvent += WordDoc_ContentControlBeforeDeleteEvent;
                // The selection event is reached through the document's Application proxy, and
                // UnregisterEvents removes it the same way.
                wordDoc.Application.WindowSelectionChangeEvent += Application_WindowSelectionChangeEvent;
            }
        }

        /// <summary>
        /// Follows Word's cursor in the tree by selecting, expanding and scrolling to the deepest
        /// header whose range starts at or before the cursor.
        /// </summary>
        private void Application_WindowSelectionChangeEvent(NetOffice.WordApi.Selection sel)
        {
            // The selection proxy passed in is disposed when the handler ends.
            using (sel)
            {
                // Cursor moves are ignored while Word's screen updating is off.
                if (! WordAddinBase.Instance.Application.ScreenUpdating) return;

                // Local reference to the current tree level; each pass of the loop moves it one
                // level down.
                var headers = this.Headers;

                var start = sel.Start;

                // The item generator is carried down the descent, because tree items for
                // sub-headers are found through their parent item's generator.
                ItemContainerGenerator parentGen = view.treeView.ItemContainerGenerator;
                // Without this, selecting tree items below would call Navigate and move Word's
                // cursor again. finally clears the flag.
                skipNav = true;
                try
                {
                    while (headers != null)
                    {
                        HeaderModel found = null;                        

                        // Siblings are kept in document order, so scanning from the end finds the
                        // last live header starting at or before the cursor. For example, starts
                        // 0, 120 and 480 with the cursor at 300 pick the header at 120, and the
                        // search goes on among its sub-headers.
                        for (int i = headers.Count - 1; i >= 0; i--)
                        {
                            var header = headers[i];

                            if (header.IsDeleted) continue;

                            // A header whose range can no longer be read is passed over.
                            try
                            {
                                if (header.Header.Range.Start <= start)
                                {
                                    found = header;
                                    break;
                                }
                            }
                            catch (Exception) { }
                        }

                        if (found != null)
                        {
                            // If the item has no realized container, nothing is selected at this
                            // level and the previous generator is kept for the next level.
                            if (parentGen.ContainerFromItem(found) is TreeViewItem item)
                            {
                                parentGen = item.ItemContainerGenerator;

                                try
                                {
                                    item.IsExpanded = true;
                                    item.IsSelected = true;
                                    item.BringIntoView();
                                }
                                catch { }
                            }

                            // The descent stops when a level has no match or no sub-headers.
                            headers = found.SubHeaders;
                        }
                        else
                        {
                            headers = null;
                        }
                    }
                }
                finally
                {
                    skipNav = false;
                }
            }            
        }

        /// <summary>
        /// Makes Word's document area accept headers dragged from the tree. It uses the
        /// working-area window of the active Word window.
        /// </summary>
        void RegisterDragDrop()
        {
			
			var hdl = WordHelper.GetWordDocWorkingAreaHwnd(
				WordHelper.GetActiveWordHwnd(wordDoc.Application)
			);

			// Any drop target already on the window is revoked first, because OLE allows one
			// registration per window handle.
			DropTarget.RevokeDragDrop(hdl);

			// The target accepts payloads of type DragingData.
			dropTarget = new DropTarget(
				hdl,
                typeof(DragingData)
			);

			DropTarget.RegisterDragDrop(hdl, dropTarget);
            // These handlers stay attached until UnRegisterDragDrop.
            dropTarget.OnDragDrop += dt_OnDragDrop;
            dropTarget.OnDragOver += dt_OnDragOver;
            dropTarget.OnDragEnter += dt_OnDragEnter;
        }

        /// <summary>
        /// Detaches the three handlers from the current drop target, if there is one.
        /// </summary>
        void UnRegisterDragDrop()
        {
            if (dropTarget != null)
            {
                dropTarget.OnDragDrop -= dt_OnDragDrop;
                dropTarget.OnDragOver -= dt_OnDragOver;
                dropTarget.OnDragEnter -= dt_OnDragEnter;
            }
        }


        void dt_OnDragEnter(System.Windows.Forms.DragEventArgs obj)
        {
            // Only DragingData payloads get the Copy effect; anything else keeps its default
            // effect.
            if (obj.Data.GetDataPresent(typeof(DragingData)))
            {
                obj.Effect = System.Windows.Forms.DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Moves Word's selection under the mouse while a header is dragged, so the drop lands
        /// where the pointer is.
        /// </summary>
        void dt_OnDragOver(System.Windows.Forms.DragEventArgs obj)
        {
            var head = new Point(obj.X, obj.Y);
            var offset = Point.Subtract(head, startPoint);
            // The selection moves only after the pointer has travelled past the system drag
            // thresholds since the last move, which avoids a RangeFromPoint call on every mouse
            // event.
            if (Math.Abs(offset.X) > SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(offset.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                startPoint = head;
                using (var wnd = wordDoc.ActiveWindow)
                {
                    // Maps the screen point to a document range. The selection placed here is the
                    // insertion point that RecoverSection reads on drop.
                    var rng = wnd.RangeFromPoint(obj.X, obj.Y) as NetOffice.WordApi.Range;
                    if (rng != null)
                    {
                        // Header and footer text is never selected.
                        if (!(bool)rng.Information(WdInformation.wdInHeaderFooter))
                        {
                            rng.Select();
                        }
                    }
                }
            }
        }

        void dt_OnDragDrop(System.Windows.Forms.DragEventArgs obj)
        {
            if (obj.Data.GetData(typeof(DragingData)) is DragingData d)
            {
                // RecoverSection asks for confirmation and then inserts the dragged section at the
                // selection set during drag-over.
                RecoverSection(d.Header);
            }
        }

        void UnregisterEvents()
        {
            if (wordDoc != null)
            {
                wordDoc.ContentControlAfterAddEvent -= WordDoc_ContentControlAfterAddEvent;
                wordDoc.ContentControlBeforeDeleteEvent -= WordDoc_ContentControlBeforeDeleteEvent;
                wordDoc.Application.WindowSelectionChangeEvent -= Application_WindowSelectionChangeEvent;
            }
        }

        /// <summary>
        /// Updates the tree just before Word deletes a content control. Section controls update
        /// their own header; any other control refreshes the suitable state of an enclosing
        /// section.
        /// </summary>
        private void WordDoc_ContentControlBeforeDeleteEvent(NetOffice.WordApi.ContentControl oldContentControl, bool inUndoRedo)
        {
            // Without a built tree there is nothing to update.
            if (headers == null) return;
            var tag = oldContentControl.Tag;
            if (string.IsNullOrEmpty(tag)) return;
            NetOffice.WordApi.ContentControl parentCc;
            // Both tag prefixes mark section content controls. Any other tag goes straight to the
            // parent check below.
            if (tag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER)
                || tag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER_TXT))
            {
                // 处理Section 类型的Content control
                var ccId = oldContentControl.ID;

                Logger.LogHelper.LogDebugMsg("WordDoc_ContentControlBeforeDeleteEvent : {0}", ccId);

                HeaderModel header = null;
                try
                {
                    // Lookup failures are ignored; with no header found, the code falls through to
                    // the parent check.
                    header = GetHeaderByCCId(ccId, headers);
                }
                catch (Exception)
                {
                    
                }
                if (header != null)
                {
                    var secInfo = header.Header as SectionInfo;

                    if (secInfo != null)
                    {
                        // Bit test on the section type flags: any type carrying the DeletableTuple
                        // bit is treated as a repeatable row.
                        if (((int)secInfo.Type & (int)SectionType.DeletableTuple) > 0)
                        {
                            IList<HeaderModel> parentHeaders = null;
                            if (header.Parent != null)
                            {
                                parentHeaders = header.Parent.SubHeaders;
                            }
                            else
                            {
                                parentHeaders = headers;
                            }

                            // While a sibling with the same mapping remains, this copy's model is
                            // removed outright. The last copy stays in the tree flagged deleted,
                            // so the mapping can still be recovered. For example, of three rows of
                            // one tuple, the first two deletions remove models and the third only
                            // sets the flag.
                            if (parentHeaders.Count(
                                h => h.Header is SectionInfo s && s.Mapping == secInfo.Mapping) > 1)
                            {
                                parentHeaders.Remove(header);
                            }
                            else
                            {
                                secInfo.Deleted = true;
                            }

                            header.Refresh();
                            view.UpdateLayout();
                        }
                        else
                        {
                            // Other sections stay in the tree flagged deleted. Their visibility
                            // follows SwitchDeletedSectionsVisibility: hidden when deleted
                            // sections are hidden, or when alternative cases exist.
                            secInfo.Deleted = true;
                            if (ShowDeletedSections)
                            {
                                if (header.SwitchableSections == null 
                                    || header.SwitchableSections.Count == 0)
                                {
                                    header.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    header.Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                            else
                            {
                                header.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            header.Refresh();
                            view.UpdateLayout();
                        }

                        // A handled section control does not also trigger the parent update below.
                        return;
                    }
                }                
            }


            // 如果删除项是FlexibleSection或者DeletableTuple的内容，
            // 就更新FlexibleSection或者DeletableTuple对应Header的Suitable状态.
            // 为保证响应速度 使用异步处理.
            parentCc = oldContentControl.ParentContentControl;
            // Only the MAPPING_SECTION_TAG_HEADER prefix counts for the parent here, not the TXT
            // prefix.
            if (parentCc != null)
            {
                tag = parentCc.Tag;

                if(!string.IsNullOrEmpty(tag) && tag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER))
                {
                    HeaderModel parentHeader = null;
                    try
                    {
                        parentHeader = GetHeaderByCCId(parentCc.ID, headers);
                    }
                    catch (Exception)
                    {

                    }
                    if (parentHeader != null && parentHeader.Header is SectionInfo)
                    {
                        UpdateHeaderSuitableAsync(parentHeader);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a task that at once hands the work back to the UI thread, so the status read is
        /// queued behind the event instead of running inside it.
        /// </summary>
        void UpdateHeaderSuitableAsync (HeaderModel header)
        {
            Task.Factory.StartNew(() =>
            {
                view.Dispatcher.Invoke(new Action(() =>
                {
                    header.IsSuitable = FlexibleSectionHelper.GetCurrentStatus(
                      (header.Header as SectionInfo).ContentControl);
                    view.UpdateLayout();
                }));
            });
        }

        /// <summary>
        /// Updates the tree after Word adds a content control. The report type decides between an
        /// in-place patch and a full rebuild.
        /// </summary>
        private void WordDoc_ContentControlAfterAddEvent(NetOffice.WordApi.ContentControl newContentControl, bool inUndoRedo)
        {
            var tag = newContentControl.Tag;

            if (string.IsNullOrEmpty(tag)) return;

            var docInfo = DocumentInfo.Get(wordDoc);

            // Regular reports patch the tree in place; every other report type takes the rebuild
            // branch at the end.
            if (docInfo.Config.Type == ReportType.Regular)
            {
                NetOffice.WordApi.ContentControl parentCc;
                if (tag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER)
                || tag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER_TXT))
                {
                    // 处理Section 类型的Content control

                    Logger.LogHelper.LogDebugMsg(
                        "WordDoc_ContentControlAfterAddEvent : {0}, {1}",
                        newContentControl.ID, newContentControl.Tag);

                    // The tag is used directly as the mapping id.
                    MappingElementBase ele = docInfo.Mapping.GetMappingById(tag);
                    // For a Section, the patch below runs only when it has no ancestor tuple;
                    // sections nested in a tuple are left as they are.
                    var tuple = MappingUtils.TryGetAncestorTuple(ele);
                    if (ele is Section)
                    {
                        if (tuple == null)
                        {
                            // A model with this mapping id is revived: its deleted flag is
                            // cleared, it is rebound to the new control and range, and it is made
                            // visible.
                            var header = GetHeaderByMappingId(ele.Id, headers);
                            if (header != null)
                            {
                                header.Header.Deleted = false;
                                var si = header.Header as SectionInfo;
                                si.ContentControl = newContentControl;
                                si.Range = newContentControl.Range;
                                header.Refresh();
                                header.Visibility = System.Windows.Visibility.Visible;
                                view.UpdateLayout();
                            }
                        }
                    }
                    else if (ele is Tuple t)
                    {
                        // Flexible tuples get no header of their own in this path.
                        if (t.Type == TupleType.Flexible) return;

                        var header = GetHeaderByMappingId(ele.Id, headers);
                        // A deleted row model with this mapping is revived the same way as a
                        // section.
                        if (header != null && header.IsDeleted)
                        {
                            header.Header.Deleted = false;
                            var si = header.Header as SectionInfo;
                            si.ContentControl = newContentControl;
                            si.Range = newContentControl.Range;
                            header.Refresh();
                            header.Visibility = System.Windows.Visibility.Visible;
                            view.UpdateLayout();
                        }
                        else
                        {
                            // Collects the models of every control tagged with this tuple's id.
                            // Controls without a model in the tree are skipped.
                            var allCcId = new List<HeaderModel>();
                            using (var ccs = wordDoc.SelectContentControlsByTag(t.Id))
                            {
                                foreach (NetOffice.WordApi.ContentControl cc in ccs)
                                {
                                    var headerMatched = GetHeaderByCCId(cc.ID, headers);
                                    if (headerMatched != null)
                                    {
                                        allCcId.Add(headerMatched);
                                    }
                                }
                            }

                            // Ordered by document position to find the new control's neighbours.
                            // For example, rows at 100 and 400 and a new control at 250 give 100
                            // as the previous row and 400 as the next.
                            var sameMappingHeaders = allCcId.OrderBy(hm => hm.Header.Range.Start);

                            var ccRange = newContentControl.Range;
                            var ccRangeStart = ccRange.Start;
                            var preSameMappingHeader = sameMappingHeaders.LastOrDefault(
                                b => b.Header.Range.Start < ccRangeStart);
                            var postSameMappingHeader = sameMappingHeaders.FirstOrDefault(
                                b => b.Header.Range.Start > ccRangeStart);

                            // With no existing row on either side, the new row is hung under the
                            // nearest enclosing section control that has a mapping and a model.
                            if (preSameMappingHeader == null && postSameMappingHeader == null)
                            {
                                var ancestorCc = newContentControl.ParentContentControl;
                                // Ancestors with empty tags, non-section tags or unknown mappings
                                // are skipped on the way up.
                                while (ancestorCc != null)
                                {
                                    var parentTag = ancestorCc.Tag;
                                    if (string.IsNullOrEmpty(parentTag))
                                    {
                                        ancestorCc = ancestorCc.ParentContentControl;
                                        continue;
                                    }
                                    if (parentTag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER)
                                        || parentTag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER_TXT))
                                    {
                                        var parentEle = docInfo.Mapping.GetMappingById(parentTag);
                                        if (parentEle == null)
                                        {
                                            ancestorCc = ancestorCc.ParentContentControl;
                                            continue;
                                        }

                                        var parentHeader = GetHeaderByMappingId(parentEle.Id, headers);

                                        // The enclosing section has no model, so the new row is
                                        // not added to the tree.
                                        if (parentHeader == null) break;

                                        // Built as a Tuple-type section one level below its
                                        // parent.
                                        var header_Tuple = new HeaderModel(new HierarchicalHeaderInfo
                                        {
                                            Header = new SectionInfo
                                            {
                                                ContentControl = newContentControl,
                                                Mapping = t,
                                                Level = parentHeader.Header.Level + 1,
                                                Type = SectionType.Tuple,
                                                Range = ccRange,
                                                RangeStart = ccRange.Start,
                                                RangeEnd = ccRange.End
                                            }
                                        }, docInfo.Mapping);

                                        header_Tuple.Parent = parentHeader;
                                        if (parentHeader.SubHeaders == null)
                                        {
                                            parentHeader.SubHeaders = new ObservableCollection<HeaderModel>();
                                        }

                                        if (parentHeader.SubHeaders.Count == 0)
                                        {
                                            parentHeader.SubHeaders.Add(header_Tuple);
                                        }
                                        else
                                        {
                                            // Placed before the first live sibling that starts
                                            // after it, which keeps siblings in document order;
                                            // with no such sibling it is appended.
                                            postSameMappingHeader = parentHeader.SubHeaders.FirstOrDefault(
                                                hm => !hm.IsDeleted && hm.Header != null && hm.Header.Range.Start > ccRangeStart);
                                            if (postSameMappingHeader != null)
                                            {
                                                var postHeaderIndex = parentHeader.SubHeaders.IndexOf(postSameMappingHeader);
                                                parentHeader.SubHeaders.Insert(postHeaderIndex, header_Tuple);
                                            }
                                            else
                                            {
                                                parentHeader.SubHeaders.Add(header_Tuple);
                                            }
                                        }

                                        break;
                                    }

                                    ancestorCc = ancestorCc.ParentContentControl;
                                }                            
                            }
                            else
                            {
                                // Copies level, list format and type from a neighbour, so the new
                                // row matches its siblings. The previous row is used when both
                                // neighbours exist.
                                SectionInfo si = null;
                                if (preSameMappingHeader != null)
                                {
                                    si = preSameMappingHeader.Header as SectionInfo;
                                }
                                else
                                {
                                    si = postSameMappingHeader.Header as SectionInfo;
                                }

                                var header_Tuple = new HeaderModel(new HierarchicalHeaderInfo
                                {
                                    Header = new SectionInfo
                                    {
                                        ContentControl = newContentControl,
                                        Mapping = si.Mapping,
                                        Level = si.Level,
                                        ListFormat = si.ListFormat,
                                        Type = si.Type,
                                        Range = ccRange,
                                        RangeStart = ccRange.Start,
                                        RangeEnd = ccRange.End
                                    }
                                }, docInfo.Mapping);

                                if (preSameMappingHeader != null)
                                {
                                    IList<HeaderModel> parentHeaders = null;
                                    if (preSameMappingHeader.Parent != null)
                                    {
                                        parentHeaders = preSameMappingHeader.Parent.SubHeaders;
                                    }
                                    else
                                    {
                                        parentHeaders = headers;
                                    }

                                    var preMappingHeaderIndex = parentHeaders.IndexOf(preSameMappingHeader);
                                    header_Tuple.Parent = preSameMappingHeader.Parent;
                                    // Inserted right after the previous row, in that row's sibling
                                    // list and under the same parent.
                                    parentHeaders.Insert(preMappingHeaderIndex + 1, header_Tuple);
                                }
                                else
                                {
                                    IList<HeaderModel> parentHeaders = null;
                                    if (postSameMappingHeader.Parent != null)
                                    {
                                        parentHeaders = postSameMappingHeader.Parent.SubHeaders;
                                    }
                                    else
                                    {
                                        parentHeaders = headers;
                                    }

                                    var postMappingHeaderIndex = parentHeaders.IndexOf(postSameMappingHeader);
                                    header_Tuple.Parent = postSameMappingHeader.Parent;
                                    // With only a following row, the new row is inserted right
                                    // before it.
                                    parentHeaders.Insert(postMappingHeaderIndex, header_Tuple);
                                }
                            }
                        }
                    }
                }


                // 如果增加的项是FlexibleSection或者DeletableTuple的内容，
                // 就更新FlexibleSection或者DeletableTuple对应Header的Suitable状态.
                // 为保证响应速度 使用异步处理.
                parentCc = newContentControl.ParentContentControl;
                if (parentCc != null)
                {
                    tag = parentCc.Tag;

                    if (!string.IsNullOrEmpty(tag) && tag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER))
                    {
                        HeaderModel parentHeader = null;
                        try
                        {
                            parentHeader = GetHeaderByCCId(parentCc.ID, headers);
                        }
                        catch (Exception)
                        {

                        }
                        if (parentHeader != null && parentHeader.Header is SectionInfo)
                        {
                            // Updated synchronously here, unlike in the delete handler.
                            parentHeader.IsSuitable = FlexibleSectionHelper.GetCurrentStatus(
                                      (parentHeader.Header as SectionInfo).ContentControl);
                            view.UpdateLayout();
                        }
                    }
                }
            }
            else
            {
                // A rebuild is already pending, so further adds during a burst schedule nothing
                // more.
                if (refreshing) return;

                if (tag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER)
                || tag.StartsWith(Constants.MAPPING_SECTION_TAG_HEADER_TXT))
                {
                    Logger.LogHelper.LogDebugMsg(
                        "WordDoc_ContentControlAfterAddEvent : {0}, {1}",
                        newContentControl.ID, newContentControl.Tag);

                    if (docInfo.Mapping.GetMappingById(tag) is Tuple t)
                    {
                        // Flexible tuples trigger no rebuild.
                        if (t.Type == TupleType.Flexible) return;
                    }
                }

                // Set before the task starts so events that follow see it at once. It is cleared
                // on the UI thread when the rebuild ends, even if the rebuild fails.
                refreshing = true;

                // 异步刷新
                Task.Factory.StartNew(() =>
                {
                    // Waits 50 ms before the rebuild is queued on the UI thread.
                    Thread.Sleep(50);
                    view.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            Refresh(wordDoc);
                        }
                        finally
                        {
                            refreshing = false;
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// Searches one level before descending: a match among the given headers wins over a deeper
        /// one, and then each child list is searched in order, depth first. Returns null for a null
        /// list or when nothing matches.
        /// </summary>
        HeaderModel GetHeaderByCCId(string ccId, IEnumerable<HeaderModel> headers)
        {
            if (headers == null) return null;
            var header = headers.FirstOrDefault(
                h => h.Header is SectionInfo si && si.ContentControlId == ccId);
            if (header != null) return header;

            foreach (var h in headers)
            {
                header = GetHeaderByCCId(ccId, h.SubHeaders);
                if (header != null) return header;
            }

            return null;
        }

        /// <summary>
        /// 此时只能根据标签来判断映射是否相同
        /// </summary>
        /// <param name="mappingId"></param>
        /// <param name="headers"></param>
        /// <returns></returns>
        HeaderModel GetHeaderByMappingId(string mappingId, IEnumerable<HeaderModel> headers)
        {
            // Same level-first search as GetHeaderByCCId, keyed on the mapping id. Sections
            // without a mapping never match, and with several rows of one tuple the first one
            // found is returned.
            if (headers == null) return null;
            var header = headers.FirstOrDefault(
                h => h.Header is SectionInfo si && si.Mapping != null && si.Mapping.Id == mappingId);

            if (header != null)
            {
                return header;
            }

            foreach (var h in headers)
            {
                header = GetHeaderByMappingId(mappingId, h.SubHeaders);
                if (header != null)
                {
                    return header;
                }
            }

            return null;
        }


        /// <summary>
        /// Gathers every match into one list. Each level's matches are added before its sub-lists
        /// are walked, so a parent comes before its descendants.
        /// </summary>
        List<HeaderModel> GetHeadersByMappingId(string mappingId, IEnumerable<HeaderModel> headers)
        {
            var collect = new List<HeaderModel>();
            GetHeadersByMappingId(mappingId, headers, collect);
            return collect;
        }

        void GetHeadersByMappingId(string mappingId, IEnumerable<HeaderModel> headers, List<HeaderModel> result)
        {
            if (headers == null) return;
            var matched = headers.Where(
                h => h.Header is SectionInfo si && si.Mapping != null && si.Mapping.Id == mappingId)
                .ToList();

            if (matched.Count > 0)
            {
                result.AddRange(matched);
            }

            foreach (var h in headers)
            {
                GetHeadersByMappingId(mappingId, h.SubHeaders, result);
            }
        }

        /// <summary>
        /// Acts only after a document was bound. It stops the timer, detaches the document,
        /// selection and drop handlers, then releases the proxy; any failure is swallowed.
        /// </summary>
        public void Dispose()
        {
            if (wordDoc != null)
            {
                try
                {
                    this.refreshTimer.Dispose();
                    
                    UnregisterEvents();
                    UnRegisterDragDrop();

                    wordDoc.Dispose();
                    wordDoc = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Moves Word's cursor to the start of a header's range when the header is picked in the
        /// tree.
        /// </summary>
        public void Navigate(HeaderModel header)
        {
            // Logged before the skip checks, so the log also records selections made by code.
            Logger.LogHelper.LogDebugMsg(
                "Navigate to section {0}",
                header.Text);

            // Selections made by the selection-change handler or during a Headers swap stop here.
            if (skipNav) return;
            if (header.IsDeleted) return;

            // Any error, such as a range that can no longer be read, is ignored.
            try
            {
                using (new WordAppLockScreen())
                {
                    int start = header.Header.Range.Start;

                    // A duplicate collapsed to the start is used, so the header's stored range
                    // stays unchanged. The view is scrolled first and then the cursor is placed.
                    using (var subRange = header.Header.Range.Duplicate)
                    {
                        subRange.SetRange(start, start);

                        using (var window = wordDoc.ActiveWindow)
                        {
                            window.ScrollIntoView(subRange, true);
                        }

                        // Selecting fires Word's selection event, whose handler then syncs the
                        // tree.
                        subRange.Select();
                    }
                }                                
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Actions

        void SwitchDeletedSectionsVisibility()
        {
            SwitchDeletedSectionsVisibility(Headers);
        }

        /// <summary>
        /// Applies ShowDeletedSections to every model, recursively.
        /// </summary>
        void SwitchDeletedSectionsVisibility(IEnumerable<HeaderModel> headers)
        {
            if (headers == null) return;

            if (ShowDeletedSections)
            {
                foreach (var header in headers)
                {
                    header.Visibility = System.Windows.Visibility.Visible;

                    // Shown mode: everything is visible except deleted sections that offer
                    // alternative cases.
                    if (header.IsDeleted
                        && header.SwitchableSections != null
                        && header.SwitchableSections.Count > 0)
                    {
                        header.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    SwitchDeletedSectionsVisibility(header.SubHeaders);
                }
            }
            else
            {
                foreach (var header in headers)
                {
                    // Hidden mode: deleted headers collapse and all others are visible, whatever
                    // their cases.
                    if (header.IsDeleted)
                    {
                        header.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        header.Visibility = System.Windows.Visibility.Visible;
                    }

                    SwitchDeletedSectionsVisibility(header.SubHeaders);
                }
            }
        }

        void SwitchToCase1(HeaderModel header)
        {
            // Each of these commands picks a fixed case by index 0 to 3. The header must offer at
            // least that many cases, or the indexing throws.
            SwitchToCase(header, header.SwitchableSections[0]);
        }

        void SwitchToCase2(HeaderModel header)
        {
            SwitchToCase(header, header.SwitchableSections[1]);
        }

        void SwitchToCase3(HeaderModel header)
        {
            SwitchToCase(header, header.SwitchableSections[2]);
        }

        void SwitchToCase4(HeaderModel header)
        {
            SwitchToCase(header, header.SwitchableSections[3]);
        }

        /// <summary>
        /// Switches a section's content to another case mapping, then rebuilds the tree.
        /// </summary>
        void SwitchToCase(HeaderModel header, HeaderModel.SwitchCase switchTo)
        {
            var si = header.Header as SectionInfo;

            // Headers that are not sections, or that have no bound control, are ignored.
            if (si == null) return;
            if (si.ContentControl == null) return;

            // Runs inside a TurnoffTrackVersion scope, as do the other edit actions below.
            using (new TurnoffTrackVersion(wordDoc))
            {
                SwitchableSectionHelper.Switch(si.ContentControl, switchTo.MappingEle, true);
            }

            // The tree is rebuilt in full here, not patched by the content-control events.
            Refresh(wordDoc);
        }

        /// <summary>
        /// Marks a Section-mapped header as suitable through FlexibleSectionHelper.
        /// </summary>
        void SetSuit(HeaderModel header)
        {
            var si = header.Header as SectionInfo;

            if (si == null) return;

            var flexSec = si.Mapping as Section;
            if (flexSec != null)
            {
                using (new TurnoffTrackVersion(wordDoc))
                {
                    bool tuple;
                    // The out flag reports whether the switch took place. Only then is the model
                    // marked suitable; otherwise IsSuitable keeps its value.
                    FlexibleSectionHelper.SwitchToSuit(
                        si.ContentControl, out tuple, true);

                    if (tuple)
                    {
                        header.IsSuitable = true;
                    }
                }
            }
            else
            {
                return;
            }
        }


        /// <summary>
        /// Mirror of SetSuit, but it first asks the user to confirm, because the content entered in
        /// the section is removed.
        /// </summary>
        void SetNoSuit(HeaderModel header)
        {
            var si = header.Header as SectionInfo;
            if (si == null) return;
            var flexSec = si.Mapping as Section;
            if (flexSec != null)
            {
                if (MessageBoxHelper.Show(
                    "警告：继续操作将删除输入的内容", "确认",
                    System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information)
                    != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                using (new TurnoffTrackVersion(wordDoc))
                {
                    bool tollpe;
                    FlexibleSectionHelper.SwitchToNoSuit(
                        si.ContentControl, out tollpe, true);

                    // IsSuitable changes only when the helper reports through tollpe that the
                    // switch took place.
                    if (tollpe)
                    {
                        header.IsSuitable = false;
                    }
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Deletes a Section-mapped part after confirmation. It edits only the document and leaves
        /// the tree to the content-control event handlers.
        /// </summary>
        void DelSection(HeaderModel header)
        {
            var si = header.Header as SectionInfo;

            if (si == null) return;

            var listNo = si.Mapping as Section;
            if (listNo != null)
            {
                if (MessageBoxHelper.Show(
                    "警告：确认删除导航树元素选中的章节或段落？", "确认",
                    System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information)
                    != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // Scopes are nested: screen lock outermost, tracking turned off inside it, and
                    // the CustomRecord scope innermost around the helper call.
                    using (new WordAppLockScreen())
                    {
                        using (new TurnoffTrackVersion(wordDoc))
                        {
                            using (new CustomRecord("删除章节"))
                            {
                                DeletableSectionHelper.DelSection(si.ContentControl, listNo, true, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged.
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Inserts a section or tuple by its mapping id at the current Word selection, which
        /// dt_OnDragOver places when this runs from a drop.
        /// </summary>
        void RecoverSection(HeaderModel header)
        {
            var si = header.Header as SectionInfo;

            if (si == null) return;

            if (MessageBoxHelper.Show(
                "警告：确认根据光标所在位置插入章节或段落？", "确认",
                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information)
                != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            try
            {
                using (new WordAppLockScreen())
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        using (new CustomRecord("恢复章节"))
                        {
                            using (var app = wordDoc.Application)
                            {
                                var rng = app.Selection.Range;
                                DeletableSectionHelper.RecoverSectionOrTuple(si.Mapping.Id, rng, true, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other actions, failures are also shown to the user.
                Logger.LogHelper.LogErrMsg(ex);
                MessageBoxHelper.Show(ex.Message);
            }
        }

        /// <summary>
        /// Only tuple mappings take effect. The row's paragraphs are duplicated above it, and any
        /// control this adds reaches WordDoc_ContentControlAfterAddEvent like any other.
        /// </summary>
        void InsertTupleBefore(HeaderModel header)
        {
            var si = header.Header as SectionInfo;

            if (si == null) return;

            var t = si.Mapping as Tuple;
            if (t != null)
            {
                try
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        using (new CustomRecord("插入表格"))
                        {
                            TupleHelper.DuplicateTupleParas(
                                si.ContentControl, DuplicateBlockPosition.Above);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Same as InsertTupleBefore, but the copy goes below the row.
        /// </summary>
        void InsertTupleAfter(HeaderModel header)
        {
            var si = header.Header as SectionInfo;

            if (si == null) return;

            var t = si.Mapping as Tuple;
            if (t != null)
            {
                try
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        using (new CustomRecord("插入表格"))
                        {
                            TupleHelper.DuplicateTupleParas(
                                si.ContentControl, DuplicateBlockPosition.Below);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Removes a tuple row through TupleHelper and passes the tuple's type along with its
        /// control.
        /// </summary>
        void DelTuple(HeaderModel header)
        {
            var si = header.Header as SectionInfo;

            if (si == null) return;

            var t = si.Mapping as Tuple;
            if (t != null)
            {
                try
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        using (new CustomRecord("确认"))
                        {
                            TupleHelper.DeleteTuple(si.ContentControl, t.Type);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
            else
            {
                return;
            }
        }

        void ExpandAll()
        {
            // Expansion is set on the view's tree items, not on the models' IsExpanded.
            view.ExpandAll(true);
        }

        void CollaspeAll()
        {
            view.ExpandAll(false);
        }

        /// <summary>
        /// Sets IsExpanded on the models recursively, down the whole tree.
        /// </summary>
        void SetExpanded(IEnumerable<HeaderModel> headers, bool value)
        {
            if (headers == null) return;

            foreach (var header in headers)
            {
                header.IsExpanded = value;
                SetExpanded(header.SubHeaders, value);
            }
        }

        private bool showDeletedSections;
        /// <summary>
        /// Setting the same value does nothing. A change notifies the view and then re-applies
        /// visibility to the whole tree at once.
        /// </summary>
        public bool ShowDeletedSections
        {
            get { return showDeletedSections; }
            set
            {
                if (showDeletedSections == value) return;

                showDeletedSections = value;

                RaisePropertyChanged(() => ShowDeletedSections);

                SwitchDeletedSectionsVisibility();
            }
        }

        /// <summary>
        /// Also read through this field by the timer callback and the Word event handlers.
        /// </summary>
        private ObservableCollection<HeaderModel> headers;
        public ObservableCollection<HeaderModel> Headers
        {
            get { return headers; }
            set
            {
                // Assigning the same collection again raises no notification.
                if (headers == value) return;
                headers = value;

                // skipNav covers the notification, so any tree selection the view raises while
                // rebinding returns early in Navigate.
                skipNav = true;
                RaisePropertyChanged(() => Headers);
                skipNav = false;
            }
        }
        #endregion
    }
}
