/*
 * Builds a tree view model of the content controls in the active Word document for a task pane
 * docked on the left. The constructor binds to the active document and wires the commands.
 * GenerateCCTree, run through RefreshCommand, reads each control into a CCModel, links it to its
 * mapping element by tag, nests models by range containment and publishes the roots in
 * ContentControls. CCModel wraps one control with change-notifying properties and an icon chosen
 * by control type, and the holder class hosts the WPF panel inside the COM-visible pane control.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Guard;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.Utils.WPF;
using PRILATO.Common.Utils.WPF.Convertor;
using PRILATO.Common.WordAddin;
using PRILATO.Common.WordAddin.SectionPane;
using PRILATO.Common.XbrlMapping;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace GarteLix.Addin
{
    public class ContentControlPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// Captured once in the constructor and never reassigned, so every later read, event and
        /// command works on this document whichever document becomes active afterwards.
        /// </summary>
        private Document wordDoc;
        private Mapping mapping;
        private bool skipNav; //是否跳过导航

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public ContentControlPanelViewModel()
        {
            wordDoc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application);

            SetContentControlCommand = new RelayCommand<CCModel>(SetCCProperty);
            CopyTagCommand = new RelayCommand<CCModel>(CopyTag);
            RefreshCommand = new RelayCommand(GenerateCCTree);

            // Removing the handlers before adding them keeps this instance subscribed at most once
            // to each event.
            wordDoc.ContentControlAfterAddEvent -= WordDoc_ContentControlAfterAddEvent;
            wordDoc.ContentControlBeforeDeleteEvent -= WordDoc_ContentControlBeforeDeleteEvent;

            wordDoc.ContentControlAfterAddEvent += WordDoc_ContentControlAfterAddEvent;
            wordDoc.ContentControlBeforeDeleteEvent += WordDoc_ContentControlBeforeDeleteEvent;
        }
        /// <summary>
        /// Both document event handlers only write a debug log entry; adding or deleting a control
        /// does not rebuild the tree, so changes appear only after RefreshCommand runs.
        /// </summary>
        private void WordDoc_ContentControlBeforeDeleteEvent(ContentControl oldContentControl, bool inUndoRedo)
        {
            LogHelper.LogDebugMsg("Refresh By manul");
        }

        private void WordDoc_ContentControlAfterAddEvent(ContentControl newContentControl, bool inUndoRedo)
        {
            LogHelper.LogDebugMsg("Refresh By manul");
        }


        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public void GenerateCCTree()
        {
            // Looked up on each rebuild so tag lookups use the document's current mapping; this
            // local hides the mapping field.
            Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;
            List<ContentControl> ccs = wordDoc.GetAllContentControls();
            List<CCModel> ccModels = new List<CCModel>();
            foreach (ContentControl cc in ccs)
            {
                // Reading a control's properties can throw; such a control is logged and left out
                // of the tree while the others are still listed.
                try
                {
                    CCModel ccModel = new CCModel()
                    {
                        CC = cc,
                        CCType = cc.Type,
                        RangeStart = cc.Range.Start,
                        RangeEnd = cc.Range.End,

                        Id = cc.ID,
                        IsLocked = cc.LockContentControl,
                        IsContentLocked = cc.LockContents,
                        Tag = cc.Tag,
                        Title = cc.Title,
                        Children = new ObservableCollection<CCModel>()
                    };
                    // Controls with a null or empty tag are not looked up and stay unmapped, so
                    // IsMapped is false for them.
                    if (!string.IsNullOrEmpty(ccModel.Tag))
                    {
                        ccModel.Mapping = mapping.GetMappingById(ccModel.Tag);
                    }
                    ccModels.Add(ccModel);
                }
                catch (Exception e)
                {
                    LogHelper.LogErrMsg(e);
                }
            }
            // After sorting by start, each control's parent is the nearest earlier control whose
            // range contains it. With A[0,100], B[10,50], C[20,30] and D[60,70], C tests B first
            // and nests under B; D fails C and B (70 > 50) and nests under A. With zero or one
            // control this block is skipped and every model is a root.
            if (ccModels.Count > 1)
            {
                ccModels = ccModels.OrderBy(cm => cm.RangeStart).ToList();
                for (int i = 1; i < ccModels.Count; i++)
                {
                    CCModel cCModel = ccModels[i];
                    // j counts back from the previous item down to index 0; the first container
                    // found wins, and a control that no earlier range contains keeps a null
                    // Parent.
                    for (int j = 1; j <= i; j++)
                    {
                        CCModel p = ccModels[i - j];
                        if (cCModel.RangeStart >= p.RangeStart && cCModel.RangeEnd <= p.RangeEnd)
                        {
                            p.Children.Add(cCModel);
                            cCModel.Parent = p;
                            break;
                        }
                    }
                }
            }

            // Only top-level models are published; nested ones are reached through Children. A new
            // collection on each rebuild makes the setter raise a change notification.
            ContentControls = new ObservableCollection<CCModel>(ccModels.Where(cm => cm.Parent == null));
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        public void SelectCC(CCModel ccModel)
        {
            // Nothing is selected when no model is given or skipNav is set.
            if (ccModel == null || skipNav) { return; }
            // Any error from selecting the control's range is ignored.
            try
            {
                ccModel.CC.Range.Select();
            }
            catch
            {
                /*IGNORE*/
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        private void SetCCProperty(CCModel cc)
        {
            // Word's content control properties dialog is shown; once it returns, the lock flags,
            // tag and title are read back from the control so the bound row shows any edits. Type,
            // range and mapping are not refreshed here.
            WordAddinBase.Instance.Application.Dialogs[WdWordDialog.wdDialogContentControlProperties].Show();
            cc.IsLocked = cc.CC.LockContentControl;
            cc.IsContentLocked = cc.CC.LockContents;
            cc.Tag = cc.CC.Tag;
            cc.Title = cc.CC.Title;
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        private void CopyTag(CCModel cc)
        {
            // Copies the control's current tag rather than the cached Tag property.
            System.Windows.Clipboard.SetText(cc.CC.Tag);
        }

        #region Props

        public RelayCommand<CCModel> SetContentControlCommand { get; private set; }
        public RelayCommand<CCModel> CopyTagCommand { get; private set; }

        public RelayCommand RefreshCommand { get; private set; }


        private ObservableCollection<CCModel> contentControls;

        public ObservableCollection<CCModel> ContentControls
        {
            get => contentControls;
            set
            {
                // Assigning the same reference is ignored, so the view gets no redundant change
                // notification.
                if (contentControls == value)
                { return; }
                contentControls = value;
                RaisePropertyChanged(() => ContentControls);
            }
        }

        #endregion
    }

    /// <summary>
    /// View model for one content control in the tree. CC, RangeStart, RangeEnd, Id and CCType are
    /// set at build time and raise no change notification; Tag, Title, the lock flags, Mapping,
    /// Parent and Children notify the view when they change.
    /// </summary>
    public class CCModel : ObservableObject
    {
        private ContentControl cc;
        private int rangeStart;
        private int rangeEnd;
        private string id;
        private string tag;
        private string title;
        private bool isLocked;
        private bool isContentLocked;
        private WdContentControlType ccType;
        private MappingElementBase mapping;
        private CCModel parent;
        private ObservableCollection<CCModel> children;

        public ContentControl CC
        {
            get => cc;
            set
            {
                cc = value;
            }
        }

        public int RangeStart
        {
            get => rangeStart;
            set
            {
                rangeStart = value;
            }
        }

        public int RangeEnd
        {
            get => rangeEnd;
            set
            {
                rangeEnd = value;
            }
        }

        public string Id
        {
            get => id;
            set
            {
                id = value;
            }
        }

        public string Tag
        {
            get => tag;
            set
            {
                if (tag == value)
                { return; }
                tag = value;
                RaisePropertyChanged(() => Tag);
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                { return; }
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public bool IsLocked
        {
            get => isLocked;
            set
            {
                if (isLocked == value)
                { return; }
                isLocked = value;
                RaisePropertyChanged(() => IsLocked);
            }
        }

        public bool IsContentLocked
        {
            get => isContentLocked;
            set
            {
                if (isContentLocked == value)
                { return; }
                isContentLocked = value;
                RaisePropertyChanged(() => IsContentLocked);
            }
        }

        public WdContentControlType CCType
        {
            get => ccType;
            set
            {
                ccType = value;
            }
        }

        /// <summary>
        /// Derived from mapping, so the Mapping setter also raises a change for this property.
        /// </summary>
        public bool IsMapped => mapping != null;

        internal MappingElementBase Mapping
        {
            get => mapping;
            set
            {
                if (mapping == value)
                { return; }
                mapping = value;
                RaisePropertyChanged(() => Mapping);
                RaisePropertyChanged(() => IsMapped);
            }
        }

        public CCModel Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                { return; }
                parent = value;
                RaisePropertyChanged(() => Parent);
            }
        }

        public ObservableCollection<CCModel> Children
        {
            get => children;
            set
            {
                if (children == value)
                { return; }
                children = value;
                RaisePropertyChanged(() => Children);
            }
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        public BitmapImage Icon => new BitmapImage(GetIconUri());

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        private Uri GetIconUri()
        {
            string src;
            // Chooses the pack URI by control type; any type not listed here falls back to the
            // generic icon in the default branch.
            switch (CCType)
            {
                case WdContentControlType.wdContentControlText:
                    src = "pack://application:,,,/GarteLix;component/Resources/control_type/ole.ico";
                    break;
                case WdContentControlType.wdContentControlRichText:
                    src = "pack://application:,,,/GarteLix;component/Resources/control_type/rich.ico";
                    break;
                case WdContentControlType.wdContentControlDate:
                    src = "pack://application:,,,/GarteLix;component/Resources/control_type/drop-down.ico";
                    break;
                case WdContentControlType.wdContentControlDropdownList:
                    src = "pack://application:,,,/GarteLix;component/Resources/control_type/combox.ico";
                    break;
                case WdContentControlType.wdContentControlComboBox:
                    src = "pack://application:,,,/GarteLix;component/Resources/control_type/text.ico";
                    break;
                case WdContentControlType.wdContentControlCheckBox:
                    src = "pack://application:,,,/GarteLix;component/Resources/control_type/pic.ico";
                    break;
                default:
                    src = "pack://application:,,,/GarteLix;component/Resources/control_type/cc.ico";
                    break;
            }
            return new Uri(src, UriKind.RelativeOrAbsolute);
        }
    }

    /// <summary>
    /// COM-visible WinForms control that Word can host as a custom task pane; the attributes give
    /// it a fixed class id, the pane title and a left dock position.
    /// </summary>
    [ComVisible(true)]
    [Guid("B47F9247-155D-4558-88B8-056BCD8C1176")]
    [CustomPane(Title = "控件树", DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft)]
    public class ContentControlPanelPanelHolder : Control
    {
        public ContentControlPanel WpfControl { get; private set; }

        public ContentControlPanelPanelHolder()
        {
            // Creates the WPF panel inside this control and keeps a reference so callers can reach
            // it.
            WpfControl = WpfCtrlHostHelper.HostWpfElement<ContentControlPanel>(this);
        }
    }
}
