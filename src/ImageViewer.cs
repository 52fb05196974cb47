/*
 * Full-size view of one image from an ImageSetPanel, painted as the background of mainBorder, with
 * left and right buttons stepping through that set's panels by index.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Media;

namespace VallaLin
{
    /// <summary>
    /// Interaction logic for ImageViewer.xaml
    /// </summary>
    public partial class ImageViewer : UserControl
    {
        private ImageSetPanel imageSetPanel;
        /// <summary>
        /// Index into the set's gridImageSet.Children.
        /// </summary>
        private int currentIndex = 0;
        public ImageViewer()
        {
            InitializeComponent();
        }

        public void ShowImageSetPanelContent(ImageSetPanel panel, int Index)
        {
            // The panel and index are stored even when out of range; the background is cleared
            // first, and the bitmap and arrows change only for a valid index. With 3 images, index
            // 0 hides the left arrow and index 2 hides the right one. A bitmap not yet loaded
            // leaves the background transparent.
            currentIndex = Index;
            imageSetPanel = panel;
            this.mainBorder.Background = Brushes.Transparent;
            if (imageSetPanel != null)
            {
                int count = imageSetPanel.gridImageSet.Children.Count;
                if (count > 0 && currentIndex >= 0 && currentIndex < count)
                {
                    System.Drawing.Bitmap image = ((ImagePanel)imageSetPanel.gridImageSet.Children[currentIndex]).Image;
                    if (image != null)
                    {
                        ImageBrush imageBrush = new ImageBrush(RequestUtils.BitmapToBitmapImage(image));
                        imageBrush.Stretch = Stretch.UniformToFill;
                        this.mainBorder.Background = imageBrush;
                    }
                    this.buttonLeft.Visibility = currentIndex > 0 ? Visibility.Visible : Visibility.Hidden;
                    this.buttonRight.Visibility = currentIndex < count - 1 ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        public void ClearContent()
        {
            // Shows both arrows again; ShowImageSetPanelContent hides them per index.
            this.mainBorder.Background = Brushes.Transparent;
            this.buttonRight.Visibility = Visibility.Visible;
            this.buttonLeft.Visibility = Visibility.Visible;
        }

        public event RoutedEventHandler ButtonCloseClick
        {
            add { this.buttonClose.Click += value; }
            remove { this.buttonClose.Click -= value; }
        }

        private void buttonRight_Click(object sender, RoutedEventArgs e)
        {
            // Hidden arrows keep the index in range; an out-of-range index would leave a blank
            // background and the arrows unchanged.
            this.ShowImageSetPanelContent(this.imageSetPanel, this.currentIndex + 1);
        }

        private void buttonLeft_Click(object sender, RoutedEventArgs e)
        {
            this.ShowImageSetPanelContent(this.imageSetPanel, this.currentIndex - 1);
        }
    }
}
