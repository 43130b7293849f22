/*
 * Pairs a single Fact with the CcId string it is tied to.
 */
using Newtonsoft.Json;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CCFactMapping
    {
        /// <summary>
        /// CC关联的单个Fact
        /// </summary>
        public Fact Fact { get; set; }

        public string CcId { get; set; }
    }
}
