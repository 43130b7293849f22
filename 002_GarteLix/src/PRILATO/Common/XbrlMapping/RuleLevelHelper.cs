/*
 * Classifies validation assertions by identifier: ids in a fixed set rank only as warnings, and
 * every other id ranks as an error.
 */
using PRILATO.Common.XbrlMapping;
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common.XbrlCommon;

namespace PRILATO.Common.XbrlMapping
{
    class RuleLevelHelper
    {
        private static HashSet<string> WarnAssertionIds = new HashSet<string>(@"1889,1890,1897,1898,1899,2668,2679,2680,2682,2683,2684,2685,1998,2001,2002,2004,2007,2010,2013,2016,2281,2282,2284,2285,900062,2063,900096,900459,900470,900501,900524,900544,900550,900558,900586,900593,900612,900621,900626,900645,900683,900700,900703,900809,900813,900814,900817,900820,900821,900822,900825,900826,900828,900829,900832,900859,900880,900882,900919,900925,2380".Split(','));

        /// <summary>
        /// The match is an exact string comparison. "2380" gives Warn, while "2381" or " 2380"
        /// gives Error. A null id is not in the set, so it also gives Error.
        /// </summary>
        public static RuleLevel GetLevel(string assertionId)
        {
            if (WarnAssertionIds.Contains(assertionId))
            {
                return RuleLevel.Warn;
            }
            return RuleLevel.Error;
        }
    }
}
