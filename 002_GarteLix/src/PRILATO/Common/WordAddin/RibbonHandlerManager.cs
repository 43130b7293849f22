using PRILATO.Common.Utils.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Routes ribbon callbacks by control id. Every concrete RibbonHandlerBase subclass of the
    /// add-in assembly is created once, on the first lookup (the ribbon asks for its first control
    /// state only after the add-in has connected, so handlers that read the Word application in
    /// their constructors find it), and each id in its RibbonIds is mapped to that instance.
    /// </summary>
    internal static class RibbonHandlerManager
    {
        private static readonly object syncRoot = new object();

        private static Dictionary<string, RibbonHandlerBase> handlers;

        /// <summary>
        /// The handler serving the control id, or null when no handler declares it. Ids match
        /// exactly (case-sensitive).
        /// </summary>
        public static RibbonHandlerBase GetHandler(string ribbonId)
        {
            if (ribbonId == null)
                return null;
            RibbonHandlerBase handler;
            return Handlers.TryGetValue(ribbonId, out handler) ? handler : null;
        }

        private static Dictionary<string, RibbonHandlerBase> Handlers
        {
            get
            {
                lock (syncRoot)
                {
                    if (handlers == null)
                    {
                        handlers = CreateHandlers();
                    }
                    return handlers;
                }
            }
        }

        private static Dictionary<string, RibbonHandlerBase> CreateHandlers()
        {
            var map = new Dictionary<string, RibbonHandlerBase>(StringComparer.Ordinal);
            foreach (var type in GetHandlerTypes())
            {
                RibbonHandlerBase handler;
                try
                {
                    handler = (RibbonHandlerBase)Activator.CreateInstance(type, true);
                }
                catch (Exception ex)
                {
                    // One handler failing to build leaves its controls unrouted; the rest still work.
                    LogHelper.LogErrMsg((ex as TargetInvocationException)?.InnerException ?? ex);
                    continue;
                }

                var ids = handler.RibbonIds;
                if (ids == null)
                    continue;
                foreach (var id in ids)
                {
                    if (string.IsNullOrEmpty(id))
                        continue;
                    RibbonHandlerBase existing;
                    if (map.TryGetValue(id, out existing))
                    {
                        // The first handler (in type-name order) keeps the id.
                        LogHelper.LogInfoMsg("按钮{0}已由{1}处理，忽略{2}", id, existing.GetType().FullName, type.FullName);
                        continue;
                    }
                    map.Add(id, handler);
                }
            }
            return map;
        }

        private static IEnumerable<Type> GetHandlerTypes()
        {
            Type[] types;
            try
            {
                types = typeof(RibbonHandlerBase).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types whose dependencies cannot load (e.g. WPF views where WPF is absent) are
                // skipped; the handlers themselves do not need them to be created.
                types = ex.Types.Where(t => t != null).ToArray();
            }
            return types
                .Where(IsHandlerType)
                .OrderBy(t => t.FullName, StringComparer.Ordinal);
        }

        private static bool IsHandlerType(Type t)
        {
            try
            {
                return t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                    && typeof(RibbonHandlerBase).IsAssignableFrom(t)
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            }
            catch (TypeLoadException)
            {
                // A type with fields of types that cannot load (WPF views where WPF is absent)
                // is no handler.
                return false;
            }
        }
    }
}
