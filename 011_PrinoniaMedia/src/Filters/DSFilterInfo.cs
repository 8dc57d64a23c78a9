/*
 * Immutable description of a registered filter. The constructor stores its GUID, DLL path,
 * friendly name and type flags once, and read-only virtual properties expose them so subclasses
 * can override what they report.
 */
using System;

namespace Prinonia.Media.Filters
{
    /* DSFilterInfo
     * Provides information about a filter
     */ 
    internal class DSFilterInfo : IDSFilterInfo
    {
        private Guid _filterGuid;
        private string _filterDllPath;
        private string _friendlyName;
        
        private DSFilterType _filterType;
        
        /// <summary>
        /// Arguments are stored as given, with no null or empty checks. A null friendly name
        /// therefore makes both FriendlyName and ToString return null.
        /// </summary>
        public DSFilterInfo(Guid filterGuid, string filterDllPath, string friendlyName, DSFilterType filterType)
        {
            _filterGuid = filterGuid;
            _filterDllPath = filterDllPath;
            _friendlyName = friendlyName;
            _filterType = filterType;
        }

        public virtual Guid GUID
        {
            get
            {
                return _filterGuid;
            }
        }

        public virtual string FilePath
        {
            get
            {
                return _filterDllPath;
            }
        }

        public virtual string FriendlyName
        {
            get
            {
                return _friendlyName;
            }
        }

        public virtual DSFilterType FilterType
        {
            get
            {
                return _filterType;
            }
        }

        /// <summary>
        /// Overriden to give a nice output of the name.
        /// </summary>
        /// <returns> The FriendlyName </returns>        
        public override string ToString()
        {
            return _friendlyName;
        }
        
    }
}
