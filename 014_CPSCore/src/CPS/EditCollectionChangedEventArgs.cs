/*
 * Carries the edits added to and removed from a channel's edit list, copying each input into a
 * fresh list so that a null argument becomes an empty list and later changes to the caller's lists
 * do not show through.
 */
using System;
using System.Collections.Generic;


namespace CPSCore.CPS
{
    public class EditCollectionChangedEventArgs : EventArgs
    {
        public EditCollectionChangedEventArgs(IList<Edit> added, IList<Edit> removed)
        {
            EditsAdded = new List<Edit>();
            if (added != null)
                foreach (Edit edit in added)
                    EditsAdded.Add(edit);

            EditsRemoved = new List<Edit>();
            if (removed != null)
                foreach (Edit edit in removed)
                    EditsRemoved.Add(edit);
        }

        public IList<Edit> EditsAdded { get; private set; }

        public IList<Edit> EditsRemoved { get; private set; }
    }
}
