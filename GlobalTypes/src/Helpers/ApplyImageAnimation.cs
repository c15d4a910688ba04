/*
 * Constructing the class starts a fade of an image from fully opaque to fully transparent.
 */
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace GlobalTypes.Helpers
{
    public class ApplyImageAnimation
    {
        public ApplyImageAnimation(Image img, double seconds = 3)
        {
            img.Visibility = System.Windows.Visibility.Visible;
            img.Opacity = 1;
            // The animation runs from 1 to 0 over the given seconds, so the default of 3 gives a
            // three-second fade.
            DoubleAnimation anim = new DoubleAnimation(1, 0, System.TimeSpan.FromSeconds(seconds));
            img.BeginAnimation(Image.OpacityProperty, anim);
        }
    }
}
