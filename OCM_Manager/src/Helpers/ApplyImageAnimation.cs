/*
 * Makes an image visible at full opacity, then fades it out completely over three seconds as soon
 * as the object is constructed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace OCM_Manager.Helpers
{
    internal class ApplyImageAnimation
    {
        public ApplyImageAnimation(Image imgConfirmation)
        {
            imgConfirmation.Visibility = Visibility.Visible;
            imgConfirmation.Opacity = 1;
            // Opacity runs from 1 down to 0, so the image ends invisible.
            var animation = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(3));
            imgConfirmation.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}
