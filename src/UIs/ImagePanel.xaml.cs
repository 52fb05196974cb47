/*
 * Shows one generated artwork as a user control. Setting ImageUrl downloads the bitmap, paints it
 * as the border background and hides the spinner. Fail swaps the spinner for an error text and
 * marks the panel so Share and Download do nothing. Tag is expected to hold the artwork's JSON
 * object, whose "id" drives Delete and Share through RequestUtils using the access token of the
 * LoginScreen given to AttatchLoginWindow, so that call has to come before either. The public
 * events pass subscriptions straight to the inner buttons or to the control's own MouseDown, so
 * hosts can wire handlers without touching the XAML children.
 */
using static VallaLin.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Drawing.Rectangle;
using Color = System.Drawing.Color;

namespace VallaLin
{
    /// <summary>
    /// ImagePanel.xaml 的交互逻辑
    /// </summary>
    public partial class ImagePanel : UserControl
    {
        /// <summary>
        /// Supplies userAccessToken for Delete and Share; stays null until AttatchLoginWindow is
        /// called.
        /// </summary>
        LoginScreen screen;
        /// <summary>
        /// Set by Fail and never cleared in this class; once set it blocks Share and the download
        /// button.
        /// </summary>
        bool _failed;
        bool _is_public;
        /// <summary>
        /// The setter updates the share button's tooltip and colour to match; Share flips the
        /// backing field and repaints the button the same way without going through this setter.
        /// </summary>
        public bool IsPublic
        {
            get { return _is_public; }
            set
            {
                _is_public = value;
                this.buttonShare.ToolTip = _is_public ? "Cancel publish" : "Publish to Creations Plaza";
                this.buttonShare.Background = _is_public ? Brushes.MediumPurple : Brushes.Transparent;
            }
        }
        public ImagePanel()
        {
            InitializeComponent();
            // Radius becomes 0.2 of the smaller of Height and Width as they stand now; for
            // example, a 200 by 100 panel gets a radius of 20.
            SpinnerRatio = 0.2;
            // Also records Black as defaultBackground, which ImageUrl restores while a new image
            // loads.
            InnerBackground = Brushes.Black;
            // Lets a DeleteButtonClick handler reach this panel through the sending button's Tag.
            this.buttonDelete.Tag = this;
            _failed = false;
        }
        public void AttatchLoginWindow(LoginScreen window)
        {
            this.screen = window;
        }
        public bool WithToolbar
        {
            get
            {
                return this.panelToolbar.Visibility == Visibility.Visible;
            }
            set
            {
                if (value)
                {
                    this.panelToolbar.Visibility = Visibility.Visible;
                }
                else
                {
                    this.panelToolbar.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Handlers attach directly to the inner button, so the sender they receive is
        /// buttonSetRefer, not this panel.
        /// </summary>
        public event RoutedEventHandler SetAsReferImageButtonClick
        {
            add
            {
                this.buttonSetRefer.Click += value;
            }
            remove
            {
                this.buttonSetRefer.Click -= value;
            }
        }
        public event MouseButtonEventHandler ImageMouseDown
        {
            add
            {
                this.MouseDown += value;
            }
            remove
            {
                this.MouseDown -= value;
            }
        }
        public event RoutedEventHandler DeleteButtonClick
        {
            add
            {
                this.buttonDelete.Click += value;
            }
            remove
            {
                this.buttonDelete.Click -= value;
            }
        }
        /// <summary>
        /// Measured against the smaller side of the control; the getter divides the current radius
        /// by that side, so the ratio it returns changes if the control is resized after the ratio
        /// was set.
        /// </summary>
        public double SpinnerRatio
        {
            get
            {
                double small_wh = this.Height > this.Width ? this.Width : this.Height;
                return this.spinner.SpinnerRadius / small_wh;
            }
            set
            {
                double small_wh = this.Height > this.Width ? this.Width : this.Height;
                this.spinner.SpinnerRadius = small_wh * value;
            }
        }
        public double InnerSpinnerRadius
        {
            get
            {
                return this.spinner.SpinnerRadius;
            }
            set
            {
                this.spinner.SpinnerRadius = value;
            }
        }
        public Brush InnerBackground
        {
            get
            {
                return this.mainBorder.Background;
            }
            set
            {
                this.mainBorder.Background = value;
                // Kept so that ImageUrl can put this brush back before each new download replaces
                // it with an image brush.
                this.defaultBackground = value;
            }
        }
        Brush defaultBackground;
        /// <summary>
        /// Setting this resets the panel to its loading look (no bitmap, default background,
        /// spinner visible). Unless the value is null, it then fetches the bitmap on the calling
        /// thread. A null URL leaves the panel in the loading state.
        /// </summary>
        public string ImageUrl
        {
            get => _image_url;
            set
            {
                Image = null; // clear bitmap

                this.mainBorder.Background = defaultBackground;
                this.spinner.Visibility = Visibility.Visible;
                _image_url = value;
                if (_image_url == null) return;

                // request image from url
                Image = RequestUtils.GetBitmapFromUrl(_image_url);

                // The GDI+ bitmap is turned into a WPF image source so it can back a brush;
                // Uniform keeps its aspect ratio inside the border.
                var bg = new ImageBrush(RequestUtils.BitmapToBitmapImage(Image));
                bg.Stretch = Stretch.Uniform;
                this.mainBorder.Background = bg;

                this.spinner.Visibility = Visibility.Hidden;
                this.mainBorder.BorderThickness = new Thickness(0);
                DispatcherHelper.DoEvents();
            }
        }
        private string _image_url;

        /// <summary>
        /// Null while loading or after a null URL; buttonDownload_Click checks this to tell whether
        /// the picture is ready to save.
        /// </summary>
        public Drawing.Bitmap Image { get; private set; }

        /// <summary>
        /// Sends a delete request for the "id" in Tag and does nothing if Tag is null or has no
        /// "id". The cast throws if Tag holds anything other than a JObject. This method does not
        /// remove the panel from its parent.
        /// </summary>
        public void Delete()
        {
            if (this.Tag != null)
            {
                var json = (JObject)this.Tag;
                if (json.ContainsKey("id"))
                {
                    RequestUtils.DeleteArtwork(json["id"].ToString(), screen.userAccessToken);
                }
            }
        }
        /// <summary>
        /// Requests the opposite of the current public state (a private artwork is sent true), then
        /// flips the local flag and the button's look.
        /// </summary>
        public void Share()
        {
            if (_failed) return;
            if (this.Tag != null)
            {
                var json = (JObject)this.Tag;
                if (json.ContainsKey("id"))
                {
                    RequestUtils.ShareArtwork(json["id"].ToString(), !_is_public, screen.userAccessToken);
                    this._is_public = !this._is_public;
                    this.buttonShare.ToolTip = _is_public ? "Cancel publish" : "Publish to Creations Plaza";
                    this.buttonShare.Background = _is_public ? Brushes.MediumPurple : Brushes.Transparent;
                }
            }
        }
        /// <summary>
        /// Shows the message in place of the spinner and sets _failed, which later Share and
        /// download clicks check.
        /// </summary>
        public void Fail(string message)
        {
            this.textMessage.Text = message;
            this.textMessage.Visibility = Visibility.Visible;
            this.spinner.Visibility = Visibility.Hidden;
            this._failed = true;
        }
        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {
            if (_failed) return;
            if (Image == null)
            {
                System.Windows.MessageBox.Show("Waiting pictures to load.");
            }
            else
            {
                Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog();
                dialog.Description = "Please select a path";
                if (dialog.ShowDialog() == Forms.DialogResult.OK)
                {
                    // Each save gets a fresh GUID file name, so repeated downloads into the same
                    // folder never overwrite each other; the PNG is written from the bitmap
                    // already held, not downloaded again.
                    var path = dialog.SelectedPath + "/" + Guid.NewGuid().ToString() + "_generated.png";
                    try
                    {
                        Image.Save(path, Drawing.Imaging.ImageFormat.Png);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Save failed: " + ex.Message);
                        return;
                    }

                    MessageBox.Show("Successfully Saved");
                    // Also writes a confirmation to the Rhino command line.
                    Rhino.RhinoApp.WriteLine("[IxleZo Scene Render] -----Successfully Saved----- ");
                }
            }
        }

        private void buttonShare_Click(object sender, RoutedEventArgs e)
        {
            Share();
        }
    }
}
