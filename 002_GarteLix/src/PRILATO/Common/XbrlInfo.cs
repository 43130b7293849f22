/*
 * Holds the descriptive metadata of one report: codes, names, announcement date, year, template,
 * statement type and the related-statements flag. It converts that metadata to and from a single
 * XML element in the NAMESPACE namespace. ConstructRootElement builds the element, and Initialize
 * reads one back into the fields. The XML is stored either as a custom XML part inside a Word
 * document, through NetOffice, or as a standalone file. Every constructor first runs the
 * parameterless one, so fields that a source does not supply keep empty strings,
 * DateTime.MinValue, zero, or true for IsRelated.
 */
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Xml.Linq;
namespace PRILATO.Common
{
    //XElement不能为空,自动初始化所有元素
    public class XbrlInfo
    {
        public int ReportYear
        {
            get { return thisGGND; }
            set { thisGGND = value; }
        }
        public string ReportCode
        {
            get { return thisReportCode; }
            set { thisReportCode = value; }
        }
        public ReportType ReportType
        {
            get { return thisReportType; }
            set { thisReportType = value; }
        }

        public string Version
        {
            get { return thisVersion; }
            set { thisVersion = value; }
        }
        /// <summary>
        /// 证券代码
        /// </summary>
        public string ZhengQuanDaiMa
        {
            get { return thisZQDM; }
            set { thisZQDM = value; }
        }
        /// <summary>
        /// 发行公司
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 证券简称
        /// </summary>
        public string ZhengQuanJianCheng
        {
            get { return thisZQJC; }
            set { thisZQJC = value; }
        }
        /// <summary>
        /// 公告日期
        /// </summary>
        public DateTime GongGaoRiQi
        {
            get { return thisGGRQ; }
            set { thisGGRQ = value; }
        }
        /// <summary>
        /// 主办券商
        /// </summary>
        public string ZhuBanQuanShang
        {
            get { return thisZBQS; }
            set { thisZBQS = value; }
        }
        /// <summary>
        /// 公告编号
        /// </summary>
        public string GongGaoBianHao
        {
            get { return thisGGBH; }
            set { thisGGBH = value; }
        }
        /// <summary>
        /// 公告名称
        /// </summary>
        public string GongGaoMingCheng
        {
            get { return thisGGMC; }
            set { thisGGMC = value; }
        }
        /// <summary>
        /// 发布者
        /// </summary>
        public string GongGaoRen
        {
            get { return thisGGR; }
            set { thisGGR = value; }
        }
        /// <summary>
        /// 使用的模版，
        /// </summary>
        public string Template { get; set; }
        /// <summary>
        /// 财报类型
        /// </summary>
        public string FinacialStatement { get; set; }

        /// <summary>
        /// 是否关联财报
        /// </summary>
        public bool IsRelated { get; set; }


        /// <summary>
        /// Identifies this class's custom XML parts in a Word document, and every element name is
        /// qualified with it, so changing it orphans parts already saved in existing documents.
        /// </summary>
        public const string NAMESPACE = "http://wwww.quanevio.com/xbrl/info2";
        /// <summary>
        /// Used as the prefix of an extra xmlns declaration bound to NAMESPACE on the root, so the
        /// serialized root carries both the default and this prefixed declaration.
        /// </summary>
        public static string Check_NSLocalName = "CheckCode";
        /// <summary>
        /// Only used when writing; Initialize never checks the root's name.
        /// </summary>
        public static string Root_XElement = "XbrlInformation";

        private static string XAtt_Version = "Version";
        private static string XAtt_ReportCode = "ReportCode";
        private static string XAtt_ReportType = "ReportType";

        private static string XNode_ZhengQuanDaiMa = "SecuritiesCode";
        private static string XNode_ZhengQuanJianChen = "SecuritiesAbbreviation";
        private static string XNode_CompanyName = "CompanyName";

        private static string XNode_GongGaoRiQi = "Date";
        private static string XNode_ZhuBanQuanShang = "Underwriter";
        private static string XNode_GongGaoBianHao = "Code";
        private static string XNode_GongGaoMingChen = "Name";

        private static string XNode_GongGaoRen = "Publisher";
        private static string XNode_GongGaoNianDu = "Year";

        private string thisVersion;
        private string thisReportCode;
        private ReportType thisReportType;

        /// <summary>
        /// 主办券商
        /// </summary>
        private string thisZBQS;
        /// <summary>
        /// 证券简称
        /// </summary>
        private string thisZQJC;

        private DateTime thisGGRQ;
        private string thisZQDM;
        private string thisGGBH;
        private string thisGGMC;
        private string thisGGR;
        private int thisGGND;
        public XbrlInfo()
        {
            thisVersion = "";
            thisReportCode = "";
            thisReportType = ReportType.Temp;
            thisZBQS = "";
            thisZQJC = "";
            thisGGRQ = DateTime.MinValue;
            thisZQDM = "";
            thisGGBH = "";
            thisGGMC = "";
            thisGGR = "";
            thisGGND = 0;
            CompanyName = "";
            // A freshly built object therefore has IsRelated true, and Initialize keeps that value
            // when the IsRelated element is missing or unparsable.
            IsRelated = true;   //没有此专用信息时，默认为关联财报
        }

        public XbrlInfo(Document doc)
            : this()
        {
            //如果信息不完整，不从此来源获取，文档可能已经被破坏
            using (CustomXMLParts parts = doc.CustomXMLParts)
            using (var myparts = parts.SelectByNamespace(NAMESPACE))
            {
                // Data is read only when exactly one part in the namespace exists; with zero or
                // several parts the object keeps the defaults from this().
                if (myparts.Count == 1)
                {
                    foreach(var item in myparts)
                    {   
                        // Only the first part is read, and the loop exists solely to reach it
                        // through the collection's enumerator.
                        Initialize( XElement.Parse(item.XML));
                        break;
                    }
                    return;
                }
            }
        }

        public XbrlInfo(string xml)
            : this()
        {
            Initialize(XElement.Parse(xml));
        }

        /// <summary>
        /// Unlike the Document constructor, this returns null instead of a default-filled object
        /// when the document does not hold exactly one matching part.
        /// </summary>
        public static XbrlInfo TryGet(Document doc)
        {
            using (CustomXMLParts parts = doc.CustomXMLParts)
            using (var myparts = parts.SelectByNamespace(NAMESPACE))
            {
                if (myparts.Count == 1)
                {
                    foreach (var item in myparts)
                    {
                        XbrlInfo info = new XbrlInfo();
                        info.Initialize(XElement.Parse(item.XML));
                        return info;
                    }
                    return null;
                }
                return null;
            }
        }

        #region 保存读取

        public bool SaveToWord(Document doc)
        {
            using (CustomXMLParts parts = doc.CustomXMLParts)
            {
                //先删除
                using (var myparts = parts.SelectByNamespace(NAMESPACE))
                {
                    // Every existing part in the namespace is deleted before the new one is added,
                    // so the document ends with exactly one, which TryGet and the Document
                    // constructor require.
                    foreach (var item in myparts)
                    {
                        item.Delete();
                    }
                }

                parts.Add(this.ToString());
            }
            // The result is true on every path that returns; a failing COM call surfaces as an
            // exception instead.
            return true;
        }



        public override string ToString()
        {
            // No declaration is added to the XDocument, so the string is just the root element,
            // which is the form passed to CustomXMLParts.Add.
            XElement note = ConstructRootElement();
            XDocument doc = new XDocument();
            doc.Add(note);
            return doc.ToString();
        }

        private XElement ConstructRootElement()
        {
            //注短位置不能颠倒
            XNamespace ns = NAMESPACE;
            // The ReportType enum is written as its name, which is the form Enum.TryParse in
            // Initialize reads back.
            XElement fangan = new XElement(ns + Root_XElement, new XAttribute(XAtt_Version, thisVersion), new XAttribute(XAtt_ReportCode, thisReportCode), new XAttribute(XAtt_ReportType, thisReportType),
                   new XAttribute(XNamespace.Xmlns + Check_NSLocalName, ns.NamespaceName));
            fangan.Add(new XElement(ns + XNode_ZhengQuanDaiMa, thisZQDM));
            fangan.Add(new XElement(ns + XNode_ZhengQuanJianChen, thisZQJC));
            fangan.Add(new XElement(ns + XNode_CompanyName, this.CompanyName));
            fangan.Add(new XElement(ns + XNode_ZhuBanQuanShang, thisZBQS));

            // XElement writes the DateTime in XmlConvert's round-trip form, so MinValue becomes
            // 0001-01-01T00:00:00, which Convert.ToDateTime in Initialize can parse again.
            fangan.Add(new XElement(ns + XNode_GongGaoRiQi, thisGGRQ));

            fangan.Add(new XElement(ns + XNode_GongGaoBianHao, thisGGBH));
            fangan.Add(new XElement(ns + XNode_GongGaoMingChen, thisGGMC));
            fangan.Add(new XElement(ns + XNode_GongGaoRen, thisGGR));
            fangan.Add(new XElement(ns + XNode_GongGaoNianDu, thisGGND));
            // A null Template or FinacialStatement yields an empty element, which reads back as an
            // empty string, not null.
            fangan.Add(new XElement(ns + "Template", Template));
            fangan.Add(new XElement(ns + "FinacialStatement", FinacialStatement));
            // Written as lower-case true or false; bool.TryParse accepts that case-insensitively.
            fangan.Add(new XElement(ns + "IsRelated", IsRelated));
            return fangan;
        }

        /// <summary>
        /// Fields are read in a fixed order inside one try block. If a step throws, every field
        /// after it keeps its previous value. For example, a Year element containing text makes
        /// int.Parse throw, so Template, FinacialStatement and IsRelated are left untouched.
        /// </summary>
        private void Initialize(XElement root)
        {
            XNamespace ns = NAMESPACE;
            try
            {
                // A missing Version or ReportCode attribute throws NullReferenceException here,
                // which the catch swallows, so no field at all is read from such an element.
                thisVersion = root.Attribute(XAtt_Version).Value;
                thisReportCode = root.Attribute(XAtt_ReportCode).Value;
                if (thisVersion == null) { thisVersion = string.Empty; }
                if (thisReportCode == null) { thisReportCode = string.Empty; }

                // If the name does not parse, TryParse sets thisReportType to the enum's zero
                // value rather than leaving the previous value.
                Enum.TryParse<ReportType>(root.Attribute(XAtt_ReportType).Value, out thisReportType);

                XElement xelement = root.Element(ns + XNode_ZhengQuanDaiMa);
                if (xelement != null)
                {
                    thisZQDM = xelement.Value;
                }
                else
                {
                    thisZQDM = "";
                }

                xelement = root.Element(ns + XNode_ZhengQuanJianChen);
                if (xelement != null)
                {
                    thisZQJC = xelement.Value;
                }
                else
                {
                    thisZQJC = "";
                }

                xelement = root.Element(ns + XNode_CompanyName);
                if (xelement != null)
                {
                    this.CompanyName = xelement.Value;
                }
                else
                {
                    this.CompanyName = "";
                }

                xelement = root.Element(ns + XNode_GongGaoRiQi);
                // An empty or whitespace Date counts as absent and maps back to MinValue; any
                // other text is parsed with the current culture.
                if (xelement != null && !string.IsNullOrWhiteSpace(xelement.Value))
                {
                    thisGGRQ = Convert.ToDateTime(xelement.Value);
                }
                else
                {
                    thisGGRQ = DateTime.MinValue;
                }

                xelement = root.Element(ns + XNode_ZhuBanQuanShang);
                if (xelement != null)
                {
                    thisZBQS = xelement.Value;
                }
                else
                {
                    thisZBQS = "";
                }

                xelement = root.Element(ns + XNode_GongGaoBianHao);
                if (xelement != null)
                {
                    thisGGBH = xelement.Value;
                }
                else
                {
                    thisGGBH = "";
                }

                xelement = root.Element(ns + XNode_GongGaoMingChen);
                if (xelement != null)
                {
                    thisGGMC = xelement.Value;
                }
                else
                {
                    thisGGMC = "";
                }

                xelement = root.Element(ns + XNode_GongGaoRen);
                if (xelement != null)
                {
                    thisGGR = xelement.Value;
                }
                else
                {
                    thisGGR = "";
                }

                xelement = root.Element(ns + XNode_GongGaoNianDu);
                if (xelement != null)
                {
                    // A missing Year gives 0, but a present element with non-numeric text throws
                    // and ends the read here.
                    thisGGND = int.Parse(xelement.Value);
                }
                else
                {
                    thisGGND = 0;
                }

                xelement = root.Element(ns + "Template");
                if (xelement != null)
                {
                    // Unlike the elements above, a missing Template or FinacialStatement element
                    // leaves the current property value instead of resetting it.
                    this.Template = xelement.Value;
                }

                xelement = root.Element(ns + "FinacialStatement");
                if (xelement != null)
                {
                    this.FinacialStatement = xelement.Value;
                }

                xelement = root.Element(ns + "IsRelated");
                bool result;
                // A missing element or text that is not a boolean leaves IsRelated unchanged,
                // which on a new object means true.
                if (xelement != null && bool.TryParse(xelement.Value, out result))
                {
                    this.IsRelated = result;
                }

            }
            catch (Exception)
            {

            }
        }

        #endregion

        #region 载入导出
        /// <summary>
        /// 导出到指定文件
        /// </summary>
        public void ExportToFile(string fileName)
        {
            // Builds the same element as ToString, but XDocument.Save also writes an XML
            // declaration to the file.
            XElement note = ConstructRootElement();
            XDocument doc = new XDocument();
            doc.Add(note);
            doc.Save(fileName);
        }

        /// <summary>
        /// 从指定XML文件读取
        /// </summary>
        public void ImportFromFile(string fileName)
        {
            // Loading into an existing instance overwrites most fields. Template,
            // FinacialStatement and IsRelated keep their current values when the file lacks those
            // elements.
            XDocument doc = XDocument.Load(fileName);
            Initialize(doc.Root);
        }
        #endregion
    }

}
