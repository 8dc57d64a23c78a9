/*
 * Builds menu items for the choices of a setting in the current user profile config. Assigning a
 * new Category to the list clears it and adds one item per choice of the config node with that
 * name. Each item builds its translated Header from category and id, reports IsSelected by
 * comparing the setting's current value with its id, and writes its id to the setting when
 * selected. Both classes take the profile config when they are constructed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CPSProUI.QuestionEditor
{
    [System.Windows.Markup.ContentProperty]
    public class OptionButtonItems : List<OptionButtonItem>, System.ComponentModel.INotifyPropertyChanged
    {
        private string _category;

        private readonly Prinonia.Core.Config.IConfig _config = Global.UserProfileManager.CurrentProfile.Config;

        public OptionButtonItems()
        {
            PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(NewQuestionOptions_PropertyChanged);
        }

        /// <summary>
        /// The list listens to its own PropertyChanged, so a "SelectedIndex" notification (compared
        /// case-insensitively) is followed by one for "SelectedItem".
        /// </summary>
        private void NewQuestionOptions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "SelectedIndex", true) == 0)
                OnPropertyChanged("SelectedItem");
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        #endregion

        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                // Assigning the same category does nothing. A new one rebuilds the list from the
                // node's choices, leaves it empty if the node is missing, and still announces
                // "Category". List<T> itself raises no collection-change events, so that
                // notification is how bindings learn the items changed.
                if (_category != value)
                {
                    _category = value;
                    this.Clear();
                    Prinonia.Core.Config.IConfigNode node = _config.GetNode(_category);
                    if (node != null)
                    {
                        foreach (string choice in node.Choices)
                        {
                            this.Add(new OptionButtonItem(_category, choice));
                        }
                    }
                    OnPropertyChanged("Category");
                }
            }
        }
    }

    /// <summary>
    /// Represents a menu item that is linked directly into the IConfig for behavior/responses type.
    /// </summary>
    public class OptionButtonItem : System.Windows.Controls.MenuItem, System.ComponentModel.INotifyPropertyChanged
    {
        private string _category;
        private string _id;

        private readonly Prinonia.Core.Config.IConfig _config = Global.UserProfileManager.CurrentProfile.Config;

        public OptionButtonItem( string category, string id)
        {
            // These go through the setters, so Text, IsSelected and the property name are each
            // announced, although no listener is attached yet during construction.
            Category = category;
            Id = id;
        }

        public OptionButtonItem()
        {
            _category = String.Empty;
            _id = string.Empty;
        }
        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                if (_category != value)
                {
                    _category = value;
                    OnPropertyChanged("Text");
                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("Category");
                }
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("Text");
                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("Id");
                }
            }
        }

        public string Header
        {
            // Dots in the category become underscores in the lookup key; for example, category
            // "questions.behavior" with id "yes" looks up "cpsproi18n_questions_behavior_yes".
            get
            {
                // I18N:OptionButtonItem way to do local string lookups for this menu item wrapper object.
                return CPSProUI.i18n.I18n.tr(string.Format("cpsproi18n_{0}_{1}", Category.Replace('.', '_'), Id));
            }
        }

        public virtual bool IsSelected
        {
            get
            {
                // Case-insensitive comparison; a setting value that is not a string becomes null
                // and never matches a non-null id.
                return string.Compare(_config.GetValue(_category) as string, Id, true) == 0;
            }
            set
            {
                // Acts only when turning the item on while it is not already selected; assigning
                // false writes nothing.
                if (!IsSelected & value)
                {
                    _config.SetValue(_category, Id);
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
