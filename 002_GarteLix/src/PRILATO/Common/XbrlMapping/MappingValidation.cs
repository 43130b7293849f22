/*
 * Checks whether a Word template holds a building block with a given name.
 */
using NetOffice.WordApi;
using System.Xml.XPath;
using System.Xml.Xsl;
using System;
using NetOffice.OfficeApi.Enums;

namespace PRILATO.Common.XbrlMapping
{
    class MappingValidation
    {
        private static bool BuildingBlockExists(Template template, string name)
        {
            BuildingBlock entry = null;
            if (template != null)
            {
                // Any exception from the lookup is swallowed and counts as not found, and a null
                // template also gives false.
                try
                {
                    entry = template.BuildingBlockEntries[name];
                }
                catch (Exception)
                {
                }
            }

            return entry != null ? true : false;
        }
    }
}
