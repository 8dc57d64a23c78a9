/*
 * Presents the end-of-chart choices as five buttons and hands every click to an IActionDelegate,
 * together with this control and the window that hosts it. When the control loads, it asks the
 * delegate through the matching Can method which actions apply and collapses the buttons that do
 * not. The delegate must therefore be assigned before Loaded fires. Unloaded, Destroy and Dispose
 * all clear it, so later clicks do nothing until it is set again.
 */
namespace CPSProUI.DialogControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Threading.Tasks;

	/// <summary>
	/// Interaction logic for EndChartCaptureOptions.xaml
	/// </summary>
	public partial class EndChartCaptureOptions : UserControl, INavigationDialog, IDisposable
	{
		/// <summary>
		/// Pairs each action with a Can query. The query is read once at load to decide whether
		/// that action's button stays visible.
		/// </summary>
		public interface IActionDelegate
		{
			void OnReviseQuestions(EndChartCaptureOptions sender, Window window);
			Boolean CanReviseQuestions();
			Task OnProceedToNextChart(EndChartCaptureOptions sender, Window window);
			Boolean CanProceedToNextChart();
			void OnResume(EndChartCaptureOptions sender, Window window);
			Boolean CanResume();
			void OnCloseAndSave(EndChartCaptureOptions sender, Window window);
			Boolean CanCloseAndSave();
			void OnCloseWithoutSaving(EndChartCaptureOptions sender, Window window);
			Boolean CanCloseWithoutSaving();
		}

		public static readonly DependencyProperty ActionDelegateProperty =
			DependencyProperty.Register("ActionDelegate", typeof(IActionDelegate), typeof(EndChartCaptureOptions), new UIPropertyMetadata(null));

		public EndChartCaptureOptions()
		{
			InitializeComponent();
		}

		public IActionDelegate ActionDelegate
		{
			get { return (IActionDelegate)GetValue(ActionDelegateProperty); }
			set { SetValue(ActionDelegateProperty, value); }
		}

		private void btnReviseQuestions_Click(object sender, RoutedEventArgs e)
		{
			// Window.GetWindow returns null when the control is not inside a window, so
			// implementations may receive a null window.
			ActionDelegate?.OnReviseQuestions(this, Window.GetWindow(this));
		}

		private void btnProceedToNextChart_Click(object sender, RoutedEventArgs e)
		{
			// The returned Task is not awaited, so this handler returns as soon as the delegate's
			// method first yields.
			ActionDelegate?.OnProceedToNextChart(this, Window.GetWindow(this));
		}

		private void btnResume_Click(object sender, RoutedEventArgs e)
		{
			ActionDelegate?.OnResume(this, Window.GetWindow(this));
		}

		private void btnCloseAndSave_Click(object sender, RoutedEventArgs e)
		{
			ActionDelegate?.OnCloseAndSave(this, Window.GetWindow(this));
		}

		private void btnCloseWithoutSaving_Click(object sender, RoutedEventArgs e)
		{
			ActionDelegate?.OnCloseWithoutSaving(this, Window.GetWindow(this));
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			if(ActionDelegate == null)
				return;
			if(ActionDelegate.CanProceedToNextChart() == false)
				btnProceedToNextChart.Visibility = Visibility.Collapsed;
			if(ActionDelegate.CanCloseWithoutSaving() == false)
				btnCloseWithoutSaving.Visibility = Visibility.Collapsed;
			if(ActionDelegate.CanCloseAndSave() == false)
				btnCloseAndSave.Visibility = Visibility.Collapsed;
            if (ActionDelegate.CanResume() == false)
                btnResume.Visibility = Visibility.Collapsed;
			if(ActionDelegate.CanReviseQuestions() == false)
				btnReviseQuestions.Visibility = Visibility.Collapsed;
		}

		public void Destroy()
		{
			Dispose();
		}

		public void Dispose()
		{
			ActionDelegate = null;
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			Dispose();
		}
	}
}
