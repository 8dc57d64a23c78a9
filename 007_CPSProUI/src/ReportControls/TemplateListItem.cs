/*
 * Describes one template file for the templates list: its full path, display name and last write
 * time. These are stored as dependency properties so that list bindings can read them. The display
 * name is derived from the path only in the constructor; a later change to FileName leaves
 * TemplateName as it was.
 */
using System;
using System.Windows;


namespace CPSProUI.ReportControls
{
    public class TemplateListItem : DependencyObject
    {
        #region Constructor

		/// <summary>
		/// Initializes a new instance of the TemplateListItem class.
		/// </summary>
		public TemplateListItem(string fileName, DateTime lastModified)
		{
			this.FileName = fileName;
			// GetFileNameWithoutExtension turns "C:\tpl\Report.ott" into "Report". If it throws on
			// an invalid path, the full file name is shown instead.
			try
			{
				this.TemplateName = System.IO.Path.GetFileNameWithoutExtension(fileName);
			}
			catch
			{
				this.TemplateName = this.FileName;
			}

			this.LastModified = lastModified;
		}

		/// <summary>
		/// Uses an empty path and the current time; TemplateName then becomes "".
		/// </summary>
		public TemplateListItem()
			: this("", DateTime.Now) { }

        #endregion

        #region FileName DependencyProperty

        /// <summary>
        /// Identifies the FileName dependency property.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName",
                        typeof(string),
                        typeof(TemplateListItem),
                        new FrameworkPropertyMetadata("",
                                                        FrameworkPropertyMetadataOptions.None));

		public string FileName
		{
			get { return (string)GetValue(FileNameProperty); }
			set { SetValue(FileNameProperty, value); }
		}

        #endregion

        #region TemplateName DependencyProperty

		/// <summary>
		/// Identifies the TemplateName dependency property.
		/// </summary>
		public static readonly DependencyProperty TemplateNameProperty = DependencyProperty.Register("TemplateName",
						typeof(string),
						typeof(TemplateListItem),
						new FrameworkPropertyMetadata("",
														FrameworkPropertyMetadataOptions.None));

		public string TemplateName
		{
			get { return (string)GetValue(TemplateNameProperty); }
			set { SetValue(TemplateNameProperty, value); }
		}

		#endregion

        #region LastModified Dependency Property

        /// <summary>
        /// Identifies the LastModified dependency property.
        /// </summary>
        public static readonly DependencyProperty LastModifiedProperty = DependencyProperty.Register("LastModified",
                        typeof(DateTime),
                        typeof(TemplateListItem),
                        new FrameworkPropertyMetadata(DateTime.Now,
                                                        FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// The metadata default DateTime.Now is taken once, when the property is registered. Both
        /// constructors set a value, so items never show that default.
        /// </summary>
        public DateTime LastModified
        {
            get { return (DateTime)GetValue(LastModifiedProperty); }
            set { SetValue(LastModifiedProperty, value); }
        }

        #endregion
    }
}
