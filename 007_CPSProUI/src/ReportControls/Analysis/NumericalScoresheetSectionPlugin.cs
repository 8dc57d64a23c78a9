using CPSProUI.Controls;
using CPSProUI.Providers;
using CPSProUI.Reporting;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.ReportControls.Analysis
{
    /// <summary>
    /// Lets you select numerical scoresheets to draw
    /// </summary>
    [ReportSection("Analysis", ID, IconSource = "Function", OrderIndex = 41)]
    public sealed partial class NumericalScoresheetSectionPlugin : ReportSectionPluginBase
    {
        const string ID = "NumericalScoresheet";
        NumericalScore _score;

        public NumericalScoresheetSectionPlugin()
        {
            InitializeComponent();
            this.HasOptions = true;
            this.SetTitle("Numerical Scoresheet");
            this.SetShortTitle("Numerical Scoresheet");
            // Get all NumericalScore files from the current exam's directory
            itemsListing.SetItems(this.SubjectInfo.Subject.GetObjectsFileInfo<NumericalScore>());
            // Determine if the required settings have been filled, so it can be saved.
            DetermineValidity();
        }

        // Determine if the required settings have been filled, so it can be saved.
        private void DetermineValidity()
        {
            // If no item is selected, show the warning panel
            var selection = itemsListing.GetSelectedItems();
            // The warning stays hidden once a score has been loaded, even if the list selection is
            // later cleared.
            if ( selection.Count == 0 && _score == null )
            {
                warningPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                warningPanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Only mark as valid if an item is selected, an empty selection is allowed, or a score is already loaded
            IsValid = (selection.Count > 0 || chkAllowNoItemsSelected.IsChecked.Value == true) || (_score != null);
        }
        
        private void chkAllowNoItemsSelected_CheckToggled(object sender, RoutedEventArgs e)
        {
            DetermineValidity();
        }

        /// <summary>
        /// Generates the contents of the report section plugin.
        /// </summary>
        /// <param name="ooContext">The active OpenOffice context.</param>
        /// <param name="field">The <see cref="unoidl.com.sun.star.text.XTextField"/> that should be replaced with content.</param>
        /// <returns>A T object to the written to the report after complete.</returns>
        public override object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            // Get the items that are selected in the listing
            var selections = itemsListing.GetSelectedItems();

            // Get the serializer manager
            var serializationManager = CPSProUI.Global.Serialization;     //Get the manager
            // One serializer is fetched for the whole loop rather than once per file.
            var serializer = serializationManager.GetSerializer<NumericalScore>();     //Get the serializer

            // Deserialize the items
            foreach(var item in selections)
            {
                // Get the filename
                var filename = item.FileInfo.FullName;

                // Deserialize with the appropriate manager
                _score = serializer.Deserialize(filename);

                // Assign to member values, like the cvt which is required
                _score.AssignToContainerObject(serializationManager, this.Config, this.SubjectInfo.Subject);
            }

            // Ensure the score was deserialized
            if (_score == null)
            {
                // Nothing is selected and no earlier score is kept, for example when the "allow
                // none" box was checked, so the field is left untouched.
                return null;
            }
            
            // Enum names are used as they are, except the two multi-word values below, which get
            // readable spacing.
            string value = _score.FinalCall.ToString();

            switch (_score.FinalCall)
            {
                case NSFinalCall.NoOpinion:
                    value = "No Opinion";
                    break;
                case NSFinalCall.NotScored:
                    value = "Not Scored";
                    break;
            }

            //Insert the numerical scoresheet
            var anchor = field.getAnchor();
            anchor.getString();
            
            if (anchor != null)
            {
                // Replaces the field's placeholder text with the final call, e.g. "No Opinion".
                anchor.setString(value);
            }
            anchor.getString();

            return null;
        }

        private void itemsListing_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Get the items that are selected in the listing
            var selections = itemsListing.GetSelectedItems();

            // Show the name of the selected items
            foreach (var item in selections)
            {
                // Get the filename without the extension
                var filenameNoExt = Path.GetFileNameWithoutExtension(item.FileInfo.FullName);
                // Each selected item overwrites the label, so it ends up showing the last selected
                // file's name.
                txtScoresheetName.Text = filenameNoExt;
            }

            //Determine if the plugin is valid
            DetermineValidity();
        }
    }
}
