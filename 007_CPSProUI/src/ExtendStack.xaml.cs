/*
 * Extends StackPanel with just a bindable HasItemsOffScreen flag that defaults to false. Neither
 * its change callback nor the OnInitialized override adds behaviour, and nothing here computes the
 * flag, so it holds whatever a binding or caller assigns.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    public class ExtendStack : StackPanel
    {
        public ExtendStack()
        {
            
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        #region public dependency properties
        #region HasItemsOffScreen

        public static DependencyProperty HasItemsOffScreenProperty =
            DependencyProperty.Register("HasItemsOffScreen", typeof(bool), typeof(ExtendStack),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnHasItemsOffScreenChanged)));

        public bool HasItemsOffScreen
        {
            get { return (bool)GetValue(HasItemsOffScreenProperty); }
            set { SetValue(HasItemsOffScreenProperty, value); }
        }
        private static void OnHasItemsOffScreenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
        #endregion
    }
}
