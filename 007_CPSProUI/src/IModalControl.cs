namespace CPSProUI
{
    /// <summary>A host that shows a control modally (ModalDialog); the control can accept or cancel it.</summary>
    public interface IModalControl
    {
        void RaiseCompleteAcceptEvent();
        void RaiseCompleteCancelEvent();
    }

    /// <summary>A control that is told which modal host shows it (null when it is taken out).</summary>
    public interface IModalAwareControl
    {
        IModalControl GetModalHostControl();
        void SetModalHostControl(IModalControl control);
    }
}
