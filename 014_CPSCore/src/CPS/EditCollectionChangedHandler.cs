using System;

namespace CPSCore.CPS
{
    /// <summary>
    /// Delegate for the <see cref="CPSSubject.EditsCollectionChanged"/> event.
    /// </summary>
    public delegate void EditCollectionChangedHandler(object sender, EditCollectionChangedEventArgs e);
}
