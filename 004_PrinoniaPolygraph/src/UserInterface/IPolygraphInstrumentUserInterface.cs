/*
 * Screen model: a screen id, chainable setters that record element state and text, and lists of
 * every key the screen declares, as EliteInstrumentUserInterface implements them.
 */
using System.Collections.Generic;

namespace Prinonia.Polygraph.UserInterface
{
    public interface IPolygraphInstrumentUserInterface
    {
        int ScreenId { get; }

        IPolygraphInstrumentUserInterface SetElementState(IGraphicalElementKey graphicalElementKey, IGraphicalElementState state);

        IPolygraphInstrumentUserInterface SetElementText(ITextElementKey textElementKey, string text);

        IList<ITextElementKey> AllTextElementKeys();

        IList<IGraphicalElementKey> AllGraphicalElementKeys();
    }
}
