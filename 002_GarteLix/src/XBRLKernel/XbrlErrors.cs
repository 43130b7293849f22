using System.Collections.Generic;
using System.Xml;

namespace XBRLKernel
{
    /// <summary>
    /// Base of every error a check of an instance reports.
    /// </summary>
    public class XbrlErrorBase
    {
        /// <summary>Text shown to the user.</summary>
        public string ErrorMessage { get; set; }

        public override string ToString()
        {
            return ErrorMessage;
        }
    }

    /// <summary>An error about one item.</summary>
    public interface IItemError
    {
        Item Item { get; }
    }

    /// <summary>An error about one context.</summary>
    public interface IContextError
    {
        Context Context { get; }
    }

    /// <summary>An error about one unit.</summary>
    public interface IUnitError
    {
        Unit Unit { get; }
    }

    /// <summary>An error about one tuple.</summary>
    public interface ITupleError
    {
        Tuple Tuple { get; }
    }

    /// <summary>
    /// A calculation (summation-item) inconsistency: in one context, the total SumItem differs
    /// from the weighted sum of its contributing items.
    /// </summary>
    public class SummationError : XbrlErrorBase
    {
        public SummationError()
        {
            ContItems = new List<ContItem>();
        }

        /// <summary>Concept of the total.</summary>
        public Element SumConcept { get; set; }

        /// <summary>Context of the total and the contributions.</summary>
        public string ContextRefName { get; set; }

        /// <summary>The reported total; null when the total is missing.</summary>
        public Item SumItem { get; set; }

        public List<ContItem> ContItems { get; set; }
    }

    /// <summary>A contribution to a summation: concept, weight and the item reported for it.</summary>
    public class ContItem
    {
        public Element Concept { get; set; }

        /// <summary>Calculation arc weight, usually 1 or -1.</summary>
        public decimal Weight { get; set; }

        public string ContextRefName { get; set; }

        /// <summary>The item in ContextRefName; null when it is not reported.</summary>
        public Item Item { get; set; }
    }

    /// <summary>An assertion a result belongs to.</summary>
    public class Assertion
    {
        public string Id { get; set; }
    }

    /// <summary>Outcome of evaluating one assertion.</summary>
    public class AssertionResult
    {
        public AssertionResult()
        {
            Items = new List<Fact>();
            Concepts = new List<XmlQualifiedName>();
        }

        public Assertion Assertion { get; set; }

        public bool Satisfied { get; set; }

        public string Message { get; set; }

        /// <summary>Facts the assertion looked at.</summary>
        public List<Fact> Items { get; set; }

        /// <summary>Concepts the assertion names, for when no fact was found.</summary>
        public List<XmlQualifiedName> Concepts { get; set; }
    }
}
