/*
 * Groups private static helpers over NetOffice Word objects. The one with a working body tells
 * whether a Word template holds a building block entry of a given name, and turns any failure of
 * that lookup into false.
 */
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.XbrlMapping
{
    internal class MappingValidation
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<ContentControl> GetCCWithoutMapping(Document doc, Mapping mapping)
        {
            throw new Exception();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<Cell> GetCellsWithoutMapping(Document doc, Mapping mapping)
        {
            throw new Exception();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<MappingErrorInfo> GetInvalidMapping(Document doc, Mapping mapping)
        {
            throw new Exception();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool BuildingBlockExists(Template template, string name)
        {
            BuildingBlock buildingBlock = null;
            // A null template skips the lookup, so the method returns false.
            if (template != null)
            {
                // Any exception from the indexer, such as one for an unknown name, is swallowed
                // and leaves buildingBlock null, so the result is false.
                try
                {
                    buildingBlock = template.BuildingBlockEntries[name];
                }
                catch (Exception)
                { }
            }
            return buildingBlock != null;
        }
    }
}
