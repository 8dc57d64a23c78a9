/*
 * Provides the shared base for report sections. At construction it takes the active subject, or
 * SubjectProvider.Empty when there is none, and wraps the subject's charts as selectable items.
 * Derived sections set their titles and description through the setters, switch HasOptions and
 * IsValid, and override the navigation hooks and GenerateContent. Each real change of IsValid runs
 * through the property callback to OnIsValidChanged, which raises the bubbling ValidationChanged
 * routed event from this control. HasOptions changes reach the virtual HasOptionsChanged the same
 * way.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;
using CPSProUI.Providers;
using CPSProUI.Reporting;
using Prinonia.Core.Config;

namespace CPSProUI.ReportControls
{
	/// <summary>
	/// Base class for adding data chart files to a report
	/// </summary>
	public class ReportSectionPluginBase : UserControl, IReportSection
    {
        #region DependencyProperties

        /// <summary>
        /// HasOptions defaults to false, and the callback runs only when the value actually
        /// changes. A section that sets it to true in its constructor therefore gets exactly one
        /// HasOptionsChanged(true) call.
        /// </summary>
        public static readonly DependencyProperty HasOptionsProperty = DependencyProperty.Register("HasOptions", 
			typeof(bool), 
			typeof(ReportSectionPluginBase), 
			new FrameworkPropertyMetadata(false, 
											FrameworkPropertyMetadataOptions.None, 
											new PropertyChangedCallback(HasOptionsPropertyChanged)));

        /// <summary>
        /// IsValid defaults to true, so a section that sets false in its constructor raises
        /// ValidationChanged once during construction. Assigning the value it already holds raises
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid",
            typeof(bool),
            typeof(ReportSectionPluginBase),
            new FrameworkPropertyMetadata(true,
                                            FrameworkPropertyMetadataOptions.None,
                                            new PropertyChangedCallback(IsValidPropertyPropertyChanged)));

        /// <summary>
        /// The event bubbles from the section up through its ancestors, so one handler on a
        /// container sees validity changes from every section inside it.
        /// </summary>
        public static readonly RoutedEvent ValidationChangedEvent = EventManager.RegisterRoutedEvent("ValidationChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReportSectionPluginBase));

        public static readonly DependencyProperty SubjectInfoProperty = DependencyProperty.Register("SubjectInfo",
            typeof(SubjectProvider),
            typeof(ReportSectionPluginBase),
            new FrameworkPropertyMetadata(null, 
                                            FrameworkPropertyMetadataOptions.None));

        #endregion

        #region Constructor

        public ReportSectionPluginBase()
        {
            // The fallback keeps SubjectInfo non-null, so the code below can read
            // SubjectInfo.Subject without checking the provider itself.
            this.SubjectInfo = SubjectProvider.ActiveSubject ?? SubjectProvider.Empty;

            this.Charts = new ObservableCollection<SelectableItem<Chart>>();
            // With no loaded subject, Charts stays empty. Otherwise each chart becomes one
            // unselected entry, in the provider's order.
            if (this.SubjectInfo.Subject != null)
            {
                foreach (var chart in this.SubjectInfo.Charts)
                {
                    this.Charts.Add(new SelectableItem<Chart>(chart));
                }
            }
        }

        #endregion

        #region Properties

        public string Title { get; private set; }

        public string ShortTitle { get; private set; }

        public string UserDescription { get; private set; }

        public ObservableCollection<SelectableItem<Chart>> Charts { get; private set; }

		public bool HasOptions
		{
			get { return (bool)GetValue(HasOptionsProperty); }
			set { SetValue(HasOptionsProperty, value); }
		}

		public bool IsValid
		{
			get { return (bool)GetValue(IsValidProperty); }
			set { SetValue(IsValidProperty, value); }
		}

        public SubjectProvider SubjectInfo
        {
            get { return (SubjectProvider)GetValue(SubjectInfoProperty); }
            set { SetValue(SubjectInfoProperty, value); }
        }

        internal InformationTypes InfoTypes { get; set; }
        internal IReadOnlyConfig Config { get; set; }

		#endregion

		#region Dependency Property handlers

		private static void HasOptionsPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
		{
			// The type test guards the cast, so only a ReportSectionPluginBase instance receives
			// the new value through the virtual hook.
			if (o is ReportSectionPluginBase)
			{
                (o as ReportSectionPluginBase).HasOptionsChanged((bool)dpcea.NewValue);
			}
		}

		/// <summary>
		/// Empty in the base; derived sections override it to react when HasOptions changes.
		/// </summary>
		protected virtual void HasOptionsChanged(bool newValue) { }

        private static void IsValidPropertyPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
        {
            (o as ReportSectionPluginBase).OnIsValidChanged((o as ReportSectionPluginBase), EventArgs.Empty);
        }

        /// <summary>
        /// Runs after every actual IsValid change. An override that skips the base call stops
        /// ValidationChanged from being raised.
        /// </summary>
        protected virtual void OnIsValidChanged(object sender, System.EventArgs e)
        {
            RaiseValidationChangedEvent();
        }

		#endregion

		#region IReportSection methods

        /// <summary>
        /// Set the title for the plugin. 
        /// </summary>
        /// <param name="title"></param>
        protected virtual void SetTitle(string title)
        {
            this.Title = title;
        }

        /// <summary>
        /// Set the short title for the plugin. Used in the header tabs.
        /// </summary>
        /// <param name="title"></param>
        protected virtual void SetShortTitle(string title)
        {
            this.ShortTitle = title;
        }

        /// <summary>
        /// Set the user provided description for this plugin. Used for immediately 
        /// under the section header.
        /// </summary>
        /// <param name="description"></param>
        public virtual void SetUserDescription(string description)
        {
            this.UserDescription = description;
        }

        /// <summary>
        /// Hook for when navigation reaches this section; the base does nothing.
        /// </summary>
        public virtual void NotifyNavigate()
		{ }

		/// <summary>
		/// Returning true accepts leaving the section. The title section overrides this to return
		/// its IsValid after its check for an existing report file.
		/// </summary>
		public virtual bool NotifyNavigateAway()
		{
			return true;
		}

		/// <summary>
        /// Generate the report content for this section to be merged
        /// into the base report template.
        /// </summary>
        /// <param name="ooContext"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public virtual object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            // The base contributes nothing to the document and returns null; sections that write
            // content override this.
            return null;
        }

        #endregion

        #region Events

        public event System.Windows.RoutedEventHandler ValidationChanged
		{
			add { AddHandler(ValidationChangedEvent, value); }
			remove { RemoveHandler(ValidationChangedEvent, value); }
		}

		#endregion

		#region Event Notification

		private void RaiseValidationChangedEvent()
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(ValidationChangedEvent);
			// The source is this section, so handlers higher in the tree can tell whose validity
			// changed.
			newEventArgs.Source = this;
			RaiseEvent(newEventArgs);
		}

		#endregion
	}
}
