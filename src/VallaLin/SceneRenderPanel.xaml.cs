/*
 * Gates the panel's toolbar and side panels behind a login overlay. Once login succeeds, it
 * fetches a render-mode configuration, turns it into category, subcategory and scene selector
 * buttons, and lists the user's generated images on the right one page at a time.
 * LoginWindow_LoginSuccess drives LoadingConfigs, which fills sceneConfigs and categories and then
 * builds radio buttons whose Checked handlers cascade down to scene panels. Captured viewport
 * images, the settings and the chosen scene feed buttonGenerate_Click, which submits a generation
 * request and reloads the list. A timer refreshes image sets whose tasks are still running, and
 * _stackpanel_right_main_modifying_flag tells that refresh to skip or stop while the right-hand
 * stack is being changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;
using Rhino.Commands;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Ink;
using System.Reflection;
using static VallaLin.Common;
using System.Drawing;

namespace VallaLin
{
    /// <summary>
    /// SceneRenderPanel.xaml 的交互逻辑
    /// </summary>
    public partial class SceneRenderPanel : UserControl
    {
        /// <summary>
        /// Ticks every five seconds once started. It is started whenever a loaded or newly
        /// submitted task is unfinished, and stopped once every listed task is FINISHED or FAILED.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Shared session holder. Its access token and user info are read by every request here,
        /// and it is handed to the action controls, the image set panels and the waterfall loader.
        /// </summary>
        LoginScreen loginWindow;
        Bitmap lineartImage;
        Bitmap segmentImage;

        /// <summary>
        /// URL returned when the lineart capture is uploaded. buttonGenerate_Click sends it only
        /// together with a segment URL.
        /// </summary>
        string lineartImageUploadedUrl;

        /// <summary>
        /// Keyed by each config's render_mode_application_scene and holding only configs with
        /// rhino_enabled true. LoadingConfigs rebuilds it after each login.
        /// </summary>
        private Dictionary<string, JObject> sceneConfigs = new Dictionary<string, JObject>();
        /// <summary>
        /// Category name mapped to its subcategories, each subcategory name mapped to the scene
        /// names it lists.
        /// </summary>
        private Dictionary<string, Dictionary<string, string[]>> categories = new Dictionary<string, Dictionary<string, string[]>>();

        /// <summary>
        /// Set when a scene panel is clicked. buttonGenerate_Click reads its render application
        /// scene.
        /// </summary>
        private ScenePanel currentScenePanel;
        private string currentRenderMode;
        /// <summary>
        /// Every handler subscribed through ScenePanelMouseLeftButtonDown, kept so CreateScenePanel
        /// can attach them to scene panels built later.
        /// </summary>
        private List<MouseButtonEventHandler> mouseButtonEventHandlers = new List<MouseButtonEventHandler>();

        /// <summary>
        /// Replaced by a new loader on every full refresh, so paging always restarts from the first
        /// page.
        /// </summary>
        private DetailPageWaterfallLoader waterfallLoader;
        private string currentCategoryName;
        /// <summary>
        /// True while code is adding or removing children of stackPaneRightMain.
        /// ReloadUnfinishedArtwork checks it so a timer tick does not walk the list mid-change.
        /// </summary>
        private bool _stackpanel_right_main_modifying_flag = false;

        /// <summary>
        /// The login overlay spans both grid rows and columns with Z-index 999, so it covers the
        /// whole panel. The side panels and toolbar stay hidden until LoadingConfigs shows them.
        /// The timer is only configured here, not started.
        /// </summary>
        public SceneRenderPanel(uint docSn)
        {
            InitializeComponent();

            this.timer.Interval = new TimeSpan(0, 0, 5);
            this.timer.Tick += new EventHandler(Timer_Tick);
            this.loginWindow = new LoginScreen();
            this.loginWindow.HorizontalAlignment = HorizontalAlignment.Center;
            this.loginWindow.VerticalAlignment = VerticalAlignment.Center;
            this.loginWindow.LoginSuccess += new LoginSuccessEventHandler(this.LoginWindow_LoginSuccess);
            this.mainGrid.Children.Add(this.loginWindow);
            this.loginWindow.SetValue(Grid.ColumnSpanProperty, 2);
            this.loginWindow.SetValue(Grid.RowSpanProperty, 2);
            this.loginWindow.SetValue(Panel.ZIndexProperty, 999);
            // Goes through the custom event accessor below, so the handler is recorded and later
            // reaches every scene panel that CreateScenePanel builds.
            this.ScenePanelMouseLeftButtonDown += new MouseButtonEventHandler(this.SceneRenderPanel_ScenePanelMouseLeftButtonDown);
            this.tabcontrolLeftPanel.Visibility = System.Windows.Visibility.Hidden;
            this.borderRightPanel.Visibility = System.Windows.Visibility.Hidden;
            this.topPanelToolbar.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Refreshes only while the right tab control is visible and showing the list tab (index
        /// 0). Ticks during logout or while the image viewer tab is open do nothing.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            if (this.tabcontrolRightPanel.Visibility == System.Windows.Visibility.Visible && this.tabcontrolRightPanel.SelectedIndex == 0)
            {
                this.ReloadUnfinishedArtwork();
            }
        }

        /// <summary>
        /// Shows spendable balances as total minus frozen, for example credit 120 with
        /// freeze_credit 20 shows 100. A reward above 99999999 is shown as "Unlimited" instead.
        /// After the balances, the configuration is loaded.
        /// </summary>
        private void LoginWindow_LoginSuccess(object sender, LoginSuccessEventArgs args)
        {
            this.textKubi.Text = (this.loginWindow.userInfo.credit - this.loginWindow.userInfo.freeze_credit).ToString();
            this.textMianfeibi.Text = this.loginWindow.userInfo.reward > 99999999 ? "Unlimited" : (this.loginWindow.userInfo.reward - this.loginWindow.userInfo.freeze_reward).ToString();
            this.LoadingConfigs();
        }

        /// <summary>
        /// Re-fetches user info through the login window before recomputing the same balance text
        /// as after login.
        /// </summary>
        private void RefreshUserCredit()
        {
            this.loginWindow.RefreshUserInfo();
            this.textKubi.Text = (this.loginWindow.userInfo.credit - this.loginWindow.userInfo.freeze_credit).ToString();
            this.textMianfeibi.Text = this.loginWindow.userInfo.reward > 99999999 ? "Unlimited" : (this.loginWindow.userInfo.reward - this.loginWindow.userInfo.freeze_reward).ToString();
        }

        /// <summary>
        /// Returns the panel to its pre-login state and clears the session fields so later requests
        /// carry no token. Hiding the detail page also makes Timer_Tick skip its refresh, because
        /// it requires the right tab control to be visible.
        /// </summary>
        private void Logout()
        {
            this.textKubi.Text = "";
            this.textMianfeibi.Text = "";
            this.tabcontrolRightPanel.SelectedIndex = 0;
            HideArtworkDetailPage();
            this.ClearScenes();
            this.tabcontrolLeftPanel.Visibility = System.Windows.Visibility.Hidden;
            this.borderRightPanel.Visibility = System.Windows.Visibility.Hidden;
            this.topPanelToolbar.Visibility = System.Windows.Visibility.Hidden;
            this.loginWindow.userAccessToken = null;
            this.loginWindow.userId = null;
            this.loginWindow.userInfo = null;
            this.loginWindow.textboxEmail.Text = "Email";
            this.loginWindow.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Copies the clicked scene's thumbnail, title and render configuration into the scene
        /// selector and switches the left tabs to index 1, the settings page. DoEvents pumps the
        /// dispatcher so the switch is drawn at once.
        /// </summary>
        private void SetSceneRender(ScenePanel currentScenePanel)
        {
            this.sceneSelectorAction.ThumbnailImage = currentScenePanel.Image;
            this.sceneSelectorAction.SceneTitle = currentScenePanel.SceneTitle;
            this.sceneSelectorAction.RenderModeApplicationScene = currentScenePanel.RenderModelApplicationScene;
            this.sceneSelectorAction.RenderModesConfigs = currentScenePanel.RenderModesConfigs;
            this.sceneSelectorAction.RenderStyles = currentScenePanel.RenderStyles;

            // With no default prompt, the description box keeps its text and only receives focus,
            // the negative box being focused last. Otherwise the default prompt replaces whatever
            // was typed.
            if (currentScenePanel.DefaultPrompt == null || currentScenePanel.DefaultPrompt.Length == 0) {
                this.descriptionAction.textboxDescription.Focus();
                this.descriptionAction.textboxNegativeDescription.Focus();
            }
            else {
                this.descriptionAction.textboxDescription.Text = currentScenePanel.DefaultPrompt;
            }

            this.tabcontrolLeftPanel.SelectedIndex = 1;
            DispatcherHelper.DoEvents();
        }

        private void SceneRenderPanel_ScenePanelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
                // Remembers the clicked scene so Generate knows which render application scene to
                // request.
                this.currentScenePanel = (ScenePanel)e.Source;
                this.SetSceneRender(this.currentScenePanel);
        }

        /// <summary>
        /// Each new panel gets every handler recorded so far. This makes subscriptions made before
        /// the scene list existed still apply.
        /// </summary>
        private ScenePanel CreateScenePanel(JObject sceneConfig)
        {
            ScenePanel item = new ScenePanel();
            item.HorizontalAlignment = HorizontalAlignment.Center;
            item.Margin = new Thickness(0, 5, 0, 5);
            item.SceneConfig = sceneConfig;

            foreach (MouseButtonEventHandler handler in this.mouseButtonEventHandlers)
            {
                item.MouseLeftButtonDown += handler;
            }
            return item;
        }

        /// <summary>
        /// Custom accessor: add attaches the handler to scene panels already in the selector and
        /// records it for panels created later. If enumerating the children throws
        /// InvalidOperationException, the remaining existing panels are skipped but the handler is
        /// still recorded. Remove mirrors this in reverse.
        /// </summary>
        public event MouseButtonEventHandler ScenePanelMouseLeftButtonDown
        {
            add
            {
                try
                {
                    foreach (UIElement child in this.stackPanelSceneSelector.Children)
                    {
                        if (typeof(ScenePanel).IsInstanceOfType(child))
                        {
                            ((ScenePanel)child).MouseLeftButtonDown += value;
                        }
                    }
                }
                catch (System.InvalidOperationException) { }
                this.mouseButtonEventHandlers.Add(value);
            }
            remove
            {
                try
                {
                    foreach (UIElement child in this.stackPanelSceneSelector.Children)
                    {
                        if (typeof(ScenePanel).IsInstanceOfType(child))
                        {
                            ((ScenePanel)child).MouseLeftButtonDown -= value;
                        }
                    }
                }
                catch (System.InvalidOperationException) { }
                this.mouseButtonEventHandlers.Remove(value);
            }
        }

        /// <summary>
        /// Adds one panel at the bottom of the right-hand stack for one task's images. It adds
        /// nothing when the task is null, lacks render_mode_argument, has that value empty, or when
        /// imageSet is null or empty.
        /// </summary>
        private void GenerateImageSetPanel(List<JObject> imageSet, JObject Task, bool task_finished)
        {
            if (Task == null)
            {
                return;
            }

            if (!Task.ContainsKey("render_mode_argument"))
            {
                return;
            }
            JToken render_mode_argument = Task.GetValue("render_mode_argument");
            if (render_mode_argument == null || !render_mode_argument.HasValues)
            {
                return;
            }
            if (imageSet != null && imageSet.Count > 0)
            {
                ImageSetPanel item = new ImageSetPanel();
                item.Margin = new Thickness(5);
                this.stackPaneRightMain.Children.Add(item);
                item.ImagesJObjects = imageSet.ToArray();

                // Delete buttons are wired only for finished tasks, so images of a running task
                // cannot be deleted from here.
                if (task_finished)
                {
                    item.DeleteAllButtonClick += new RoutedEventHandler(this.ImageSetPanel_DeleteAllButtonClick);
                    item.DeleteOneButtonClick += new RoutedEventHandler(this.ImageSetPanel_DeleteOneButtonClick);
                }
                item.SetAsReferImageButtonsClick += new RoutedEventHandler(this.ImageSetPanel_SetAsReferImageButtonsClick);
                item.ImagesMouseDown += new MouseButtonEventHandler(this.ImageSetPanel_ImagesMouseDown);
                // The copy button's DataContext points back at its panel so the shared click
                // handler can find which set was clicked.
                item.buttonCopy.DataContext = item;
                item.buttonCopy.Click += new RoutedEventHandler(ImageSetPanel_ButtonCopy_Click);

                item.AttatchLoginWindow(this.loginWindow);
            }
        }

        /// <summary>
        /// Puts the set's title text into the prompt box so the same description can be reused.
        /// </summary>
        private void ImageSetPanel_ButtonCopy_Click(object sender, RoutedEventArgs e)
        {
            ImageSetPanel imageSetPanel = (ImageSetPanel)(sender as Button).DataContext;
            this.descriptionAction.textboxDescription.Text = imageSetPanel.textTitle.Text;
        }

        /// <summary>
        /// The panel is found through the button's DataContext. It is removed from the stack only
        /// after its last image is gone, and the flag is raised around the removal so a timer
        /// refresh does not enumerate a changing collection.
        /// </summary>
        private void ImageSetPanel_DeleteOneButtonClick(object sender, RoutedEventArgs e)
        {
            ImageSetPanel imageSetPanel = (ImageSetPanel)(sender as Button).DataContext;
            if (imageSetPanel != null)
            {
                if (imageSetPanel.gridImageSet.Children.Count == 0)
                {
                    this._stackpanel_right_main_modifying_flag = true;
                    this.stackPaneRightMain.Children.Remove(imageSetPanel);
                    this._stackpanel_right_main_modifying_flag = false;
                }
            }
        }

        private void ImageSetPanel_ImagesMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Raised by the image set panel itself, so the sender is the panel. The viewer opens
            // only when an image in it is selected.
            ImageSetPanel imageSetPanel = (ImageSetPanel)sender;

            if (imageSetPanel == null)
            {
                return;
            }

            if (imageSetPanel.SelectedImagePanel != null)
            {
                this.ShowImageViewerWithContent(imageSetPanel);
            }
        }

        /// <summary>
        /// Makes the selected image the reference image for the next generation. The left tabs must
        /// be on index 1, the page SetSceneRender opens after a scene is chosen, or the user is
        /// told to pick a scene and nothing changes.
        /// </summary>
        private void ImageSetPanel_SetAsReferImageButtonsClick(object sender, RoutedEventArgs e)
        {
            ImageSetPanel imageSetPanel = (ImageSetPanel)sender;

            if (imageSetPanel == null)
            {
                return;
            }

            if (imageSetPanel.SelectedImagePanel != null)
            {
                if (this.tabcontrolLeftPanel.SelectedIndex != 1)
                {
                    System.Windows.MessageBox.Show("Please select a render scene first.");
                    return;
                }

                this.imageUploadAction.UploadedImageUrl = imageSetPanel.SelectedImagePanel.ImageUrl;
            }
        }

        /// <summary>
        /// Asks for confirmation first. Unlike single delete, the panel comes from the button's
        /// Tag. Images are deleted and the panel is removed with the modifying flag raised.
        /// </summary>
        private void ImageSetPanel_DeleteAllButtonClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult messageBoxResult = MessageBox.Show("Are you sure to delete all images in this set?", "Caution", MessageBoxButton.YesNo);
            if (messageBoxResult != MessageBoxResult.Yes)
            {
                return;
            }
            ImageSetPanel imageSetPanel = (ImageSetPanel)(sender as Button).Tag;
            if (imageSetPanel != null)
            {
                this._stackpanel_right_main_modifying_flag = true;
                imageSetPanel.DeleteImages();
                this.stackPaneRightMain.Children.Remove(imageSetPanel);
                this._stackpanel_right_main_modifying_flag = false;
            }
        }

        /// <summary>
        /// Switches the left tabs back to the scene list before emptying it.
        /// </summary>
        private void ClearScenes()
        {
            this.tabcontrolLeftPanel.SelectedIndex = 0;
            this.stackPanelSceneSelector.Children.Clear();
        }

        /// <summary>
        /// Names missing from sceneConfigs are skipped silently. For example, ["a","b"] where only
        /// "b" is rhino-enabled yields one panel. DoEvents after each panel lets the list appear
        /// progressively.
        /// </summary>
        private void LoadScenes(string[] sceneNames)
        {
            this.stackPanelSceneSelector.Children.Clear();
            foreach (string sceneName in sceneNames) {
                if (sceneConfigs.ContainsKey(sceneName))
                {
                    this.stackPanelSceneSelector.Children.Add(this.CreateScenePanel(this.sceneConfigs[sceneName]));
                    DispatcherHelper.DoEvents();
                }
            }
        }

        /// <summary>
        /// One radio button per category, with its subcategory map stored in Tag. The Checked
        /// handler is attached before the first button is checked, so checking it cascades through
        /// LoadingSubcategories and LoadScenes and fills the whole selector. With no categories, no
        /// buttons are made and the subcategory row is left as it was.
        /// </summary>
        private void LoadingCategories()
        {
            Style style = (Style)this.FindResource("MyRadioStyle");
            this.stackpanelCategories.Children.Clear();
            bool is_first = true;
            foreach (string category in categories.Keys)
            {
                RadioButton item = new RadioButton();
                item.Content = category;
                item.ToolTip = category;
                item.Tag = categories[category];
                item.Width = 60;
                item.Height = 30;
                item.FontSize = 9;
                item.Margin = new Thickness(5, 0, 5, 0);
                item.Style = style;
                item.Checked += new RoutedEventHandler(this.ButtonCategories_Checked);
                this.stackpanelCategories.Children.Add(item);
                if (is_first)
                {
                    item.IsChecked = true;
                    is_first = false;
                }
            }
        }

        private void ButtonCategories_Checked(object sender, RoutedEventArgs e)
        {
            // Tag holds the Dictionary stored by LoadingCategories for this button.
            Dictionary<string, string[]> value = (Dictionary<string, string[]>)((RadioButton)sender).Tag;
            this.LoadingSubcategories(value);
        }
        /// <summary>
        /// Same pattern one level down: each button's Tag is a scene name array, and checking the
        /// first button loads its scenes at once.
        /// </summary>
        private void LoadingSubcategories(Dictionary<string, string[]> subs)
        {
            Style style = (Style)this.FindResource("MyRadioStyle");
            this.stackpanelSubcategories.Children.Clear();
            bool is_first = true;
            foreach (string subcategory in subs.Keys)
            {
                RadioButton item = new RadioButton();
                item.Content = subcategory;
                item.ToolTip = subcategory;
                item.Tag = subs[subcategory];
                item.Width = 60;
                item.Height = 30;
                item.FontSize = 9;
                item.Margin = new Thickness(5, 0, 5, 0);
                item.Style = style;
                item.Checked += new RoutedEventHandler(this.ButtonSubcategories_Checked);
                this.stackpanelSubcategories.Children.Add(item);
                if (is_first)
                {
                    item.IsChecked = true;
                    is_first = false;
                }
            }
        }
        private void ButtonSubcategories_Checked(object sender, RoutedEventArgs e)
        {
            // Tag holds the scene name array stored by LoadingSubcategories.
            string[] sceneNames = (string[])((RadioButton)sender).Tag;
            this.LoadScenes(sceneNames);
        }

        /// <summary>
        /// Expects plugin_configs, render_style_configs, scene_configs and category_configs in the
        /// response. The "rhino" plugin entry sets the global segmentation flag and URLs, and if
        /// several entries match, the last becomes rhinoConfig.
        /// </summary>
        private void LoadingConfigs()
        {
            JObject renderModeConfig = RequestUtils.GetRenderModeConfig(this.loginWindow.userAccessToken);

            JObject rhinoConfig = null;
            foreach (JObject config in (JArray)renderModeConfig["plugin_configs"])
            {
                if ((string)config["name"] == "rhino")
                {
                    if (config.ContainsKey("segmentation_enabled"))
                    {
                        // Read as nullable so a JSON null leaves the existing flag unchanged.
                        bool? check = (bool?)config["segmentation_enabled"];
                        if (check.HasValue)
                        {
                            Common.show_segmentation_option = check.Value;
                        }
                    }

                    if (config.ContainsKey("tutorial_url"))
                    {
                        Common.help_url = ((string)config["tutorial_url"]);
                    }
                    if (config.ContainsKey("download_url"))
                    {
                        Common.download_url = ((string)config["download_url"]);
                    }
                    rhinoConfig = config;
                }
            }

            JObject[] render_style_configs = renderModeConfig["render_style_configs"].ToObject<JObject[]>();
            this.sceneSelectorAction.RenderStyleConfigs = render_style_configs;

            JObject[] sceneConfigsArr = renderModeConfig["scene_configs"].ToObject<JObject[]>();
            // Cleared before refilling so a second login does not keep the previous account's
            // scenes. Two enabled configs sharing a render_mode_application_scene make
            // Dictionary.Add throw ArgumentException.
            this.sceneConfigs.Clear();
            foreach (JObject config in sceneConfigsArr)
            {
                if ((bool)config["rhino_enabled"])
                {
                    this.sceneConfigs.Add((string)config["render_mode_application_scene"], config);
                }
            }

            this.categories.Clear(); 

            // A category without children maps to an empty subcategory dictionary. A category
            // without a name is dropped, and a repeated name makes Add throw.
            foreach (JObject config in (JArray)renderModeConfig["category_configs"])
            {
                Dictionary<string, string[]> configChildren = new Dictionary<string, string[]>();

                if (config.ContainsKey("children")) {
                    foreach (JObject configChild in (JArray)config["children"])
                    {
                        configChildren.Add((string)configChild["name"], configChild["scene"].ToObject<string[]>());
                    }
                }

                if (config.ContainsKey("name") && config["name"] != null)
                {
                    this.categories.Add((string)config["name"], configChildren);
                }
            }
            this.LoadingCategories();

            // The capture and upload controls get the login window so they can upload with the
            // current token. The segment control is attached and shown only when segmentation is
            // enabled.
            this.screenCaptureAction.AttachToLoginScreen(this.loginWindow);
            this.imageUploadAction.AttachToLoginScreen(this.loginWindow);

            if (Common.show_segmentation_option)
            {
                this.segmentCaptureAction.AttachToLoginScreen(this.loginWindow);
                this.segmentCaptureAction.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.segmentCaptureAction.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The dispatcher is pumped before and after revealing the panels so the selector
            // appears before the image list is fetched.
            DispatcherHelper.DoEvents();
            this.tabcontrolLeftPanel.Visibility = System.Windows.Visibility.Visible;
            this.borderRightPanel.Visibility = System.Windows.Visibility.Visible;
            this.topPanelToolbar.Visibility = System.Windows.Visibility.Visible;
            DispatcherHelper.DoEvents();
            this.ClearAndRefreshArtworkDetailPage();

            // Runs last, after the UI is usable, so its prompt does not block showing the panel.
            this.CheckNewestVersion(rhinoConfig);
        }

        /// <summary>
        /// Compares the config's version string with this assembly's version through
        /// Common.CompareVersion, treating a positive result as remote-is-newer. The user is asked
        /// only in that case, and a Yes opens the download URL.
        /// </summary>
        private void CheckNewestVersion(JObject config)
        {
            string localVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            if (config.ContainsKey("version") && config.ContainsKey("download_url"))
            {
                string newestVersion = (string)config["version"];
                string downloadUrl = (string)config["download_url"];
                if (newestVersion!=null && 
                    Common.CompareVersion(newestVersion, localVersion) > 0 &&
                    System.Windows.MessageBox.Show("The newsest version " + newestVersion + 
                    " plugin found, do you want to go to the download page?", "Download Page", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {

                    OpenWebPage(downloadUrl);
                }
            }
        }

        /// <summary>
        /// Only absolute http or https URLs are launched, through the system's default handler.
        /// Relative, malformed or other-scheme values are ignored without a message.
        /// </summary>
        private static void OpenWebPage(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }

        private void HideArtworkDetailPage()
        {
            this.galleryTitleRightPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.tabcontrolRightPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ShowArtworkDetailPage()
        {
            this.galleryTitleRightPanel.Visibility = System.Windows.Visibility.Visible;
            this.tabcontrolRightPanel.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// A null task counts as finished, which keeps the empty first flush in
        /// LoadingNextArtworkDetailPage from starting the timer. Only FINISHED and FAILED are
        /// final; any other status, including a missing one, counts as running.
        /// </summary>
        public static bool IsCurrentTaskFinished(JObject task)
        {
            if (task == null)
            {
                return true;
            }
            string task_status = (string)task["status"];
            if (task_status == "FINISHED" || task_status == "FAILED")
            {
                return true;
            } else
            {
                return false;
            }
        }

        private void AppendImageSetPanel(ImageSetPanel imageSetPanel, List<JObject> currentList) 
        {
            imageSetPanel.AppendImages(currentList.ToArray());
        }

        /// <summary>
        /// Fetches the next page and groups its items into one panel per run of equal task_id,
        /// flushing a run when the id changes. When CurrentPage, read before next(), is above 0 and
        /// the stack's last panel starts with the same task_id as a run, that run is appended to
        /// the existing panel. This joins a task split across pages. Example: the bottom panel
        /// holds task A and the page is A, A, B. The two A items join that panel and B gets a new
        /// one.
        /// </summary>
        private void LoadingNextArtworkDetailPage() {
            if (this.waterfallLoader != null && this.waterfallLoader.has_next)
            {
                ImageSetPanel lastPage = null;
                string lastPageTaskId = null;
                string lastTaskId = null;
                if (this.waterfallLoader.CurrentPage > 0 && this.stackPaneRightMain.Children.Count > 0)
                {

                    lastPage = ((ImageSetPanel)this.stackPaneRightMain.Children[this.stackPaneRightMain.Children.Count - 1]);
                    if (lastPage != null && lastPage.ImagesJObjects.Length > 0)
                    {
                        lastPageTaskId = (string)lastPage.ImagesJObjects[0]["task_id"];
                    }
                }

                
                System.Windows.Input.Cursor oriCursor = this.Cursor;
                this.Cursor = System.Windows.Input.Cursors.Wait;
                // The flag is raised for the whole rebuild because DoEvents inside the loop lets
                // timer ticks run.
                this._stackpanel_right_main_modifying_flag = true;

                bool all_tasks_are_finished = true;

                List<JObject> currentList = new List<JObject>();
                string prevTaskId = null, currentTaskId = null;
                JObject currentTask = null, prevTask = null;

                foreach (JObject item in this.waterfallLoader.next())
                {
                    currentTaskId = ((string)item.GetValue("task_id"));
                    currentTask = ((JObject)item.GetValue("task"));
                    // On the first item prevTask is null, so the empty flush below adds nothing
                    // and counts as finished.
                    if (prevTaskId == null || prevTaskId != currentTaskId)
                    {
                        bool task_finished = IsCurrentTaskFinished(prevTask);
                        if (!task_finished)
                        {
                            all_tasks_are_finished = false;
                        }

                        if (lastTaskId != null && lastTaskId == lastPageTaskId && lastPage != null)
                        {
                            this.AppendImageSetPanel(lastPage, currentList);
                        }
                        else
                        {
                            this.GenerateImageSetPanel(currentList, prevTask, task_finished);
                        }
                        currentList = new List<JObject>();
                        lastTaskId = currentTaskId;
                    }
                    prevTaskId = currentTaskId;
                    prevTask = currentTask;
                    currentList.Add(item);
                    DispatcherHelper.DoEvents();
                }

                // Flushes the final run, which the loop never reaches on its own. On an empty
                // page, currentTask is null, so nothing is added and the timer is stopped.
                bool task_is_finished = IsCurrentTaskFinished(currentTask);
                if (!task_is_finished)
                {
                    all_tasks_are_finished = false;
                }
                if (lastTaskId != null && lastTaskId == lastPageTaskId && lastPage != null)
                {
                    this.AppendImageSetPanel(lastPage, currentList);
                }
                else
                {
                    this.GenerateImageSetPanel(currentList, currentTask, task_is_finished);
                }

                // Any unfinished run on this page keeps the timer running so
                // ReloadUnfinishedArtwork can poll it.
                if (all_tasks_are_finished)
                {
                    if (timer.IsEnabled)
                    {
                        timer.Stop();
                    }
                }
                else
                {
                    if (!timer.IsEnabled)
                    {
                        timer.Start();
                    }
                }

                if (this.waterfallLoader.has_next == true)
                {
                    this.buttonLoadingNextPage.Visibility = Visibility.Visible;
                } else
                {
                    this.buttonLoadingNextPage.Visibility = Visibility.Hidden;
                }

                this._stackpanel_right_main_modifying_flag = false;
                this.Cursor = oriCursor;

            }
        }

        /// <summary>
        /// Starts paging over with a new loader, clears the stack under the modifying flag, and
        /// loads the first page.
        /// </summary>
        private void ClearAndRefreshArtworkDetailPage()
        {
            this.waterfallLoader = new DetailPageWaterfallLoader(this.loginWindow, 30, 30);
            this.tabcontrolRightPanel.SelectedIndex = 0;
            this._stackpanel_right_main_modifying_flag = true;
            this.stackPaneRightMain.Children.Clear();
            this._stackpanel_right_main_modifying_flag = false;
            this.ShowArtworkDetailPage();
            this.LoadingNextArtworkDetailPage();
        }

        /// <summary>
        /// Refreshes every listed image set and stops the timer once all report FINISHED or FAILED.
        /// It never starts the timer.
        /// </summary>
        private void ReloadUnfinishedArtwork()
        {
            if (this._stackpanel_right_main_modifying_flag)
            {
                return;
            }

            bool all_tasks_are_finished = true;

            try
            {
                foreach (ImageSetPanel panel in this.stackPaneRightMain.Children)
                {
                    panel.RefreshRunningTaskImageSet();
                    if (panel.taskStatus != "FINISHED" && panel.taskStatus != "FAILED")
                    {
                        all_tasks_are_finished = false;
                    }
                    // Checked after each panel as well, since a rebuild can begin between panels.
                    // The pass then returns without touching the timer.
                    if (this._stackpanel_right_main_modifying_flag)
                    {
                        return;
                    }
                }
            }
            catch (System.InvalidOperationException)
            {
                return;
            }

            if (all_tasks_are_finished)
            {
                if (this.timer.IsEnabled == true)
                {
                    this.timer.Stop();
                }
            }
        }


        /// <summary>
        /// Does nothing unless a user is logged in, and logs out only after confirmation.
        /// </summary>
        private void buttonIxlezo_Click(object sender, RoutedEventArgs e)
        {
            if (this.loginWindow.userInfo == null) { 
                return; 
            }
            if (System.Windows.MessageBox.Show("Are you sure to sign out?", "Caution", System.Windows.MessageBoxButton.YesNo) 
                == MessageBoxResult.Yes)
            {
                this.Logout();
            }
        }

        /// <summary>
        /// Goes through OpenWebPage, so a help URL that is not absolute http or https is ignored.
        /// The gallery and upgrade URLs below are started directly.
        /// </summary>
        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            OpenWebPage(Common.help_url);
        }

        private void buttonGallery_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Common.muse_list_url);
        }

        private void buttonUpgradePlan_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Common.upgrade_plan_url);
        }

        /// <summary>
        /// The segmentation and lineart captures are redone after every viewport capture so all
        /// three match the same view.
        /// </summary>
        private void screenCaptureAction_ActionButtonClick(object sender, RoutedEventArgs e)
        {
            this.screenCaptureAction.Image = ScreenCapture.Screenshot();
            this.generateSegmentAndLinerImages();
        }
        private void imageUploadAction_ActionButtonClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // The first filter entry lists png, jpeg and jpg. The chosen file is loaded into a
            // Bitmap, and nothing changes if the dialog is cancelled.
            openFileDialog.Filter = "Image files (*.png;*.jpeg;%.jpg)|*.png;*.jpeg;*.jpg|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                imageUploadAction.Image = new Bitmap(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Works only when segmentation is enabled. Both captures come from a dictionary keyed by
        /// display-mode name. Only the lineart image is uploaded here, under a GUID in "N" format
        /// (32 hex digits) plus ".png", and its returned URL is kept for Generate.
        /// </summary>
        private void generateSegmentAndLinerImages()
        {
            if (Common.show_segmentation_option)
            {
                Dictionary<string, System.Drawing.Bitmap> captureResults = ScreenCapture.CustomModeCaptureAsBitmaps();
                this.segmentCaptureAction.Image = captureResults[CustomDisplayModeCapture.SegDiaplayModeName];
                this.segmentImage = this.segmentCaptureAction.Image;
                this.lineartImage = captureResults[CustomDisplayModeCapture.LineartDisplayModeName];
                string imageName = System.Guid.NewGuid().ToString("N") + ".png";
                this.lineartImageUploadedUrl = RequestUtils.UploadBase64Image(RequestUtils.BitmapToBase64(this.lineartImage),
                    imageName, this.loginWindow.userAccessToken);
            }
        }

        private void buttonGenerate_Click(object sender, RoutedEventArgs e)
        {
            // -1 is sent when a fixed seed is not requested. A non-integer seed aborts before any
            // request.
            int seed = -1;
            if (this.moreSettingsAction.buttonUseFixRandomNumber.IsChecked.Value)
            {
                if (!int.TryParse(this.moreSettingsAction.textboxSeed.Text, out seed))
                {
                    System.Windows.MessageBox.Show("Please enter a whole number as the seed.");
                    return;
                }
            }

            string lineartImageURL = null, segmentImageURL = null;
            // Lineart and segment URLs are sent together or not at all, and only when the segment
            // upload has a URL.
            if (Common.show_segmentation_option && this.segmentCaptureAction.UploadedImageUrl != null)
            {
                segmentImageURL = this.segmentCaptureAction.UploadedImageUrl;
                lineartImageURL = this.lineartImageUploadedUrl;
            }

            if (this.screenCaptureAction.UploadedImageUrl == null)
            {
                System.Windows.MessageBox.Show("Please capture Rhino screen first.");
                return;
            }

            // Slider values are scaled to fractions, for example 75 becomes 0.75. The render style
            // comes from the Tag of the selected combo item.
            JObject generateResult = RequestUtils.CreateRenderGeneration(this.screenCaptureAction.UploadedImageUrl,
                this.sceneSelectorAction.sliderBackgroundSetting.Value / 100.0,
                this.imageUploadAction.UploadedImageUrl,
                this.sceneSelectorAction.sliderStyleSetting.Value / 100.0,
                this.descriptionAction.Prompt,
                this.descriptionAction.NegativePrompt,
                this.moreSettingsAction.GenerateTotalImage,
                seed,
                this.currentScenePanel.RenderModelApplicationScene,
                this.sceneSelectorAction.CurrentRenderMode,
                (string)((ComboBoxItem)this.sceneSelectorAction.comboRenderStyle.SelectedItem).Tag,
                lineartImageURL,
                segmentImageURL,
                this.loginWindow.userAccessToken
                );

            // A task_id means the request was accepted: credits are refreshed, the list restarts
            // from page one and the timer is started to poll the new task.
            if (generateResult != null && generateResult.ContainsKey("task_id"))
            {
                Rhino.RhinoApp.WriteLine("Successfully generated task:" +
                    (string)generateResult["task_id"]);
                this.RefreshUserCredit();
                this.ClearAndRefreshArtworkDetailPage();
                if (!this.timer.IsEnabled) { 
                    this.timer.Start(); 
                }
            }
            else
            {
                if (generateResult != null && generateResult.ContainsKey("error_message"))
                {
                    string error_message = generateResult.Value<string>("error_message");
                    Rhino.RhinoApp.WriteLine("[IxleZo Scene Render] " + error_message);
                    System.Windows.MessageBox.Show(error_message);

                    // This exact server message ends the local session. Any other failure, or a
                    // result with no error_message, leaves the user logged in.
                    if (error_message == "The account is not logged in")
                    {
                        this.Logout();
                    }
                }
            }

        }

        private void segmentCaptureAction_ActionButtonClick(object sender, RoutedEventArgs e)
        {
            this.generateSegmentAndLinerImages();
        }

        private void sceneSelectorAction_ActionButtonClick(object sender, RoutedEventArgs e)
        {
            this.tabcontrolLeftPanel.SelectedIndex = 0;
        }

        /// <summary>
        /// Opens the viewer at the selected image's position in the set's grid, or at 0 if none is
        /// selected. Switching to tab 1 also pauses timer refreshes, since Timer_Tick needs tab 0.
        /// </summary>
        private void ShowImageViewerWithContent(ImageSetPanel imageSetPanel)
        {
            int index = 0;
            if (imageSetPanel.SelectedImagePanel != null)
            {
                index = imageSetPanel.gridImageSet.Children.IndexOf(imageSetPanel.SelectedImagePanel);
            }
            this.imageViewerRightPanel.ShowImageSetPanelContent(imageSetPanel, index);
            this.tabcontrolRightPanel.SelectedIndex = 1;
        }

        /// <summary>
        /// Clears the viewer and returns to the list tab, which lets timer refreshes resume.
        /// </summary>
        private void imageViewerRightPanel_ButtonCloseClick(object sender, RoutedEventArgs e)
        {
            this.imageViewerRightPanel.ClearContent();
            this.tabcontrolRightPanel.SelectedIndex = 0;
        }

        private void moreSettingsAction_TotalImageNumberValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Truncates the slider value for display, for example 3.7 shows "3".
            this.textFreeBiNumber.Text = ((int)e.NewValue).ToString();
        }

        private void buttonLoadingNextPage_Click(object sender, RoutedEventArgs e)
        {
            this.LoadingNextArtworkDetailPage();
        }

        /// <summary>
        /// Shows the count as reported by GenerateTotalImage rather than a raw slider value.
        /// </summary>
        private void moreSettingsAction_TotalImageNumberChanged(object sender, RoutedEventArgs e)
        {
            this.textFreeBiNumber.Text = moreSettingsAction.GenerateTotalImage.ToString();
        }
    }
}
