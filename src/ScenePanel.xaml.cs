/*
 * A card control that shows one render scene as a cover image, a title and a subtitle, with a
 * 1-pixel border shown on mouse hover. Assigning SceneConfig is the entry point: if the scene's
 * JSON is enabled, it fills the image, the titles, the default prompt, the application scene, the
 * mode configs and the styles. The read-only properties then expose these values.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace VallaLin
{
    /// <summary>
    /// ScenePanel.xaml 的交互逻辑
    /// </summary>
    public partial class ScenePanel : UserControl
    {
        string _image_url;
        BitmapImage _image;
        Brush defaultBackground;
        JObject _config;
        /// <summary>
        /// Filled only by the SceneConfig setter. This field and _renderStyles stay null until an
        /// enabled config is assigned.
        /// </summary>
        JObject[] _render_modes_configs;
        string _renderModelApplicationScene;
        string[] _renderStyles;
        
        public ScenePanel()
        {
            InitializeComponent();
            MouseEnter += ScenePanel_MouseEnter;
            MouseLeave += ScenePanel_MouseLeave;
            // The XAML placeholder background is saved so ImageUrl can restore it before showing a
            // new image.
            defaultBackground = imageBorder.Background;
        }

        private void ScenePanel_MouseLeave(object sender, MouseEventArgs e)
        {
            
            // The border thickness toggles between 0 on leave and 1 on enter, giving the hover
            // highlight.
            mainBorder.BorderThickness = new Thickness(0);
        }

        private void ScenePanel_MouseEnter(object sender, MouseEventArgs e)
        {
            mainBorder.BorderThickness = new Thickness(1);
        }

        public string ImageUrl
        {
            set
            {
                // The placeholder is restored first, so it remains if building the new image
                // throws, for example on a malformed URL.
                imageBorder.Background = defaultBackground;
                _image_url = value;
                _image = RequestUtils.GetBitmapImageFromUrl(_image_url);
                ImageBrush brush = new ImageBrush(_image);
                // UniformToFill covers the whole border while keeping the aspect ratio, cropping
                // whichever side overflows.
                brush.Stretch = Stretch.UniformToFill;
                imageBorder.Background = brush;
            }
            get
            {
                return _image_url;
            }
        }

        public BitmapImage Image
        {
            
            get
            {
                return _image;
            }
        }

        public string DefaultPrompt
        {
            get;
            private set;
        }

        public string SceneSubtitle
        {
            get
            {
                return textSceneSubTitle.Text;
            }
            set
            {
                textSceneSubTitle.Text = value;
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

        public string RenderModelApplicationScene
        {
            get
            {
                return _renderModelApplicationScene;
            }
        }
        
        public JObject SceneConfig
        {
            get 
            {
                return _config;
            }
            set
            {
                _config = value;
                // The "enabled" key must exist, and both flags must be true. For a disabled scene,
                // _config is still replaced but every displayed value keeps its previous state.
                if (_config.ContainsKey("enabled") && (bool)_config["enabled"] && (bool)_config["rhino_enabled"])
                {
                    ImageUrl = (string)_config["cover_image"];
                    // Splitting on the parentheses separates title and subtitle. For example,
                    // "Living Room(Modern)" gives title "Living Room" and subtitle "Modern". A
                    // name without "(" sets only the title and leaves the old subtitle.
                    string[] nameParts = ((string)_config["name"]).Split('(');
                    if (nameParts.Length > 0)
                    {
                        SceneTitle = nameParts[0];
                        textSceneTitle.ToolTip = nameParts[0];
                        if (nameParts.Length > 1)
                        {
                            string[] subtitleParts = nameParts[1].Split(')');
                            SceneSubtitle = subtitleParts[0];
                            textSceneSubTitle.ToolTip = subtitleParts[0];
                        }
                    }
                    DefaultPrompt = (string)_config["default_prompt"];
                    _renderModelApplicationScene = (string)_config["render_mode_application_scene"];
                    // Both "render_modes_config" and "render_style_value" must be present as JSON
                    // arrays for these conversions to succeed.
                    _render_modes_configs = _config.GetValue("render_modes_config").ToObject<JObject[]>();
                    _renderStyles = _config.GetValue("render_style_value").ToObject<string[]>();
                }
            }
        }
        
        public JObject[] RenderModesConfigs
        {
            get
            {
                return _render_modes_configs;
            }
        }
        
        public string[] RenderStyles
        {
            get
            {
                return _renderStyles;
            }
        }
    }
}
