using Rhino;
using System.Collections.Generic;
using System.Drawing;

namespace VallaLin
{
    /// <summary>
    /// Rhino 视图截图
    /// </summary>
    static class ScreenCapture
    {
        /// <summary>
        /// 截取当前活动视图
        /// </summary>
        public static Bitmap Screenshot()
        {
            return RhinoDoc.ActiveDoc.Views.ActiveView.CaptureToBitmap();
        }

        /// <summary>
        /// 以 seg 和 lineart 显示模式截取当前活动视图
        /// </summary>
        public static Dictionary<string, Bitmap> CustomModeCaptureAsBitmaps()
        {
            return CustomDisplayModeCapture.ActiveViewCapture.CaptureToBitmaps();
        }
    }
}
