/*
 * Shows a user-chosen image in a panel, uploads it and exposes the result to a host that handles
 * the action button. Setting Image displays the bitmap and, when a login screen is attached,
 * uploads it as base64 PNG with that screen's access token and stores the returned URL. Setting
 * UploadedImageUrl instead downloads the bitmap from an existing URL without uploading it again.
 * The delete button clears both the bitmap and the URL and returns to the first tab, so image and
 * uploaded_url always change together.
 */
using Rhino;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaLin
{
    /// <summary>
    /// ActionPanelImageUploader.xaml 的交互逻辑
    /// </summary>
    public partial class ActionPanelImageUploader : UserControl
    {
        public ActionPanelImageUploader()
        {
            InitializeComponent();
        }

        private void setBackgroundImage(Bitmap image)
        {
            // Height follows the image's aspect ratio at the border's current width: a 200x100
            // image in a 300-wide border gets height 150.
            double aspect_rate = 1.0 * image.Height / image.Width;

            // 设置 height
            imageBorder.Height = (aspect_rate * imageBorder.Width);

            // 加载图片
            ImageBrush brush = new ImageBrush(RequestUtils.BitmapToBitmapImage(image));
            brush.Stretch = Stretch.UniformToFill;
            imageBorder.Background = brush;
            // Index 1 is the tab that shows the image; the delete button sets it back to 0.
            tabcontrolMain.SelectedIndex = 1;
        }

        private string uploaded_url = null;
        private Bitmap image = null; // 图片数据，当 ActionButton 按下后，由主程序读取这个图片数据并执行操作
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            tabcontrolMain.SelectedIndex = 0;
            image = null;
            uploaded_url = null; // 在切换图片时，需要把之前上传的图片url失效掉
            imageBorder.Background = null;
        }

        /// <summary>
        /// Handlers are attached directly to the inner actionButton, so subscribers receive that
        /// button as sender.
        /// </summary>
        public event RoutedEventHandler ActionButtonClick
        {
            add
            {
                actionButton.Click += value;
            }
            remove
            {
                actionButton.Click -= value;
            }
        }
        public string Title
        {
            get
            {
                return textSceneTitle.Text;
            }
            set
            {
                textSceneTitle.Text = value;
            }
        }

        public string ActionDescription
        {
            get
            {
                return textActionDescription.Text;
            }
            set
            {
                textActionDescription.Text = value;
            }
        }

        public ImageSource ThumbnailImageSource
        {
            get
            {
                return thumbnailImage.Source;
            }
            set
            {
                thumbnailImage.Source = value;
            }
        }

        public string UploadedImageUrl
        {
            get
            {
                return uploaded_url;
            }
            set
            {
                uploaded_url = value;
                // Only downloads the image; the URL is kept as given even when the download yields
                // null, and then the background stays unchanged.
                image = RequestUtils.GetBitmapFromUrl(value);
                if (image != null)
                {
                    setBackgroundImage(image);
                }

            }
        }


        public Bitmap Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
                uploaded_url = null; // 在切换图片时，需要把之前上传的图片url失效掉
                if (image != null)
                {
                    // Each assignment makes a new random name, so uploading the same bitmap twice
                    // uses two different file names.
                    string file_name = Guid.NewGuid().ToString("N")+".png";
                    setBackgroundImage(image);
                    // If AttachToLoginScreen was not called first, the image is shown but never
                    // uploaded, and UploadedImageUrl stays null.
                    if (loginScreen != null)
                    {
                        uploaded_url = RequestUtils.UploadBase64Image(RequestUtils.BitmapToBase64(image), file_name, loginScreen.userAccessToken);
                    }
                }
            }
        }

        LoginScreen loginScreen = null;
        public void AttachToLoginScreen(LoginScreen loginWindow)
        {
            loginScreen = loginWindow;
        }

    }
}
