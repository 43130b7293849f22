/*
 * Holds the settings of one item-kind mapping element in plain get/set properties that do no
 * checks, so any value, including null, can be stored. Its element type is fixed to Item, and
 * whether it binds directly is worked out from the two placeholder strings rather than stored.
 */
using System.Collections.Generic;
using NetOffice.WordApi;

namespace PRILATO.Common.XbrlMapping
{
    class Item : MappingElementBase
    {
        private System.Xml.XmlQualifiedName _concept;
        /// <summary>
        /// 合并项的Kata对应QName。
        /// </summary>
        public System.Xml.XmlQualifiedName Concept
            {get {return _concept;} set {_concept = value;}}

        private string _role;
        /// <summary>
        /// 合并项对应的角色ID。
        /// </summary>
        public string Role
            {get {return _role;} set {_role = value;}}

        private string _contextRef;
        /// <summary>
        /// 合并项的环境UUID。
        /// </summary>
        public string ContextRef
            {get {return _contextRef;} set {_contextRef = value;}}

        private string _unitRef;
        /// <summary>
        /// 合并项的单位UUID。
        /// </summary>
        public string UnitRef
            {get {return _unitRef;} set {_unitRef = value;}}

        /// <summary>
        /// Null means no decimals value is set, which keeps that case apart from zero.
        /// </summary>
        private int? _decimals;
        public int? Decimals
            {get {return _decimals;} set {_decimals = value;}}

        public override MappingElementType ElementType
            {get {return MappingElementType.Item;}}

        private string _placeholderX;
        public string PlaceholderX
            {get {return _placeholderX;} set {_placeholderX = value;}}

        private string _placeholderY;
        public string PlaceholderY
            {get {return _placeholderY;} set {_placeholderY = value;}}

        /// <summary>
        /// True only when both placeholders are null or empty; for example, a non-empty
        /// PlaceholderX with an empty PlaceholderY gives false.
        /// </summary>
        public bool IsDirectBinding
            { get {if(string.IsNullOrEmpty(PlaceholderX) && string.IsNullOrEmpty(PlaceholderY)){return true;}else{ return false;}}}

        /// <summary>
        /// Format and unit are nullable, so an unset value reads as null rather than as the type's
        /// default.
        /// </summary>
        private ItemFormat? _format;
        public ItemFormat? Format
            {get {return _format;} set {_format = value;}}

        private ItemUnit? _unit;
        public ItemUnit? ItemUnit
            {get {return _unit;} set {_unit = value;}}

        /// <summary>
        /// The list is never created here, so it stays null until one is assigned.
        /// </summary>
        private List<string> _linkTo;
        public List<string> LinkTo
            {get {return _linkTo;} set {_linkTo = value;}}
    }
}
