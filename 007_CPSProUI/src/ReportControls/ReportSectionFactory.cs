/*
 * Builds a registry that maps section names to plugin types by scanning the executing assembly
 * once, in the static constructor, for classes carrying ReportSectionAttribute. Each match must
 * implement IReportSection. Any error while registering a type is logged and the type is skipped.
 * Callers can list names or types, get the types ordered by OrderIndex, or create a plugin by name
 * through its parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
namespace CPSProUI.ReportControls
{
    public class ReportSectionFactory
    {
        /// <summary>
        /// Keys are ReportSectionAttribute.FullName; filled only by the static constructor, with
        /// RegisterPlugin being internal.
        /// </summary>
        static Dictionary<string, Type> _pluginRegistry;
        private ReportSectionFactory()
        {
        }
        static ReportSectionFactory()
        {
            _pluginRegistry = new Dictionary<string, Type>();
            Console.WriteLine("ReportSectionFactory.StaticConstructor Invoked");
            // Only the executing assembly is scanned; plugins in other assemblies are not found
            // here.
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (Type pluginType in types)
            {
                try
                {
                    object[] attribs = pluginType.GetCustomAttributes(typeof(ReportSectionAttribute), true);
                    for (int i = 0; i < attribs.Length; i++)
                    {
                        RegisterPlugin(((ReportSectionAttribute)attribs[i]).FullName, pluginType);
                        // Only the first attribute is registered, even if more are returned.
                        break;      // support only one attribute.
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a type that doesn't implement IReportSection or a
                    // name already registered, is logged and the scan goes on.
                    Log.LogError("Error registering report section plugin: " + pluginType.ToString(), ex);
                }
            }
        }
        internal static void RegisterPlugin(string sectionName, Type pluginType)
        {
            Console.WriteLine("ReportSectionFactory.RegisterPlugin() Invoked");
            bool implementsIFace = false;
            Type[] ifaceList = pluginType.GetInterfaces();
            foreach (Type iface in ifaceList)
            {
                // Only a direct match on IReportSection counts.
                if (iface == typeof(ReportControls.IReportSection))
                {
                    implementsIFace = true;
                    break;
                }
            }
            if (implementsIFace == false)
            {
                throw new System.ArgumentException("The plugin type does not implement the IReportSection interface", "pluginType");
            }
            // Dictionary.Add throws on a duplicate name, which the static constructor's catch
            // logs.
            _pluginRegistry.Add(sectionName, pluginType);
        }
        public static IList<string> GetRegisteredSectionNames()
        {
            // Returns a copy, so callers can't change the registry through it.
            return new List<string>(_pluginRegistry.Keys);
        }
        public static IList<Type> GetRegisteredSectionPluginTypes()
        {
            return new List<Type>(_pluginRegistry.Values);
        }
        public static System.Linq.IOrderedEnumerable<Type> GetRegisteredSectionPluginTypesOrdered()
        {
            // OrderBy is lazy: attributes are read again each time the result is enumerated, and
            // types without an attribute sort last.
            return _pluginRegistry.Values.OrderBy(t =>
            {
                object[] attribs = t.GetCustomAttributes(typeof(ReportSectionAttribute), true);
                if (attribs.Length > 0)
                {
                    return ((ReportSectionAttribute)attribs[0]).OrderIndex;
                }
                return int.MaxValue;
            });
        }
        public static ReportSectionPluginBase CreateSectionPlugin(string sectionName,
            Prinonia.Core.Config.IReadOnlyConfig config,
            Prinonia.Core.Config.InformationTypes infoTypes)
        {
            ReportControls.ReportSectionPluginBase plugIn = null;
            // An unknown name, no parameterless constructor, or a type that isn't a
            // ReportSectionPluginBase all return null.
            if (_pluginRegistry.ContainsKey(sectionName))
            {
                Type t = _pluginRegistry[sectionName];
                ConstructorInfo ci = null;
                if (t != null)
                    ci = t.GetConstructor(new Type[] { });
                if (ci != null)
                {
                    plugIn = ci.Invoke(null) as ReportControls.ReportSectionPluginBase;
                    if (plugIn != null)
                    {
                        // InfoTypes and Config are set after construction, so the plugin's
                        // constructor can't use them yet.
                        plugIn.InfoTypes = infoTypes;
                        plugIn.Config = config;
                    }
                }
            }
            return plugIn;
        }
    }
}
