/*
 * Paginator for response magnitude visuals that passes its visual, printable area and margins
 * straight to the base paginator.
 */
namespace CPSProUI.PrintControls
{
	using System.Windows;
	using System.Windows.Controls;

	public class RespMagsGraphicalPaginator : BaseVisualPaginator
	{
		public RespMagsGraphicalPaginator(BasePrintVisual printVisual, Size printableArea, Thickness margins)
			:base(printVisual, printableArea, margins)
		{
		}
	}

}
