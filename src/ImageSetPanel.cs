/*
 * Shows one render task's artworks as a row of ImagePanel children in gridImageSet, built from
 * Json.NET objects. Setting ImagesJObjects or calling AppendImages creates the panels through
 * CreateImagePanelForPanelSet. The panel at column 0 also reads the shared task metadata (id,
 * prompt, time, status), and RenderImagePanel then loads each image once its URL is usable.
 * RefreshRunningTaskImageSet polls the server with the token of the LoginScreen passed to
 * AttatchLoginWindow, swaps each matching panel's Tag for the fresh object and re-renders.
 * Deletion, selection and reference-image clicks reach outside subscribers through events, with
 * SelectedImagePanel set before they fire.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using System.Drawing.Imaging;

namespace VallaLin
{
    /// <summary>
    /// Interaction logic for ImageSetPanel.xaml
    /// </summary>
    public partial class ImageSetPanel : UserControl
    {
        /// <summary>
        /// Source objects in the order they were added; AppendImages grows it by one slot per
        /// appended object.
        /// </summary>
        private JObject[] _imagesJObjects;
        /// <summary>
        /// Id of the render task, read from the "task" entry of the first object;
        /// RefreshRunningTaskImageSet queries the server by it.
        /// </summary>
        private string taskId;
        private bool taskFinished;
        /// <summary>
        /// Task status text; FINISHED and FAILED make RefreshRunningTaskImageSet return at once,
        /// and any other value lets polling continue.
        /// </summary>
        public string taskStatus;
        /// <summary>
        /// Supplies the access token for refresh requests, so AttatchLoginWindow has to run before
        /// RefreshRunningTaskImageSet.
        /// </summary>
        private LoginScreen screen;
        /// <summary>
        /// Subscribers of DeleteOneButtonClick, kept so that panels created after subscription can
        /// be wired to them as well.
        /// </summary>
        private List<RoutedEventHandler> _deleteButtonClickHandlers = new List<RoutedEventHandler>();
        public ImageSetPanel()
        {
            InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(ImageSetPanel_SizeChanged);
            // The set-level delete button carries this panel in Tag, so DeleteAllButtonClick
            // subscribers can tell which set was clicked.
            buttonDelete.Tag = this;
        }

        /// <summary>
        /// Keeps image widths tied to the control width on every resize.
        /// </summary>
        private void ImageSetPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalculateImageSize();
        }

        public void AttatchLoginWindow(LoginScreen window)
        {
            screen = window;
            try
            {
                // Passes the login screen to each existing panel; panels created later get it in
                // CreateImagePanelForPanelSet. If Children changes during the loop, the enumerator
                // throws InvalidOperationException, which is swallowed and ends the loop early.
                foreach(ImagePanel image in gridImageSet.Children)
                {
                    image.AttatchLoginWindow(window);
                }
            }
            catch (InvalidOperationException)
            {
                // ignore
            }

        }

        /// <summary>
        /// Calls Delete on every child panel but leaves the panels in the grid.
        /// </summary>
        public void DeleteImages()
        {
            try
            {
                foreach(ImagePanel image in gridImageSet.Children)
                {
                    image.Delete();
                }
            }
            catch (InvalidOperationException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Panel last clicked or chosen as reference; it is set before SetAsReferImageButtonsClick
        /// or ImagesMouseDown fire, so handlers can read it there.
        /// </summary>
        public ImagePanel SelectedImagePanel { get; private set; }
        public event RoutedEventHandler SetAsReferImageButtonsClick;
        public event MouseButtonEventHandler ImagesMouseDown;

        /// <summary>
        /// Forwards subscriptions straight to the set-level delete button.
        /// </summary>
        public event RoutedEventHandler DeleteAllButtonClick {
            add { buttonDelete.Click += value; }
            remove{ buttonDelete.Click -= value; }
        }

        public event RoutedEventHandler DeleteOneButtonClick {
            add {
                // The handler is stored so that panels added later are wired in
                // CreateImagePanelForPanelSet, and it is attached now to every existing child.
                _deleteButtonClickHandlers.Add(value);
                foreach(var child in gridImageSet.Children)
                {
                    ((ImagePanel)child).buttonDelete.Click += value;
                }
            }
            remove {
                // Removes the handler from the list and from every current child, so panels
                // created afterwards no longer get it.
                _deleteButtonClickHandlers.Remove(value);
                foreach (var child in gridImageSet.Children)
                {
                    ((ImagePanel)child).buttonDelete.Click -= value;
                }
            }
        }

        public void RecalculateImageSize()
        {
            // Width per image is a quarter of the available width minus 20; for example 1000 gives
            // 230. The code falls back to the parent StackPanel's width, and then to 250 when
            // neither has been laid out yet.
            double _width = 250;
            if (this.ActualWidth > 0)
            {
                _width = this.ActualWidth / 4-20;
            }
            else if (this.Parent != null && typeof(StackPanel).IsInstanceOfType(this.Parent))
            {
                StackPanel parentPanel = (StackPanel)this.Parent;
                if (parentPanel.ActualWidth > 0)
                {
                    _width = parentPanel.ActualWidth / 4-20;
                }
            }
            
            try
            {
                foreach (ImagePanel child in gridImageSet.Children)
                {
                    // Keeps each panel's aspect: a 230 by 345 panel resized to width 200 becomes
                    // 300 high.
                    double ratio = child.Height / child.Width;
                    child.Width = _width;
                    child.Height = ratio * _width;
                    // Lets the dispatcher run pending work so each resize shows before the next;
                    // this is also how Children can change mid-loop, which the catch below
                    // absorbs.
                    Common.DispatcherHelper.DoEvents();
                }
            }
            catch(InvalidOperationException)
            {
                // ignore
            }
        }

        /// <summary>
        /// Builds one panel, adds it to the grid at column i and wires its buttons. When i is 0 it
        /// also reads the task metadata, fills the header, writes the status into both the ref
        /// parameters and the fields, and sets the set-level buttons: FINISHED enables download and
        /// delete, FAILED enables only delete, and any other status disables both. The caller
        /// passes the ref values on to RenderImagePanel.
        /// </summary>
        private ImagePanel CreateImagePanelForPanelSet(JObject obj, double _width, int i, ref string task_status, ref bool task_finished)
        {
            ImagePanel image = new ImagePanel();
            image.Tag = obj;
            image.Width = _width;
            image.Height = _width;
            image.SpinnerRatio = 0.6;
            gridImageSet.Children.Add(image);

            image.SetValue(Grid.ColumnProperty, i);

            image.AttatchLoginWindow(screen);
            image.buttonSetRefer.Tag = image;
            // here we need to include all handlers. Looks like it is not possible compare delegates, so the sulution here could be not the best
            image.buttonDelete.Tag = image;
            // Tag lets Image_DeleteButtonClick find the panel, and DataContext lets outside delete
            // handlers reach this set.
            image.buttonDelete.DataContext = this;
            image.DeleteButtonClick += new RoutedEventHandler(Image_DeleteButtonClick);
            foreach (RoutedEventHandler handler in _deleteButtonClickHandlers)
            {
                image.buttonDelete.Click += handler;
            }

            image.IsPublic = (bool)obj["is_public"];

            if (i == 0)
            {
                JObject renderTask = (JObject)obj.GetValue("task");
                JToken render_mode_argument = renderTask.GetValue("render_mode_argument");
                taskId = (string)renderTask.GetValue("id");
                // render_mode_argument may be absent or empty, so the title is set only when it
                // has values.
                if (render_mode_argument!=null && render_mode_argument.HasValues)
                {
                    JObject render_mode_argument_obj = (JObject)render_mode_argument;
                    textTitle.Text = (string)render_mode_argument_obj.GetValue("prompt");
                }
                textDatetime.Text = (string)renderTask.GetValue("create_time_utc");

                task_status = (string)renderTask.GetValue("status");
                task_finished = task_status == "FINISHED";
                if (task_status == "FINISHED")
                {
                    this.buttonDownload.IsEnabled = true;
                    buttonDelete.IsEnabled = true;
                }
                else if(task_status == "FAILED")
                {
                    this.buttonDownload.IsEnabled = false;
                    buttonDelete.IsEnabled = true;
                }
                else
                {
                    buttonDelete.IsEnabled = false;
                    this.buttonDownload.IsEnabled = false;
                }

                taskStatus = task_status;
                taskFinished = task_finished;
            }

            return image;
        }

        /// <summary>
        /// Loads the image only when the object has an img_url key and either the task is finished
        /// or the URL is non-empty; until then the panel stays as created. The height is then
        /// matched to the bitmap: a 512 by 768 bitmap in a 230-wide panel gives height 345. A
        /// FAILED status marks the panel failed and hides its toolbar whatever the URL.
        /// </summary>
        private void RenderImagePanel(ImagePanel image, string task_status, bool task_finished)
        {
            JToken url = ((JObject)image.Tag).GetValue("img_url");
            if (url!=null && (task_finished || !string.IsNullOrEmpty((string)url)))
            {
                image.SetAsReferImageButtonClick += new RoutedEventHandler(Image_SetAsReferImageButtonClick);
                image.ImageMouseDown += new MouseButtonEventHandler(Image_ImageMouseDown);
                image.WithToolbar = true;
                image.ImageUrl = (string)url;
                if (image.Image != null)
                {
                    double ratio = image.Image.Height * 1.0 / image.Image.Width;
                    image.Height = ratio * image.Width;
                    Common.DispatcherHelper.DoEvents();
                }
            }

            if (task_status == "FAILED")
            {
                image.Fail("Render Failed");
                image.panelToolbar.Visibility = Visibility.Collapsed;
            }
        }

        public JObject[] ImagesJObjects { 
            get {
                return _imagesJObjects;
            }
            set {
                try
                {
                    // Replaces all panels in two passes. Every panel is created first so that the
                    // column-0 object fixes the task status, and then each panel is rendered with
                    // that one status.
                    _imagesJObjects = value;
                    gridImageSet.Children.Clear();
                    int i = 0;
                    bool task_finished = false;
                    // These defaults stay in effect for an empty array, since without a column-0
                    // object no status is read.
                    string task_status = "RUNNING";
                    double _width = 250;
                    if (this.ActualWidth > 0)
                    {
                        _width = this.ActualWidth / 4-20;
                    }
                    else if (this.Parent != null && typeof(StackPanel).IsInstanceOfType(this.Parent))
                    {
                        StackPanel parentPanel = (StackPanel)this.Parent;
                        if (parentPanel.ActualWidth > 0)
                        {
                            _width = parentPanel.ActualWidth / 4-20;
                        }
                    }

                    foreach (JObject obj in _imagesJObjects)
                    {
                        CreateImagePanelForPanelSet(obj, _width, i, ref task_status, ref task_finished);
                        i++;

                        Common.DispatcherHelper.DoEvents();
                    }

                    foreach (ImagePanel image in gridImageSet.Children)
                    {
                        RenderImagePanel(image, task_status, task_finished);
                        Common.DispatcherHelper.DoEvents();
                    }  
                }
                catch(InvalidOperationException)
                {
                    // ignore
                }
            } 
        }

        /// <summary>
        /// Adds panels after the existing ones and renders each one immediately. The first object's
        /// task entry is read here even when the grid already has panels, because
        /// CreateImagePanelForPanelSet reads metadata only at column 0.
        /// </summary>
        public void AppendImages(JObject[] images)
        {
            int i = 1;
            string task_status = "RUNNING";
            bool task_finished = false;
            double _width = 250;
            if (this.ActualWidth > 0)
            {
                _width = this.ActualWidth / 4-20;
            }
            else if (this.Parent != null && typeof(StackPanel).IsInstanceOfType(this.Parent))
            {
                StackPanel parentPanel = (StackPanel)this.Parent;
                if (parentPanel.ActualWidth > 0)
                {
                    _width = parentPanel.ActualWidth / 4-20;
                }
            }
            ImagePanel newImagePanel = null;
            foreach (JObject obj in images)
            {
                if (i == 1)
                {
                    JObject renderTask = (JObject)obj.GetValue("task");
                    taskId = (string)renderTask.GetValue("id");
                    task_status = (string)renderTask.GetValue("status");
                    task_finished = task_status == "FINISHED";

                    taskStatus = task_status;
                    taskFinished = task_finished;
                }

                // The column is the current child count: with 2 existing panels, the new one goes
                // into column 2.
                newImagePanel = CreateImagePanelForPanelSet(obj, _width, gridImageSet.Children.Count, ref task_status, ref task_finished);

                RenderImagePanel(newImagePanel, task_status, task_finished);

                // add images into image array
                Array.Resize(ref _imagesJObjects, _imagesJObjects.Length + 1);
                // Array.Resize above copies into an array one slot longer, so _imagesJObjects has
                // to be set already; the new object fills the last slot.
                _imagesJObjects[_imagesJObjects.Length - 1] = obj;

                i++;
            }
        }

        /// <summary>
        /// Polls the server while the task is not in a terminal status. Fetched objects are matched
        /// to panels by sub_task_id and replace their Tag; objects with no matching panel are
        /// ignored, and no panels are added. Every panel is then re-rendered with the new status.
        /// </summary>
        public void RefreshRunningTaskImageSet()
        {
            if (taskStatus == "FINISHED" || taskStatus == "FAILED")
            {
                return;
            }

            JArray images = RequestUtils.ListArtworksByTaskID(taskId, screen.userAccessToken);
            // A null result leaves the panels and the status as they were.
            if(images == null)
            {
                return;
            }
            int i = 0;
            foreach(JObject obj in images)
            {
                // Only the first object's task entry updates the status and the set-level buttons,
                // by the same rules as CreateImagePanelForPanelSet.
                if(i==0){
                    JObject renderTask = (JObject)obj.GetValue("task");
                    taskId = (string)renderTask.GetValue("id");
                    taskStatus = (string)renderTask.GetValue("status");
                    taskFinished = taskStatus == "FINISHED";

                    if(taskStatus == "FINISHED")
                    {
                        this.buttonDownload.IsEnabled = true;
                        buttonDelete.IsEnabled = true;
                    }
                    else if(taskStatus == "FAILED")
                    {
                        this.buttonDownload.IsEnabled = false;
                        buttonDelete.IsEnabled = true;
                    }
                    else
                    {
                        buttonDelete.IsEnabled = false;
                        this.buttonDownload.IsEnabled = false;
                    }  
                }

                i++;

                string sub_task_id = (string)obj["sub_task_id"];
                // locate related ImagePanel and update status and url
                foreach (ImagePanel image in gridImageSet.Children)
                {
                    if ((string)((JObject)image.Tag)["sub_task_id"] == sub_task_id)
                    {
                        image.Tag = obj;
                        break;
                    }
                }
            }

            foreach (ImagePanel image in gridImageSet.Children)
            {
                RenderImagePanel(image, taskStatus, taskFinished);

                Common.DispatcherHelper.DoEvents();
            }  
        }

        private void Image_DeleteButtonClick(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation, then deletes the panel held in the button's Tag and closes
            // the column gap: removing column 1 of columns 0 to 3 moves 2 and 3 to 1 and 2.
            MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure to delete this image?", "Caution", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // This cast throws, rather than giving null, when sender is not a Button, so the check
            // below covers only a null sender.
            Button senderButton = (Button)sender;

            if (senderButton == null)
            {
                return;
            }

            ImagePanel targetImagePanel = (ImagePanel)senderButton.Tag;

            if (targetImagePanel == null)
            {
                return;
            }

            targetImagePanel.Delete();

            int oldColumnIndex = (int)targetImagePanel.GetValue(Grid.ColumnProperty);
            gridImageSet.Children.Remove(targetImagePanel);

            try
            {
                foreach (ImagePanel image in gridImageSet.Children)
                {
                    int columnIndex = (int)image.GetValue(Grid.ColumnProperty);
                    if (columnIndex > oldColumnIndex)
                    {
                        image.SetValue(Grid.ColumnProperty, columnIndex - 1);
                    }
                }
            }
            catch(InvalidOperationException)
            {
                // ignore
            }
        }

        private void Image_ImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the clicked panel before forwarding the event, with this set as sender.
            ImagePanel image = (ImagePanel)sender;
            SelectedImagePanel = image;
            if (ImagesMouseDown != null)
            {
                ImagesMouseDown(this, e);
            }
        }

        private void Image_SetAsReferImageButtonClick(object sender, RoutedEventArgs e)
        {
            Button senderButton = (Button)sender;
            if (senderButton == null)
            {
                return;
            }
            ImagePanel targetImagePanel = (ImagePanel)senderButton.Tag;
            SelectedImagePanel = targetImagePanel; // let external refer to this value

            if (SetAsReferImageButtonsClick != null)
            {
                SetAsReferImageButtonsClick(this, e);
            }
        }

        /// <summary>
        /// Saves only when every panel has a loaded bitmap.
        /// </summary>
        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {
            if (gridImageSet.Children.Count == 0)
            {
                return;
            }
            foreach (ImagePanel image in gridImageSet.Children)
            {
                if (image.Image == null)
                {
                    System.Windows.MessageBox.Show("Waiting pictures to load.");
                    return;
                }
            }

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "Please select a path";

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int i = 1;
                try
                {                    
                    foreach (ImagePanel image in gridImageSet.Children)
                    {
                        // Each file gets a fresh GUID plus a 1-based counter, for example
                        // <guid>_generated_1_.png, so repeated saves to the same folder do not
                        // collide.
                        string filename = dialog.SelectedPath + "/" + Guid.NewGuid().ToString() + "_generated_" + (i++) + "_.png";
                        image.Image.Save(filename, ImageFormat.Png);
                    }
                }
                catch(Exception ex)
                {
                    // Any exception stops the loop, and files already written stay on disk.
                    System.Windows.MessageBox.Show("Save failed: " + ex.Message);
                    return;
                }
                System.Windows.MessageBox.Show("Successfully Saved");
                Rhino.RhinoApp.WriteLine("[IxleZo Scene Render] -----Successfully Saved----- ");
            }
        }

        private void buttonCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the task prompt shown in textTitle.
            System.Windows.Clipboard.SetText(this.textTitle.Text);
            System.Windows.MessageBox.Show("Successfully copied, now the prompt can be used to generate new creations.");
        }
    }
}
