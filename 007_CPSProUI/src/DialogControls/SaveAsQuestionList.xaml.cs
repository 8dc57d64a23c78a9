/*
 * A control with one dependency property, QuestionListName, so the name can be bound and styled in
 * XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.DialogControls
{
    /// <summary>
    /// Interaction logic for SaveAsQuestionList.xaml
    /// </summary>
    public partial class SaveAsQuestionList : Control
    {
        /// <summary>
        /// Registered with an empty-string default, so an unset name reads as "" rather than null.
        /// </summary>
        public static readonly DependencyProperty QuestionListNameProperty =
            DependencyProperty.Register("QuestionListName", typeof(string), typeof(SaveAsQuestionList),
            new UIPropertyMetadata(String.Empty));


        public SaveAsQuestionList()
        {
            InitializeComponent();
        }

        public string QuestionListName
        {
            get { return (string)GetValue(QuestionListNameProperty); }
            set { SetValue(QuestionListNameProperty, value); }
        }
    }
}
