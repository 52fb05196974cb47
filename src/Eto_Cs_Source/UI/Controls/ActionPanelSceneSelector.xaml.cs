/*
 * Builds a scene selector from JSON configs. RenderModesConfigs shows one radio button per
 * recognised render_mode, attaches that config as the button's DataContext, and checks the first
 * one. Checking a mode loads its slider defaults and records CurrentRenderMode; the customized
 * mode also reveals both sliders. RenderStyleConfigs fills the style combo box with the enabled
 * entries, and RenderStyles then filters and selects among those items, so RenderStyleConfigs must
 * be assigned before RenderStyles.
 */
using Newtonsoft.Json.Linq;
using Rhino;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VallaLin
{
    /// <summary>
    /// ActionPanelSceneSelector.xaml 的交互逻辑
    /// </summary>
    public partial class ActionPanelSceneSelector : UserControl
    {
        /// <summary>
        /// Holds the render-mode configs as last assigned. Each recognised entry also becomes the
        /// DataContext of its radio button, where the Checked handlers read it.
        /// </summary>
        private JObject[] _render_modes_configs;

        private JObject[] _render_style_configs;
        private string[] _renderStyles;

        public string RenderModeApplicationScene = null;
        public ActionPanelSceneSelector()
        {
            InitializeComponent();
            this.DataContext = this;
            // The slider grids start collapsed and appear only while the customized mode is
            // checked.
            gridBackgroundSetting.Visibility = Visibility.Collapsed;
            gridStyleSetting.Visibility = Visibility.Collapsed;
        }

        public string CurrentRenderMode { get; private set; }

        /// <summary>
        /// Subscriptions are passed straight to the action button's Click, so a handler receives
        /// that button as sender, not this control.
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
        /// <summary>
        /// Only the accuracy and imagine buttons are wired here, so a handler added through this
        /// event does not see the customized button being checked.
        /// </summary>
        public event RoutedEventHandler ModeButtonChecked
        {
            add
            {
                radioButtonAccuracy.Checked += value;
                radioButtonImagine.Checked += value;
            }
            remove
            {
                radioButtonAccuracy.Checked -= value;
                radioButtonImagine.Checked -= value;
            }
        }

        public string ThumbnailImageUrl
        {
            set
            {
                ImageBrush brush = new ImageBrush(RequestUtils.GetBitmapImageFromUrl(value));
                // UniformToFill scales the image to cover the whole border and crops whatever
                // overflows.
                brush.Stretch = Stretch.UniformToFill;
                thumbnailBorder.Background = brush;
            }
        }

        public BitmapImage ThumbnailImage
        {
            set
            {
                ImageBrush brush = new ImageBrush(value);
                brush.Stretch = Stretch.UniformToFill;
                thumbnailBorder.Background = brush;
            }
        }

        public string SceneTitle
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

        private void radioButtonRenderMode_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            JObject val = (JObject)rb.DataContext;
            // Config defaults are fractions scaled to whole slider units, and the int cast
            // truncates: a struct_default_value of 0.357 gives 35.7, which sets the slider to 35.
            sliderBackgroundSetting.Value = (int)(((double)val["struct_default_value"]) * 100);
            sliderStyleSetting.Value = (int)(((double)val["style_default_value"]) * 100);
            CurrentRenderMode = (string)rb.Tag;
        }

        private void radioButtonCustomized_Checked(object sender, RoutedEventArgs e)
        {
            // Reuses the common handler to load slider defaults and record the mode before showing
            // both sliders.
            radioButtonRenderMode_Checked(sender, e);
            gridStyleSetting.Visibility = Visibility.Visible;
            gridBackgroundSetting.Visibility = Visibility.Visible;
        }

        private void radioButtonCustomized_Unchecked(object sender, RoutedEventArgs e)
        {
            gridBackgroundSetting.Visibility = Visibility.Collapsed;
            gridStyleSetting.Visibility = Visibility.Collapsed;
        }

        public JObject[] RenderStyleConfigs
        {
            get { return _render_style_configs; }
            set
            {
                // FindResource throws if this style key cannot be found in the resources.
                var myStyle = (System.Windows.Style)this.FindResource("MyComboBoxItemStyle");
                _render_style_configs = value;
                // The items are rebuilt from scratch, which discards any earlier RenderStyles
                // filtering, so RenderStyles must be applied again after new configs.
                comboRenderStyle.Items.Clear();
                foreach (var cfg in _render_style_configs)
                {
                    // Disabled entries are skipped. The Tag keeps the style value that
                    // RenderStyles matches against, and the Content shows the name.
                    if ((bool) cfg["enabled"])
                    {
                        var item = new ComboBoxItem
                        {
                            Tag = (string) cfg["value"],
                            Content = (string) cfg["name"],
                            Style = myStyle
                        };
                        comboRenderStyle.Items.Add(item);
                    }
                }
            }
        }

        public JObject[] RenderModesConfigs
        {
            get
            {
                return _render_modes_configs;
            }
            set
            {
                _render_modes_configs = value;
                // All three buttons start hidden, and only modes present in the array become
                // visible. A render_mode key not handled by the switch is ignored.
                radioButtonAccuracy.Visibility = Visibility.Hidden;
                radioButtonImagine.Visibility = Visibility.Hidden;
                radioButtonCustomized.Visibility = Visibility.Hidden;
                // checkSet makes the first recognised mode in array order the checked one; for
                // example, [IMAGINE_RENDER, STRICT_RENDER] checks imagine. DataContext is assigned
                // before IsChecked, so it already holds this config when Checked fires. If that
                // button is already checked, no Checked event fires and the sliders keep their
                // values.
                bool checkSet = true;
                foreach (JObject rm in value)
                {
                    string render_mode_key = (string)rm["render_mode"];
                    switch (render_mode_key)
                    {
                        case "STRICT_RENDER":
                            
                            radioButtonAccuracy.Visibility = Visibility.Visible;
                            radioButtonAccuracy.DataContext = rm;
                            
                            if (checkSet)
                            {
                                checkSet = false;
                                radioButtonAccuracy.IsChecked = true;
                                // The mode is recorded from the config key here as well as from
                                // the button's Tag in the Checked handler.
                                CurrentRenderMode = render_mode_key;
                            }
                            
                            break;
                        case "IMAGINE_RENDER":
                            radioButtonImagine.Visibility = Visibility.Visible;
                            radioButtonImagine.DataContext = rm;
                            if (checkSet)
                            {
                                checkSet = false;
                                radioButtonImagine.IsChecked = true;
                                CurrentRenderMode = render_mode_key;
                            }

                            break;
                        case "CUSTOMIZED_RENDER":
                            radioButtonCustomized.Visibility = Visibility.Visible;
                            radioButtonCustomized.DataContext = rm;
                            if (checkSet)
                            {
                                checkSet = false;
                                radioButtonCustomized.IsChecked = true;
                                CurrentRenderMode = render_mode_key;
                            }
                            break;
                    }
                }
            }
        }
        public string[] RenderStyles
        {
            get { return _renderStyles; }
            set 
            {
                _renderStyles = value;
                // Only the first matching item in combo-box order is selected, not the first in
                // array order; for example, with items tagged a, b, c and a value of [c, b], b is
                // selected. If nothing matches, the current selection is left as it is. A null
                // array makes Array.IndexOf throw.
                bool select = true;
                //遍历所有的ComboBoxItem
                foreach (ComboBoxItem item in comboRenderStyle.Items)
                {
                    //检查Tag是否在_renderStyles数组中
                    if (Array.IndexOf(value, item.Tag) > -1)
                    {
                        //如果在，设置item为可见,且为第一个itme
                        item.Visibility = Visibility.Visible;
                        if (select)
                        {
                            item.IsSelected = true;
                        }
                        select = false;
                    }
                    else
                    {
                        //如果不在，设置为不可见
                        item.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
    }
}
