/*
 * Holds one node of a presentation tree: an Element with its ZhLabel text, its preferred label
 * role and its display Order, plus a link to its parent and a list of its children. Ordering by
 * Order lets a child list be sorted with List.Sort, and ToString gives the ZhLabel for display.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using XBRLKernel;

namespace GarteLix.Addin
{
    public class ElementModel : ObservableObject, IComparable<ElementModel>
    {
        ElementModel parentEle;
        public ElementModel ParentEle
        {
            get { return parentEle; }
            set { parentEle = value; }
        }
        Element ele;
        public Element Ele
        {
            get { return ele; }
            set { ele = value; }
        }
        decimal order;
        public decimal Order
        {
            get { return order; }
            set { order = value; }
        }
        string preferredLabel;
        public string PreferredLabel
        {
            get { return preferredLabel; }
            set { preferredLabel = value; }
        }
        private readonly List<ElementModel> childElements;
        public List<ElementModel> ChildElements
        {
            get { return childElements; }
        }
        private string zhLabel;
        public string ZhLabel
        {
            get { return zhLabel; }
            set { zhLabel = value; }
        }
        public override string ToString()
        {
            return ZhLabel;
        }
        /// <summary>
        /// Compares only Order, so siblings with equal Order compare as equal and the unstable
        /// List.Sort may leave them in any relative order.
        /// </summary>
        public int CompareTo(ElementModel other)
        {
            return Order.CompareTo(other.Order);
        }
        /// <summary>
        /// The child list is created once here and has no setter, so children are always added to
        /// it in place.
        /// </summary>
        public ElementModel()
        {
            childElements = new List<ElementModel>();
        }
    }
}
