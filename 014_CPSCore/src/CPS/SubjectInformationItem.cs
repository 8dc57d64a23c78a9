/*
 * One node of the information tree: a named, typed value whose type must be one of the configured
 * information types and whose value is checked by that type's Validate. Each accepted value change
 * calls OnChanged, which hands the change to the parent with this item's name prefixed to the
 * path, so it climbs the tree one level at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Prinonia.Core.Config;

namespace CPSCore.CPS
{
    public class SubjectInformationItem : SubjectInformationAggregator
    {
        private String m_type;
        private String m_value;

        public static SubjectInformationAggregator CreateRoot(InformationTypes infoTypes, String name, String type, String value, bool ignore)
        {
            // A root has no parent, so changes made under it stop at this item's OnChanged.
            return new SubjectInformationItem(infoTypes, null, name, type, value, ignore);
        }

        internal SubjectInformationItem(InformationTypes infoTypes, SubjectInformationAggregator parent, String name, String type, String value, bool ignoreValidationErrors)
                : base(parent, infoTypes)
        {
            // IgnoreValidationErrors and Type are set before Value because the Value setter reads
            // both; the base constructor has already set Parent and InfoTypes.
            this.IgnoreValidationErrors = ignoreValidationErrors;
            this.Name = name;
            this.Type = type;
            this.Value = value;
        }

        internal SubjectInformationItem(InformationTypes infoTypes, SubjectInformationAggregator parent, String name, IEnumerable<SubjectInformationItem> items, bool ignoreValidationErrors)
                : base(parent, infoTypes)
        {
            this.IgnoreValidationErrors = ignoreValidationErrors;
            this.Name = name;
            // Requires a type named 'list' in the configuration, otherwise the Type setter throws
            // ArgumentException.
            Type = "list";

            ClearInformationItems();
            foreach (SubjectInformationItem i in items)
            {
                AddInformationItem(i);
            }
        }

        public String Name { get; set; }

        public bool IgnoreValidationErrors { get; set; }

        public String Type
        {
            get { return m_type; }
            set
            {
                foreach (InformationType it in InfoTypes.GetTypes())
                {
                    if (String.Compare(it.Name, value, true) == 0)
                    {
                        // Stores the configured spelling, so 'STRING' matching a configured
                        // 'string' is kept as 'string'.
                        m_type = it.Name;
                        return;
                    }
                }
                throw new ArgumentException("Type, " + value + ", is not a valid type");
            }
        }

        public String Value
        {
            get { return m_value; }
            set
            {
                if (m_value != value)
                {
                    InformationType it = InfoTypes.GetType(m_type);
                    if (it == null && !IgnoreValidationErrors)
                        throw new Exception("Type '" + m_type + "' was not found in information types of configuration file");

                    // When IgnoreValidationErrors is true the || stops before it.Validate, so a
                    // type missing from the configuration does not lead to a null dereference.
                    if (IgnoreValidationErrors || it.Validate(value))
                    {
                        String oldValue = m_value;
                        m_value = value;

                        //call OnChanged immediately and do NOT propagate changed info items up the line,
                        //subject will be notified by chain of OnChanged calls from its information items
                        OnChanged(String.Empty, m_value, oldValue);
                    }
                    else
                    {
                        throw new Prinonia.Core.ValidationException(m_type, value, "SubjectInformationItem");
                    }
                }
            }
        }

        internal override void OnChanged(string path, string newValue, string oldValue)
        {
            //propagate to the item in control of the dialog
            if (Parent != null)
            {
                if (String.IsNullOrEmpty(path))
                {
                    Parent.OnChanged(Name, newValue, oldValue);
                }
                else
                {
                    // Paths grow one level per call: a change to 'zip' under 'address' reaches the
                    // address item's parent as 'address.zip'.
                    Parent.OnChanged(String.Format("{0}.{1}", Name, path), newValue, oldValue);
                }
            }
        }

        public override string ToString()
        {
            // Gives text such as 'Name: age, Type: int, 42', or '{List}' in place of the value for
            // list items.
            return String.Format("Name: {0}, Type: {1}{2}", Name, Type, Type != "list" ? ", " + Value : ", {List}");
        }
    }
}
