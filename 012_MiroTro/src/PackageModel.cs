/*
 * Holds one bootstrapper package's state for a WPF view to bind to: its detected CurrentState,
 * requested DesiredAction, descriptive data, flags and a collection of features. Each notifying
 * property compares the new value with its backing field and raises PropertyChanged with its own
 * name only when the two differ. Id, Name, Description, Version and InstallCondition are plain
 * auto-properties that raise no event, so changes to them after binding are not shown. ToString
 * folds Id and both states into one line.
 */
namespace MiroTro
{
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Collections.ObjectModel;

    public class PackageModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the notifying properties; within this class each is written only
        /// through its property setter, so no change goes out without the event.
        /// </summary>
        private PackageState currentState;
        private RequestState desiredAction;
        private bool canInstall;
        private bool showInUI;
        private bool selected;
        private bool permanent;
        private Visibility featureSelectionVisibility;

        public PackageModel()
        {
            // Created once here; the private setter keeps the collection instance fixed, so
            // callers add or remove items and the collection raises its own change notifications.
            this.Features = new ObservableCollection<FeatureModel>();
        }
        public string Id { get; set; }

        public PackageState CurrentState
        {
            get
            {
                return this.currentState;
            }

            set
            {
                // Assigning the current value again returns without raising anything.
                if (this.currentState != value)
                {
                    this.currentState = value;
                    // PropertyChanged is null while nothing has subscribed, hence the check before
                    // invoking it.
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("CurrentState")); }
                }
            }
        }

        public RequestState DesiredAction
        {
            get
            {
                return this.desiredAction;
            }

            set
            {
                if (this.desiredAction != value)
                {
                    this.desiredAction = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("DesiredAction")); }
                }
            }
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public Version Version { get; set; }

        public string InstallCondition { get; set; }

        public bool CanInstall
        {
            get
            {
                return this.canInstall;
            }

            set
            {
                if (this.canInstall != value)
                {
                    this.canInstall = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("CanInstall")); }
                }
            }
        }

        public bool Permanent
        {
            get
            {
                return this.permanent;
            }

            set
            {
                if (this.permanent != value)
                {
                    this.permanent = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Permanent")); }
                }
            }
        }

        public bool Selected
        {
            get
            {
                return this.selected;
            }

            set
            {
                if (this.selected != value)
                {
                    this.selected = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("Selected")); }
                }
            }
        }

        public bool ShowInUI
        {
            get
            {
                return this.showInUI;
            }

            set
            {
                if (this.showInUI != value)
                {
                    this.showInUI = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("ShowInUI")); }
                }
            }
        }

        public ObservableCollection<FeatureModel> Features { get; private set; }

        /// <summary>
        /// Typed as WPF Visibility so a view can bind an element's Visibility to it directly.
        /// </summary>
        public Visibility FeatureSelectionVisibility
        {
            get
            {
                return this.featureSelectionVisibility;
            }

            set
            {
                if (this.featureSelectionVisibility != value)
                {
                    this.featureSelectionVisibility = value;
                    if (this.PropertyChanged != null) { this.PropertyChanged(this, new PropertyChangedEventArgs("FeatureSelectionVisibility")); }
                }
            }
        }

        public override string ToString()
        {
            // For example, Id "Core" with CurrentState Absent and DesiredAction Present yields
            // "Core (Absent -> Present)".
            return string.Format("{0} ({1} -> {2})", this.Id, this.CurrentState, this.DesiredAction);
        }

        /// <summary>
        /// Setters pass the property name as a string literal, so renaming a property requires
        /// renaming the matching string or bound views stop updating.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
