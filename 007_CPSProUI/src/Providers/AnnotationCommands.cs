/*
 * Builds the annotation commands the UI binds to, from the children of the active configuration's
 * "annotations" node, or a fixed Pass/Fail pair during a functionality check. One shared instance
 * is created when the type loads. It rebuilds the list through RefreshCommands whenever the
 * profile changes (by weak event), the active subject changes, or the annotations node mutates.
 * RefreshCommands rebuilds only when a checksum over labels and notes has changed, then raises
 * PropertyChanged for AnnotationCommands. Each AnnotationCommand gets its name, description,
 * shortcut and toolbar flag through two-way bindings to the child nodes, and when executed it
 * places an annotation on the current chart page.
 */
using System;
using System.CodeDom.Compiler;

using System.ComponentModel;
using System.Windows.Input;

using System.Collections.Generic;

using DNQ.Events;

using Prinonia.Converters;
using System.Windows.Data;
using Prinonia.Core.Config;
using Prinonia.Core;
using CPSProUI.SequenceManagement;
using CPSProUI.PageControls;
using System.Windows;
using CPSProUI.EventArguments;

namespace CPSProUI.Providers
{ 
    /// <summary>
    /// Provides global access to annotation commands.  This class handles the creation of annotation
    /// comments whenever they change in the configuration.
    /// </summary>
    public sealed class AnnotationCommandsProvider: INotifyPropertyChanged, IWeakEventTarget
    {
        /// <summary>
        /// Built during type initialization with the global profile manager, so the first access to
        /// Instance subscribes every handler and builds the first list.
        /// </summary>
        private static AnnotationCommandsProvider _instance = new AnnotationCommandsProvider(Global.UserProfileManager);
        private readonly UserProfileManager _profileManager;

        /// <summary>
        /// The node whose children define the commands; it is fetched again on each profile change.
        /// It may be null, and then no node events are subscribed and, outside a functionality
        /// check, the list is empty.
        /// </summary>
        private IConfigNode _annotationsNode = null;
        /// <summary>
        /// Last checksum seen by RefreshCommands. It starts at 0, so if the first computed checksum
        /// is also 0 (for example, no annotations node outside a functionality check), the first
        /// refresh builds nothing and AnnotationCommands stays null.
        /// </summary>
        private Int32 _previousChecksum = 0;

        /// <summary>
        /// One cached args object is reused for every PropertyChanged raise.
        /// </summary>
        private static PropertyChangedEventArgs AnnotationCommandsPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(AnnotationCommands));

        private AnnotationCommandsProvider(UserProfileManager profileManager)
        {
            _profileManager = profileManager;
            // Profile changes arrive through the weak event source and are routed by
            // WeakEventNotification to HandleSelectedUserProfileChanged.
            _profileManager.CurrentProfileChangedNotifier.TryAttachEvent(UserProfileManager.CurrentProfileChangedEvent, this);
            SubjectProvider.ActiveSubjectChanged += HandleActiveSubjectChanged;
            // The node must be fetched before RefreshCommands below, because both the checksum and
            // the list are read from it.
            _annotationsNode = ActiveConfigProvider.Instance.GetNode("annotations");

            if (_annotationsNode != null)
            {
                _annotationsNode.NodeMutationEvent += AnnotationCommandsProvider_NodeMutationEvent;
            }

            RefreshCommands();
        }

        /// <summary>
        /// Handles the Active Subject changed event.
        /// </summary>
        private void HandleActiveSubjectChanged(object sender, MutationEventArgs e)
        {
            RefreshCommands();
        }

        /// <summary>
        /// Commands are refreshed after the node is swapped. The existing commands are bound to the
        /// old profile's nodes, so the list is always rebuilt, even when the checksums match.
        /// </summary>
        private void HandleSelectedUserProfileChanged(object oldProfile)
        {
            if (_annotationsNode != null)
            {
                _annotationsNode.NodeMutationEvent -= AnnotationCommandsProvider_NodeMutationEvent;
            }

            _annotationsNode = ActiveConfigProvider.Instance.GetNode("annotations");
            if (_annotationsNode != null)
            {
                _annotationsNode.NodeMutationEvent += AnnotationCommandsProvider_NodeMutationEvent;
            }
            // The bitwise complement of a value never equals the value, so the checksum
            // RefreshCommands computes next is guaranteed to differ from this one and the rebuild
            // cannot be skipped.
            _previousChecksum = ~ComputeAllAnnotationsChecksum();
            RefreshCommands();
        }

        private void AnnotationCommandsProvider_NodeMutationEvent(IConfigNode node, ConfigNodeMutationEventArg e)
        {
            // Other mutation kinds are ignored. Even for these kinds, RefreshCommands rebuilds
            // only if some label or note hash actually changed.
            if (e.Type == ConfigNodeMutationKind.NodeAdded || e.Type == ConfigNodeMutationKind.NodeRemoved || e.Type == ConfigNodeMutationKind.Value)
            {
                RefreshCommands();
            }
        }

        public static AnnotationCommandsProvider Instance => _instance;
        public IEnumerable<AnnotationCommand> AnnotationCommands { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Computes a simple checksum based on the annotations.
        /// </summary>
        private Int32 ComputeAllAnnotationsChecksum()
        {
            Int32 hash = 0;
            // In a functionality check the hash covers only the fixed Pass and Fail names,
            // matching the fixed list RefreshCommands builds in that case.
            if (UIContext.CurrentContext.IsFunctionaliltyCheck)
            {
                hash = (hash * 31) + (("Pass".GetHashCode()) * 17);
                hash = (hash * 31) + (("Fail".GetHashCode()) * 17);
            }
            else if (_annotationsNode != null && _annotationsNode.Children != null)
            {
                foreach (var child in _annotationsNode.Children)
                {
                    var labelNode = child.GetNode("label");
                    var noteNode = child.GetNode("note");
                    if (labelNode != null && noteNode != null)
                    {
                        // Each child that has both a label and a note adds labelHash*31 +
                        // noteHash*17, and a null value counts as 0. Children missing either node
                        // are skipped, just as RefreshCommands skips them. For one child with
                        // hashes L and N the result is 0*31 + L*31 + N*17. The arithmetic wraps
                        // silently on overflow.
                        hash = (hash * 31) + ((((labelNode.Value != null) ? (labelNode.Value.GetHashCode()) : 0) * 31) + (((noteNode.Value != null) ? (noteNode.Value.GetHashCode()) : 0) * 17));
                    }
                }
            }
            return hash;
        }

        private void RefreshCommands()
        {
            var hash = ComputeAllAnnotationsChecksum();
            // An unchanged checksum leaves the existing commands and their bindings in place and
            // raises no event.
            if (_previousChecksum != hash)
            {
                _previousChecksum = hash;
                var list = new List<AnnotationCommand>();
                if (UIContext.CurrentContext.IsFunctionaliltyCheck)
                {
                    // Pass and Fail commands carry plain values and are not bound to any node.
                    list.Add(new AnnotationCommand() { Name = "Pass", Description = "Pass" });
                    list.Add(new AnnotationCommand() { Name = "Fail", Description = "Fail" });
                }
                else if (_annotationsNode != null && _annotationsNode.Children != null)
                {
                    foreach (var child in _annotationsNode.Children)
                    {
                        // An exception for one child is swallowed, so that child is simply left
                        // out and the others are still built.
                        try
                        {
                            var name = child.GetNode("label");
                            var description = child.GetNode("note");
                            var shortcutNode = child.GetNode("shortcut");
                            var displayNode = child.GetNode("toolbar");

                            if (name != null && description != null)
                            {
                                var command = new AnnotationCommand();
                                // nameof yields "Value", so each binding path is the node's Value
                                // property. TwoWay means changes made on the command are written
                                // back to the configuration node.
                                var binding = new Binding(nameof(name.Value)) { Source = name, Mode = BindingMode.TwoWay };
                                BindingOperations.SetBinding(command, AnnotationCommand.NameProperty, binding);
                                binding = new Binding(nameof(description.Value)) { Source = description, Mode = BindingMode.TwoWay };
                                BindingOperations.SetBinding(command, AnnotationCommand.DescriptionProperty, binding);
                                // The shortcut text is turned into an InputGesture by the Prinonia
                                // KeyGestureConverter.
                                binding = new Binding(nameof(shortcutNode.Value)) { Source = shortcutNode, Mode = BindingMode.TwoWay, Converter = new Prinonia.Converters.KeyGestureConverter() };
                                BindingOperations.SetBinding(command, AnnotationCommand.ShortcutProperty, binding);
                                binding = new Binding(nameof(displayNode.Value)) { Source = displayNode, Mode = BindingMode.TwoWay };
                                BindingOperations.SetBinding(command, AnnotationCommand.DisplayProperty, binding);

                                list.Add(command);
                            }
                            else
                            {
                                System.Console.WriteLine("Attempted to add an empty annotation");
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                // The list is replaced as a whole and then announced, so bound views read the new
                // sequence.
                AnnotationCommands = list;

                PropertyChanged?.Invoke(this, AnnotationCommandsPropertyChangedEventArgs);
            }
        }

        // this can be called by the Annotator if a change happens elsewhere and we need to refresh it
        public void SuggestInvalidateAnnotationCommmands()
        {
            // Null until the first rebuild has run.
            if (AnnotationCommands == null) return;

            foreach (var anno in AnnotationCommands)
            {
                // Each command raises CanExecuteChanged only if its CanExecute result has changed
                // since the last check.
                anno.InvalidateCanExecute();
            }
        }

        #region IWeakEventTarget Members
        /// <summary>
        /// Implemented for the IWeakEventTarget interface. The TargetFriendlyID is used when attempting to log
        /// a message to the application log file about why this event handler was not called.
        /// </summary>
        public IComparable TargetFriendlyID
        {
            get
            {
                // Fixed identifier used only for logging.
                return "AnnotationCommandsProvider";
            }
        }

        public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
        {
            // Only the profile-change event is handled. args.RealSource is passed on as the old
            // profile, and the handler does not use it.
            if (eventName == UserProfileManager.CurrentProfileChangedEvent)
            {
                HandleSelectedUserProfileChanged(args.RealSource);
            }
        }
        #endregion
    }

    /// <summary>
    /// A DependencyObject so its values can be bound to configuration nodes, and an ICommand so
    /// buttons and shortcuts can invoke it.
    /// </summary>
    public class AnnotationCommand : DependencyObject, ICommand
    {
        public static DependencyProperty ShortcutProperty = DependencyProperty.Register(nameof(Shortcut), typeof(InputGesture), typeof(AnnotationCommand));
        public static DependencyProperty NameProperty = DependencyProperty.Register(nameof(Name), typeof(string), typeof(AnnotationCommand));
        public static DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(AnnotationCommand));
        /// <summary>
        /// Display defaults to true when no value has been set.
        /// </summary>
        public static DependencyProperty DisplayProperty = DependencyProperty.Register(nameof(Display), typeof(bool), typeof(AnnotationCommand), new PropertyMetadata(true));

        /// <summary>
        /// Last result seen by InvalidateCanExecute. It starts false, so the first call that finds
        /// the command executable raises CanExecuteChanged.
        /// </summary>
        private bool _lastCanExecuteValue;

        public AnnotationCommand()
        {

        }

        public InputGesture Shortcut
        {
            get { return (InputGesture)GetValue(ShortcutProperty); }
            set { SetValue(ShortcutProperty, value); }
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public bool Display
        {
            get { return (bool)GetValue(DisplayProperty); }
            set { SetValue(DisplayProperty, value); }
        }

        public bool CanExecute(object parameter)
        {
            // The command can run only while a chart is recording and the question stage is
            // active, that is, not None, ChartEnded or ExamEnded.
            var stage = UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage;
            return Global.IsChartRecording &&
                (stage != QuestionStage.None && stage != QuestionStage.ChartEnded && stage != QuestionStage.ExamEnded);
        }

        /// <summary>
        /// Raised only by InvalidateCanExecute in this class, so a view refreshes only when someone
        /// calls it.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Does nothing unless the current page is a RunChart with a chart control. It passes
            // the currently bound Name and Description.
            var page = NavigationManager.CurrentContentPage as RunChart;
            if (page != null && page.theChartControl != null)
            {
                page.PutAnnotation(Name, Description);
            }
        }

        // this can be called by the higher level collection when one is added/etc so the visible command will
        // re-do things like see if it can run
        public void InvalidateCanExecute()
        {
            bool val = CanExecute(null);
            if (val != _lastCanExecuteValue)
            {
                _lastCanExecuteValue = val;
                CanExecuteChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }
    }

}
