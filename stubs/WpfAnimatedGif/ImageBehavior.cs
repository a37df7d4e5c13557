// Stand-in for the WpfAnimatedGif library (not served): shows the image as a still picture.
using System.Windows.Controls;
using System.Windows.Media;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.Source = value;
        }
    }
}
