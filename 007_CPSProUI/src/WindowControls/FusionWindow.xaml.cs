/*
 * Extends Window with four dependency properties: three flags for the minimize, maximize and close
 * buttons and a gutter thickness. The class only stores these values, so styles, templates and
 * bindings can read and set them; nothing here draws anything.
 */
namespace CPSProUI.WindowControls
{
    using System.Windows;

    public class FusionWindow : Window
    {

          /// <summary>
          /// Each CLR property only calls GetValue or SetValue, so values set by bindings or styles
          /// through the registered property bypass these accessors.
          /// </summary>
          public bool ShowMinimizeButton
        {
            get { return (bool)GetValue(ShowMinimizeButtonProperty); }
            set { SetValue(ShowMinimizeButtonProperty, value); }
        }

        public bool ShowMaximizeButton
        {
            get { return (bool)GetValue(ShowMaximizeButtonProperty); }
            set { SetValue(ShowMaximizeButtonProperty, value); }
        }

        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        public Thickness GutterThickness
        {
            get { return (Thickness)GetValue(GutterThicknessProperty); }
            set { SetValue(GutterThicknessProperty, value); }
        }

        /// <summary>
        /// Registered names must match the CLR property names for XAML and bindings to resolve
        /// them; minimize and maximize default to false and close to true.
        /// </summary>
        public static DependencyProperty ShowMinimizeButtonProperty = DependencyProperty.Register("ShowMinimizeButton", typeof(bool), typeof(FusionWindow), new UIPropertyMetadata(false));
        public static DependencyProperty ShowMaximizeButtonProperty = DependencyProperty.Register("ShowMaximizeButton", typeof(bool), typeof(FusionWindow), new UIPropertyMetadata(false));
        public static DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register("ShowCloseButton", typeof(bool), typeof(FusionWindow), new UIPropertyMetadata(true));
        /// <summary>
        /// Thickness takes left, top, right and bottom, so the default gutter is 10 on the left,
        /// right and bottom and 0 on top.
        /// </summary>
        public static DependencyProperty GutterThicknessProperty = DependencyProperty.Register("GutterThickness", typeof(Thickness), typeof(FusionWindow), new UIPropertyMetadata(new Thickness(10, 0, 10, 10)));

    }
}
