/*
 * Declares an attached string property, Watermark, that any WPF dependency object can carry with a
 * default of null, and reads it back through GetWatermark.
 */
using System.Windows;

namespace VallaLin
{
    /// <summary>
    /// 文本框的水印（占位文字），作为附加属性
    /// </summary>
    public static class WatermarkService
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(WatermarkService), new FrameworkPropertyMetadata(null));

        public static string GetWatermark(DependencyObject d)
        {
            return (string)d.GetValue(WatermarkProperty);
        }
    }
}
