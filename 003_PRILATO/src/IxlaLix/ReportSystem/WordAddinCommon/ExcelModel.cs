/*
 * Defines mapping records that hold four strings (an id, a CCid, an element name and an optional
 * tuple id) and can be sorted by numeric id. The base Mapping reports its kind through the virtual
 * Type method. TupleMapping overrides Type and turns its fields into an XML element string, with
 * attribute names taken from XbrlMapping constants.
 */
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using System;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// ε―Ήεεη±»
    /// </summary>
    public class Mapping : IComparable<Mapping>
    {
        /// <summary>
        /// These fields back the public properties; the constructor sets each to empty text when no
        /// argument is given.
        /// </summary>
        protected string thisID;
        protected string thisCCid;
        protected string thisEleName;
        protected string thisTupleId; //ε€ δΈͺmappingιιθƒ½ζœ‰tupleId

        /// <summary>
        /// ζ„ιε­
        /// </summary>
        /// <param name="id">mappingsηΌ–ε·</param>
        /// <param name="ccid">ε…ƒη΄ η¬¦ε·ε―Ήεεε½“εΊ¦</param>
        /// <param name="eleName">ε…ƒη΄ ζ ‡η­Ύεεεͺζœ‰ζ ‡η­Ύζ²‘ζœ‰την©Ίι—΄ε</param>
        public Mapping(string id = "", string ccid = "", string eleName = "", string tupleId = "")
        {
            this.thisID = id;
            this.thisCCid = ccid;
            this.thisEleName = eleName;
            this.thisTupleId = tupleId;
        }
        //mappingsηΌ–ε·
        public string Id
        {
            get
            {
                return thisID;
            }
            set
            {
                thisID = value;
            }
        }
        //ε…ƒη΄ η¬¦ε·ε―Ήεεε½“εΊ¦
        public string CCid
        {
            get
            {
                return thisCCid;
            }
            set
            {
                thisCCid = value;
            }
        }
        //ε…ƒη΄ ζ ‡η­Ύεεεͺζœ‰ζ ‡η­Ύζ²‘ζœ‰την©Ίι—΄ε
        public string EleName
        {
            get
            {
                return thisEleName;
            }
            set
            {
                thisEleName = value;
            }
        }
        public string TupleId
        {
            get
            {
                return thisTupleId;
            }
            set
            {
                thisTupleId = value;
            }
        }
        /// <summary>
        /// Subclasses override this; TupleMapping uses the result's enum name as its XML element
        /// name.
        /// </summary>
        public virtual MappingType Type()
        {
            return MappingType.Mapping;
        }

        /// <summary>
        /// ζ―θΎƒmappingι‘ΊεΊε€§ε°
        /// </summary>
        public int CompareTo(Mapping other)
        {
            // "Greater" is judged on the integer values of the ids, but "equal" on exact string
            // text, so ids must be numeric text: Convert.ToInt32 throws FormatException for text
            // such as the default empty id. For example, "10" against "9" gives 1, and "3" against
            // "3" gives 0.
            if (Convert.ToInt32(this.Id) > Convert.ToInt32(other.Id))
                return 1;
            else if (this.Id == other.Id)
                return 0;
            else
                return -1;
        }
    }
    public class TupleMapping : Mapping
    {
        public TupleMapping(string id = "", string ccid = "", string eleName = "", string tupleId = "")
            : base(id, ccid, eleName, tupleId)
        {
        }
        public override MappingType Type()
        {
            return MappingType.Tuple;
        }
        public override string ToString()
        {
            // The element name comes from Type(), so for this class it is "Tuple".
            var xe_mapping = new System.Xml.Linq.XElement(Type().ToString());
            xe_mapping.SetAttributeValue(XbrlMapping.ID_Attribute, thisID);
            xe_mapping.SetAttributeValue(XbrlMapping.CCid_Attribute, thisCCid);
            xe_mapping.SetAttributeValue(XbrlMapping.EleName_Attribute, thisEleName);
            // The tuple id attribute is written only when the tuple id is not empty text.
            if (!this.thisTupleId.Equals("")) xe_mapping.SetAttributeValue(XbrlMapping.TupleId_Attribute, thisTupleId);
            return xe_mapping.ToString();
        }
    }
}
