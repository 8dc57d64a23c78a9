using System.Windows;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// Provides the ability to create a binding from a .xaml to somewhere else, e.g. from inside a template.
    /// https://stackoverflow.com/questions/30487778/accessing-datacontext-from-datatemplate 
    /// </summary>
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable requires this override to create clones; without it copying the proxy fails.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        #region Properties
        
        public object Data
        {
            get => GetValue(DataProperty); 
            set => SetValue(DataProperty, value);
        }

        /// <summary>
        /// Because the proxy is a Freezable, it inherits the DataContext when declared in
        /// resources, so template bindings can read Data through it.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        #endregion
    }
}
