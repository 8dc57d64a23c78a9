/*
 * Base for display screen models, each of which holds pending text and graphical element values
 * per instance. A static constructor scans the loaded assemblies once for subclasses and records,
 * per subclass, the keys from its public nested key types; AllTextElementKeys and
 * AllGraphicalElementKeys return those lists. Callers chain SetElementText and SetElementState,
 * and the internal Has and Render methods read the recorded values back as snapshots.
 */
using NLog;
using Prinonia.Polygraph.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prinonia.Polygraph.Elite.UserInterface
{
    public abstract class EliteInstrumentUserInterface : IPolygraphInstrumentUserInterface
    {
        /// <summary>
        /// Used only to warn about type-load failures during the assembly scan.
        /// </summary>
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Filled once by the static constructor and keyed by concrete subclass type, so all
        /// instances of a subclass share one list.
        /// </summary>
        protected static Dictionary<Type, List<ITextElementKey>> TextElementKeys = new Dictionary<Type, List<ITextElementKey>>();
        protected static Dictionary<Type, List<IGraphicalElementKey>> GraphicalElementKeys = new Dictionary<Type, List<IGraphicalElementKey>>();
        /// <summary>
        /// Pending values per instance; setting a key again keeps only its latest value.
        /// </summary>
        protected Dictionary<IGraphicalElementKey, IGraphicalElementState> ElementsState = new Dictionary<IGraphicalElementKey, IGraphicalElementState>();
        protected Dictionary<ITextElementKey, string> ElementsText = new Dictionary<ITextElementKey, string>();

        /// <summary>
        /// Runs once before first use, so only assemblies loaded by then are scanned; a subclass
        /// from an assembly loaded later gets no entry and empty key lists.
        /// </summary>
        static EliteInstrumentUserInterface()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.GlobalAssemblyCache)
                    continue;

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    foreach (var loadException in ex.LoaderExceptions)
                    {
                        if (loadException != null)
                        {
                            logger.Warn(
                                loadException,
                                "Failed to scan assembly '{0}' for EliteInstrumentUserInterface subclasses during UI element key registration. Some display elements may not be available. Type load failure type: {1}",
                                assembly.FullName,
                                loadException.GetType().FullName);
                        }
                    }

                    // Types holds null wherever a type failed to load; those entries are dropped
                    // so the rest of the assembly is still scanned.
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                foreach (var type in types)
                {
                    // IsSubclassOf also matches indirect subclasses, and it excludes this base
                    // class itself.
                    if (type.IsSubclassOf(typeof(EliteInstrumentUserInterface)))
                    {
                        var textElementKeys = new List<ITextElementKey>();
                        var graphicalElementKeys = new List<IGraphicalElementKey>();

                        TextElementKeys.Add(type, textElementKeys);
                        GraphicalElementKeys.Add(type, graphicalElementKeys);

                        // GetNestedTypes returns only the public nested types declared on this
                        // type. A nested type that implements both key interfaces lands in the
                        // text list only, and other nested types, such as SplashScreen's input
                        // event keys, are ignored.
                        foreach (var subType in type.GetNestedTypes())
                        {
                            if (typeof(ITextElementKey).IsAssignableFrom(subType))
                            {
                                // get_List is the accessor of a public static List property;
                                // FlattenHierarchy also finds it on a base class, and a key type
                                // without it adds nothing.
                                var getListMethodInfo = subType.GetMethod("get_List", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);

                                if (getListMethodInfo != null)
                                {
                                    // A result that isn't an ICollection becomes null and is
                                    // skipped.
                                    var resultSet = getListMethodInfo.Invoke(null, null) as System.Collections.ICollection;

                                    if (resultSet != null)
                                    {
                                        foreach (var curEnum in resultSet)
                                        {
                                            textElementKeys.Add((ITextElementKey)curEnum);
                                        }
                                    }
                                }
                            }
                            else if (typeof(IGraphicalElementKey).IsAssignableFrom(subType))
                            {
                                var getListMethodInfo = subType.GetMethod("get_List", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy);

                                if (getListMethodInfo != null)
                                {
                                    var resultSet = getListMethodInfo.Invoke(null, null) as System.Collections.ICollection;

                                    if (resultSet != null)
                                    {
                                        foreach (var curEnum in resultSet)
                                        {
                                            graphicalElementKeys.Add((IGraphicalElementKey)curEnum);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ScreenId is fixed at construction by each subclass, for example 1 for MainScreen.
        /// </summary>
        public EliteInstrumentUserInterface(int screenId)
        {
            ScreenId = screenId;
        }

        public int ScreenId { get; private set; }

        /// <summary>
        /// True once any element state has been recorded on this instance.
        /// </summary>
        internal bool HasAnyElementStateUpdates()
        {
            return ElementsState.Count > 0;
        }

        /// <summary>
        /// Lazy: ElementsState is read only when the result is enumerated, and changing it during
        /// that enumeration throws InvalidOperationException.
        /// </summary>
        internal IEnumerable<UserInterfaceGraphicalElementSnapshot> RenderElementStateUpdates()
        {
            return this.ElementsState.Select(kv => new UserInterfaceGraphicalElementSnapshot(kv.Key, kv.Value));
        }

        internal bool HasAnyElementTextUpdates()
        {
            return ElementsText.Count > 0;
        }

        internal IEnumerable<UserInterfaceTextElementSnapshot> RenderElementTextUpdates()
        {
            return this.ElementsText.Select(kv => new UserInterfaceTextElementSnapshot(kv.Key, kv.Value));
        }

        /// <summary>
        /// Inserts or replaces the state, then returns this so calls chain: SetElementState(k,
        /// Enabled).SetElementState(k, Error) leaves Error for k.
        /// </summary>
        public virtual IPolygraphInstrumentUserInterface SetElementState(IGraphicalElementKey graphicalElementKey, IGraphicalElementState state)
        {
            if (ElementsState.ContainsKey(graphicalElementKey))
            {
                ElementsState[graphicalElementKey] = state;
            }
            else
            {
                ElementsState.Add(graphicalElementKey, state);
            }

            return this;
        }

        public virtual IPolygraphInstrumentUserInterface SetElementText(ITextElementKey textElementKey, string text)
        {
            if (ElementsText.ContainsKey(textElementKey))
            {
                ElementsText[textElementKey] = text;
            }
            else
            {
                ElementsText.Add(textElementKey, text);
            }

            return this;
        }

        /// <summary>
        /// Returns the shared static list itself, so a caller's edits affect every instance of that
        /// screen; an unregistered type gets a new empty list on each call.
        /// </summary>
        public IList<ITextElementKey> AllTextElementKeys()
        {
            if(!TextElementKeys.ContainsKey(this.GetType()))
            {
                return new List<ITextElementKey>();
            }

            return TextElementKeys[this.GetType()];
        }

        public IList<IGraphicalElementKey> AllGraphicalElementKeys()
        {
            if (!GraphicalElementKeys.ContainsKey(this.GetType()))
            {
                return new List<IGraphicalElementKey>();
            }

            return GraphicalElementKeys[this.GetType()];
        }
    }
}
