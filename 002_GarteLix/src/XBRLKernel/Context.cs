/*
 * Models an XBRL context and its parts and converts them between XML and objects. The reading
 * constructor walks the context element, building Entity, Identifier and Segment from the entity
 * child, a Period through Period.Read, and a Scenario; ToXElement reverses this, with
 * Period.ToXElement writing its own child. Segment and scenario are held as raw XML text and
 * parsed again on output, so their inner structure passes through unchanged. Dates are read by
 * Period.ParseDate and written back as plain yyyy-MM-dd days.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// An xbrli:context: the entity, the period and optionally a scenario a fact is reported for.
    /// </summary>
    public class Context
    {
        /// <summary>
        /// Every child lookup uses this namespace, so an element of another namespace with the same
        /// local name is ignored.
        /// </summary>
        private static readonly XNamespace Xbrli = XbrlUtilities.NamespaceXbrl;

        /// <summary>
        /// Nothing is checked here: ToXElement leaves out a null entity, period or scenario and
        /// writes a null Id as an empty id attribute.
        /// </summary>
        public Context(string id, Entity entity, Period period, Scenario scenario)
        {
            Id = id;
            Entity = entity;
            Period = period;
            Scenario = scenario;
        }

        /// <summary>
        /// Reads an xbrli:context element. namespaceManager and instance may be null; the XBRL
        /// elements are recognised by namespace whatever their prefix.
        /// </summary>
        public Context(XElement element, XmlNamespaceManager namespaceManager, XbrlInstance instance)
        {
            // A missing id attribute leaves Id null; a missing entity, period or scenario child
            // leaves that property null.
            Id = (string)element.Attribute("id");
            XElement entity = element.Element(Xbrli + "entity");
            if (entity != null)
            {
                Entity = new Entity();
                XElement identifier = entity.Element(Xbrli + "identifier");
                if (identifier != null)
                {
                    // The identifier value is trimmed of surrounding whitespace, while the scheme
                    // is kept as written; a missing scheme gives null.
                    Entity.Identifier = new Identifier((string)identifier.Attribute("scheme"), identifier.Value.Trim());
                }
                XElement segment = entity.Element(Xbrli + "segment");
                if (segment != null)
                {
                    // Formatting is disabled so the stored text gains no indentation; it includes
                    // the segment element itself, which ToXElement parses back in one piece.
                    Entity.Segment = new Segment(segment.ToString(SaveOptions.DisableFormatting));
                }
            }
            XElement period = element.Element(Xbrli + "period");
            if (period != null)
            {
                Period = Period.Read(period);
            }
            XElement scenario = element.Element(Xbrli + "scenario");
            if (scenario != null)
            {
                Scenario = new Scenario(scenario.ToString(SaveOptions.DisableFormatting));
            }
        }

        public string Id { get; set; }

        public Entity Entity { get; set; }

        public Period Period { get; set; }

        public Scenario Scenario { get; set; }

        internal XElement ToXElement()
        {
            // Children are added in the XBRL order entity, period, scenario; null texts are
            // written as empty strings rather than dropping the attribute or value.
            XElement context = new XElement(Xbrli + "context", new XAttribute("id", Id ?? string.Empty));
            if (Entity != null)
            {
                XElement entity = new XElement(Xbrli + "entity");
                if (Entity.Identifier != null)
                {
                    entity.Add(new XElement(Xbrli + "identifier", new XAttribute("scheme", Entity.Identifier.Scheme ?? string.Empty), Entity.Identifier.Value ?? string.Empty));
                }
                if (Entity.Segment != null && !string.IsNullOrEmpty(Entity.Segment.Xml))
                {
                    // Each call parses the stored text into a new element, so outputs never share
                    // nodes; malformed text throws an XmlException here.
                    entity.Add(XElement.Parse(Entity.Segment.Xml));
                }
                context.Add(entity);
            }
            if (Period != null)
            {
                context.Add(Period.ToXElement());
            }
            // Null or empty scenario text is skipped, as with the segment.
            if (Scenario != null && !string.IsNullOrEmpty(Scenario.Xml))
            {
                context.Add(XElement.Parse(Scenario.Xml));
            }
            return context;
        }
    }

    public class Entity
    {
        public Identifier Identifier { get; set; }

        public Segment Segment { get; set; }
    }

    public class Identifier
    {
        public Identifier(string scheme, string value)
        {
            Scheme = scheme;
            Value = value;
        }

        public string Scheme { get; set; }

        public string Value { get; set; }
    }

    /// <summary>The xbrli:segment element, kept as its XML text.</summary>
    public class Segment
    {
        public Segment(string xml)
        {
            Xml = xml;
        }

        public string Xml { get; set; }
    }

    /// <summary>The xbrli:scenario element, kept as its XML text.</summary>
    public class Scenario
    {
        public Scenario(string xml)
        {
            Xml = xml;
        }

        public string Xml { get; set; }
    }

    /// <summary>
    /// The period of a context: an instant, a duration from StartDate to EndDate, or forever.
    /// </summary>
    public class Period
    {
        private static readonly XNamespace Xbrli = XbrlUtilities.NamespaceXbrl;

        /// <summary>
        /// For an instant, InstantDate is endDate (callers pass the same date twice).
        /// </summary>
        public Period(Enums.ContextPeriodType type, DateTime startDate, DateTime endDate)
        {
            Type = type;
            StartDate = startDate;
            EndDate = endDate;
            // InstantDate stays default(DateTime) for durations and forever periods, so callers
            // must check Type before reading it.
            if (type == Enums.ContextPeriodType.Instant)
            {
                InstantDate = endDate;
            }
        }

        public Enums.ContextPeriodType Type { get; private set; }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public DateTime InstantDate { get; private set; }

        /// <summary>
        /// An instant child wins; otherwise both startDate and endDate are needed for a duration;
        /// anything else, including a forever element or a lone startDate, becomes Forever with
        /// StartDate DateTime.MinValue and EndDate DateTime.MaxValue.
        /// </summary>
        internal static Period Read(XElement period)
        {
            XElement instant = period.Element(Xbrli + "instant");
            if (instant != null)
            {
                DateTime date = ParseDate(instant.Value);
                // The same date is passed as start and end, so StartDate, EndDate and InstantDate
                // all agree.
                return new Period(Enums.ContextPeriodType.Instant, date, date);
            }
            XElement start = period.Element(Xbrli + "startDate");
            XElement end = period.Element(Xbrli + "endDate");
            if (start != null && end != null)
            {
                return new Period(Enums.ContextPeriodType.Duration, ParseDate(start.Value), ParseDate(end.Value));
            }
            return new Period(Enums.ContextPeriodType.Forever, DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// Reads xs:date or xs:dateTime text. A bare date is kept as that day (XBRL 2.1 section
        /// 4.7.2 reads an end date or instant without time as the end of that day; the day itself
        /// is what the callers compare).
        /// </summary>
        private static DateTime ParseDate(string text)
        {
            // Example: "2023-12-31" matches the first pattern and gives midnight of that day; text
            // none of the patterns accepts, such as one with fractional seconds, goes to
            // XmlConvert, which throws FormatException if it cannot read it either.
            text = text.Trim();
            DateTime result;
            if (DateTime.TryParseExact(text, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssK", "yyyy-MM-ddK" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.Unspecified);
        }

        internal XElement ToXElement()
        {
            XElement period = new XElement(Xbrli + "period");
            // Only the date part is written, so a time read by ParseDate is lost on output; any
            // Type other than Instant or Duration writes forever.
            switch (Type)
            {
                case Enums.ContextPeriodType.Instant:
                    period.Add(new XElement(Xbrli + "instant", InstantDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                    break;
                case Enums.ContextPeriodType.Duration:
                    period.Add(new XElement(Xbrli + "startDate", StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                    period.Add(new XElement(Xbrli + "endDate", EndDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                    break;
                default:
                    period.Add(new XElement(Xbrli + "forever"));
                    break;
            }
            return period;
        }
    }
}
