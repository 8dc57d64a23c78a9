/*
 * Implements WPF ICommand objects whose enabled state combines an optional per-command predicate
 * with a shared CommandBroadcaster. Each broadcaster watches one piece of application state, such
 * as the active subject, the focused chart and its selection, a scoresheet list or the workspace
 * location. When that state changes it calls RefreshCommands, which raises CanExecuteChanged on
 * every Command registered with it so bound controls query CanExecute again. Commands register
 * themselves in their constructor. Broadcasters can be combined with the | operator into a pairing
 * that needs both conditions and forwards registration to both.
 */
namespace CPSProUI.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Prinonia.Controls;
    using CPSProUI.i18n;

    /// <summary>
    /// Command System
    /// 
    /// Create a new command with Command(ExecuteDelegate [, CanExecuteDelegate])
    /// or if you want it to be automatically updated by a broadcaster use Command(ExecuteDelegate, CanExecuteDelegate, CommandBroadcaster)
    /// and pass one of the broadcasters below, which raise CanExecuteChanged as necessary
    /// </summary>
    public class Command : ICommand
    {
        /// <summary>
        /// Receives the parameter that WPF passes to CanExecute; returning false disables the bound
        /// control.
        /// </summary>
        public delegate bool CanExecuteDelegate(object parameter);
        public delegate void ExecuteDelegate(object parameter);
        /// <summary>
        /// Returns true when it has dealt with the exception; false lets Execute log it and show
        /// the generic error dialog.
        /// </summary>
        public delegate bool ExecuteErrorDelegate(object parameter, Exception e);

        /// <summary>
        /// Always invoked by Execute; a null value makes Execute throw inside its try block, so it
        /// is reported like any other failure.
        /// </summary>
        private ExecuteDelegate m_execute;

        /// <summary>
        /// Optional; when null only the broadcaster decides, and with neither present the command
        /// is always enabled.
        /// </summary>
        private CanExecuteDelegate m_canExecute;

        private ExecuteErrorDelegate m_errorExecute;

        /// <summary>
        /// Null for commands built without a broadcaster; those raise CanExecuteChanged only when
        /// something calls RaiseCanExecuteChanged directly.
        /// </summary>
        private CommandBroadcaster m_broadcaster;

        /// <summary>
        /// Create a new Command
        /// </summary>
        public Command(ExecuteDelegate execute)
        {
            m_execute = execute;
            m_canExecute = null;
            m_broadcaster = null;

        }

        /// <summary>
        /// Create a new Command
        /// </summary>
        public Command(ExecuteDelegate execute, CanExecuteDelegate canExecute)
            : this(execute)
        {
            m_canExecute = canExecute;
        }

        /// <summary>
        /// Create a new Command that is tied to the current CommandBroadcaster
        /// (use an existing one from the broadcasters bellow or
        ///  create a new on optionally using | to create a pairing of multiple broadcasters)
        /// </summary>
        public Command(ExecuteDelegate execute, CommandBroadcaster commandBroadcaster)
            : this(execute)
        {
            m_broadcaster = commandBroadcaster;
            // Adds this command to the broadcaster's list so later state changes raise
            // CanExecuteChanged here; a null broadcaster throws NullReferenceException at this
            // call. With a pairing, the command lands in both underlying broadcasters' lists.
            m_broadcaster.RegisterCommand(this);
        }

        /// <summary>
        /// Create a new Command that is tied to the current CommandBroadcaster
        /// (use an existing one from the broadcasters bellow or
        ///  create a new on optionally using | to create a pairing of multiple broadcasters)
        /// </summary>
        public Command(ExecuteDelegate execute, CanExecuteDelegate canExecute, CommandBroadcaster commandBroadcaster)
            : this(execute)
        {
            m_canExecute = canExecute;
            m_broadcaster = commandBroadcaster;
            // Registration happens after the predicate is stored, so any refresh the broadcaster
            // raises finds the command complete.
            m_broadcaster.RegisterCommand(this);
        }

        /// <summary>
        /// Create a new Command with a handler for errors thrown while executing
        /// </summary>
        public Command(ExecuteDelegate execute, CanExecuteDelegate canExecute, ExecuteErrorDelegate errorDelegate)
            : this(execute)
        {
            m_canExecute = canExecute;
            // No broadcaster here, so the enabled state depends only on canExecute and on outside
            // callers of RaiseCanExecuteChanged.
            m_errorExecute = errorDelegate;
        }

        /// <summary>
        /// Create a new Command that is tied to the current CommandBroadcaster
        /// (use an existing one from the broadcasters bellow or
        ///  create a new on optionally using | to create a pairing of multiple broadcasters)
        /// </summary>
        public Command(ExecuteDelegate execute, CanExecuteDelegate canExecute, ExecuteErrorDelegate errorDelegate, CommandBroadcaster commandBroadcaster)
            : this(execute)
        {
            m_canExecute = canExecute;
            m_errorExecute = errorDelegate;
            m_broadcaster = commandBroadcaster;
            // Registers only after the predicate and error handler are set.
            m_broadcaster.RegisterCommand(this);
        }

        /// <summary>
        /// Asks the broadcaster first and calls the command's own predicate only when the
        /// broadcaster allows it. For example, with ActiveSubject as broadcaster and no subject
        /// loaded, ret becomes false and m_canExecute is never called.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            bool ret = true;
            if (m_broadcaster != null)
            {
                ret = m_broadcaster.CanExecute(parameter);
            }
            if (ret && m_canExecute != null)
            {
                ret = m_canExecute(parameter);
            }
            return ret;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Shows a wait cursor on the main window while the delegate runs and restores the arrow in
        /// finally, even after a failure. Exceptions from the delegate are not rethrown: the error
        /// delegate gets the first chance, otherwise the exception is logged under this type's name
        /// and a localized error dialog is shown.
        /// </summary>
        public void Execute(object parameter)
        {
            try
            {
                Application.Current.MainWindow.Cursor = Cursors.Wait;
                m_execute(parameter);
            }
            catch (Exception e)
            {
                bool handled = false;
                if(m_errorExecute != null)
                {
                    // If the error delegate itself throws, that exception leaves Execute after the
                    // finally block has restored the cursor.
                    handled = m_errorExecute(parameter, e);
                }
                if (!handled)
                {
                    Log.LogError(GetType().ToString(), e);
                    NavigationManager.ShowError(I18n.tr("cpsproi18n_global__error_executing_command"), I18n.tr("cpsproi18n_global__error_executing_command_title"));
                }
            }
            finally
            {
                Application.Current.MainWindow.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Broadcasters call this through RefreshCommands, which runs it on the UI thread; the null
        /// check skips the raise when no control has subscribed.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// Falls back to object.ToString, the full type name, when Name is null or empty; Name has
        /// only a private setter.
        /// </summary>
        public override string ToString()
        {
            if (Name == null || Name == string.Empty)
            {
                return base.ToString();
            }
            else
            {
                return Name;
            }
        }

    }

    /// <summary>
    /// Base for the shared enabling conditions. Each static instance below is built once when the
    /// type is first used, subscribes to its state source in its constructor, and calls
    /// RefreshCommands when that state changes. Subclasses supply CanExecute; registration and
    /// refresh come from this base.
    /// </summary>
    public abstract class CommandBroadcaster
    {
        /// <summary>
        /// These readonly singletons are the values passed to Command constructors; commands
        /// sharing one instance share its registration list.
        /// </summary>
        public static readonly CommandBroadcaster ActiveSubject = new ActiveSubjectCommandBroadcaster();
        public static readonly CommandBroadcaster SubjectHasCharts = new SubjectHasChartsCommandBroadcaster();
        public static readonly CommandBroadcaster NumericalScoresheet = new NumericalScoresheetCommandBroadcaster();

        /// <summary>
        /// One instance per score type; each tracks its own list of that type's objects for the
        /// active subject.
        /// </summary>
        public static readonly CommandBroadcaster SubjectHasScoresheets = new SubjectHasScoresheetsCommandBroadcaster<Prinonia.Polygraph.Analysis.NumericalScore>();
        public static readonly CommandBroadcaster SubjectHasOssScoresheets = new SubjectHasScoresheetsCommandBroadcaster<Prinonia.Polygraph.Analysis.OssScore>();
        public static readonly CommandBroadcaster SubjectHasEssScoresheets = new SubjectHasScoresheetsCommandBroadcaster<Prinonia.Polygraph.Analysis.EssScore>();
        public static readonly CommandBroadcaster SubjectHasProbabilityScoresheets = new SubjectHasScoresheetsCommandBroadcaster<Prinonia.Polygraph.Analysis.ProbabilityScore>();
        public static readonly CommandBroadcaster SubjectHasResponseMagnitudeScoresheets = new SubjectHasScoresheetsCommandBroadcaster<Prinonia.Polygraph.Analysis.ResponseMagnitudeScore>();

        public static readonly CommandBroadcaster FocusedElementIsChart = new FocusedElementIsChartBroadcaster();

        public static readonly CommandBroadcaster ActiveChartHasNonEmptySelection = new ChartHasNonEmptySelectionBroadcaster();
        public static readonly CommandBroadcaster ActiveChartHasHighlightedChannel = new ChartHasHighlightedChannelBroadcaster();
        public static readonly CommandBroadcaster ActiveChartHasSelectedChannel = new ChartHasSelectedChannelBroadcaster();
        public static readonly CommandBroadcaster ActiveSubjectIsNotFnCheck = new ActiveSubjectIsNotFnCheckCommandBroadcaster();
        public static readonly CommandBroadcaster WorkspaceNotReadonly = new WorkspaceNotReadonlyCommandBroadcaster();

        /// <summary>
        /// Disables commands while the subjects directory is overridden to a location under the
        /// system temp path. It subscribes to no event, so its result is re-read only when
        /// RefreshCommands is called on it or when something else raises CanExecuteChanged on the
        /// command.
        /// </summary>
        private class WorkspaceNotReadonlyCommandBroadcaster : CommandBroadcaster
        {
            public WorkspaceNotReadonlyCommandBroadcaster()
            {
            }

            public override void RefreshCommands()
            {
                base.RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                try
                {
                    bool ret = true;
                    // Both tests must hold: an override is active and the resolved directory
                    // starts with Path.GetTempPath(), compared case-insensitively. A default
                    // directory, or an override outside the temp folder, leaves ret true.
                    if (CPSCore.CPS.Subject.IsSubjectsDirectoryOverride
                        && CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, Prinonia.Core.IO.SerializerKind.CPSpro2010, Global.UserProfileManager.CurrentProfile.Config).StartsWith(System.IO.Path.GetTempPath(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        ret = false;
                    }
                    return ret;
                }catch(Exception ex)
                {
                    Log.LogError("Workspace Readonly CommandBroadcaster failed to determine CanExecute value", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_command_broadcaster_genericerror", new string[] { ex.Message }), NotificationType.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Enables commands only while a subject is loaded, re-evaluated on each active-subject
        /// change.
        /// </summary>
        private class ActiveSubjectCommandBroadcaster : CommandBroadcaster
        {
            public ActiveSubjectCommandBroadcaster()
            {
                CPSProUI.Providers.SubjectProvider.ActiveSubjectChanged += HandleActiveSubjectChanged;
            }

            void HandleActiveSubjectChanged(object sender, EventArgs e)
            {
                RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                try
                {
                    return UIContext.CurrentContext.HasSubject;
                }catch(Exception ex)
                {
                    Log.LogError("ActiveSubject CommandBroadcaster failed to determine CanExecute value", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_command_broadcaster_genericerror", new string[] { ex.Message }), NotificationType.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Enables commands only while IsFunctionaliltyCheck is false on the current context,
        /// re-evaluated on each active-subject change.
        /// </summary>
        private class ActiveSubjectIsNotFnCheckCommandBroadcaster : CommandBroadcaster
        {
            public ActiveSubjectIsNotFnCheckCommandBroadcaster()
            {
                CPSProUI.Providers.SubjectProvider.ActiveSubjectChanged += HandleActiveSubjectChanged;
            }

            void HandleActiveSubjectChanged(object sender, EventArgs e)
            {
                RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                try
                {
                    return !UIContext.CurrentContext.IsFunctionaliltyCheck;
                }
                catch (Exception ex)
                {
                    Log.LogError("ActiveSubjectIsNotFnCheck CommandBroadcaster failed to determine CanExecute value", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_command_broadcaster_genericerror", new string[] { ex.Message }), NotificationType.Error);
                    return false;
                }
            }
        }

        private class SubjectHasChartsCommandBroadcaster : CommandBroadcaster
        {
            public SubjectHasChartsCommandBroadcaster()
            {
                CPSProUI.Providers.SubjectProvider.ActiveSubjectChanged += HandleActiveSubjectChanged;
            }

            void HandleActiveSubjectChanged(object sender, EventArgs e)
            {
                RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                try
                {
                    // The && chain stops at the first false test, so ActiveSubject is dereferenced
                    // only when HasSubject is true and ChartCount is read only when Charts is
                    // non-null.
                    return (UIContext.CurrentContext.HasSubject && CPSProUI.Providers.SubjectProvider.ActiveSubject.Charts != null && CPSProUI.Providers.SubjectProvider.ActiveSubject.ChartCount > 0);
                }catch(Exception ex)
                {
                    Log.LogError("SubjectHasCharts CommandBroadcaster failed to determine CanExecute value", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_command_broadcaster_genericerror", new string[] { ex.Message }), NotificationType.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Refreshes on the context's ActiveNumericalScoresheetChanged event; the active-subject
        /// event only moves that subscription to whichever UIContext is current.
        /// </summary>
        private class NumericalScoresheetCommandBroadcaster : CommandBroadcaster
        {
            /// <summary>
            /// The context whose event is currently subscribed, kept so the handler can later be
            /// removed from that same object.
            /// </summary>
            private CPSProUI.UIContext currentUIContext;
            
            public NumericalScoresheetCommandBroadcaster()
            {
                currentUIContext = CPSProUI.UIContext.CurrentContext;
                if (currentUIContext != null)
                {
                    currentUIContext.ActiveNumericalScoresheetChanged += HandleActiveNumericalScoresheetChanged;
                }
                CPSProUI.Providers.SubjectProvider.ActiveSubjectChanged += HandleActiveSubjectChanged;
            }

            void HandleActiveSubjectChanged(object sender, EventArgs e)
            {
                if (currentUIContext != null)
                {
                    // Removing before adding means that if CurrentContext is the same object as
                    // before, it ends with one subscription rather than two.
                    currentUIContext.ActiveNumericalScoresheetChanged -= HandleActiveNumericalScoresheetChanged;
                }
                currentUIContext = CPSProUI.UIContext.CurrentContext;
                if (currentUIContext != null)
                {
                    currentUIContext.ActiveNumericalScoresheetChanged += HandleActiveNumericalScoresheetChanged;
                }
            }

            void HandleActiveNumericalScoresheetChanged(object sender, EventArgs e)
            {
                RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                try
                {
                    // Reads CurrentContext afresh rather than using the cached field.
                    return (UIContext.CurrentContext.HasSubject && UIContext.CurrentContext.HasNumericalScoresheet);
                }catch(Exception ex)
                {
                    Log.LogError("NumericalScoresheet CommandBroadcaster failed to determine CanExecute value", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_command_broadcaster_genericerror", new string[] { ex.Message }), NotificationType.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Caches the active subject's list of T objects loaded in the CPSpro2010 format and
        /// refreshes whenever that list or the active subject changes.
        /// </summary>
        private class SubjectHasScoresheetsCommandBroadcaster<T> : CommandBroadcaster where T : class, Prinonia.Core.IO.ISerializableObject<T>
        {
            private Prinonia.Core.IO.SerializableObjectList<T> m_list;
            public SubjectHasScoresheetsCommandBroadcaster()
            {
                CPSProUI.Providers.SubjectProvider.ActiveSubjectChanged += HandleActiveSubjectChanged;
                // The list is loaded here only if a subject is already active when the static
                // field is initialised; otherwise m_list stays null until the first active-subject
                // change.
                if (UIContext.CurrentContext.HasSubject)
                {
                    m_list = CPSProUI.Providers.SubjectProvider.ActiveSubject.Subject.GetObjects<T>(Prinonia.Core.IO.SerializerKind.CPSpro2010, HandleSerializationErrors);
                    if (m_list != null)
                    {
                        m_list.ListChanged += HandleSubjectSchoresheetsChanged;
                    }
                }
            }

            private void HandleSerializationErrors(Prinonia.Core.IO.SerializationErrorInfo r)
            {
                // Substitutes "--" when the error carries no file information, so the log entry
                // and toast still receive a path string.
                string path = (r.FileInfo != null) ? r.FileInfo.FilePath : "--";
                Log.LogError("Error deserializing file: " + path, r.Exception);
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_error_accessing_file", new string[] { path, r.Exception.Message }), NotificationType.Error);
            }

            private void HandleSubjectSchoresheetsChanged(object sender, Prinonia.Core.IO.SerializableObjectListChangedEventArgs<T> e)
            {
                RefreshCommands();
            }

            void HandleActiveSubjectChanged(object sender, CPSProUI.EventArguments.MutationEventArgs e)
            {
                // Detaching from the old list first stops its changes from refreshing commands
                // once another subject is active.
                if (m_list != null)
                {
                    m_list.ListChanged -= HandleSubjectSchoresheetsChanged;
                    m_list = null;
                }
                if (UIContext.CurrentContext.HasSubject)
                {
                    m_list = CPSProUI.Providers.SubjectProvider.ActiveSubject.Subject.GetObjects<T>(Prinonia.Core.IO.SerializerKind.CPSpro2010, HandleSerializationErrors);
                    if (m_list != null)
                    {
                        m_list.ListChanged += HandleSubjectSchoresheetsChanged;
                    }
                }
                // Refreshes even when no subject is active, so commands drop to disabled once the
                // subject is cleared.
                RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                try
                {
                    if(!UIContext.CurrentContext.HasSubject)
                    {
                        return false;
                    }
                    // A null list counts as empty. For example, a subject with two OssScore sheets
                    // enables commands on SubjectHasOssScoresheets, and one with none does not.
                    return (m_list != null) ? m_list.Count > 0 : false;
                }catch(Exception ex)
                {
                    Log.LogError("SubjectHasScoresheets CommandBroadcaster failed to determine CanExecute value", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_command_broadcaster_genericerror", new string[] { ex.Message }), NotificationType.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Enables commands only while Global.FocusedElement is a ChartControl, re-checked on every
        /// focus change.
        /// </summary>
        private class FocusedElementIsChartBroadcaster : CommandBroadcaster
        {
            public FocusedElementIsChartBroadcaster()
            {
                Global.FocusedElementChanged += Global_FocusedElementChanged;
            }

            void Global_FocusedElementChanged(object sender, EventArgs e)
            {
                RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                try
                {
                    return Global.FocusedElement is CPSProUI.ChartController.Wpf.ChartControl;
                }catch(Exception ex)
                {
                    Log.LogError("FocusedElementIsChart CommandBroadcaster failed to determine CanExecute value", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_command_broadcaster_genericerror", new string[] { ex.Message }), NotificationType.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Follows the focused chart and its selection; commands are enabled only for a non-empty
        /// selection whose channel is present and not digital.
        /// </summary>
        private class ChartHasNonEmptySelectionBroadcaster : CommandBroadcaster
        {
            private CPSProUI.ChartController.Wpf.ChartControl m_chart;
            /// <summary>
            /// True when the selection's channel is null or digital; either case disables commands.
            /// </summary>
            private bool selectedChannelIsDigital;
            public ChartHasNonEmptySelectionBroadcaster()
            {
                Global.FocusedElementChanged += Global_FocusedElementChanged;
            }

            void Global_FocusedElementChanged(object sender, EventArgs e)
            {
                // The old chart is unhooked before the new one is read, so selection changes on a
                // chart that lost focus no longer trigger refreshes.
                if (m_chart != null)
                {
                    m_chart.SelectionChanged -= m_chart_SelectionChanged;
                    m_chart = null;
                    selectedChannelIsDigital = false;
                }
                m_chart = Global.FocusedElement as CPSProUI.ChartController.Wpf.ChartControl;
                if (m_chart != null)
                {
                    m_chart.SelectionChanged += m_chart_SelectionChanged;
                    if (m_chart.Selection != null)
                    {
                        selectedChannelIsDigital = m_chart.Selection.Channel == null || m_chart.Selection.Channel.IsDigital;
                    }
                }
                RefreshCommands();
            }

            void m_chart_SelectionChanged(object sender, EventArgs e)
            {
                // When Selection becomes null the flag keeps its previous value; CanExecute then
                // returns false on its Selection null check before the flag is consulted.
                if (m_chart.Selection != null)
                {
                    if (m_chart.Selection.Channel == null || m_chart.Selection.Channel.IsDigital)
                    {
                        selectedChannelIsDigital = true;
                    }
                    else
                    {
                        selectedChannelIsDigital = false;
                    }
                }
                RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                try
                {
                    if (m_chart != null)
                    {
                        // Example: Start 120 and End 480 on a non-digital channel gives true;
                        // Start equal to End, a negative Start or a digital channel gives false.
                        return (m_chart.Selection != null && m_chart.Selection.Start >= 0 && m_chart.Selection.End > m_chart.Selection.Start && !selectedChannelIsDigital);
                    }
                    return false;
                }catch(Exception ex)
                {
                    Log.LogError("ChartHasNonEmptySelection CommandBroadcaster failed to determine CanExecute value", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_command_broadcaster_genericerror", new string[] { ex.Message }), NotificationType.Error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Caches the focused chart's HighlightedChannel and enables commands while it is non-null;
        /// the cache is updated on focus changes and on the chart's ChannelHighlightChanged event.
        /// </summary>
        private class ChartHasHighlightedChannelBroadcaster : CommandBroadcaster
        {
            private CPSProUI.ChartController.Wpf.ChartControl m_chart;
            private CPSProUI.ChartController.IViewChannel m_channel;
            public ChartHasHighlightedChannelBroadcaster()
            {
                Global.FocusedElementChanged += Global_FocusedElementChanged;
            }

            void Global_FocusedElementChanged(object sender, EventArgs e)
            {
                if (m_chart != null)
                {
                    m_chart.ChannelHighlightChanged -= m_chart_ChannelHighlightChanged;
                    m_channel = null;
                    m_chart = null;
                }
                m_chart = Global.FocusedElement as CPSProUI.ChartController.Wpf.ChartControl;
                if (m_chart != null)
                {
                    m_chart.ChannelHighlightChanged += m_chart_ChannelHighlightChanged;
                    m_channel = m_chart.HighlightedChannel;
                }
                RefreshCommands();
            }

            void m_chart_ChannelHighlightChanged(object sender, EventArgs e)
            {
                m_channel = m_chart.HighlightedChannel;
                RefreshCommands();
            }

            /// <summary>
            /// Reads only the cached channel, which the two handlers above keep current.
            /// </summary>
            public override bool CanExecute(object parameter)
            {
                return (m_channel != null);
            }
        }

        /// <summary>
        /// Caches the channel of the focused chart's selection but discards digital channels, so
        /// commands are enabled only while the selection is on a non-digital channel.
        /// </summary>
        private class ChartHasSelectedChannelBroadcaster : CommandBroadcaster
        {
            private CPSProUI.ChartController.Wpf.ChartControl m_chart;
            private CPSProUI.ChartController.IViewChannel m_channel;
            public ChartHasSelectedChannelBroadcaster()
            {
                Global.FocusedElementChanged += Global_FocusedElementChanged;
            }

            void Global_FocusedElementChanged(object sender, CPSProUI.EventArguments.MutationEventArgs e)
            {
                if(m_chart != null)
                {
                    m_chart.SelectionChanged -= m_chart_SelectionChanged;
                    m_chart = null;
                    m_channel = null;
                    RefreshCommands();
                }
                m_chart = Global.FocusedElement as CPSProUI.ChartController.Wpf.ChartControl;
                if(m_chart != null)
                {
                    m_chart.SelectionChanged += m_chart_SelectionChanged;
                    if(m_chart.Selection != null)
                    {
                        m_channel = m_chart.Selection.Channel;
                        if (m_channel != null)
                        {
                            if (m_channel.IsDigital)
                            {
                                m_channel = null;
                            }
                        }
                    }
                }
                RefreshCommands();
            }

            void m_chart_SelectionChanged(object sender, EventArgs e)
            {
                // Recomputed from scratch on each selection change; moving the selection from an
                // analog channel to a digital one sets m_channel to null and disables the
                // commands.
                m_channel = m_chart.Selection != null ? m_chart.Selection.Channel : null;
                if (m_channel != null)
                {
                    if (m_channel.IsDigital)
                    {
                        m_channel = null;
                    }
                }
                RefreshCommands();
            }

            public override bool CanExecute(object parameter)
            {
                return (m_channel != null);
            }
        }

        /// <summary>
        /// Produced by the | operator. It keeps no commands of its own and forwards registration,
        /// unregistration and refresh to both parts. A change in either part therefore raises
        /// CanExecuteChanged on the command, which then checks both conditions through this
        /// CanExecute.
        /// </summary>
        private class CommandBroadcasterPairing : CommandBroadcaster
        {
            private CommandBroadcaster m_first;
            private CommandBroadcaster m_second;

            public CommandBroadcasterPairing(CommandBroadcaster first, CommandBroadcaster second)
            {
                m_first = first;
                m_second = second;
            }

            public override bool CanExecute(object parameter)
            {
                // Short-circuits, so the second condition is skipped when the first is false. An
                // expression such as a | b | c nests one pairing inside another, and all three
                // must allow.
                return m_first.CanExecute(parameter) && m_second.CanExecute(parameter);
            }

            public override void RegisterCommand(Command command)
            {
                m_first.RegisterCommand(command);
                m_second.RegisterCommand(command);
            }

            public override void UnregisterCommand(Command command)
            {
                m_first.UnregisterCommand(command);
                m_second.UnregisterCommand(command);
            }

            public override void RefreshCommands()
            {
                m_first.RefreshCommands();
                m_second.RefreshCommands();
            }
        }

        /// <summary>
        /// Commands in registration order without duplicates; each stays until UnregisterCommand
        /// removes it.
        /// </summary>
        protected List<Command> m_registeredCommands = new List<Command>();
        protected CommandBroadcaster()
        {
        }

        public abstract bool CanExecute(object parameter);

        public virtual void RegisterCommand(Command command)
        {
            // The Contains check keeps a command that is registered twice with the same
            // broadcaster from being raised twice per refresh.
            if (!m_registeredCommands.Contains(command))
            {
                m_registeredCommands.Add(command);
            }
        }
        public virtual void UnregisterCommand(Command command)
        {
            if (m_registeredCommands.Contains(command))
            {
                m_registeredCommands.Remove(command);
            }
        }
        /// <summary>
        /// Raises CanExecuteChanged on the UI thread, since bound controls react to it. A call from
        /// another thread re-enters through a blocking Dispatcher.Invoke and returns, so the loop
        /// runs only on the dispatcher thread.
        /// </summary>
        public virtual void RefreshCommands()
        {
            if (!System.Windows.Application.Current.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke((Action)delegate { RefreshCommands(); });
                return;
            }
            // Handlers must not register or unregister commands on this broadcaster during the
            // loop, because changing a List during foreach throws InvalidOperationException.
            foreach (Command cmd in m_registeredCommands)
            {
                cmd.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Combining a broadcaster with itself returns it unchanged; the object casts make the test
        /// a reference comparison.
        /// </summary>
        public static CommandBroadcaster operator |(CommandBroadcaster a, CommandBroadcaster b)
        {
            if ((object)a == (object)b)
            {
                return a;
            }
            // Each call creates a new pairing, so combining the same two operands twice gives two
            // distinct objects.
            return new CommandBroadcasterPairing(a, b);
        }
    }
}
