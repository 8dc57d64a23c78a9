/*
 * A print control exposing a list of Question objects through a dependency property. The property
 * is registered with RegisterAttached and no metadata, so its default is null and no callback runs
 * when it changes.
 */
namespace CPSProUI.PrintControls
{
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using CPSCore.CPS;

	/// <summary>
	/// Interaction logic for QuestionsTable.xaml
	/// </summary>
	public partial class QuestionsTable : UserControl
	{
		public QuestionsTable()
		{
			InitializeComponent();
		}

		public IEnumerable<Question> QuestionList
		{
			get { return (IEnumerable<Question>)GetValue(QuestionListProperty); }
			set { SetValue(QuestionListProperty, value); }
		}

		public static DependencyProperty QuestionListProperty = DependencyProperty.RegisterAttached("QuestionList", typeof(IEnumerable<Question>), typeof(QuestionsTable));
	}
}
