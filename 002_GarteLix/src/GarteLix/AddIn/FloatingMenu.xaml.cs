/*
 * Keeps one floating WPF menu per Word document that sits beside a selected content control mapped
 * to a tuple or section element and offers edits on it. ShowMenu finds or creates the menu through
 * DocumentTags, stores the target control and mapping element, places the window with SetPosition
 * and CalculatePosition, sets the items with SetMenuItems, then shows it. NativeWindowWrapper
 * hooks Word's top-level window and its vertical scroll bar, so resizing, moving and scrolling
 * call WordWindowChanged, which repositions or hides the menu. Most action handlers hide the menu,
 * run the Word edit inside screen-lock, tracking-off and CustomRecord scopes, then release the
 * target with DisposeTargetedCC. While SetMenuItems sets control states, selfUpdating is true so
 * the radio-button handlers do nothing.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using PRILATO.Common.XbrlMapping.WordAddin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using GarteLix.Addin.Messaging;
using GalaSoft.MvvmLight.Messaging;
using WordApi = NetOffice.WordApi;
using Point = System.Drawing.Point;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;

namespace GarteLix.Addin
{
    /// <summary>
    /// FloatingMenu.xaml 的交互逻辑
    /// </summary>
    public partial class FloatingMenu
    {
        /// <summary>
        /// True only while SetMenuItems assigns control states; rbtn_SetSuit_Checked and
        /// rbtn_SetNoSuit_Checked return early while it is set, so a programmatic IsChecked change
        /// does not switch the section.
        /// </summary>
        private bool selfUpdating;
        /// <summary>
        /// Content control the menu acts on. ShowMenu sets it, DisposeTargetedCC disposes and nulls
        /// it after each action, and every action handler checks it for null first.
        /// </summary>
        private WordApi.ContentControl targetContentControl;
        /// <summary>
        /// Mapping element for the target control; the handlers cast it to Tuple or Section
        /// depending on which buttons SetMenuItems made visible.
        /// </summary>
        private MappingElementBase mappingEle;
        /// <summary>
        /// Keyed by the Word top-level window handle cast to int; each list holds the wrappers for
        /// that window and its vertical scroll bar, and the key check in AttatchWindowEvent stops
        /// the same window being hooked twice by this menu.
        /// </summary>
        private Dictionary<int, List<NativeWindowWrapper>> registeredWindows = new Dictionary<int, List<NativeWindowWrapper>>();
        /// <summary>
        /// Static, so it is read once from the add-in's Word application when the type is first
        /// initialized.
        /// </summary>
        private static int? wordVersion = WordHelper.GetVersionInt(WordAddinBase.Instance.Application);


        /// <summary>
        /// Subclasses an existing Win32 window through AssignHandle and raises WindowChanged for
        /// messages after which the menu's anchor point on screen may have moved.
        /// </summary>
        class NativeWindowWrapper : NativeWindow
        {
            public event Action WindowChanged;

            protected override void WndProc(ref Message m)
            {
                // The base call runs first, so the hooked window still gets normal handling before
                // the notification fires.
                base.WndProc(ref m);

                // Only messages defined in WindowsMessages reach the switch; any other message is
                // passed on without raising WindowChanged.
                if (Enum.IsDefined(typeof(WindowsMessages), m.Msg))
                {
                    WindowsMessages winMsg = (WindowsMessages)m.Msg;

                    switch (winMsg)
                    {
                        // A scroll-bar update, a resize, a move or a child-window notification can
                        // each change where the content control appears on screen.
                        case WindowsMessages.SBM_SETSCROLLINFO:
                        case WindowsMessages.WM_SIZE:
                        case WindowsMessages.WM_MOVE:
                        case WindowsMessages.WM_PARENTNOTIFY:
                            OnWindowChanged();
                            break;
                    }
                }
            }

            protected void OnWindowChanged()
            {
                // Copying the delegate to a local first means a handler removed between the null
                // check and the call cannot cause a null invocation.
                var history = WindowChanged;

                if (history != null)
                    history();
            }
        }

        public FloatingMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Places the window at -1000,-1000 and shows it so it gets a window handle, which
        /// PresentationSource.FromVisual needs in SetPosition and CalculatePosition; it is then
        /// hidden until ShowMenu makes it visible.
        /// </summary>
        private void Init()
        {
            this.SetOwner(WordAddinBase.Instance.Application);
            this.Left = -1000;
            this.Top = -1000;
            this.Show();
            this.SetMenuVisibility(false);
        }

        /// <summary>
        /// Selects the target control's range in Word; any COM error, for example from a control
        /// that no longer exists, is ignored.
        /// </summary>
        private void btn_Heart_Click(object sender, RoutedEventArgs e)

        {
            if (this.targetContentControl != null)
            {
                try
                {
                    // The using block disposes the Range proxy as soon as the selection is made.
                    using (WordApi.Range rg = this.targetContentControl.Range)
                    {
                        rg.Select();
                    }
                }
                catch { }
            }
        }

        #region Extend Methods
        /// <summary>
        /// Entry point for showing the menu. It looks up the document's menu, positions it next to
        /// targetContentControl, fills its items from the element and the document's Mapping, and
        /// makes it visible.
        /// </summary>
        internal static void ShowMenu(WordApi.ContentControl targetContentControl, MappingElementBase mappingEle)
        {
            using (new ProxyCountLogger("FloatingMenu.Show", ProxyCountLogger.Option.WhenCountIncreased))
            {
                using (WordApi.Range range = targetContentControl.Range)
                {
                    WordApi.Document wordDoc = range.Document;
                    Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;

                    // A menu is kept per document. The first call creates, initializes and hooks
                    // it and stores it; later calls dispose the previously held control before the
                    // field is replaced.
                    FloatingMenu menu = DocumentTags<FloatingMenu>.Get(wordDoc);

                    if (menu == null)
                    {
                        menu = new FloatingMenu();
                        menu.Init();
                        // The document's active window supplies the caption used to find the
                        // scroll-bar handle to hook.
                        menu.AttatchWindowEvent(wordDoc.ActiveWindow);
                        DocumentTags<FloatingMenu>.Set(wordDoc, menu);
                    }
                    else
                    {
                        menu.DisposeTargetedCC();
                    }

                    menu.targetContentControl = targetContentControl;
                    menu.mappingEle = mappingEle;
                    // The out-of-screen result is not used here; the menu is made visible wherever
                    // it lands.
                    bool outScreen;
                    menu.SetPosition(targetContentControl, out outScreen);
                    menu.SetMenuItems(mappingEle, mapping);
                    menu.SetMenuVisibility(true);
                }
            }
        }

        /// <summary>
        /// Hides the document's menu and releases its target control; the window and its hooks
        /// stay, so a later ShowMenu reuses them. Nothing happens when the document has no menu.
        /// </summary>
        public static void CloseMenu(WordApi.Document wordDoc)
        {
            FloatingMenu menu = DocumentTags<FloatingMenu>.Get(wordDoc);

            if (menu != null)
            {
                menu.DisposeTargetedCC();
                menu.SetMenuVisibility(false);
            }
        }

        /// <summary>
        /// Hides every stored menu and releases its target; an exception from one menu is ignored
        /// so the loop continues, and clearing DocumentTags afterwards makes the next ShowMenu
        /// create a new menu.
        /// </summary>
        public static void DisposeAll()
        {
            foreach (FloatingMenu menu in DocumentTags<FloatingMenu>.GetAll())
            {
                try
                {
                    menu.DisposeTargetedCC();
                    menu.SetMenuVisibility(false);
                }
                catch { }
            }
            DocumentTags<FloatingMenu>.ClearAll();
        }

        #endregion

        #region Window Event

        /// <summary>
        /// The handle hooked is the active Word window from the application, not one read from
        /// wordWindow, which only supplies the caption. Does nothing when that handle is zero or
        /// already registered; otherwise hooks the top window and its vertical scroll bar.
        /// </summary>
        void AttatchWindowEvent(WordApi.Window wordWindow)
        {
            // The lock serializes this registration with DetachWindowEvents, which walks the same
            // dictionary.
            lock (registeredWindows)
            {
                IntPtr ptr = WordHelper.GetActiveWordHwnd(WordAddinBase.Instance.Application);

                if (ptr != IntPtr.Zero && !registeredWindows.ContainsKey((int)ptr))
                {
                    List<NativeWindowWrapper> wrapperList = new List<NativeWindowWrapper>();

                    NativeWindowWrapper wrapper = new NativeWindowWrapper();
                    wrapper.AssignHandle(ptr);
                    wrapper.WindowChanged += WordWindowChanged;
                    wrapperList.Add(wrapper);

                    // The scroll bar is found as a child of the top-level window by matching the
                    // window caption; its wrapper uses the same WordWindowChanged handler.
                    IntPtr ptr2 = WordHelper.GetWordVerticalScrollBarHwnd(ptr, wordWindow.Caption);
                    wrapper = new NativeWindowWrapper();
                    wrapper.AssignHandle(ptr2);
                    wrapper.WindowChanged += WordWindowChanged;
                    wrapperList.Add(wrapper);

                    // word窗口 滚动条
                    registeredWindows.Add((int)ptr, wrapperList);
                }
            }
        }

        /// <summary>
        /// Unsubscribes every wrapper and calls ReleaseHandle, which gives each hooked window its
        /// previous window procedure back.
        /// </summary>
        void DetachWindowEvents()
        {
            lock (registeredWindows)
            {
                foreach (var wrapperList in registeredWindows.Values)
                {
                    foreach (var wrapper in wrapperList)
                    {
                        wrapper.WindowChanged -= WordWindowChanged;
                        wrapper.ReleaseHandle();
                    }
                }
            }
        }

        /// <summary>
        /// Runs from inside the hooked window procedure. It does nothing while Word screen updating
        /// is off, hides the menu when there is no active window, reading layout is on or backstage
        /// is open, leaves a pinned menu in place, and otherwise moves the menu and hides it if the
        /// range is out of view. It never shows the menu again; it only hides it.
        /// </summary>
        private void WordWindowChanged()
        {
            try
            {
                if (WordAddinBase.Instance.Application.ScreenUpdating == false) return;

                using (WordApi.Window wordWindow = WordHelper.TryGetActiveWordWindow(WordAddinBase.Instance.Application))
                {
                    if (wordWindow == null || wordWindow.View.ReadingLayout || WordHelper.IsBackStageViewShowing(WordAddinBase.Instance.Application))
                    {
                        this.SetMenuVisibility(false);
                    }
                    else
                    {
                        // A pinned menu keeps the position the user dragged it to, so scrolling
                        // and resizing do not move it.
                        if (this.Pinned) 
                            return;

                        if (this.targetContentControl != null)
                        {
                            bool outScreen;
                            this.SetPosition(this.targetContentControl, out  outScreen);
                            if (outScreen)
                            {
                                this.SetMenuVisibility(false);
                            }
                        }
                    }
                }
            }
            catch { }
        }
        #endregion



        /// <summary>
        /// Moves the menu window with MoveWindow to the point from CalculatePosition, keeping the
        /// current width and height taken from GetWindowRect. A default point (0,0) is returned
        /// when there is no active window, and in that case the window is not moved. Exceptions are
        /// swallowed, leaving outScreen at whatever value it had.
        /// </summary>
        void SetPosition(WordApi.ContentControl selectedContentControl, out bool outScreen)
        {
            outScreen = false;

            try
            {
                // The source is null when the window has no handle yet, and then nothing is moved.
                var source = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(this);

                if (source != null)
                {
                    IntPtr ptr = source.Handle;
                    Point pt = CalculatePosition(selectedContentControl, out outScreen);

                    if (pt != default(Point))
                    {
                        WinAPI.WindowRect rect = default(WinAPI.WindowRect);
                        WinAPI.GetWindowRect(ptr, out rect);

                        WinAPI.MoveWindow(ptr, pt.X, pt.Y, rect.Right - rect.Left, rect.Bottom - rect.Top, true);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Works out the position for the whole range of the control; if that throws, it collapses
        /// the range to its start and tries again, and a second failure propagates to SetPosition's
        /// catch.
        /// </summary>
        Point CalculatePosition(WordApi.ContentControl selectedContentControl, out bool outScreen)
        {
            using (WordApi.Range selectedRange = selectedContentControl.Range)
            {
                try
                {
                    return CalculatePosition(selectedRange, out outScreen);
                }
                catch (Exception)
                {
                    selectedRange.SetRange(selectedRange.Start, selectedRange.Start);
                    return CalculatePosition(selectedRange, out outScreen);
                }
            }
        }

        // 计算 菜单 的位置
        Point CalculatePosition(WordApi.Range selectedRange, out bool outScreen)
        {
            // Reads the range's screen coordinates from Word, puts the menu to the left of the
            // range start at the same top, keeps it vertically inside the document pane, and keeps
            // its left edge no further left than the Word window's left edge.
            int left = 0;
            int top = 0;
            int x2 = 0;
            int y2 = 0;

            using (WordApi.Window wordWindow = WordHelper.TryGetActiveWordWindow(WordAddinBase.Instance.Application))
            {
                if (wordWindow == null)
                {
                    outScreen = true;
                    return default(Point);
                }

                outScreen = false;
                // Word's Window.GetPoint fills the screen left, top, width and height of the
                // range; only left and top are used below.
                wordWindow.GetPoint(out left, out top, out x2, out y2, selectedRange); // 获取屏幕 所选范围 处的 X和Y坐标

                var source = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual(this);

                WinAPI.WindowRect menuRect = default(WinAPI.WindowRect);
                WinAPI.GetWindowRect(source.Handle, out menuRect); // 菜单的窗口坐标

                // The menu's right edge ends 20 pixels left of the range start: with left = 500
                // and a menu 180 wide, left2 = 500 - 180 - 20 = 300.
                int left2 = left - menuRect.Right + menuRect.Left - 20; // 显示在 起点上方  菜单的左坐标
                int top2 = top;
                IntPtr ptrWord = WordHelper.GetActiveWordHwnd(WordAddinBase.Instance.Application);
                // The document pane is found under the Word window by caption; when it is not
                // found the vertical checks are skipped and top2 stays equal to top.
                IntPtr ptrDoc = WordHelper.GetDocHwnd(ptrWord, wordWindow.Caption);

                if (ptrDoc != IntPtr.Zero)
                {
                    WinAPI.WindowRect docRect = default(WinAPI.WindowRect);
                    WinAPI.GetWindowRect(ptrDoc, out docRect);

                    // A bottom of zero or less is treated as no usable pane rectangle, so no
                    // vertical clamping is done.
                    if (docRect.Bottom > 0)
                    {
                        // Keeps the menu's bottom inside the pane: with pane bottom 900, menu
                        // height 200 and top 800, 800 + 200 > 900 so top2 becomes 700.
                        if (top2 + menuRect.Bottom - menuRect.Top > docRect.Bottom)
                        {
                            top2 = docRect.Bottom - (menuRect.Bottom - menuRect.Top);
                        }

                        // The range starts below the pane's bottom edge, meaning it has scrolled
                        // out of view downward.
                        if (top > docRect.Bottom)
                        {
                            outScreen = true;
                        }

                        // The range is above the pane: with top 50 and pane top 120, top2 is set
                        // to 120 and outScreen is true, so WordWindowChanged hides the menu.
                        if (top2 < docRect.Top)
                        {
                            outScreen = true;
                            top2 = docRect.Top;
                        }
                    }
                }

                WinAPI.WindowRect wordRect = default(WinAPI.WindowRect);
                WinAPI.GetWindowRect(ptrWord, out wordRect);

                // Only the left edge is clamped, to the Word window's left side; there is no check
                // against the right edge.
                if (left2 < wordRect.Left)
                {
                    left2 = wordRect.Left;
                }

                return new Point(left2, top2);
            }
        }

        /// <summary>
        /// Sets which buttons and lists are visible for the element type. selfUpdating is saved and
        /// then restored in finally, so a nested call keeps the outer value, and any exception is
        /// logged rather than thrown.
        /// </summary>
        void SetMenuItems(MappingElementBase mappingEle, Mapping mapping)
        {
            var tempSelfUpdating = this.selfUpdating;
            this.selfUpdating = true;

            try
            {
                // The switch-case list and its separator start collapsed and become visible only
                // when a switch group with more than one member is found.
                LB_Select.Visibility = Visibility.Collapsed;
                splitLine0.Visibility = Visibility.Collapsed;

                Tuple tupleMapping = mappingEle as Tuple; // tuple
                if (tupleMapping != null)
                {
                    // A deletable tuple always shows Delete; otherwise Delete is hidden only when
                    // TupleHelper reports the target as the last tuple.
                    if (tupleMapping.Deletable)
                    {
                        btn_Delete.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (TupleHelper.IsLastTuple(targetContentControl))
                        {
                            btn_Delete.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            btn_Delete.Visibility = Visibility.Visible;
                        }
                    }
                    btn_InsertAbove.Visibility = Visibility.Visible;
                    btn_InsertBelow.Visibility = Visibility.Visible;

                    // List tuples get row labels and the multi-insert button; any other tuple type
                    // gets paragraph labels and no multi-insert.
                    if (tupleMapping.Type == TupleType.List)
                    {
                        btn_InsertAbove.Content = "插入上方行";
                        btn_InsertBelow.Content = "插入下方行";
                        btn_InsertMulti.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btn_InsertAbove.Content = "插入上方段落";
                        btn_InsertBelow.Content = "插入下方段落";
                        btn_InsertMulti.Visibility = Visibility.Collapsed;
                    }
                    btn_DeleteSection.Visibility = Visibility.Collapsed;
                    rbtn_SetSuit.Visibility = Visibility.Collapsed;
                    rbtn_SetNoSuit.Visibility = Visibility.Collapsed;
                    splitLine.Visibility = Visibility.Collapsed;
                    // Both SwitchGroup and SwitchCase must be non-empty. Every tuple in the
                    // mapping with the same group becomes one list item, the current tuple's item
                    // is checked, and the list is shown only when the group has more than one
                    // member.
                    if (!string.IsNullOrEmpty(tupleMapping.SwitchGroup) && !string.IsNullOrEmpty(tupleMapping.SwitchCase))
                    {
                        // The query is deferred, so Count() and the foreach each enumerate the
                        // mapping's tuples.
                        var sameSwitchGroups = mapping.GetMappingElements<Tuple>().Where(t => t.SwitchGroup == tupleMapping.SwitchGroup);
                        if (sameSwitchGroups.Count() > 1)
                        {
                            var switchCases = new List<SwitchCase>();
                            foreach (var nextTuple in sameSwitchGroups)
                            {
                                var sc = new SwitchCase
                                {
                                    Label = nextTuple.SwitchCase,
                                    MappingEle = nextTuple
                                };
                                // IsChecked is set before PropertyChanged is subscribed, so
                                // marking the current case does not trigger a switch.
                                if (nextTuple.Id == tupleMapping.Id)
                                {
                                    sc.IsChecked = true;
                                }
                                sc.PropertyChanged += Sc_PropertyChanged;
                                switchCases.Add(sc);
                            }

                            LB_Select.ItemsSource = switchCases;
                            LB_Select.Visibility = Visibility.Visible;

                            if (rbtn_SetNoSuit.Visibility == Visibility.Visible)
                            {
                                splitLine0.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
                else // section
                {
                    // Sections hide the tuple insert and delete buttons; Deletable controls the
                    // delete-section button and Flexible controls the two radio buttons.
                    var sectionMapping = mappingEle as Section;
                    if (sectionMapping != null)
                    {
                        btn_InsertAbove.Visibility = Visibility.Collapsed;
                        btn_InsertBelow.Visibility = Visibility.Collapsed;
                        btn_InsertMulti.Visibility = Visibility.Collapsed;
                        btn_Delete.Visibility = Visibility.Collapsed;

                        if (sectionMapping.Deletable)
                        {
                            this.btn_DeleteSection.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.btn_DeleteSection.Visibility = Visibility.Collapsed;
                        }

                        if (sectionMapping.Flexible)
                        {
                            rbtn_SetSuit.Visibility = Visibility.Visible;
                            rbtn_SetNoSuit.Visibility = Visibility.Visible;
                            // These assignments run while selfUpdating is true, so the Checked
                            // handlers they raise return without switching the section.
                            this.rbtn_SetSuit.IsChecked = FlexibleSectionHelper.GetCurrentStatus(targetContentControl);
                            this.rbtn_SetNoSuit.IsChecked = !this.rbtn_SetSuit.IsChecked;
                        }
                        else
                        {
                            rbtn_SetSuit.Visibility = Visibility.Collapsed;
                            rbtn_SetNoSuit.Visibility = Visibility.Collapsed;
                        }

                        if (!string.IsNullOrEmpty(sectionMapping.SwitchGroup) && !string.IsNullOrEmpty(sectionMapping.SwitchCase))
                        {
                            var sameSwitchGroups = mapping.GetMappingElements<Section>().Where(t => t.SwitchGroup == sectionMapping.SwitchGroup);
                            if (sameSwitchGroups.Count() > 1)
                            {
                                var switchCases = new List<SwitchCase>();
                                foreach (var nextSection in sameSwitchGroups)
                                {
                                    var sc = new SwitchCase
                                    {
                                        Label = nextSection.SwitchCase,
                                        MappingEle = nextSection
                                    };
                                    if (nextSection.Id == sectionMapping.Id)
                                    {
                                        sc.IsChecked = true;
                                    }
                                    sc.PropertyChanged += Sc_PropertyChanged;
                                    switchCases.Add(sc);
                                }

                                LB_Select.ItemsSource = switchCases;
                                LB_Select.Visibility = Visibility.Visible;

                                // The separator between the switch list and the radio buttons is
                                // shown only when the radio buttons are visible.
                                if (rbtn_SetNoSuit.Visibility == Visibility.Visible)
                                {
                                    splitLine0.Visibility = Visibility.Visible;
                                }
                            }
                        }

                        splitLine.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
            finally
            {
                this.selfUpdating = tempSelfUpdating;
            }
        }

        /// <summary>
        /// List item bound to LB_Select. Only IsChecked raises change notification, and
        /// Sc_PropertyChanged turns that notification into a section switch; Label and MappingEle
        /// are plain properties.
        /// </summary>
        class SwitchCase : GalaSoft.MvvmLight.ObservableObject
        {
            public bool isChecked;

            public bool IsChecked
            {
                get
                {
                    return isChecked;
                }
                set
                {
                    // Assigning the value it already has raises nothing, so clicking the item that
                    // is already checked does not switch again.
                    if (isChecked == value)
                    {
                        return;
                    }

                    isChecked = value;

                    RaisePropertyChanged(() => IsChecked);
                }
            }

            private string label;
            public string Label
            {
                get { return label; }
                set { label = value; }
            }

            private MappingElementBase mappingEle;
            public MappingElementBase MappingEle
            {
                get { return mappingEle; }
                set { mappingEle = value; }
            }
        }

        /// <summary>
        /// Reacts only when an item becomes checked, not when it is unchecked. It takes a duplicate
        /// document proxy, switches the target to the chosen element with revision tracking off,
        /// then sends SectionSwitchedMessage through the MvvmLight Messenger with that proxy.
        /// Errors go to a message box, and the menu is hidden in every case.
        /// </summary>
        private void Sc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SwitchCase sc = sender as SwitchCase;

            if (e.PropertyName == "IsChecked" && sc.IsChecked)
            {
                try
                {
                    WordApi.Document duplicateWordDoc = targetContentControl.Range.Document.DuplicateDocProxy();
                    using (new TurnoffTrackVersion(targetContentControl.Range.Document))
                    {
                        SwitchableSectionHelper.Switch(targetContentControl, sc.MappingEle, true);
                    }

                    Messenger.Default.Send(new SectionSwitchedMessage()
                    {
                        WordDoc = duplicateWordDoc
                    });
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.Show(ex.Message);
                }
                finally
                {
                    SetMenuVisibility(false);
                }
            }
        }

        /// <summary>
        /// Showing re-applies the Word owner each time before making the window visible; hiding
        /// uses Hidden, which keeps the window and its handle for reuse. Errors are ignored.
        /// </summary>
        public void SetMenuVisibility(bool isVisible)
        {
            try
            {
                if (isVisible)
                {
                    this.SetOwner(WordAddinBase.Instance.Application);
                    this.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Visibility = Visibility.Hidden;
                }
            }
            catch { }
        }

        /// <summary>
        /// Reflects the pin toggle button; a null IsChecked counts as not pinned.
        /// </summary>
        bool Pinned
        {
            get
            {
                return this.btn_Pin.IsChecked == true;
            }
            set
            {
                this.btn_Pin.IsChecked = value;
            }
        }

        /// <summary>
        /// Collapses only the item panel, so the rest of the window stays visible.
        /// </summary>
        private void Btn_HideMenu_Checked(object sender, RoutedEventArgs e)
        {
            this.panel_MenuItems.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void Btn_HideMenu_Unchecked(object sender, RoutedEventArgs e)
        {
            this.panel_MenuItems.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Hides the menu, then deletes the section inside the lock, tracking-off and CustomRecord
        /// scopes, releases the target and shows RecoverSectionPrompt for the active document.
        /// Because DisposeTargetedCC is inside the try, a failed delete leaves the target held.
        /// </summary>
        private void Btn_DeleteSection_Click(object sender, RoutedEventArgs e)
        {
            this.SetMenuVisibility(false);

            if (this.targetContentControl == null)
            {
                return;
            }

            try
            {
                using (new WordAppLockScreen())
                using (new TurnoffTrackVersion(targetContentControl.Range.Document))
                using (new CustomRecord("DELETE_SINGLE_SECTION"))
                {
                    DeletableSectionHelper.DelSection(targetContentControl, mappingEle as Section, true, true);
                }

                this.DisposeTargetedCC();

                RecoverSectionPrompt.ShowPrompt(WordHelper.TryGetActiveWordDocument());
            }
            catch { }
        }

        /// <summary>
        /// Ignored while SetMenuItems is updating; otherwise hides the menu and switches the
        /// flexible section to the suit state. The out-of-screen result is not used, and the target
        /// is released even when the switch throws.
        /// </summary>
        private void rbtn_SetSuit_Checked(object sender, RoutedEventArgs e)
        {
            if (this.selfUpdating)
            {
                return;
            }

            this.SetMenuVisibility(false);

            if (this.targetContentControl == null)
            {
                return;
            }

            try
            {
                using (new WordAppLockScreen())
                using (new TurnoffTrackVersion(targetContentControl.Range.Document))
                using (new CustomRecord("SET_FLEX_SECTION_SUIT"))
                {
                    var switcher = FlexibleSectionHelper.GetSwitcherCC(targetContentControl);
                    if (switcher == null)
                    {
                        bool outScreen;
                        FlexibleSectionHelper.SwitchToSuit(targetContentControl, out outScreen, true);
                    }
                    else
                    {
                        bool outScreen;
                        FlexibleSectionHelper.SwitchToSuit(targetContentControl, out outScreen, true);
                    }
                }
            }
            catch
            {
            }

            this.DisposeTargetedCC();
        }

        /// <summary>
        /// Mirror of rbtn_SetSuit_Checked that switches the flexible section to the no-suit state
        /// under its own CustomRecord name.
        /// </summary>
        private void rbtn_SetNoSuit_Checked(object sender, RoutedEventArgs e)
        {
            if (this.selfUpdating)
            {
                return;
            }

            this.SetMenuVisibility(false);

            if (this.targetContentControl == null)
            {
                return;
            }

            try
            {
                using (new WordAppLockScreen())
                using (new TurnoffTrackVersion(targetContentControl.Range.Document))
                using (new CustomRecord("SET_FLEX_SECTION_NOSUIT"))
                {
                    bool outScreen;
                    FlexibleSectionHelper.SwitchToNoSuit(targetContentControl, out outScreen, true);
                }
            }
            catch { }

            this.DisposeTargetedCC();
        }

        /// <summary>
        /// Inserts a copy of the tuple above the target: rows for a List tuple, paragraphs for
        /// other types. SetMenuItems makes this button visible in the tuple branch and collapses it
        /// for sections, and errors are ignored before the target is released.
        /// </summary>
        private void btn_InsertAbove_Click(object sender, RoutedEventArgs e)
        {
            this.SetMenuVisibility(false);

            if (this.targetContentControl == null)
            {
                return;
            }

            try
            {
                using (new WordAppLockScreen())
                using (new TurnoffTrackVersion(targetContentControl.Range.Document))
                using (new CustomRecord("DUPLICATE_TUPLE_ROWS_ABOVE"))
                {
                    if ((mappingEle as Tuple).Type == TupleType.List)
                    {
                        targetContentControl.DuplicateTupleRows(DuplicateBlockPosition.Above);
                    }
                    else
                    {
                        targetContentControl.DuplicateTupleParas(DuplicateBlockPosition.Above);
                    }
                }
            }
            catch { }

            this.DisposeTargetedCC();
        }

        /// <summary>
        /// Same as btn_InsertAbove_Click but inserts the copy below the target under the below
        /// record name.
        /// </summary>
        private void btn_InsertBelow_Click(object sender, RoutedEventArgs e)
        {
            this.SetMenuVisibility(false);

            if (this.targetContentControl == null)
            {
                return;
            }

            try
            {
                using (new WordAppLockScreen())
                using (new TurnoffTrackVersion(targetContentControl.Range.Document))
                using (new CustomRecord("DUPLICATE_TUPLE_ROWS_BELOW"))
                {
                    if ((mappingEle as Tuple).Type == TupleType.List)
                    {
                        targetContentControl.DuplicateTupleRows(DuplicateBlockPosition.Below);
                    }
                    else
                    {
                        targetContentControl.DuplicateTupleParas(DuplicateBlockPosition.Below);
                    }
                }
            }
            catch { }

            this.DisposeTargetedCC();
        }

        /// <summary>
        /// Asks the dialog for a count and a direction, then duplicates diag.Lines blocks above or
        /// below, with the CustomRecord name following the chosen direction. Cancelling the dialog
        /// shows the menu again with the same target, which is kept.
        /// </summary>
        private void btn_InsertMulti_Click(object sender, RoutedEventArgs e)
        {
            this.SetMenuVisibility(false);

            if (this.targetContentControl == null)
            {
                return;
            }

            try
            {
                InsertMultiTuplesWindow diag = new InsertMultiTuplesWindow();
                if (diag.ShowDialog() == true)
                {
                    using (new WordAppLockScreen())
                    {
                        string saveWordName = "DUPLICATE_TUPLE_ROWS_BELOW";
                        var duplicateBlockPosition = DuplicateBlockPosition.Below;
                        if (diag.Above)
                        {
                            duplicateBlockPosition = DuplicateBlockPosition.Above;
                            saveWordName = "DUPLICATE_TUPLE_ROWS_ABOVE";
                        }
                        using (new TurnoffTrackVersion(targetContentControl.Range.Document))
                        using (new CustomRecord(saveWordName))
                        {
                            if ((mappingEle as Tuple).Type == TupleType.List)
                            {
                                targetContentControl.DuplicateTupleRows(duplicateBlockPosition, diag.Lines);
                            }
                            else
                            {
                                targetContentControl.DuplicateTupleParas(duplicateBlockPosition, diag.Lines);
                            }
                        }
                    }
                    this.DisposeTargetedCC();
                }
                else
                {
                    this.SetMenuVisibility(true);
                }
            }
            catch { }
        }

        /// <summary>
        /// Deletes the tuple according to its Type. This handler has no tracking-off scope; errors
        /// are logged, and the target is released in every case.
        /// </summary>
        private void btn_Delete_Click(object sender, RoutedEventArgs e)
        {
            this.SetMenuVisibility(false);

            if (this.targetContentControl == null)
            {
                return;
            }

            using (new WordAppLockScreen())
            using (new CustomRecord("DELETE_TUPLE_ROW"))
            {
                try
                {
                    targetContentControl.DeleteTuple((mappingEle as Tuple).Type);
                }
                catch (Exception err)
                {
                    LogHelper.LogErrMsg(err);
                }
            }
            
            this.DisposeTargetedCC();
        }

        /// <summary>
        /// When the pointer leaves, Word's window is activated again and the menu dims to 80%
        /// opacity; Window_MouseEnter restores full opacity.
        /// </summary>
        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            IntPtr wordHwnd = WordHelper.GetActiveWordHwnd(WordAddinBase.Instance.Application);
            if (wordHwnd != IntPtr.Zero)
            {
                WinAPI.SetActiveWindow(wordHwnd); // 鼠标 离开 菜单 返回到 Word
            }
            this.Opacity = 0.8; // 菜单 透明度
        }

        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Opacity = 1;
        }

        // 菜单 左键 拖动
        private void grid_header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging starts only on a single press while the button is down, which DragMove
            // requires to avoid throwing.
            if (e.ClickCount == 1
                && e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Disposes the held control proxy, ignoring errors, then nulls the field so the handlers'
        /// null checks turn any later action into a no-op.
        /// </summary>
        private void DisposeTargetedCC()
        {
            if (this.targetContentControl != null)
            {
                try
                {
                    this.targetContentControl.Dispose();
                }
                catch { }

                this.targetContentControl = null;
            }
        }

        /// <summary>
        /// Removes the window hooks before closing, so the hooked Word windows are no longer routed
        /// to this menu's handlers.
        /// </summary>
        private void Release()
        {
            DetachWindowEvents();
            Close();
        }
    }
}
