using System.Collections.Generic;
using XBRLKernel;
using PRILATO.Common.XbrlMapping;
using Item = XBRLKernel.Item;

namespace GarteLix.Addin
{
    /// <summary>
    /// 外部校验基类
    /// </summary>
    public class ExtXbrlErrorBase:XbrlErrorBase
    {
    }
    /// <summary>
    /// 存在性错误
    /// </summary>
    public class ExistenceError : ExtXbrlErrorBase
    {
        /// <summary>
        /// The rule that failed: its item is missing, or its value does not match the rule's Regex
        /// exactly once.
        /// </summary>
        private Existence _existence;

        /// <summary>
        /// 存在性校验对象
        /// </summary>
        public Existence Existence
        {
            get { return _existence; }
            set { _existence = value; }
        }
    }

    /// <summary>
    /// 计算合法性错误
    /// </summary>
    public class EquationError : ExtXbrlErrorBase
    {
        /// <summary>
        /// 成分概念
        /// </summary>
        private Expression _equation;
        /// <summary>
        /// 总概念左值
        /// </summary>
        private double _leftValue;
        /// <summary>
        /// 总概念右值
        /// </summary>
        private double _rightValue;
        /// <summary>
        /// 保留精度
        /// </summary>
        private int _decimals;
        /// <summary>
        /// 关联项
        /// </summary>
        private Dictionary<string, Item> _relatedItems;
        /// <summary>
        /// 主项
        /// </summary>
        private Item _mainItem;
        /// <summary>
        /// 成分概念
        /// </summary>
        public Expression Equation
        {
            get { return _equation; }
            set { _equation = value; }
        }
        /// <summary>
        /// 总概念左值
        /// </summary>
        public double LeftValue
        {
            // Both values are already rounded to Decimals.
            get { return _leftValue; }
            set { _leftValue = value; }
        }
        /// <summary>
        /// 总概念右值
        /// </summary>
        public double RightValue
        {
            get { return _rightValue; }
            set { _rightValue = value; }
        }
        /// <summary>
        /// 保留精度
        /// </summary>
        public int Decimals
        {
            // Taken from the single-token side, or 2 when neither side has exactly one token.
            get { return _decimals; }
            set { _decimals = value; }
        }
        /// <summary>
        /// 关联项
        /// </summary>
        public Dictionary<string, Item> RelatedItems
        {
            // Keyed by token, that is item name followed by context, with each token listed once.
            get { return _relatedItems; }
            set { _relatedItems = value; }
        }

        /// <summary>
        /// The item whose Decimals set the precision. It is null when neither side holds exactly
        /// one token.
        /// </summary>
        public Item MainItem
        {
            get { return _mainItem; }
            set { _mainItem = value; }
        }
    }

}
