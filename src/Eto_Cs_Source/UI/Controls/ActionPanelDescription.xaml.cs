/*
 * Collects a prompt and a negative prompt as text. The negative text box's border is shown while
 * its toggle button is checked and collapsed while it is unchecked. Both texts are returned with
 * watermark text mapped to null.
 */
using System.Windows.Controls;
using System.Windows;

namespace VallaLin
{
    /// <summary>
    /// 用于文本输入的 UserControl
    /// </summary>
    public partial class ActionPanelDescription : UserControl
    {
        public ActionPanelDescription()
        {
            InitializeComponent();
        }
        private void buttonNegative_Checked(object sender, RoutedEventArgs e)
        {
            negativeDescriptionBorder.Visibility = Visibility.Visible;
        }

        private void buttonNegative_Unchecked(object sender, RoutedEventArgs e)
        {
            negativeDescriptionBorder.Visibility = Visibility.Collapsed;
        }

        public string Prompt
        {
            get 
            {
                string txt = textboxDescription.Text;
                // Text equal to the box's own watermark counts as no input and comes back as null.
                // Any other text is returned unchanged.
                if (txt == WatermarkService.GetWatermark(textboxDescription))
                {
                    txt = null;
                }
                return txt; 
            }
        }

        public string NegativePrompt
        {
            get 
            {
                string txt = textboxNegativeDescription.Text;
                // Uses the same watermark-to-null rule as Prompt, checked against the negative
                // box's own watermark.
                if (txt == WatermarkService.GetWatermark(textboxNegativeDescription))
                {
                    txt = null;
                }
                return txt; 
            }
        }
    }
}
