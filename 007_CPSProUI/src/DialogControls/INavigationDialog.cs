/*
 * Declares one Destroy operation for navigation dialogs.
 */
namespace CPSProUI.DialogControls
{
    public interface INavigationDialog
    {
        void Destroy();
    }
}
