/*
 * Supplies UI Automation peers so accessibility clients see these items controls as a named List
 * or a DataGrid. Both peers expose each item through CustomQuestionItemAutomationPeer and pass
 * themselves as that item's container peer.
 */
namespace CPSProUI.QuestionEditor.AutomationPeers
{
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    public class ListAutomationPeer : ItemsControlAutomationPeer
    {
        /// <summary>
        /// Set once in the constructor and returned as the automation name, so screen readers
        /// announce whatever label the owning control passed in.
        /// </summary>
        private string _name;

        public ListAutomationPeer(ItemsControl owner, string name) : base(owner)
        {
            _name = name;
        }
        protected override string GetNameCore()
        {
            return _name;
        }
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            return new CustomQuestionItemAutomationPeer(item, this);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.List;
        }
    }

    public class EditorBaseAutomationPeer : ItemsControlAutomationPeer
    {
        public EditorBaseAutomationPeer(ItemsControl owner) : base(owner)
        {
        }
        /// <summary>
        /// A fixed name, unlike ListAutomationPeer, which takes its name from the caller.
        /// </summary>
        protected override string GetNameCore()
        {
            return "Question Editor";
        }
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            return new CustomQuestionItemAutomationPeer(item, this);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataGrid;
        }
    }
}
