/*
 * Declares the user measurements command group, whose View and Delete commands have empty actions
 * and can-execute lambdas that always return false.
 */
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using CPSProUI.Controls;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.Reporting.DataObjects;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;

namespace CPSProUI.Commands.Analysis
{
    public class UserMeasurements
    {
        /// <summary>
        /// Its can-execute follows View and Delete, whose own lambdas both return false.
        /// </summary>
        public static Command Root = new Command(
            parameter => { },
            parameter => View.CanExecute(parameter) || Delete.CanExecute(parameter));

        public static Command View = new Command(parameter => {}, 
                                                 parameter => false);

        /// <summary>
        /// Also carries the WorkspaceNotReadonly flag, which View does not.
        /// </summary>
        public static Command Delete = new Command(parameter => {}, 
                                                   parameter => false,
                                                   CommandBroadcaster.WorkspaceNotReadonly);
    }

}
