/*
 * Holds two application-wide print commands built once in the static constructor, neither tied to
 * a broadcaster. PrintCommand picks what to print from the focused element and the current page: a
 * focused chart, the question editor, the response magnitudes page, or the subject profile, which
 * opens the master print dialog. MasterPrintCommand opens the master print dialog whenever a
 * subject is loaded. Both commands are refreshed together on each focused-element change.
 */
namespace CPSProUI.Commands
{
    using System;
    using Prinonia.Controls;
    using CPSProUI.i18n;
    public static class Printing
    {
        public static Command PrintCommand;
        public static Command MasterPrintCommand;

        static Printing()
        {
            PrintCommand = new Command(
                (parameter) =>
                {
                    // Beyond the focused chart that CanExecute checks, this branch also needs an
                    // active subject and a non-null Model; without them Execute returns without
                    // printing.
                    if (Global.FocusedElement is CPSProUI.ChartController.Wpf.ChartControl && UIContext.CurrentContext.HasSubject)
                    {
                        CPSProUI.ChartController.Wpf.ChartControl chart = Global.FocusedElement as CPSProUI.ChartController.Wpf.ChartControl;
                        if (chart.Model == null)
                        {
                            return;
                        }
                        NavigationManager.ShowPrintChartDialog(new CPSProUI.ChartController.Wpf.ChartControl[] { chart });
                    }
                    else if (NavigationManager.CurrentContentIsQuestionEditor)
                    {
                        NavigationManager.ShowPrintQuestionsDialog();
                    }
                    else if (NavigationManager.CurrentContentIsResponseMags)
                    {
                        // The score comes from the focused ResponseMagnitudes control; if focus is
                        // on something else on that page, nothing is printed.
                        CPSProUI.PageControls.ResponseMagnitudes respMags = Global.FocusedElement as CPSProUI.PageControls.ResponseMagnitudes;
                        if (respMags != null)
                        {
                            NavigationManager.ShowPrintResponseMagsDialog(respMags.Score);
                        }
                    }
                    else if (NavigationManager.CurrentContentIsSubjectProfile)
                    {
                        NavigationManager.ShowMasterPrintDialog();
                    }
                    else
                    {
                        return;
                    }
                },
                (parameter) =>
                {
                    // Tests the same conditions in the same order as the Execute branches, so the
                    // command is enabled exactly when one of them matches.
                    if (Global.FocusedElement is CPSProUI.ChartController.Wpf.ChartControl)
                    {
                        return true;
                    }
                    else if (NavigationManager.CurrentContentIsQuestionEditor)
                    {
                        return true;
                    }
                    else if (NavigationManager.CurrentContentIsResponseMags)
                    {
                        return true;
                    }
                    else if (NavigationManager.CurrentContentIsSubjectProfile)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                });
            MasterPrintCommand = new Command(
                parameter =>
                {
                    if (UIContext.CurrentContext.HasSubject)
                    {
                        NavigationManager.ShowMasterPrintDialog();
                    }
                },
                parameter =>
                {
                    return UIContext.CurrentContext.HasSubject;
                });
            // This subscription is the refresh path this class sets up for both commands.
            Global.FocusedElementChanged += Global_FocusedElementChanged;
        }

        static void Global_FocusedElementChanged(object sender, EventArgs e)
        {
            PrintCommand.RaiseCanExecuteChanged();
            MasterPrintCommand.RaiseCanExecuteChanged();
        }
    }
}
