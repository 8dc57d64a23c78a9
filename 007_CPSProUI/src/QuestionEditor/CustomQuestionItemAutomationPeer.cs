/*
 * Reports a question item to UI automation as a data item. Its name is the item's ToString text
 * and its class is the item's runtime type name.
 */
using System.Windows.Automation.Peers;

namespace CPSProUI.QuestionEditor
{
    public class CustomQuestionItemAutomationPeer : ItemAutomationPeer
    {
        public CustomQuestionItemAutomationPeer(object item, ItemsControlAutomationPeer itemsControlAutomationPeer) : base(item,itemsControlAutomationPeer)
        { 
        }

        protected override string GetNameCore()
        {
            // A missing item gives an empty name rather than null, as does a ToString that returns
            // null.
            if (Item == null)
            {
                return "";
            }

            return Item.ToString() ?? "";
        }
        
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.DataItem;
        }   

        protected override string GetClassNameCore()
        {
            if (Item != null)
            {
                return Item.GetType().ToString();
            }

            return "";
        }

    }
}
