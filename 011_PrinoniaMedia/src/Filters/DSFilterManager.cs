using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Prinonia.Media.Util;

namespace Prinonia.Media.Filters
{
    /// <summary>
    /// Manages the filters we've registered in our application.  It provides a ready-made interface to
    /// query filter information and create filter instances
    /// </summary>
    public class DSFilterManager : IDisposable
    {
        private bool _disposed;
        
        private Object SynchRoot;
        
        /// <summary>
        /// Maps alias strings to filter info. Each registered filter gets its GUID string as a
        /// default alias.
        /// </summary>
        private IDictionary<string, IDSFilterInfo > _filterAliasMap;
        /// <summary>
        /// One factory per GUID; this dictionary owns the factories and disposes them.
        /// </summary>
        private IDictionary<Guid, IDSFilterFactory> _factories;

        /// <summary>
        /// Initializes the filter manager.
        /// </summary>
        public DSFilterManager()
        {
            SynchRoot = new object();
            using( Lock l = new Lock(SynchRoot, "DSFilterManager::<constructor>") )
            {
                _filterAliasMap = new Dictionary<string, IDSFilterInfo>();
                _factories = new Dictionary<Guid, IDSFilterFactory>();
            }
        }
        
        /// <summary>
        /// Registers a filter (an external component) in the filter manager system.
        /// </summary>
        /// <param name="filterPath"> The path where the external filter is located. </param>
        /// <param name="filterId"> The GUID that identifies the filter.  </param>
        /// <param name="filterType"> Can be Encoder or Filter. </param>
        /// <param name="filterFriendlyName"> A human-readable identifier for the filter.  You should choose a unique one. </param>
        /// <returns> Returns a IDSFilterInfo that describes the filter. </returns>
        /// <exception cref="InvalidOperationException">Thrown when another filter has already registered wafter the same guid.</exception>
        /// <exception cref="MediaException">Thrown when an internal error occured during the registration of the filter.</exception>
        public IDSFilterInfo RegisterFilter( string filterPath, Guid filterId, DSFilterType filterType, string filterFriendlyName )
        {
            IDSFilterInfo internalInfo;
            
            using(Lock l = new Lock(SynchRoot, "DSFilterManager::RegisterFilter") )
            {
                // Guid.ToString gives the lowercase hyphenated form, so the default alias only
                // matches lookups written in that exact form.
                string normalizedGuid = filterId.ToString();
                
                // The duplicate check runs before the try, so it raises InvalidOperationException
                // rather than being wrapped in MediaException.
                if ( _factories.ContainsKey(filterId) )
                {
                    throw new InvalidOperationException("A filter with the same GUID is already registered!");
                }
                    
                internalInfo = null;
                
                try
                {
                    DSFilterFactory internalFactory;
                    
                    // The Encoder flag wins over Video or Audio; encoder factories also decide
                    // which encoder type they describe.
                    if (filterType.HasFlag(DSFilterType.Encoder) == true)
                    {
                        internalFactory = new Prinonia.Media.Filters.Encoders.EncoderFactory(filterPath, filterId, filterType, filterFriendlyName);
                    }
                    else
                    {
                        internalFactory = new DSFilterFactory( filterPath, filterId, filterType, filterFriendlyName );
                    }

                    internalInfo =  internalFactory.GetFilterInfo();
                    
                    // The factory is added before the alias. If adding the alias fails, the
                    // factory stays registered and the MediaException still reaches the caller.
                    _factories.Add( filterId, internalFactory );
                    
                    // An alias made earlier with the same text is overwritten by the default
                    // alias.
                    if ( _filterAliasMap.ContainsKey( normalizedGuid ) )
                    {
                        _filterAliasMap[normalizedGuid] = internalInfo;
                    }
                    else
                    {
                        _filterAliasMap.Add( normalizedGuid, internalInfo  );
                    }
                }
                catch(Exception e)
                {
                    throw new MediaException("Error registering filter " + filterFriendlyName + " (" + filterPath + ").", e);
                }
            }
            
            return internalInfo;
        }
        
        /// <summary>
        /// Allows creating an alias for an already regidtered filter.  For example, you can create an alias
        /// for a DivX encoder and use it to instantiate it.
        /// </summary>
        /// <param name="filterAlias"> The human-readable identifier for the filter.  </param>        
        /// <param name="filterInfo"> The information about the filter.  </param>                
        public void RegisterFilterAlias( string filterAlias, IDSFilterInfo filterInfo )
        {
            using(Lock l = new Lock(SynchRoot, "DSFilterManager::RegisterFilterAlias") )
            {
                if ( filterAlias == null )
                {
                    throw new ArgumentNullException( "filterAlias", "The filter alias must be a non-null, unique string identifier" );
                }
                
                if ( filterInfo == null )
                {
                    throw new ArgumentNullException("filterInfo", "Cannot alias a null filter information object" );
                }
                
                // Aliases are last-writer-wins, so this can also redirect a filter's default GUID
                // alias to another filter.
                if ( _filterAliasMap.ContainsKey( filterAlias ) )
                {
                    _filterAliasMap[filterAlias] = filterInfo;
                }
                else
                {
                    _filterAliasMap.Add( filterAlias, filterInfo );
                }
            }
        }
        
        /// <summary>
        /// Get's information about a filter by it's alias.  Every filter gets a default alias when it's registered in the
        /// filter manager, but you can also create additional ones by using RegisterFilterAlias().
        /// </summary>
        /// <param name="filterAlias"> A human readable identifier for the filter. </param>
        /// <returns> Returns a IDSFilterInfo with the information about the filter. Can be null if no filter corresponds to the reqested alias.</returns>
        public IDSFilterInfo GetFilterInfo( string filterAlias )
        {
            IDSFilterInfo rc;
            using(Lock l = new Lock(SynchRoot, "DSFilterManager::GetFilterInfo") )
            {
                
                // A null alias makes the dictionary throw ArgumentNullException instead of
                // returning null.
                if ( !_filterAliasMap.ContainsKey( filterAlias ) )
                {
                    return null;
                }
                
                rc = _filterAliasMap[filterAlias];
            }
            return rc;
        }
        
        /// <summary>
        /// Gets a descriptor of the factory that can create the requested filter.
        /// </summary>
        /// <param name="filterAlias"> A human readable identifier for the filter. </param>
        /// <returns> Returns a IDSFilterFactory for the filter.  Can be null if no filter corresponds to the reqested alias.</returns>
        public IDSFilterFactory GetFactory(string filterAlias)
        {
            using (Lock l = new Lock(SynchRoot, "DSFilterManager::GetFactory"))
            {
                IDSFilterInfo info = null;
                
                if ( _filterAliasMap.ContainsKey(filterAlias) )
                {
                    info = _filterAliasMap[filterAlias];
                }
                else
                {
                    // A string that is not an alias but parses as a GUID falls back to the factory
                    // table, so any GUID format such as braced or uppercase also works.
                    Guid filterGuid;
                    if ( !Guid.TryParse(filterAlias, out filterGuid) )
                    {
                        return null;
                    }
                    
                    if ( !_factories.ContainsKey(filterGuid) )
                    {
                        return null;
                    }
                        
                    return _factories[filterGuid];
                }
                
                // Only an alias explicitly mapped to null reaches here, since RegisterFilterAlias
                // rejects null info.
                if ( info == null )
                {
                    return null;
                }
                                
                // This throws KeyNotFoundException if the alias points to info whose GUID has no
                // factory, for example info from another manager.
                return  _factories[info.GUID];
            }
        }
        
        /// <summary>
        /// Gets a descriptor of the factory that can create the requested filter.
        /// </summary>
        /// <param name="filterInfo"> Information about the filter (see DSFilterInfo). </param>
        /// <returns> Returns a IDSFilterFactory for the filter.  Can be null if no filter corresponds to the reqested alias.</returns>        
        public IDSFilterFactory GetFactory(IDSFilterInfo filterInfo)
        {
            using (Lock l = new Lock(SynchRoot, "DSFilterManager::GetFactory"))
            {
                // A null filterInfo throws NullReferenceException here rather than returning null.
                if ( !_factories.ContainsKey(filterInfo.GUID) )
                {
                    return null;
                }
                    
                return _factories[filterInfo.GUID];
            }
        }
        
        
        /// <summary>
        /// Factories are disposed inside the lock, so no lookup can hand out a factory while it is
        /// being released. A second call does nothing.
        /// </summary>
        void InternalDispose()
        {
            using(Lock l = new Lock(SynchRoot, "DSFilterManager::Dispose") )
            {
                if ( !_disposed )
                {
                    _filterAliasMap.Clear();
                    
                    foreach ( IDSFilterFactory factory in  _factories.Values )
                    {
                        if ( factory != null )
                            factory.Dispose();
                    }
                    
                    _factories.Clear();

                    _disposed = true;
                }
            }
        }
     
        #region IDisposable implementation
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                InternalDispose();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
