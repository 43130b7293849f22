/*
 * Drives a floating WPF tool window that follows the content control under the cursor in a Word
 * report document and offers edits driven by the XBRL rules stored in that document. Word
 * application and document events, plus native window messages from the Word frame and its
 * vertical scroll bar, feed FindControllableCCAndUpdateMenuItems. That method looks up the
 * control's option, suit, select, group, link and tuple rules, walks up to parent controls when
 * none match, and decides which buttons show. The chosen control and its rules are kept in
 * targetedContentControl and infoMappingToTargetedCC for the click handlers. Most edits switch
 * screen updating off, so the event handlers ignore the changes the edit causes, then clear the
 * undo list, switch screen updating back on and release the target.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils.Xbrl;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Application = NetOffice.WordApi.Application;
using ContentControl = NetOffice.WordApi.ContentControl;
using Window = NetOffice.WordApi.Window;

namespace GarteLix_AddIn
{
    public partial class FloatingMenu : System.Windows.Window
    {
        /// <summary>
        /// Snapshot of every rule found for the targeted control in one lookup. The click handlers
        /// read it to choose an action, so it must be replaced together with targetedContentControl
        /// and never reused for a different control.
        /// </summary>
        class InfoMappingToCC
        {
            /// <summary>
            /// True when no other RulerGroup entry shares this group's Name. That enables hide and
            /// restore for the group and hides the delete button, so the last copy cannot be
            /// removed.
            /// </summary>
            public bool IsLastGroup;

            /// <summary>
            /// True when at most one tuple mapping with the same element name and tuple id still
            /// has a content control in the document, so the delete button is hidden for it.
            /// </summary>
            public bool IsLastTuple;

            public RulerGroup RulerGroup = null;

            public RulerOption RulerOption = null;

            public RulerSuit RulerSuit = null;

            public RulerSelect RulerSelect = null;

            public RulerLink RulerLink = null;

            /// <summary>
            /// Result of SwitchOptionParaFunc.IsRuleLinkSuitable at lookup time. It picks which of
            /// the two link buttons is shown.
            /// </summary>
            public bool IsRulerLinkSuitable = false;

            public TupleMapping TupleMapping = null;
        }

        /// <summary>
        /// The single menu created by Register and dropped by Unregister. Each creation subscribes
        /// to application events, so only one should exist at a time.
        /// </summary>
        private static FloatingMenu instance;

        /// <summary>
        /// Word proxy for the control the menu currently acts on. It is set only at the end of a
        /// successful lookup, and it is disposed and cleared when the selection leaves every
        /// control, on exit from a control, or after any menu action through DisposeTargetedCC.
        /// </summary>
        private ContentControl targetedContentControl;

        private InfoMappingToCC infoMappingToTargetedCC;

        /// <summary>
        /// Buttons above the separator; used only to decide whether splitLine is needed.
        /// </summary>
        private List<UIElement> eleBeforeSplitLine;

        /// <summary>
        /// Buttons below the separator; the separator shows only when this list and
        /// eleBeforeSplitLine each have a visible element.
        /// </summary>
        private List<UIElement> eleAfterSplitLine;

        /// <summary>
        /// Major Word version, truncated from the version string; for example "16.0" parses to 16.
        /// </summary>
        private int wordVersion;

        /// <summary>
        /// Raised while this class itself runs a lookup that can move the selection or set radio
        /// buttons. The enter handler and the action handlers return early while it is set, so
        /// nested events do not start a second lookup or an edit.
        /// </summary>
        private bool selfUpdating;

        /// <summary>
        /// Items bound to LB_Select, one per RulerPart of the targeted RulerSelect; replaced on
        /// each lookup that finds a select with a chosen part.
        /// </summary>
        public List<Obj> data = new List<Obj>();

        /// <summary>
        /// Native window wrappers keyed by the Word frame handle as an int. Each entry holds the
        /// frame wrapper and the vertical scroll bar wrapper, so each Word window is hooked at most
        /// once.
        /// </summary>
        private Dictionary<int, List<NativeWindowWrapper>> registeredWindows = new Dictionary<int, List<NativeWindowWrapper>>();

        /// <summary>
        /// Protected so that creation goes through Register, which keeps the single instance.
        /// </summary>
        protected FloatingMenu()
        {
            InitializeComponent();
            eleBeforeSplitLine = new List<UIElement>
            {
                LB_Select,
                Btn_Suit,
                Btn_NoSuit,
                rbtn_NoSuitForOption,
                rbtn_SuitForOption,
                btn_SetLinkSuitable,
                btn_SetLinkNotSuitable,
                btn_HideOptionPara,
                btn_RestoreOptionPara
            };
            eleAfterSplitLine = new List<UIElement>
            {
                btn_InsertAbove,
                btn_InsertBelow,
                btn_InsertMulti,
                btn_Delete
            };
            // Application events are hooked for the life of the menu and removed again in Release.
            Application application = WordAddinBase.Instance.Application;
            wordVersion = (int)double.Parse(application.Version, System.Globalization.CultureInfo.InvariantCulture);
            application.DocumentChangeEvent += app_DocumentChangeEvent;
            application.DocumentOpenEvent += app_DocumentOpenEvent;
            application.NewDocumentEvent += app_NewDocumentEvent;
            // A report already open when the menu is created gets no open event, so its enter and
            // exit events are hooked here directly.
            Document document = WordHelper.TryGetActiveWordDocument(application);
            if (document != null)
            {

                // Only documents whose context marks them as reports get the enter and exit
                // handlers; other documents never show the menu.
                if (DocumentContext.GetContext(document).IsReport)
                {
                    document.ContentControlOnEnterEvent += doc_ContentControlOnEnterEvent;
                    document.ContentControlOnExitEvent += doc_ContentControlOnExitEvent;
                }
                document.Dispose(disposing: false);
            }
            // The window is shown off-screen and then hidden so that its native handle exists.
            // PresentationSource.FromVisual, used by SetPosition and CalculatePosition, returns
            // null before a window has been shown.
            Loaded += FloatingMenu_Loaded;
            SetOwner();
            base.Left = -1000.0;
            base.Top = -1000.0;
            Show();
            SetMenuVisibility(isVisible: false);
            // Runs one change pass straight away so the menu matches the current selection without
            // waiting for the first Word event.
            app_DocumentChangeEvent();
        }

        /// <summary>
        /// Hooks new documents the same way as opened ones, but only when their context says they
        /// are reports.
        /// </summary>
        private void app_NewDocumentEvent(Document doc)
        {
            if (DocumentContext.GetContext(doc).IsReport)
            {
                doc.ContentControlOnEnterEvent += doc_ContentControlOnEnterEvent;
                doc.ContentControlOnExitEvent += doc_ContentControlOnExitEvent;
            }
        }

        private void app_DocumentOpenEvent(Document doc)
        {
            try
            {
                // The log call sits in an empty catch, so a failure reading FullName or hashing
                // the document cannot stop the handlers from being hooked below.
                LogHelper.LogInfoMsg("open document:{0}, hash:{1}", doc.FullName, doc.GetHashCode());
            }
            catch
            {
            }
            if (DocumentContext.GetContext(doc).IsReport)
            {
                doc.ContentControlOnEnterEvent += doc_ContentControlOnEnterEvent;
                doc.ContentControlOnExitEvent += doc_ContentControlOnExitEvent;
            }
        }

        /// <summary>
        /// Creates the single menu; the constructor subscribes to events and shows the window
        /// off-screen.
        /// </summary>
        public static void Register()
        {
            instance = new FloatingMenu();
        }

        /// <summary>
        /// Safe to call twice: the second call sees a null instance and only clears the field
        /// again.
        /// </summary>
        public static void Unregister()
        {
            if (instance != null)
            {
                instance.Release();
            }
            instance = null;
        }

        /// <summary>
        /// Removes the same three application handlers the constructor added, then disposes the
        /// application proxy, unhooks every native window wrapper and closes the window.
        /// Document-level enter and exit handlers are left as they are.
        /// </summary>
        private void Release()
        {
            Application application = WordAddinBase.Instance.Application;
            application.DocumentChangeEvent -= app_DocumentChangeEvent;
            application.DocumentOpenEvent -= app_DocumentOpenEvent;
            application.NewDocumentEvent -= app_NewDocumentEvent;
            application.Dispose();
            DetachWindowEvents();
            Close();
        }

        /// <summary>
        /// /插入单选框事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FloatingMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // These Checked handlers are attached after loading. Programmatic IsChecked changes in
            // FindControllableCCAndUpdateMenuItems also raise Checked, and the handlers return
            // early when selfUpdating is set.
            rbtn_SuitForOption.Checked += new RoutedEventHandler(rbtn_SuitForOption_Checked);
            rbtn_NoSuitForOption.Checked += new RoutedEventHandler(rbtn_NoSuitForOption_Checked);
            try
            {
                // If a lookup already chose a target before the window finished loading, it is
                // placed next to that control now.
                if (targetedContentControl != null)
                {
                    SetPosition(targetedContentControl);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hands activation back to the active Word window so typing goes to the document after the
        /// pointer leaves the menu, and dims the menu to 0.8 opacity.
        /// </summary>
        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            IntPtr activeWordHwnd = WordHelper.GetActiveWordHwnd(WordAddinBase.Instance.Application);
            if (activeWordHwnd != IntPtr.Zero)
            {
                WinAPI.SetActiveWindow(activeWordHwnd);
            }
            base.Opacity = 0.8;
        }

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            base.Opacity = 1.0;
        }

        /// <summary>
        /// Only a single press starts a drag; a double click on the header does nothing here.
        /// </summary>
        private void grid_header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1 && e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Collapses only the item panel; the window itself stays visible, so the pin and hide
        /// buttons stay usable.
        /// </summary>
        private void Btn_HideMenu_Checked(object sender, RoutedEventArgs e)
        {
            panel_MenuItems.Visibility = Visibility.Collapsed;
        }

        private void Btn_HideMenu_Unchecked(object sender, RoutedEventArgs e)
        {
            panel_MenuItems.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Re-evaluates the menu after a document or selection change: it finds the control around
        /// the selection, runs the lookup, hooks the active Word window and then places and shows
        /// or hides the menu.
        /// </summary>
        private void app_DocumentChangeEvent()
        {
            // With screen updating off, a menu action is mid-edit and its target must survive.
            if (!WordAddinBase.Instance.Application.ScreenUpdating)
            {
                return;
            }
            ContentControl selectedContentControl = GetSelectedContentControl();
            // Stays true when there is no selected control. In that case targetedContentControl is
            // null as well, so the final show or hide block is skipped.
            bool flag = true;
            
            // No control around the selection: the old target proxy is released and the menu is
            // hidden.
            if (selectedContentControl == null)
            {
                ContentControl contentControl = targetedContentControl;

                if (contentControl != null)
                {
                    contentControl.Dispose();
                    targetedContentControl = null;
                }
                infoMappingToTargetedCC = null;
                SetMenuVisibility(isVisible: false);
            }
            else
            {
                // Guards the lookup so enter events raised while it runs are ignored by
                // doc_ContentControlOnEnterEvent.
                selfUpdating = true;
                // Builds a fresh dictionary of every content control in the selection's document;
                // the lookup uses it to check link suitability and which tuple copies still exist.
                Dictionary<string, ContentControl> allControls = WordHelper.GetAllContentControlsDic(selectedContentControl.Range.Document);
                flag = FindControllableCCAndUpdateMenuItems(selectedContentControl, allControls);
                selfUpdating = false;
            }
            Application application = WordAddinBase.Instance.Application;
            // Screen updating is checked again because the lookup can run for some time; if an
            // edit has started meanwhile, or the application proxy is gone, nothing is
            // repositioned.
            if (application.IsDisposed || !application.ScreenUpdating)
            {
                return;
            }
            Document document = WordHelper.TryGetActiveWordDocument(application);
            if (document != null && !document.IsDisposed)
            {
                // Hooks the Word frame of the active document for move and scroll messages;
                // AttatchWindowEvent skips frames it has already hooked.
                AttatchWindowEvent(document.ActiveWindow);
                document.Dispose(disposing: false);
            }
            // Re-owns the menu to the active Word frame, which can differ after switching
            // documents.
            SetOwner();
            if (targetedContentControl != null)
            {
                SetPosition(targetedContentControl);
                if (flag)
                {
                    SetMenuVisibility(isVisible: true);
                    return;
                }
                SetMenuVisibility(isVisible: false);
            }
        }

        /// <summary>
        /// On leaving a control: the proxy passed in by the event is released first, then the
        /// target is dropped and the menu hidden, unless screen updating is off because an edit is
        /// running.
        /// </summary>
        private void doc_ContentControlOnExitEvent(ContentControl contentControl, ref bool cancel)
        {
            using (new ProcessTimer(typeof(LogHelper), "doc_ContentControlOnExitEvent", 0))
            {
                Application application = WordAddinBase.Instance.Application;
                contentControl.Dispose();
                if (!application.ScreenUpdating)
                {
                    return;
                }
                // The current target is disposed here as well, since the next enter or change
                // event runs a new lookup anyway.
                ContentControl contentControl2 = targetedContentControl;
                if (contentControl2 != null)
                {
                    contentControl2.Dispose();
                    targetedContentControl = null;
                }
                SetMenuVisibility(isVisible: false);
            }
        }

        /// <summary>
        /// On entering a control in a report: runs the lookup, then places and shows or hides the
        /// menu; entering a locked text control only updates the state and may switch a selector
        /// part.
        /// </summary>
        private void doc_ContentControlOnEnterEvent(ContentControl contentControl)
        {
            using (new ProcessTimer(typeof(LogHelper), "doc_ContentControlOnEnterEvent", 0))
            {
                Application application = WordAddinBase.Instance.Application;
                // Skips events raised while an edit runs with screen updating off, while this
                // class runs its own lookup, or while either XBRL import is in progress.
                if ((application != null && !application.ScreenUpdating) || selfUpdating || ImportXbrlFunc.IsImportingXbrl || GarteLix.Addin.RibbonHandlers.ImportXbrl.IsImportingXbrl)
                {

                    return;
                }

                // Uses the per-document cached control dictionary rather than collecting every
                // control again on each enter event.
                Dictionary<string, ContentControl> contentControlDic = ContentControlDicCahce.GetInstance(contentControl.Range.Document).GetContentControlDic();
                // Text controls locked against both deletion and editing take this path, which
                // neither positions nor shows the menu.
                if (contentControl.Type == (WdContentControlType.wdContentControlText) && contentControl.LockContentControl && contentControl.LockContents)
                {
                    // The ID is read before the lookup, because the lookup can dispose this proxy
                    // when it climbs to a parent control.
                    var thisContentId = contentControl.ID;
                    FindControllableCCAndUpdateMenuItems(contentControl, contentControlDic);

                    // 如果聚焦于选择器组，则自动切换之。
                    if(infoMappingToTargetedCC!=null && infoMappingToTargetedCC.RulerSelect!=null && infoMappingToTargetedCC.RulerSelect.SelectSerial == -1)
                    {
                         
                        // The select found by the lookup may belong to an ancestor of the entered
                        // control, so the entered control is matched to a part by comparing IDs.
                        foreach(var p in infoMappingToTargetedCC.RulerSelect.Parts)
                        {
                            if(thisContentId == p.CC)
                            {
                                this.SwitchRulerPart(p);
                            }
                        }
                    }

                    return;
                }
                
                // Errors in this path are swallowed; as a result selfUpdating keeps the value it
                // had when the error was thrown.
                try
                {
                    // Checked again here: if screen updating is off, the event's proxy is released
                    // and nothing else happens.
                    if (!application.ScreenUpdating)
                    {
                        contentControl.Dispose();
                        return;
                    }
                    selfUpdating = true;
                    bool flag = FindControllableCCAndUpdateMenuItems(contentControl, contentControlDic);
                    if (targetedContentControl != null)
                    {
                        // A pinned menu keeps the position the user dragged it to and only changes
                        // content and visibility.
                        if (!Pinned)
                        {
                            SetPosition(targetedContentControl);
                        }
                        // A false result means the found rules only allow a hidden menu, for
                        // example a select with no chosen part.
                        if (flag)
                        {
                            SetMenuVisibility(isVisible: true);
                        }
                        else
                        {
                            SetMenuVisibility(isVisible: false);
                        }
                    }
                    else
                    {
                        SetMenuVisibility(isVisible: false);
                    }
                    selfUpdating = false;
                }
                catch
                {
                  
                }
            }
        }

        /// <summary>
        /// Returns the content control containing the current selection, or null when screen
        /// updating is off, the selection is outside any control, or any Word call fails.
        /// </summary>
        private ContentControl GetSelectedContentControl()
        {
            Application application = WordAddinBase.Instance.Application;
            if (!application.ScreenUpdating)
            {
                return null;
            }
            try
            {
                using (Window window = application.ActiveWindow)
                {
                    Selection selection = window.Selection;
                    if ((bool)selection.Range.Information(WdInformation.wdInContentControl))
                    {
                        ContentControl result = selection.Range.ParentContentControl;
                        // Detaches the returned proxy from the proxy tree under the window, so
                        // disposing the window at the end of the using block does not release it
                        // too.
                        result.ParentObject.RemoveChildObject(result);
                        return result;
                    }
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Makes the active Word frame the owner of the menu window, so the menu stays above that
        /// frame and is minimised with it. Nothing changes when no frame handle is found.
        /// </summary>
        private void SetOwner()
        {
            IntPtr activeWordHwnd = WordHelper.GetActiveWordHwnd(WordAddinBase.Instance.Application);
            if (activeWordHwnd != IntPtr.Zero)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
                windowInteropHelper.Owner = activeWordHwnd;
            }
        }

        /// <summary>
        /// Hooks the active Word frame once per handle. The frame wrapper and a wrapper on the
        /// document's vertical scroll bar both raise WordWindowChanged, which repositions the menu
        /// while the user moves, resizes or scrolls.
        /// </summary>
        private void AttatchWindowEvent(Window wordWindow)
        {
            // The lock keeps the check for an existing key and the Add as one step.
            lock (registeredWindows)
            {
                IntPtr activeWordHwnd = WordHelper.GetActiveWordHwnd(WordAddinBase.Instance.Application);
                // A zero handle or a frame already present in the dictionary leaves everything
                // unchanged.
                if (activeWordHwnd != IntPtr.Zero && !registeredWindows.ContainsKey(activeWordHwnd.ToInt32()))
                {
                    var list = new List<NativeWindowWrapper>();

                    var wordWindowWrapper = new NativeWindowWrapper();
                    wordWindowWrapper.AssignHandle(activeWordHwnd);
                    wordWindowWrapper.WindowChanged += WordWindowChanged;
                    list.Add(wordWindowWrapper);

                    // The scroll bar is found under the frame using the document window caption,
                    // so scrolling also moves the menu along with its control.
                    IntPtr wordVerticalScrollBarHwnd = WordHelper.GetWordVerticalScrollBarHwnd(activeWordHwnd, wordWindow.Caption);
                    var wordDocWrapper = new NativeWindowWrapper();
                    wordDocWrapper.AssignHandle(wordVerticalScrollBarHwnd);
                    wordDocWrapper.WindowChanged += WordWindowChanged;
                    list.Add(wordDocWrapper);

                    registeredWindows.Add(activeWordHwnd.ToInt32(), list);


                }
            }
        }

        /// <summary>
        /// Unhooks and releases every native wrapper registered by AttatchWindowEvent; called only
        /// from Release.
        /// </summary>
        private void DetachWindowEvents()
        {
            lock (registeredWindows)
            {
                foreach (var wrappers in registeredWindows.Values)
                {
                    foreach (var wrapper in wrappers)
                    {
                        wrapper.WindowChanged -= WordWindowChanged;
                        wrapper.ReleaseHandle();
                        wrapper.DestroyHandle();

                    }
                }

            }
        }

        /// <summary>
        /// Reacts to move, resize or scroll of a hooked Word window: hides the menu when no window
        /// is active, in reading layout or while the backstage view shows, and otherwise moves it
        /// next to the target unless it is pinned.
        /// </summary>
        private void WordWindowChanged()
        {
            Application application = WordAddinBase.Instance.Application;
            if (!application.ScreenUpdating)
            {
                return;
            }
            // The window proxy is disposed at the end of the block, so nothing from it is kept.
            using (Window window = WordHelper.TryGetActiveWordWindow(application))
            {
                if (window == null || window.View.ReadingLayout || WordHelper.IsBackStageViewShowing(application))
                {
                    SetMenuVisibility(isVisible: false);
                }
                else if (!Pinned && targetedContentControl != null)
                {
                    SetPosition(targetedContentControl);
                }
            }
        }

        /// <summary>
        /// Looks up the rules attached to the control, sets the visibility of every menu item from
        /// them and records the control as target. If no rule matches, it repeats with the parent
        /// control. The result is true when the menu should be shown; with no rule on the control
        /// or any ancestor it is false and the target stays null.
        /// </summary>
        private bool FindControllableCCAndUpdateMenuItems(ContentControl contentControl, Dictionary<string, ContentControl> allContentControls)
        {
            using (new ProcessTimer(typeof(LogHelper), "FindControllableCCAndUpdateMenuItems", 0))
            {
                // Clears the previous target reference first, so an exception or a fruitless climb
                // leaves no stale target for the click handlers.
                targetedContentControl = null;
                infoMappingToTargetedCC = null;
                // Each TryGet call builds its own rule or mapping reader from the document and
                // matches the control by its ID; RulerLink is matched by ToCC instead.
                RulerOption rulerOption = TryGetRulerOption(contentControl);
                RulerSuit rulerSuit = TryGetRulerSuit(contentControl);
                RulerSelect rulerSelect = TryGetRulerSelect(contentControl);
                bool isLastGroup;
                RulerGroup rulerGroup = TryGetRulerGroup(contentControl, out isLastGroup);
                bool isLastTuple;
                TupleMapping tupleMapping = TryGetTupleMapping(contentControl, allContentControls, out isLastTuple);
                RulerLink rulerLink = TryGetRulerLink(contentControl);
                // The selector list and both suit buttons start collapsed and are turned on below
                // only if their rule is present.
                LB_Select.Visibility = Visibility.Collapsed;
                Btn_Suit.Visibility = Visibility.Collapsed;
                Btn_NoSuit.Visibility = Visibility.Collapsed;

                // A SelectSerial of -1 means no part is chosen, and the list is not shown; see the
                // false return at the end.
                if(rulerSelect!=null && rulerSelect.SelectSerial >=0)
                {
                    LB_Select.Visibility = Visibility.Visible;
                     
                    // One item is built per part, and only the part at position SelectSerial is
                    // checked; for example SelectSerial 1 with three parts checks the second item.
                    var newItem = new Obj(null,false);
                    var selectSerial = 0;
                    foreach (var p in rulerSelect.Parts)
                    {
                        Obj newSubItem;
                        if (selectSerial == rulerSelect.SelectSerial)
                        {
                             newSubItem = new Obj(p, true);
                        }
                        else
                        {
                             newSubItem = new Obj(p, false);
                        }

                        newItem.Children.Add(newSubItem);
                        // Checking an item in the list calls SwitchRulerPart with that item's
                        // part.
                        newSubItem.userCheckedEvent += SwitchRulerPart;
                        selectSerial++;
                    
                    }
                    this.data = newItem.Children;

                    LB_Select.ItemsSource = this.data;

                }

                 
                // A visible suit (Visible == 1) offers only the not-suitable button; any other
                // value offers only the suitable button.
                if (rulerSuit != null)
                     {
                        if (rulerSuit.Visible == 1)
                        {
                            Btn_NoSuit.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            Btn_Suit.Visibility = Visibility.Visible;
                        }
                    }
                // With an option rule, the else branch below shows hide when the option is visible
                // (Visible == 1) and restore otherwise.
                if (rulerOption != null)
                {
                    if (IsGB0101(contentControl.Range.Document))
                    {
                        rbtn_SuitForOption.Visibility = Visibility.Visible;
                        rbtn_NoSuitForOption.Visibility = Visibility.Visible;
                        if(rulerOption.Visible==1)
                        {
                            rbtn_SuitForOption.IsChecked = true;
                        }
                        else
                        {
                            rbtn_NoSuitForOption.IsChecked = true;
                        }
                        btn_HideOptionPara.Visibility = Visibility.Collapsed;
                        btn_RestoreOptionPara.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        rbtn_SuitForOption.Visibility = Visibility.Collapsed;
                        rbtn_NoSuitForOption.Visibility = Visibility.Collapsed;
                        if (rulerOption.Visible == 1)
                        {
                            btn_HideOptionPara.Visibility = Visibility.Visible;
                            btn_RestoreOptionPara.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            btn_HideOptionPara.Visibility = Visibility.Collapsed;
                            btn_RestoreOptionPara.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // Without an option rule all four option controls are collapsed; a group rule
                    // further down may still turn hide or restore on.
                    rbtn_SuitForOption.Visibility = Visibility.Collapsed;
                    rbtn_NoSuitForOption.Visibility = Visibility.Collapsed;
                    btn_HideOptionPara.Visibility = Visibility.Collapsed;
                    btn_RestoreOptionPara.Visibility = Visibility.Collapsed;
                }
                // Insert and delete are offered only when there is no option rule or the option is
                // visible; a hidden option disables them all.
                if (rulerOption == null || rulerOption.Visible == 1)
                {
                    if (rulerGroup != null)
                    {
                        // The last copy of a group cannot be deleted; instead it can be hidden,
                        // and while it is hidden inserting is also blocked.
                        if (isLastGroup)
                        {
                            if (rulerGroup.Visible == 1)
                            {
                                btn_HideOptionPara.Visibility = Visibility.Visible;
                                btn_RestoreOptionPara.Visibility = Visibility.Collapsed;
                                btn_InsertAbove.Visibility = Visibility.Visible;
                                btn_InsertBelow.Visibility = Visibility.Visible;
                                btn_InsertMulti.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btn_HideOptionPara.Visibility = Visibility.Collapsed;
                                btn_RestoreOptionPara.Visibility = Visibility.Visible;
                                btn_InsertAbove.Visibility = Visibility.Collapsed;
                                btn_InsertBelow.Visibility = Visibility.Collapsed;
                                btn_InsertMulti.Visibility = Visibility.Collapsed;
                            }
                            btn_Delete.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            btn_InsertAbove.Visibility = Visibility.Visible;
                            btn_InsertBelow.Visibility = Visibility.Visible;
                            btn_InsertMulti.Visibility = Visibility.Visible;
                            btn_Delete.Visibility = Visibility.Visible;
                        }
                    }
                    else if (tupleMapping != null)
                    {
                        btn_InsertAbove.Visibility = Visibility.Visible;
                        btn_InsertBelow.Visibility = Visibility.Visible;
                        btn_InsertMulti.Visibility = Visibility.Visible;
                        if (!isLastTuple)
                        {
                            btn_Delete.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            btn_Delete.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        btn_InsertAbove.Visibility = Visibility.Collapsed;
                        btn_InsertBelow.Visibility = Visibility.Collapsed;
                        btn_InsertMulti.Visibility = Visibility.Collapsed;
                        btn_Delete.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    btn_InsertAbove.Visibility = Visibility.Collapsed;
                    btn_InsertBelow.Visibility = Visibility.Collapsed;
                    btn_InsertMulti.Visibility = Visibility.Collapsed;
                    btn_Delete.Visibility = Visibility.Collapsed;
                }
                // flag holds the link's current suitability and is also stored in the snapshot
                // below; without a link rule it stays false.
                bool flag = false;
                if (rulerLink != null)
                {
                    flag = SwitchOptionParaFunc.IsRuleLinkSuitable(rulerLink, allContentControls);
                    if (flag)
                    {
                        btn_SetLinkNotSuitable.Visibility = Visibility.Visible;
                        btn_SetLinkSuitable.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btn_SetLinkNotSuitable.Visibility = Visibility.Collapsed;
                        btn_SetLinkSuitable.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    btn_SetLinkNotSuitable.Visibility = Visibility.Collapsed;
                    btn_SetLinkSuitable.Visibility = Visibility.Collapsed;
                }
                // The separator shows only when both halves of the menu have at least one visible
                // item.
                if (eleBeforeSplitLine.Any(e => e.Visibility == Visibility.Visible) && eleAfterSplitLine.Any(e => e.Visibility == Visibility.Visible))
                {
                    splitLine.Visibility = Visibility.Visible;
                }
                else
                {
                    splitLine.Visibility = Visibility.Collapsed;
                }
                bool result = false;
                // Nothing matched this control, so the lookup moves up to the enclosing control;
                // at the outermost control it ends with false.
                if (rulerOption == null && rulerGroup == null && rulerLink == null && tupleMapping == null && rulerSuit == null && rulerSelect==null)
                {
                    ContentControl parentContentControl = contentControl.ParentContentControl;
                    if (parentContentControl != null)
                    {
                        // The parent proxy is detached from the child's proxy tree first, so
                        // disposing the child below does not release the parent that the recursive
                        // call may keep as target.
                        parentContentControl.ParentObject.RemoveChildObject(parentContentControl);
                        result = FindControllableCCAndUpdateMenuItems(parentContentControl, allContentControls);
                    }
                    contentControl.Dispose();
                    return result;
                }
                // Reached only when at least one rule matched: the control becomes the target
                // together with a snapshot of its rules.
                targetedContentControl = contentControl;
                infoMappingToTargetedCC = new InfoMappingToCC
                {
                    RulerOption = rulerOption,
                    RulerSelect = rulerSelect,
                    RulerSuit = rulerSuit,
                    RulerGroup = rulerGroup,
                    RulerLink = rulerLink,
                    IsRulerLinkSuitable = flag,
                    TupleMapping = tupleMapping,
                    IsLastGroup = isLastGroup,
                    IsLastTuple = isLastTuple
                };
                // Releases proxies created from the control during the lookup, such as its Range
                // and Document, while keeping the control itself.
                contentControl.DisposeChildInstances();

                // A select with no chosen part still becomes the target, so the enter handler can
                // switch parts, but the menu stays hidden.
                if (rulerSelect!=null &&  rulerSelect.SelectSerial == -1) return false;

                return true;
            }
        }

        /// <summary>
        /// Builds an XbrlRule from the control's document and returns the first option whose CC
        /// equals the control ID, or null when there are no options or none matches.
        /// </summary>
        private RulerOption TryGetRulerOption(ContentControl contentControl)
        {
            XbrlRule xbrlRule = new XbrlRule(contentControl.Range.Document);
            if (xbrlRule.RulerOptions != null)
            {
                return xbrlRule.RulerOptions.FirstOrDefault(a => a.CC == contentControl.ID);
            }
            return null;
        }

        private RulerSelect TryGetRulerSelect(ContentControl contentControl)
        {
            XbrlRule xbrlRule = new XbrlRule(contentControl.Range.Document);
            if (xbrlRule.RulerSelects != null)
            {
                return xbrlRule.RulerSelects.FirstOrDefault(a => a.CC == contentControl.ID);
            }
            return null;
        }

        private RulerSuit TryGetRulerSuit(ContentControl contentControl)
        {
            XbrlRule xbrlRule = new XbrlRule(contentControl.Range.Document);
            if (xbrlRule.RulerSuits != null)
            {
                return xbrlRule.RulerSuits.FirstOrDefault((RulerSuit a) => a.CC == contentControl.ID);
            }
            return null;
        }

        /// <summary>
        /// Links are matched on their target side (ToCC), so a control is controllable through a
        /// link only when another control points to it.
        /// </summary>
        private RulerLink TryGetRulerLink(ContentControl contentControl)
        {
            XbrlRule xbrlRule = new XbrlRule(contentControl.Range.Document);
            if (xbrlRule.RulerLinks != null)
            {
                return xbrlRule.RulerLinks.FirstOrDefault((RulerLink a) => a.ToCC == contentControl.ID);
            }
            return null;
        }

        /// <summary>
        /// Returns the group whose CC equals the control ID and sets isLastGroup; both the result
        /// and the flag are null and false when the document has no groups or none matches.
        /// </summary>
        private RulerGroup TryGetRulerGroup(ContentControl contentControl, out bool isLastGroup)
        {
            XbrlRule xbrlRule = new XbrlRule(contentControl.Range.Document);
            if (xbrlRule.RulerGroups != null)
            {
                RulerGroup rtn = xbrlRule.RulerGroups.FirstOrDefault(a => a.CC == contentControl.ID);
                if (rtn == null)
                {
                    isLastGroup = false;
                    return null;
                }
                // Counts entries sharing the found group's Name: two entries named "A" give false,
                // a single one gives true.
                if (xbrlRule.RulerGroups.Count((RulerGroup g) => g.Name == rtn.Name) > 1)
                {
                    isLastGroup = false;
                }
                else
                {
                    isLastGroup = true;
                }
                return rtn;
            }
            isLastGroup = false;
            return null;
        }

        /// <summary>
        /// Returns the tuple mapping of the control and sets isLastTuple, which is true when at
        /// most one mapping with the same element name and tuple id still has its control in
        /// allContentControls. With no mapping the result is null and the flag false.
        /// </summary>
        private TupleMapping TryGetTupleMapping(ContentControl contentControl, Dictionary<string, ContentControl> allContentControls, out bool isLastTuple)
        {
            XbrlMapping xbrlMapping = new XbrlMapping(contentControl.Range.Document);
            TupleMapping tupleMapping = contentControl.GetTupleMapping(xbrlMapping);
            if (tupleMapping != null)
            {
                List<TupleMapping> list = xbrlMapping.FindTupleMappingsByEleName(tupleMapping.EleName, tupleMapping.TupleId);
                if (list.Count <= 1)
                {
                    isLastTuple = true;
                }
                else if (list.Where((TupleMapping tm) => allContentControls.ContainsKey(tm.CCid)).Count() <= 1)
                {
                    isLastTuple = true;
                }
                else
                {
                    isLastTuple = false;
                }
            }
            else
            {
                isLastTuple = false;
            }
            return tupleMapping;
        }

        /// <summary>
        /// Before showing, the owner is set again so the menu follows the active Word frame. Hiding
        /// uses Hidden, which keeps the native window, so PresentationSource stays available for
        /// positioning.
        /// </summary>
        private void SetMenuVisibility(bool isVisible)
        {
            if (isVisible)
            {
                SetOwner();
                base.Visibility = Visibility.Visible;
            }
            else
            {
                base.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Moves the native window to the point from CalculatePosition and keeps its current size
        /// from GetWindowRect. Errors are swallowed, and a (0, 0) result, returned when no Word
        /// window is active, leaves the window where it is.
        /// </summary>
        private void SetPosition(ContentControl selectedContentControl)
        {
            try
            {
                PresentationSource presentationSource = PresentationSource.FromVisual(this);
                if (presentationSource != null)
                {
                    IntPtr handle = ((HwndSource)presentationSource).Handle;
                    var targetPoint = this.CalculatePosition(selectedContentControl);
                    if (targetPoint != default(System.Drawing.Point))
                    {
                        WinAPI.WindowRect rect = default(WinAPI.WindowRect);
                        WinAPI.GetWindowRect(handle, out rect);
                        WinAPI.MoveWindow(handle, targetPoint.X, targetPoint.Y, rect.Right - rect.Left, rect.Bottom - rect.Top, true);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///  计算图标应该出现的位置
        /// </summary>
        /// <param name="selectedContentControl"></param>
        /// <returns></returns>
        private System.Drawing.Point CalculatePosition(ContentControl selectedContentControl)
        {
            int Left = 0;
            int Top = 0;
            int Width = 0;
            int Height = 0;
            // The position is derived from targetedContentControl's range, and the range proxy is
            // disposed when the block ends.
            using (var rangeOfContent = targetedContentControl.Range)
            {
                var application = WordAddinBase.Instance.Application;
                using (Window wordWindow = WordHelper.TryGetActiveWordWindow(application))
                {
                    if (wordWindow == null) {
                        return default(System.Drawing.Point);
                    }

                    // GetPoint fills the screen rectangle of the range: Left and Top give its
                    // upper left corner.
                    wordWindow.GetPoint(out Left, out Top, out Width, out Height, rangeOfContent);

                    PresentationSource presentationSource = PresentationSource.FromVisual(this);
                    WinAPI.WindowRect rect = default(WinAPI.WindowRect);
                    WinAPI.GetWindowRect(((HwndSource)presentationSource).Handle, out rect);

                    // Places the menu to the left of the control with a 20 pixel gap; a control at
                    // Left 500 with a 120 pixel wide menu gives newLeft 500 - 120 - 20 = 360.
                    var newLeft = Left - (rect.Right - rect.Left) - 20;
                    var newTop = Top;

                    var hwnd = WordHelper.GetActiveWordHwnd(application);
                    var docWindowHwnd = WordHelper.GetDocHwnd(hwnd, wordWindow.Caption);
                    if(docWindowHwnd != IntPtr.Zero)
                    {
                        var docWindowRect = new WinAPI.WindowRect();
                        WinAPI.GetWindowRect(docWindowHwnd, out docWindowRect);

                        // The vertical clamp runs only when the document pane is found and has a
                        // positive bottom edge.
                        if(docWindowRect.Bottom > 0)
                        {
                            // if bottom of the control exceed the bottom of the document window, then move it up.
                            if (newTop + rect.Bottom - rect.Top > docWindowRect.Bottom)
                            {
                                // Keeps the whole menu inside the document pane: newTop 900 with a
                                // 200 pixel tall menu and a pane bottom at 1000 gives 900 + 200 >
                                // 1000, so newTop becomes 800. The top clamp after it wins if the
                                // pane is shorter than the menu.
                                newTop = docWindowRect.Bottom - (rect.Bottom - rect.Top);
                            }

                            // if top of the control exceed the top of the document window, then move it down.
                            if (newTop < docWindowRect.Top)
                            {
                                newTop = docWindowRect.Top;
                            }

                        }

                        
                    }

                    // do not move beyond the left edge of the word window.
                    WinAPI.WindowRect wordWindowRect = default(WinAPI.WindowRect);
                    // The left clamp uses the Word frame, not the document pane; a computed left
                    // of -50 inside a frame starting at 0 becomes 0.
                    WinAPI.GetWindowRect(hwnd, out wordWindowRect);
                    if(newLeft < wordWindowRect.Left)
                    {
                        newLeft = wordWindowRect.Left;
                    }


                    var targetPoint = new System.Drawing.Point(newLeft, newTop);

                    return targetPoint;


                }

                
            }

         }

        /// <summary>
        /// True only when the pin toggle is checked: a null IsChecked (indeterminate) or false both
        /// give false.
        /// </summary>
        private bool Pinned
        {
            get
            {
                bool? isChecked = btn_Pin.IsChecked;
                bool flag = true;
                if (isChecked.GetValueOrDefault() != flag)
                {
                    return false;
                }
                return isChecked.HasValue;
            }
            set
            {
                btn_Pin.IsChecked = value;
            }
        }

        /// <summary>
        /// Switches the targeted select to the given part; called when a list item is checked and
        /// when a locked text part of a select with no chosen part is entered.
        /// </summary>
        private void SwitchRulerPart(RulerPart part)
        {
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            Application application = WordAddinBase.Instance.Application;
            try
            {
                // With screen updating off, the document events caused by the switch are ignored
                // by this class's handlers.
                application.ScreenUpdating = false;
                if (infoMappingToTargetedCC.RulerSelect != null)
                {
                    
                    targetedContentControl.SwitchRulerPart(part);

                } 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Restores the control locks over the target's range and clears the undo list
                // before screen updating comes back, even when the switch threw and its message
                // was shown.
                targetedContentControl.Range.RestoreRangeControlLock();
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            // Drops the target, so the next selection or enter event runs a fresh lookup.
            DisposeTargetedCC();
        }

        /// <summary>
        /// Selects the whole range of the targeted control in the document; errors are ignored.
        /// </summary>
        private void btn_Heart_Click(object sender, RoutedEventArgs e)
        {
            if (targetedContentControl != null)
            {
                try
                {
                    using (NetOffice.WordApi.Range range = targetedContentControl.Range)
                    {
                        range.Select();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Marks a suit as suitable: its content is rebuilt from the building block named after the
        /// control ID in the report's Word template, and the rule is saved with Visible set to 1.
        /// </summary>
        private void Btn_Suit_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            bool flag = false;
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                if (infoMappingToTargetedCC.RulerSuit != null)
                {
                    using (Document document = targetedContentControl.Range.Document)
                    {
                        DocumentContext dc = DocumentContext.GetContext(document);
                        XbrlRule xbrlRule = new XbrlRule(document);
                        // The template is searched by its configured file name among loaded
                        // templates; if it is missing, the copy under the add-in's Template folder
                        // is attached to the document and used.
                        NetOffice.WordApi.Template template = application.Templates.FirstOrDefault((Template t) => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                        if (template == null)
                        {
                            document.AttachedTemplate = Path.Combine(DllPathHelper.GetDllLocation(), "Template", dc.ReportConfig.WordTemplateFileName);
                            template = (document.AttachedTemplate as NetOffice.WordApi.Template);
                        }
                        if (template == null)
                        {
                            // With no template the action stops; the return still runs the finally
                            // block, so screen updating is restored and the undo list cleared.
                            MessageBox.Show(" Word模板被卸载，超级填报无法正常使用");
                            return;
                        }
                        // Revision tracking is switched off during the rebuild and switched back
                        // on in finally, using flag to remember that it was on.
                        if (document.TrackRevisions)
                        {
                            document.TrackRevisions = false;
                            flag = true;
                        }
                        try
                        {
                            // The missing mappings from the template are merged only after the
                            // content is inserted, so mappings carried by the new controls can be
                            // added.
                            InsertContent(targetedContentControl, template, xbrlRule);
                            document.MergeMissingMappingFromTemplate();
                        }
                        catch
                        {
                            // If inserting fails and the range is left without any content
                            // control, the leftover content is removed.
                            if (targetedContentControl.Range.ContentControls.Count == 0)
                            {
                                targetedContentControl.Range.Delete();
                            }
                        }
                        // Saves the rules even after a failed insert, so Visible values already
                        // set by InsertContent are kept.
                        xbrlRule.SaveToWord(document);
                    }
                }
            }
            finally
            {
                try
                {
                    if (flag)
                    {
                        using (Document document2 = targetedContentControl.Range.Document)
                        {
                            document2.TrackRevisions = true;
                        }
                    }
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Replaces the control's content with the template building block named after the control
        /// ID, then does the same for each nested control that has its own suit rule. Every rebuilt
        /// suit is set to Visible 1 in the passed-in xbrlRule, which the caller saves.
        /// </summary>
        private void InsertContent(ContentControl cc, NetOffice.WordApi.Template template, XbrlRule xbrlRule)
        {
            BuildingBlock buildingBlock = null;
            try
            {
                // The indexer throws for an unknown name, so a failed lookup is treated as no
                // building block.
                buildingBlock = template.BuildingBlockEntries[cc.ID];
            }
            catch
            {
            }
            if (buildingBlock != null)
            {
                // The range is unlocked first because locked controls inside it would block the
                // delete and the insert.
                WordHelper.UnlockRangeControl(cc.Range);
                cc.Range.Delete();
                cc.Range.Delete();
                buildingBlock.Insert(cc.Range, true);
                // Walks the controls that came with the inserted block; a nested suit is filled
                // from its own block in the same template.
                using (IEnumerator<ContentControl> enumerator = cc.Range.ContentControls.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ContentControl child = enumerator.Current;
                        if (xbrlRule.RulerSuits.FirstOrDefault((RulerSuit r) => r.CC == child.ID) != null)
                        {
                            InsertContent(child, template, xbrlRule);
                        }
                    }
                }
            }
            else
            {
                cc.Range.Delete();
                cc.Range.Delete();
            }
            xbrlRule.RulerSuits.FirstOrDefault((RulerSuit r) => r.CC == cc.ID).Visible = 1;
        }

        /// <summary>
        /// Marks a suit as not suitable: the content is replaced by a fixed plain 11-point text and
        /// the rule is saved with Visible 0, with revision tracking switched off while the edit
        /// runs.
        /// </summary>
        private void Btn_NoSuit_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            bool flag = false;
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                using (Document document = targetedContentControl.Range.Document)
                {
                    if (document.TrackRevisions)
                    {
                        document.TrackRevisions = false;
                        flag = true;
                    }
                    if (infoMappingToTargetedCC.RulerSuit != null)
                    {
                        WordHelper.UnlockRangeControl(targetedContentControl.Range);
                        targetedContentControl.Range.Delete();
                        targetedContentControl.Range.Delete();
                        targetedContentControl.Range.Text = "数据缺失";
                        targetedContentControl.Range.Font.Bold = 0;
                        targetedContentControl.Range.Font.Size = 11;
                        XbrlRule xbrlRule = new XbrlRule(document);
                        xbrlRule.RulerSuits.FirstOrDefault((RulerSuit r) => r.CC == targetedContentControl.ID).Visible = 0;
                        xbrlRule.SaveToWord(document);
                    }
                }
            }
            finally
            {
                try
                {
                    if (flag)
                    {
                        using (Document document2 = targetedContentControl.Range.Document)
                        {
                            document2.TrackRevisions = true;
                        }
                    }
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Makes a hidden option or last group visible again, after a programmatic or user check of
        /// the suitable radio button.
        /// </summary>
        private void rbtn_SuitForOption_Checked(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                // The option rule takes precedence; a group is handled only when it is the last
                // copy of its name, matching when the menu showed these controls.
                if (IsGB0101(targetedContentControl.Range.Document)) {
                    if (infoMappingToTargetedCC.RulerOption != null) {
                        SwitchOptionParaFunc.SetOptionParaSuitable(targetedContentControl);
                    } else if (infoMappingToTargetedCC.RulerGroup != null && infoMappingToTargetedCC.IsLastGroup) {
                        SwitchOptionParaFunc.SetGroupParaSuitable(targetedContentControl);
                    }
                } else
                {
                    if (infoMappingToTargetedCC.RulerOption != null)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "SetOptionParaVisibility_True", 0))
                        {
                            SwitchOptionParaFunc.SetOptionParaVisibility(targetedContentControl, isVisible: true);
                        }
                    }
                    else if (infoMappingToTargetedCC.RulerGroup != null && infoMappingToTargetedCC.IsLastGroup)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "SetGroupParaVisibility_True", 0))
                        {
                            SwitchOptionParaFunc.SetGroupParaVisibility(targetedContentControl, isVisible: true);
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Hides an option or last group, the reverse of rbtn_SuitForOption_Checked.
        /// </summary>
        private void rbtn_NoSuitForOption_Checked(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                if (IsGB0101(targetedContentControl.Range.Document)) {
                    if (infoMappingToTargetedCC.RulerOption != null) {
                        SwitchOptionParaFunc.SetOptionParaNotSuitable(targetedContentControl);
                    } else if (infoMappingToTargetedCC.RulerGroup != null && infoMappingToTargetedCC.IsLastGroup) {
                        SwitchOptionParaFunc.SetGroupParaNotSuitable(targetedContentControl);
                    }
                } else
                {
                    if (infoMappingToTargetedCC.RulerOption != null)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "SetOptionParaVisibility_True", 0))
                        {
                            SwitchOptionParaFunc.SetOptionParaVisibility(targetedContentControl, isVisible: false);
                        }
                    }
                    else if (infoMappingToTargetedCC.RulerGroup != null && infoMappingToTargetedCC.IsLastGroup)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "SetGroupParaVisibility_True", 0))
                        {
                            SwitchOptionParaFunc.SetGroupParaVisibility(targetedContentControl, isVisible: false);
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Shows a hidden option or last group through SwitchOptionParaFunc, with screen updating
        /// off while it runs.
        /// </summary>
        private void Btn_SetOptionParaVisible_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                
                {
                    if (infoMappingToTargetedCC.RulerOption != null)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "SetOptionParaVisibility_True", 0))
                        {
                            SwitchOptionParaFunc.SetOptionParaVisibility(targetedContentControl, isVisible: true);
                        }
                    }
                    else if (infoMappingToTargetedCC.RulerGroup != null && infoMappingToTargetedCC.IsLastGroup)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "SetGroupParaVisibility_True", 0))
                        {
                            SwitchOptionParaFunc.SetGroupParaVisibility(targetedContentControl, isVisible: true);
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Hides an option by deleting its control after recording its text, or hides the last copy
        /// of a group. If any nested control holds entered content, the user must confirm first.
        /// </summary>
        private void Btn_SetOptionParaHidden_Click(object sender, RoutedEventArgs e)
        {
            bool flag = false;
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                // Screen updating is already off here; a refusal returns through finally, which
                // switches it back on.
                if (!AlertBeforeHide())
                {
                    return;
                }
                
                {
                    if (infoMappingToTargetedCC.RulerOption != null)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "SetOptionParaVisibility_True", 0))
                        {
                            using (Document document = targetedContentControl.Range.Document)
                            {
                                try
                                {
                                    DocumentContext dc = DocumentContext.GetContext(document);
                                    if (document.TrackRevisions)
                                    {
                                        document.TrackRevisions = false;
                                        flag = true;
                                    }
                                    NetOffice.WordApi.Template template = application.Templates.FirstOrDefault((Template t) => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                                    if (template == null)
                                    {
                                        document.AttachedTemplate = Path.Combine(DllPathHelper.GetDllLocation(), "Template", dc.ReportConfig.WordTemplateFileName);
                                        template = (document.AttachedTemplate as NetOffice.WordApi.Template);
                                    }
                                    if (template == null)
                                    {
                                        MessageBox.Show(" Word模板被卸载，超级填报无法正常使用");
                                        return;
                                    }
                                    // Saving the deleted text and adding a bookmark happen only
                                    // when the template has a building block for this control, so
                                    // that it can be restored later.
                                    BuildingBlock buildingBlock = null;
                                    try
                                    {
                                        buildingBlock = template.BuildingBlockEntries[targetedContentControl.ID];
                                    }
                                    catch
                                    {
                                    }
                                    int start;
                                    if (buildingBlock != null)
                                    {
                                        // The removed text is appended to the deleted-view list
                                        // stored in the document, under the control ID with
                                        // today's date.
                                        DeteleViewInfo viewInfo = DeteleViewInfo.GetCommentInfo(document);
                                        if (viewInfo == null)
                                        {
                                            viewInfo = new DeteleViewInfo();
                                        }
                                        (viewInfo as DeteleViewInfo).DeteleViews.Add(new DeteleViewInfo.DeteleView
                                        {
                                            Id = targetedContentControl.ID,
                                            Content = targetedContentControl.Range.Text,
                                            DateStr = DateTime.Now.ToString("yyyy-MM-dd")
                                        });
                                        DeteleViewInfo.SaveToDoc(document, viewInfo as DeteleViewInfo);
                                        // The bookmark, named with "t_" followed by the control
                                        // ID, is placed as an empty point one character before the
                                        // control's content; for content starting at 100 it sits
                                        // at 99.
                                        Range range = targetedContentControl.Range;
                                        start = range.Start - 1;
                                        range.Start = start;
                                        range.End = range.Start;
                                        range.Bookmarks.Add("t_" + targetedContentControl.ID);
                                    }
                                    DelesFunc.UpdateView(document);
                                    XbrlRule xbrlRule = new XbrlRule(document);
                                    RulerLink rulerLink = xbrlRule.RulerLinks.FirstOrDefault((RulerLink l) => l.ToCC == targetedContentControl.ID);
                                    ContentControl value;
                                    // When a link points to this control, the source dropdown is
                                    // set to its second entry. Word collections start at 1, so
                                    // index 2 exists once Count is above 1.
                                    if (rulerLink != null && WordHelper.GetAllContentControlsDic(document).TryGetValue(rulerLink.FromCC, out value) && value.DropdownListEntries.Count > 1)
                                    {
                                        value.DropdownListEntries[2].Select();
                                    }
                                    // The range is widened by one character on each side so the
                                    // control's own boundaries are deleted with its content;
                                    // content spanning 100 to 150 deletes 99 to 151.
                                    Range range2 = targetedContentControl.Range;
                                    start = range2.Start - 1;
                                    range2.Start = start;
                                    start = range2.End;
                                    range2.End = start + 1;
                                    WordHelper.UnlockRangeControl(range2);
                                    range2.Delete();
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.LogErrMsg(ex, "Error happen while SetOptionParaVisibility_False");
                                }
                            }
                        }
                    }
                    else if (infoMappingToTargetedCC.RulerGroup != null && infoMappingToTargetedCC.IsLastGroup)
                    {
                        using (new ProcessTimer(typeof(LogHelper), "SetGroupParaVisibility_True", 0))
                        {
                            SwitchOptionParaFunc.SetGroupParaVisibility(targetedContentControl, isVisible: false);
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    // The targeted control may have been deleted above, so the active document
                    // is used.
                    if (flag)
                    {
                        using (Document document2 = application.ActiveDocument)
                        {
                            document2.TrackRevisions = true;
                        }
                    }
                    application.ActiveDocument.UndoClear();
                }
                catch
                {
                }
                // The targeted control's document is cleared as well when it is still reachable;
                // errors from the deleted control are ignored.
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Marks a linked control as not suitable: after confirmation, its text is recorded and
        /// bookmarked when a building block exists, the linking source is switched, and the control
        /// is deleted, all inside a WordAppLockScreen scope.
        /// </summary>
        private void Btn_SetLinkNotSuitable_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            bool flag = false;
            Document document = null;
            try
            {
                if (!AlertBeforeHide())
                {
                    return;
                }
                // When the scope ends, the finally block below runs using the document captured
                // inside it.
                using(new WordAppLockScreen())
                {
                   

                    if (infoMappingToTargetedCC.RulerLink != null)
                    {
                        document = targetedContentControl.Range.Document;
                        try
                        {
                            DocumentContext dc = DocumentContext.GetContext(document);
                            NetOffice.WordApi.Template template = document.Application.Templates.FirstOrDefault((Template t) => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                            if (template == null)
                            {
                                document.AttachedTemplate = Path.Combine(DllPathHelper.GetDllLocation(), "Template", dc.ReportConfig.WordTemplateFileName);
                                template = (document.AttachedTemplate as NetOffice.WordApi.Template);
                            }
                            if (template == null)
                            {
                                MessageBox.Show(" Word模板被卸载，超级填报无法正常使用");
                                return;
                            }
                            BuildingBlock buildingBlock = null;
                            try
                            {
                                buildingBlock = template.BuildingBlockEntries[targetedContentControl.ID];
                            }
                            catch
                            {
                            }
                            int start;
                            if (buildingBlock != null)
                            {
                                // Here revision tracking is switched off only when a building
                                // block exists; flag records that it must be switched on again.
                                if (document.TrackRevisions)
                                {
                                    document.TrackRevisions = false;
                                    flag = true;
                                }
                                DeteleViewInfo viewInfo = DeteleViewInfo.GetCommentInfo(document);
                                if (viewInfo == null)
                                {
                                    viewInfo = new DeteleViewInfo();
                                }
                                (viewInfo as DeteleViewInfo).DeteleViews.Add(new DeteleViewInfo.DeteleView
                                {
                                    Id = targetedContentControl.ID,
                                    Content = targetedContentControl.Range.Text,
                                    DateStr = DateTime.Now.ToString("yyyy-MM-dd")
                                });
                                DeteleViewInfo.SaveToDoc(document, viewInfo as DeteleViewInfo);
                                Range range = targetedContentControl.Range;
                                start = range.Start - 1;
                                range.Start = start;
                                range.End = range.Start;
                                range.Bookmarks.Add("t_" + targetedContentControl.ID);
                            }
                            DelesFunc.UpdateView(document);
                            XbrlRule xbrlRule = new XbrlRule(document);
                            RulerLink rulerLink = xbrlRule.RulerLinks.FirstOrDefault((RulerLink l) => l.ToCC == targetedContentControl.ID);
                            ContentControl value;
                            // The source control is switched according to its type: dropdown and
                            // combo box select their second entry, and a checkbox is cleared while
                            // its paired checkbox is checked.
                            if (rulerLink != null && WordHelper.GetAllContentControlsDic(document).TryGetValue(rulerLink.FromCC, out value))
                            {
                                if (value.Type == WdContentControlType.wdContentControlDropdownList || value.Type == WdContentControlType.wdContentControlComboBox)
                                {
                                    if (value.DropdownListEntries.Count > 1)
                                    {
                                        value.DropdownListEntries[2].Select();
                                    }
                                }
                                else if (value.Type == WdContentControlType.wdContentControlCheckBox)
                                {
                                    value.Checked = false;
                                    ContentControl pairedCheckbox = CheckBoxHandler.GetPairedCheckbox(value);
                                    if (pairedCheckbox != null)
                                    {
                                        pairedCheckbox.Checked = true;
                                    }
                                }
                            }
                            Range range2 = targetedContentControl.Range;
                            start = range2.Start - 1;
                            range2.Start = start;
                            start = range2.End;
                            range2.End = start + 1;
                            WordHelper.UnlockRangeControl(range2);
                            range2.Delete();
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogErrMsg(ex, "Error happen while SetOptionParaVisibility_False");
                        }
                    }
                }
               

            }
            finally
            {
                // The captured document is used because the targeted control no longer exists
                // after a successful delete.
                try
                {
                    if (document != null)
                    {
                        if (flag)
                        {
                            document.TrackRevisions = true;
                        }
                        document.UndoClear();
                        if (flag)
                        {
                            document.Dispose();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Marks a linked control as suitable again by calling UpdateLinkPara on the link with
        /// true.
        /// </summary>
        private void Btn_SetLinkSuitable_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (selfUpdating || targetedContentControl == null)
            {
                return;
            }
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                if (infoMappingToTargetedCC.RulerLink != null)
                {
                    SwitchOptionParaFunc.UpdateLinkPara(infoMappingToTargetedCC.RulerLink, targetedContentControl.Range.Document, true);
                }
            }
            finally
            {
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Returns true without asking when every control inside the target still shows its
        /// placeholder text; otherwise a Yes/No warning decides, and only Yes returns true.
        /// </summary>
        private bool AlertBeforeHide()
        {
            using (Range range = targetedContentControl.Range)
            {
                if (range.ContentControls.Any((ContentControl c) => !c.ShowingPlaceholderText))
                {
                    if (MessageBox.Show("您忽略了部分已填写的信息。如果继续操作，下表内容将被取消！", "提示", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
        }

        private bool IsGB0101(Document wordDoc)
        {
            return false;
        }

        
        /// <summary>
        /// 菜单项：在上方添加一个同类项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_InsertAbove_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            // This handler does not check selfUpdating; it only needs a target and its rule
            // snapshot.
            if (targetedContentControl == null || infoMappingToTargetedCC == null)
            {
                return;
            }
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                // The group rule takes precedence over the tuple mapping, matching the order used
                // when the buttons were made visible.
                if (infoMappingToTargetedCC.RulerGroup != null)
                {
                    targetedContentControl.DuplicateGroupPara(TupleUtils.DuplicateBlockPosition.Above);
                }
                else if (infoMappingToTargetedCC.TupleMapping != null)
                {
                    // A tuple control that covers a whole row of exactly one table is copied as a
                    // table row; otherwise its paragraph is copied.
                    if (IsInRow(targetedContentControl))
                    {
                        targetedContentControl.DuplicateTupleRow(TupleUtils.DuplicateBlockPosition.Above);
                    }
                    else
                    {
                         targetedContentControl.DuplicateTuplePara(TupleUtils.DuplicateBlockPosition.Above);
                    }
                }
            }
            finally
            {
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// 菜单项：在下方添加一个同类项
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_InsertBelow_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            // Same flow as inserting above, with the copy placed below the target.
            if (targetedContentControl == null || infoMappingToTargetedCC == null)
            {
                return;
            }
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                if (infoMappingToTargetedCC.RulerGroup != null)
                {
                    targetedContentControl.DuplicateGroupPara(TupleUtils.DuplicateBlockPosition.Below);
                }
                else if (infoMappingToTargetedCC.TupleMapping != null)
                {
                    if (IsInRow(targetedContentControl))
                    {
                        targetedContentControl.DuplicateTupleRow(TupleUtils.DuplicateBlockPosition.Below);
                    }
                    else
                    {
                        targetedContentControl.DuplicateTuplePara(TupleUtils.DuplicateBlockPosition.Below);
                    }
                }
            }
            finally
            {
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Asks for a count and a direction in a modal dialog, then adds that many copies of the
        /// group or tuple next to the target.
        /// </summary>
        private void btn_InsertMulti_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (targetedContentControl == null || infoMappingToTargetedCC == null)
            {
                return;
            }
            GarteLix.Addin.InsertMultiTuplesWindow insertMultiTuplesWindow = new GarteLix.Addin.InsertMultiTuplesWindow();
            insertMultiTuplesWindow.ShowDialog();
            // A count of 0 ends the action before screen updating is touched; the target is kept.
            if (insertMultiTuplesWindow.Lines == 0)
            {
                return;
            }
            TupleUtils.DuplicateBlockPosition position = insertMultiTuplesWindow.Above ? TupleUtils.DuplicateBlockPosition.Above : TupleUtils.DuplicateBlockPosition.Below;
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                if (infoMappingToTargetedCC.RulerGroup != null)
                {
                    for (int i = 0; i < insertMultiTuplesWindow.Lines; i++)
                    {
                        targetedContentControl.DuplicateGroupPara(position);
                    }
                }
                else if (infoMappingToTargetedCC.TupleMapping != null)
                {
                    if (IsInRow(targetedContentControl))
                    {
                        // Rows are copied in one call with the count, while groups and paragraphs
                        // are copied one call per copy.
                        targetedContentControl.DuplicateTupleRows(position, insertMultiTuplesWindow.Lines);
                    }
                    else
                    {
                        for (int j = 0; j < insertMultiTuplesWindow.Lines; j++)
                        {
                            targetedContentControl.DuplicateTuplePara(position);
                        }
                    }
                }
            }
            finally
            {
                try
                {
                    targetedContentControl.Range.Document.UndoClear();
                }
                catch
                {
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Deletes the targeted group copy, table row or tuple paragraph, choosing in the same
        /// order as the insert handlers.
        /// </summary>
        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            SetMenuVisibility(isVisible: false);
            if (targetedContentControl == null || infoMappingToTargetedCC == null)
            {
                return;
            }
            Document document = null;
            Application application = WordAddinBase.Instance.Application;
            try
            {
                application.ScreenUpdating = false;
                // The document is captured before the delete, because the target's range cannot be
                // reached once the control is gone.
                document = targetedContentControl.Range.Document;
                if (infoMappingToTargetedCC.RulerGroup != null)
                {
                    using (new ProcessTimer(typeof(LogHelper), "DeleteGroupPara", 0))
                    {
                        targetedContentControl.DeleteGroupPara();
                    }
                }
                else if (infoMappingToTargetedCC.TupleMapping != null)
                {
                    if (IsInRow(targetedContentControl))
                    {
                        using (new ProcessTimer(typeof(LogHelper), "DeleteTupleRow", 0))
                        {
                            targetedContentControl.DeleteTupleRow();
                        }
                    }
                    else
                    {
                        using (new ProcessTimer(typeof(LogHelper), "DeleteTuplePara", 0))
                        {
                            targetedContentControl.DeleteTuplePara();
                        }
                    }
                }
            }
            finally
            {
                // The null check covers a failure while reading the target's range, before
                // document was set.
                if (document != null)
                {
                    document.UndoClear();
                }
                application.ScreenUpdating = true;
            }
            DisposeTargetedCC();
        }

        /// <summary>
        /// Ends every action: failures disposing a proxy whose control may already be deleted are
        /// ignored, and the field is cleared either way.
        /// </summary>
        private void DisposeTargetedCC()
        {
            try
            {
                targetedContentControl.Dispose();
            }
            catch
            {
            }
            targetedContentControl = null;
        }

        /// <summary>
        /// True only when the control's range lies within exactly one table and WordHelper reports
        /// that it covers a whole row.
        /// </summary>
        private bool IsInRow(ContentControl contentControl)
        {
            Range range = contentControl.Range;
            if (range.Tables.Count == 1 && WordHelper.IsWholeRowSelected(range))
            {
                return true;
            }
            return false;
        }
    }
}
