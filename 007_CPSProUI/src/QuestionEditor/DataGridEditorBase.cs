using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

using CPSProUI.QuestionEditor.Model;
using CPSProUI.QuestionEditor.AutomationPeers;

/// DataGridEditorBase is the base class for both of the grid control
/// in the question editor project. The base classes exposes a 
/// Header (Response Options/Question Libary), and a Title which names the
/// standard filename for the contents of the grid.
/// The reason the base class is needed is to allow the automation
/// framework to recognize more than just a standard DataGrid control instance.
/// In order to properly handle the automation the OnCreateAutomationPeer must
/// override within the DataGrid inherteted class.
namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// A separate grid type lets UI automation tell editor grids apart from a plain DataGrid
    /// through its own automation peer.
    /// </summary>
    public class DataGridEditorBase : System.Windows.Controls.DataGrid
    {
        /// <summary>
        /// Just a zero parameter constructor.
        /// </summary>
        public DataGridEditorBase()
            : base()
        {
        }

        /// <summary>
        /// The header property declaration
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(System.String), typeof(DataGridEditorBase),
            new UIPropertyMetadata("--Header--"));

        /// <summary>
        /// The Title property declaration
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(System.String), typeof(DataGridEditorBase),
            new UIPropertyMetadata("--Title--"));

        /// <summary>
        /// The IsDirty property declaration
        /// </summary>
        public static readonly DependencyProperty IsDirtyProperty =
            DependencyProperty.Register("IsDirty", typeof(System.Boolean), typeof(DataGridEditorBase),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Back reference to the model used to contain the entries that the list control is
        /// presenting.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(QuestionListProvider), typeof(DataGridEditorBase),
            new UIPropertyMetadata(null));


        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Every instance, including subclasses that do not override this, reports itself
            // through EditorBaseAutomationPeer.
            return new EditorBaseAutomationPeer(this);
        }
        /// <summary>
        /// Header is the illustrative information of the grid and is typically
        /// Response Options or Question Libary
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Title is the filename where the grid contents are saved to disk when required.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Indicates whether the grid contents have changed.
        /// </summary>
        public bool IsDirty
        {
            get { return (bool)GetValue(IsDirtyProperty); }
            set { SetValue(IsDirtyProperty, value); }
        }

        /// <summary>
        /// Back reference to the model used to contain the entries that the list control is
        /// presenting.
        /// </summary>
        public QuestionListProvider Model
        {
            get { return (QuestionListProvider)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

    }
}
