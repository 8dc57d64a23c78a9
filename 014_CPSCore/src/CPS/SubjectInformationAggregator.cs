/*
 * Keeps a tree of named information items addressed by dotted paths such as 'address.city', where
 * each segment is matched case-insensitively against one level's children. Lookups walk the path
 * one segment at a time, the create methods build missing intermediate levels as 'list' items, and
 * each change to a level's children calls the abstract OnChanged so subclasses can pass it toward
 * the top. An item has one parent at a time: adding it elsewhere detaches it from the previous
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Prinonia.Core.Config;

namespace CPSCore.CPS
{
    public abstract class SubjectInformationAggregator
    {
        readonly List<SubjectInformationItem> _informationItems;

        protected SubjectInformationAggregator(SubjectInformationAggregator parent, InformationTypes infoTypes)
        {
            Parent = parent;
            InfoTypes = infoTypes;
            _informationItems = new List<SubjectInformationItem>();
        }

        public SubjectInformationAggregator Parent { get; private set; }

        public IEnumerable<SubjectInformationItem> InformationItems 
        {
            get { return this._informationItems; }
        }

        protected InformationTypes InfoTypes { get; private set; }
        
        public void ClearInformationItems()
        {
            // Children are detached first so they stop reporting to this level before the list is
            // emptied.
            foreach (SubjectInformationItem i in this._informationItems)
            {
                i.Parent = null;
            }

            this._informationItems.Clear();

            //call OnChanged to propagate the changed info items up the line to the subject
            OnChanged(null, String.Empty, String.Empty);
        }

        public void AddInformationItem(SubjectInformationItem infoItem)
        {
            if (infoItem != null)
            {
                //remove from another container if applicable
                if (infoItem.Parent != null && infoItem.Parent != this && infoItem._informationItems != null)
                {
                    // Another instance's private list is reachable here because C# access checks
                    // are per class, not per object.
                    infoItem.Parent._informationItems.Remove(infoItem);
                }

                // Parent is reassigned before the item is appended; a null infoItem skips both
                // steps but still notifies.
                infoItem.Parent = this;
                this._informationItems.Add(infoItem);
            }

            //call OnChanged to propagate the changed info items up the line to the subject
            OnChanged(null, String.Empty, String.Empty);
        }

        public void RemoveInformationItem(string name)
        {
            if (name != null)
            {
                foreach (SubjectInformationItem i in _informationItems)
                {
                    // Only the first case-insensitive match is removed, and the method returns
                    // straight after, so the foreach never continues over the changed list.
                    if (String.Compare(i.Name, name, true) == 0)
                    {
                        i.Parent = null;
                        this._informationItems.Remove(i);
                        //call OnChanged to propagate the changed info items up the line to the subject
                        OnChanged(null, String.Empty, String.Empty);
                        return;
                    }
                }
            }
        }

        public int InformationItemsCount
        {
            get
            {
                if (this._informationItems == null)
                    return 0;

                return this._informationItems.Count;
            }
        }

        internal abstract void OnChanged(string path, String newValue, String oldValue);

        public SubjectInformationItem GetInformationItem(String path)
        {
            // The path is split at its first dot: for 'a.b.c' the child named 'a' is found and
            // asked for 'b.c'; a null path throws NullReferenceException here.
            if (path.IndexOf('.') != -1)
            {
                String childPath = path.Substring(0, path.IndexOf('.'));

                foreach (SubjectInformationItem sii in this.InformationItems)
                {
                    if (String.Compare(sii.Name, childPath, true) == 0)
                    {
                        String newPath = path.Substring(path.IndexOf('.') + 1);
                        return sii.GetInformationItem(newPath);
                    }
                }

                // A missing intermediate segment ends the lookup with null.
                return null;
            }

            foreach (SubjectInformationItem sii in this.InformationItems)
            {
                if (String.Compare(sii.Name, path, true) == 0)
                {
                    // Returns the first case-insensitive match when several children share a name.
                    return sii;
                }
            }

            return null;
        }

        public String GetInformationItemValue(String path)
        {
            // Missing items and items holding null both read as String.Empty, so callers cannot
            // tell them from an empty value.
            SubjectInformationItem tmp = GetInformationItem(path);

            if (tmp == null)
                return String.Empty;

            if (tmp.Value == null)
                return String.Empty;

            return tmp.Value;
        }

        public SubjectInformationItem GetInformationItemCreate(String path)
        {
            // Reuses an existing item at the path, leaving its value as it is, and creates one
            // only when the lookup returns null.
            SubjectInformationItem tmp = GetInformationItem(path);

            if (tmp != null)
                return tmp;

            return CreateInformationItem(path);
        }

        public SubjectInformationItem GetInformationItemCreate(String path, String value)
        {
            SubjectInformationItem tmp = GetInformationItem(path);

            if (tmp != null)
                return tmp;

            return CreateInformationItem(path, value);
        }

        public SubjectInformationItem GetInformationItemCreate(String path, String type, String value, bool ignoreValidationErrors)
        {
            SubjectInformationItem tmp = GetInformationItem(path);

            if (tmp != null)
                return tmp;

            return CreateInformationItem(path, type, value, ignoreValidationErrors);
        }

        /// <summary>
        /// Does not check for an existing leaf, so creating the same path twice adds two children
        /// with that name; GetInformationItemCreate is the reusing form.
        /// </summary>
        public SubjectInformationItem CreateInformationItem(string path)
        {
            if (path.IndexOf('.') != -1)
            {
                String currentPath = path.Substring(0, path.IndexOf('.'));
                String newPath = path.Substring(path.IndexOf('.') + 1);

                SubjectInformationItem currentSII = GetInformationItem(currentPath);
                if (currentSII == null)
                {
                    // Missing intermediate levels become 'list' items with empty values and
                    // validation errors ignored; an existing item of any type is descended into as
                    // it is.
                    currentSII = new SubjectInformationItem(this.InfoTypes, this, currentPath, "list", String.Empty, true);
                    AddInformationItem(currentSII);
                }

                return currentSII.CreateInformationItem(newPath);
            }

            // The leaf gets type 'string' and an empty value; InfoTypes must contain a type named
            // 'string' or the Type setter throws ArgumentException.
            SubjectInformationItem sii = new SubjectInformationItem(this.InfoTypes, this, path, "string", String.Empty, true);
            AddInformationItem(sii);
            return sii;
        }

        public SubjectInformationItem CreateInformationItem(String path, String value)
        {
            if (path.IndexOf('.') != -1)
            {
                String currentPath = path.Substring(0, path.IndexOf('.'));
                String newPath = path.Substring(path.IndexOf('.') + 1);

                SubjectInformationItem currentSII = GetInformationItem(currentPath);
                if (currentSII == null)
                {
                    currentSII = new SubjectInformationItem(this.InfoTypes, this, currentPath, "list", String.Empty, true);
                    AddInformationItem(currentSII);
                }

                return currentSII.CreateInformationItem(newPath, value);
            }

            SubjectInformationItem sii = new SubjectInformationItem(this.InfoTypes, this, path, "string", value, true);
            AddInformationItem(sii);
            // Sends one more change from the leaf once it is in the list; its Value setter already
            // notified during construction whenever the value was not null.
            sii.OnChanged(String.Empty, sii.Value, String.Empty);
            return sii;
        }

        public SubjectInformationItem CreateInformationItem(String path, String type, String value, bool ignoreValidationErrors)
        {
            if (path.IndexOf('.') != -1)
            {
                String currentPath = path.Substring(0, path.IndexOf('.'));
                String newPath = path.Substring(path.IndexOf('.') + 1);

                SubjectInformationItem currentSII = GetInformationItem(currentPath);
                if (currentSII == null)
                {
                    // Here the caller's ignoreValidationErrors flag is passed to the intermediate
                    // 'list' items too.
                    currentSII = new SubjectInformationItem(this.InfoTypes, this, currentPath, "list", String.Empty, ignoreValidationErrors);
                    AddInformationItem(currentSII);
                }

                return currentSII.CreateInformationItem(newPath, type, value, ignoreValidationErrors);
            }

            SubjectInformationItem sii = new SubjectInformationItem(this.InfoTypes, this, path, type, value, ignoreValidationErrors);
            AddInformationItem(sii);
            // List items skip the extra change notification; other types report their initial
            // value once they are in the list.
            if (type != "list")
                sii.OnChanged(String.Empty, sii.Value, String.Empty);
            return sii;
        }
    }
}
