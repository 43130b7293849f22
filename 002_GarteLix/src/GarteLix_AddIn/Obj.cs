/*
 * A checkable tree node for data binding that wraps a RulerPart, takes its label from that part
 * and holds child nodes. Changing IsChecked reports the node's part through userCheckedEvent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IxlaLix.ReportSystem.WordAddinCommon;

namespace GarteLix_AddIn
{
    public class Obj : INotifyPropertyChanged
    {
        private string label;
        private bool isChecked;
        private RulerPart part;

        public event PropertyChangedEventHandler PropertyChanged;

        public delegate void UserChecked(RulerPart part);
        public event UserChecked userCheckedEvent;

        public UserChecked userChecked;

        /// <summary>
        /// With a null part, the label and part stay null and isChecked stays false, whatever is
        /// passed.
        /// </summary>
        public Obj(RulerPart part, bool isChecked = false)
        {
            this.children = new List<Obj>();
            if (part != null)
            {
                this.label = part.Label;
                this.isChecked = isChecked;
                this.part = part;
            }
        }

        private List<Obj> children;

        public string Label
        {
            get
            {
                return label;
            }

            set
            {
                label = value;
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // Setting the current value returns early, so userCheckedEvent fires only on a
                // real change.
                if (this.isChecked == value)
                {
                    return;
                }
                this.isChecked = value;
                // This is invoked without a null check, so a handler must be attached to
                // userCheckedEvent before IsChecked changes, or this line throws
                // NullReferenceException.
                userCheckedEvent(part);
            }
        }

        public RulerPart Part
        {
            get { return part; }
            set { part = value; }
        }

        /// <summary>
        /// Get-only, but it returns the list created in the constructor, so children are added
        /// through it.
        /// </summary>
        public List<Obj> Children
        {
            get { return children; }
        }
    }
}
