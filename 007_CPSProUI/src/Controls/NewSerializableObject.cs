using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Prinonia.Core.IO;

namespace CPSProUI.Controls
{
    /// <summary>
    /// "Save as" control shown in a ModalDialog: the name to save the object under, with the
    /// names already used by files of that kind listed below it (picking one takes its name).
    /// </summary>
    public class NewSerializableObject : UserControl, IModalAwareControl
    {
        private readonly TextBox _fileName = new TextBox { Margin = new Thickness(4) };
        private readonly ListBox _existing = new ListBox { Margin = new Thickness(4), MinHeight = 120 };
        private IModalControl _modalHost;

        public NewSerializableObject(ISerializableObject serializableObject)
        {
            SerializableObject = serializableObject;
            _existing.SelectionChanged += (s, e) =>
            {
                if (_existing.SelectedItem is string name) _fileName.Text = name;
            };
            var label = new Label { Content = i18n.I18n.tr("cpsproi18n_newserializableobject_name") };
            DockPanel.SetDock(label, Dock.Top);
            DockPanel.SetDock(_fileName, Dock.Top);
            Content = new DockPanel { MinWidth = 320, Children = { label, _fileName, _existing } };
            Loaded += (s, e) => { _fileName.Focus(); _fileName.SelectAll(); };
        }

        /// <summary>The object to be saved.</summary>
        public ISerializableObject SerializableObject { get; private set; }

        /// <summary>The chosen name, without folder or extension.</summary>
        public string FileName
        {
            get { return _fileName.Text; }
            set { _fileName.Text = value; }
        }

        /// <summary>Lists the names (without extension) of the existing files.</summary>
        public void SetItems(IEnumerable<System.IO.FileInfo> files)
        {
            _existing.ItemsSource = files.Select(f => Path.GetFileNameWithoutExtension(f.Name)).OrderBy(n => n).ToList();
        }

        public IModalControl GetModalHostControl()
        {
            return _modalHost;
        }

        public void SetModalHostControl(IModalControl control)
        {
            _modalHost = control;
        }
    }
}
