/*
 * Expands and collapses a settings grid, setting the control's height for each state: 40 when
 * collapsed, 120 when expanded, and 30 more while a fixed seed is in use. Turning on the fixed
 * seed fills the seed box with a new random number. Each radio-button choice stores an image count
 * and then raises TotalImageNumberChanged, so listeners can read the new GenerateTotalImage value.
 */
using Rhino;
using System;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;

namespace VallaLin
{
    /// <summary>
    /// ActionPanelMoreSettings.xaml 的交互逻辑
    /// </summary>
    public partial class ActionPanelMoreSettings : UserControl
    {
        public ActionPanelMoreSettings()
        {
            InitializeComponent();
            moreSettingsShown = false;
            // Setting the control as its own DataContext lets XAML bindings resolve against its
            // properties, such as GenerateTotalImage.
            this.DataContext = this;
        }

        public int GenerateTotalImage { get; private set; } = 1;
        public event RoutedEventHandler TotalImageNumberChanged;

        private bool moreSettingsShown;
        private void buttonShowMoreSettings_Click(object sender, RoutedEventArgs e)
        {
            moreSettingsShown = true;
            buttonHideMoreSettings.Visibility = Visibility.Visible;
            buttonShowMoreSettings.Visibility = Visibility.Hidden;
            gridSetting.Visibility = Visibility.Visible;
            // The expanded height depends on the seed toggle: 120 normally, or 150 when the seed
            // row is already showing, which matches the ±30 the seed handlers apply.
            this.Height = buttonUseFixRandomNumber.IsChecked == true ? 150 : 120;
        }

        private void buttonHideMoreSettings_Click(object sender, RoutedEventArgs e)
        {
            moreSettingsShown = false;
            buttonShowMoreSettings.Visibility = Visibility.Visible;
            buttonHideMoreSettings.Visibility = Visibility.Hidden;
            gridSetting.Visibility = Visibility.Hidden;
            this.Height = 40;
        }
        
        private void buttonUseFixRandomNumber_Checked(object sender, RoutedEventArgs e)
        {
            textblockUseFixRandomSeed.Text = "Use Fixed Seed";
            // The height changes relative to its current value, so checking the toggle while the
            // panel is expanded at 120 gives 150, and unchecking it returns to 120.
            this.Height += 30;
            Random random = new Random();
            // Random.Next excludes its upper bound, so every generated seed is a seven-digit
            // number from 1000000 to 9999998. A new seed is drawn each time the toggle is checked.
            textboxSeed.Text = random.Next(1000000 , 9999999).ToString();
            textSeedTitle.Visibility = Visibility.Visible;
            seedBorder.Visibility = Visibility.Visible;
        }

        private void buttonUseFixRandomNumber_Unchecked(object sender, RoutedEventArgs e)
        {
            textblockUseFixRandomSeed.Text = "Use Random Seed";
            this.Height -= 30;
            textSeedTitle.Visibility = Visibility.Hidden;
            seedBorder.Visibility = Visibility.Hidden;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            // The button's Content must be a string holding an integer; for example, "4" sets
            // GenerateTotalImage to 4. Non-string content fails the cast, and a non-numeric string
            // throws FormatException.
            GenerateTotalImage = int.Parse((string)rb.Content);
            TotalImageNumberChanged?.Invoke(this, e);
            
        }
    }
}
