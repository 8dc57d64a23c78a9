using Prinonia.Core;
using Prinonia.Core.Config;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows;
using DNQ.Events;

namespace CPSProUI.Providers
{
    public class ActiveConfigProvider : ICustomTypeDescriptor, INotifyPropertyChanged, IWeakEventTarget, IConfigProvider
    {
        public IComparable TargetFriendlyID
        {
            get
            {
                return "ActiveConfigProvider";
            }
        }

        private PropertyDescriptorCollection m_descriptors;
        private IConfig m_config;
        /// <summary>
        /// This is created eagerly when the type is first used, so Global.UserProfileManager must
        /// already exist at that point.
        /// </summary>
        private readonly static ActiveConfigProvider m_instance = new ActiveConfigProvider();
        private readonly UserProfileManager m_profileManager;

        private ActiveConfigProvider()
        {
            //Always use UserProfileManger and the CurrentProfile, CurrentProfileChanged event to attach to the Config
            m_profileManager = Global.UserProfileManager;



            InternalInitializeMembers();

            // The provider is attached to the profile-changed event through a weak-event helper,
            // so the manager need not hold this singleton directly. Notifications arrive through
            // WeakEventNotification.
            Helper.TryAttachEvent(m_profileManager.CurrentProfileChangedNotifier, UserProfileManager.CurrentProfileChangedEvent, this);
        }



        public static ActiveConfigProvider Instance
        {
            get { return m_instance; }
        }

        private void InternalInitializeMembers()
        {
            //Detach from the old config.
            if (m_config != null)
                m_config.NodeMutationEvent -= m_config_NodeMutationEvent;

            //Now, use the new config, attach to it, and build all the descriptors and stuff.
            m_config = m_profileManager.CurrentProfile.Config; //the current config (which contains all the configuration paths we use)
            // The descriptors must be rebuilt before the mutation handler is attached, because the
            // handler iterates m_descriptors.
            UpdateDescriptors();

            // The old config's handler was removed above, so mutations from a previous profile
            // never reach this provider.
            m_config.NodeMutationEvent += m_config_NodeMutationEvent; //To allow us to update the descriptors when each node is added / changed

            Console.WriteLine($"Initializing ConfigProvider descriptors");
            // After a profile switch, every property is announced as changed so existing bindings
            // re-read their values from the new config.
            foreach (ConfigNodePropertyDescriptor descriptor in m_descriptors)
            {
                descriptor.RaiseValueChanged();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(descriptor.Name));
            }
            Console.WriteLine($"Initialized ConfigProvider descriptors");
        }

        public void UpdateDescriptors()
        {
            // Only the nodes returned by GetNodes become properties. A node inserted later through
            // SetValue gets no descriptor until UpdateDescriptors runs again.
            var nodes = m_config.GetNodes();
            PropertyDescriptor[] descriptors = new PropertyDescriptor[nodes.Length];
            for (int x = 0; x < nodes.Length; x++)
                descriptors[x] = ConfigNodePropertyDescriptor.CreatePropertyDescriptor(this, nodes[x]);
            m_descriptors = new PropertyDescriptorCollection(descriptors);
        }

        /// <summary>
        /// Responds to any changes to the configuration, and triggers updates in WPF bindings and such
        /// </summary>
        private void m_config_NodeMutationEvent(IConfigNode node, ConfigNodeMutationEventArg e)
        {
            //Update the relevant propertydescriptor.
            foreach (ConfigNodePropertyDescriptor descriptor in m_descriptors)
                if (descriptor.Node == node)
                {
                    descriptor.RaiseValueChanged();
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(descriptor.Name));
                    // At most one descriptor is notified per mutation. The first match wins.
                    return;
                }
        }


        #region ICustomTypeDescriptor/INotifyPropertyChanged implementation


        
        //
        // Summary:
        //     Occurs when the value of a property is changed.
        [Obsolete("Check usage of this event handler for potential leaks. Prefer attaching to this handler in Load events of user controls, and removing the handler in Unload events!")]
        public event PropertyChangedEventHandler PropertyChanged;


        #region Public properties and methods

        /// <summary>
        /// Gets a config value.
        /// </summary>
        /// <param name="path">The path of the value to get.</param>
        /// <returns>
        /// The config value. Will be of the native type of that value, wrapped in an object wrapper.
        /// </returns>
        [Obsolete("Check whether this is really needed, or a direct query of UserProfile.Current.Config would suffice")]
        public object GetValue(string path)
        {
			// Descriptor names are node paths with '.' replaced by '_', so the reverse replace
			// maps a property name back to its path. A path whose own segments contain '_' cannot
			// round-trip: "a_b.c" becomes the name "a_b_c" and then resolves to "a.b.c".
			path = path.Replace('_', '.');
            return m_config.GetValue(path);
        }

        /// <summary>
        /// Sets the value of a config node. Adds the path into the configuration if it doesn't already exist.
        /// </summary>
        /// <param name="path">The path of the node to set.</param>
        /// <param name="value">The value to set.</param>
        [Obsolete("Check whether this is really needed, or a direct query of UserProfile.Current.Config would suffice")]
        public void SetValue(string path, object value)
        {
			path = path.Replace('_', '.');
			// A missing path is inserted first, so SetValue can create new settings as well as
			// change existing ones.
			if (m_config.GetNode(path) == null)
                m_config.InsertNode(path);
            m_config.SetValue(path, value);
        }

        /// <summary>
        /// Gets the children nodes of the config.
        /// </summary>
        /// <returns>An array of <see cref="ConfigNode>"/>.</returns>
        public IConfigNode[] GetChildren()
        {
            return m_config.Children;
        }

        /// <summary>
        /// Gets the node of the corresponding path.
        /// </summary>
        /// <param name="path">The path to use.</param>
        /// <returns>An instance of <see cref="ConfigNode"/></returns>
        [Obsolete("Check whether this is really needed, or a direct query of UserProfile.Current.Config would suffice")]
        public IConfigNode GetNode(string path)
        {
			path = path.Replace('_', '.');
			return m_config.GetNode(path);
        }

        /// <summary>
        /// Creates a new config node at the specified path, extending it as necessary.
        /// </summary>
        /// <param name="path">The path to create.</param>
        /// <returns><see cref="ConfigNode"/> that was created.</returns>
        public IConfigNode CreateNewConfigNode(string path)
        {
			path = path.Replace('_', '.');
			return m_config.CreateNode(path);
		}
		#endregion

		#region ICustomTypeDescriptor implementation

		public AttributeCollection GetAttributes()
        {
            return null;
        }

        public string GetClassName()
        {
            return m_config.GetType().Name;
        }

        public string GetComponentName()
        {
            return m_config.Name;
        }

        public TypeConverter GetConverter()
        {
            return null;
        }

        public EventDescriptor GetDefaultEvent()
        {
            return null;
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return null;
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return null;
        }

        public EventDescriptorCollection GetEvents()
        {
            return null;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, so every descriptor is returned regardless of the
            // attributes passed.
            return GetProperties();
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // This returns the shared collection itself. It is replaced wholesale whenever
            // descriptors are rebuilt.
            return m_descriptors;
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return null;
        }
        #endregion
        #endregion

        /// <summary>
        /// Exposes a config node as a property.
        /// </summary>
        private class ConfigNodePropertyDescriptor : PropertyDescriptor
        {
            private Type m_type;
            private ActiveConfigProvider m_provider;

            #region Public methods/properties

            public static ConfigNodePropertyDescriptor CreatePropertyDescriptor(ActiveConfigProvider provider, IConfigNode node)
            {
                // The property name is the node path with '.' replaced by '_', since property
                // names used by bindings cannot contain dots.
                return new ConfigNodePropertyDescriptor(node.GetNodePath().Replace(".", "_"), node, provider);
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override Type ComponentType
            {
                // This returns the descriptor's own type, not ActiveConfigProvider.
                get { return GetType(); }
            }

            public IConfigNode Node
            {
                get;
                private set;
            }

            public override object GetValue(object component)
            {
                if (component == null)
                    return null;
                // A component that is not an ActiveConfigProvider makes provider null, and the
                // next line throws.
                var provider = component as ActiveConfigProvider;
                return provider.m_config.GetValue(Node.GetNodePath());
            }

            public override bool IsReadOnly
            {
                get { return false; }
            }

            public override Type PropertyType
            {
                get { return m_type; }
            }

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value)
            {
                if (component == null)
                    return;
                // A component that is not an ActiveConfigProvider makes provider null, and the
                // next line throws.
                var provider = component as ActiveConfigProvider;
                provider.m_config.SetValue(Node.GetNodePath(), value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
            #endregion

            /// <summary>
            /// Constructs a new property descriptor using the specified node.
            /// </summary>
            /// <param name="name">The name to use.</param>
            /// <param name="node">The node to use.</param>
            private ConfigNodePropertyDescriptor(string name, IConfigNode node, ActiveConfigProvider provider)
                : base(name, null)
            {
                m_provider = provider;
                Node = node;

                //Dynamically build an enum, if necessary.
                switch (node.Type)
                {
                    case ConfigNodeValueType.Boolean:
                        m_type = typeof(bool);
                        break;
                    case ConfigNodeValueType.Password:
                    case ConfigNodeValueType.String:
                        m_type = typeof(string);
                        break;
                    case ConfigNodeValueType.Enum:
                        AssemblyName an = new AssemblyName();
                        an.Name = this.Name;
                        AppDomain domain = Thread.GetDomain();
                        // Every list-option node gets its own dynamic assembly named after the
                        // property. It is built again each time descriptors are rebuilt and is
                        // never unloaded.
                        AssemblyBuilder assembly = AssemblyBuilder.DefineDynamicAssembly(an, AssemblyBuilderAccess.Run);
                        ModuleBuilder module = assembly.DefineDynamicModule(this.Name + "Module");
                        EnumBuilder enumBuilder = module.DefineEnum(this.Name, TypeAttributes.Public, typeof(int));
                        var choices = node.Choices.ToArray();
                        for (int x = 0; x < choices.Length; x++)
                        {
                            try
                            {
                                // Literal values start at 1, so choices "Low","High" map to Low=1,
                                // High=2 and the enum's default 0 matches no choice. Any choice
                                // that DefineLiteral rejects is skipped, but x still advances, so
                                // later choices keep their position-based value.
                                enumBuilder.DefineLiteral(choices[x], x + 1);
                            }
                            catch (Exception)
                            {

                            }
                        }
                        // CreateType seals the enum. PropertyType then reports this generated
                        // type, while GetValue still returns whatever the config stores.
                        m_type = enumBuilder.CreateType();
                        break;
                    case ConfigNodeValueType.Number:
                        m_type = typeof(double);
                        break;
                    case ConfigNodeValueType.List:
                        m_type = typeof(object);
                        break;
                    case ConfigNodeValueType.Path:
                        m_type = typeof(string);
                        break;
                    default:
                        m_type = typeof(object);
                        break;
                }
            }

            internal void RaiseValueChanged()
            {
                // The provider is passed as the component, so value-changed listeners on the
                // descriptor see the singleton as the sender.
                OnValueChanged(m_provider, new PropertyChangedEventArgs(Name));
            }
        }

        public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
        {
            // Only the current-profile-changed event triggers a full rebind. Any other event name
            // is ignored.
            if (eventName == UserProfileManager.CurrentProfileChangedEvent)
                InternalInitializeMembers();
        }
    }
}
