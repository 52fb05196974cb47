/*
 * Holds shared helpers and settings for the plugin UI: a delay that keeps processing window
 * messages, a version comparer and fixed service addresses built from one host string. Delay calls
 * DispatcherHelper.DoEvents in a loop, and DoEvents runs queued dispatcher work in a nested frame
 * until a background-priority callback ends that frame.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;


namespace VallaLin
{
    class Common
    {
        // 暂停 milliSecond 毫秒长的时间
        public static void Delay(int milliSecond)
        {
            // Busy-waits instead of sleeping, so window messages keep getting processed. For
            // example, Delay(500) keeps pumping events until at least 500 ms of tick count have
            // passed, while Delay(0) or a negative value returns without pumping.
            int start = Environment.TickCount;
            while (Math.Abs(Environment.TickCount - start) < milliSecond)//毫秒 
            {
                // 分发当前队列里的所有消息
                DispatcherHelper.DoEvents();
            }
        }
        public static string server_host = "https://www.render-service.example";
        public static string server_url = "https://www.render-service.example/api/ai_backend";
        public static string download_url = "https://docs.example/wiki/plugin-guide?singleDoc#download";
        public static string infomation_url = "https://docs.example/wiki/plugin-guide?singleDoc";
        public static string help_url = "https://docs.example/wiki/help";
        /// <summary>
        /// Derived addresses are built from server_host when the type is initialized, so a later
        /// change to server_host does not update them.
        /// </summary>
        public static string gallery_url = Common.server_host + "/plugin/gallery/"; 
        public static string muse_list_url = Common.server_host + "/muse/list"; 
        public static string privacy_agreement_url = Common.server_host + "/term?type=privacy";
        public static string user_agreement_url = Common.server_host + "/term?type=global";
        public static string ixlezo_home_url = "https://render-service.example";
        public static string upgrade_plan_url = Common.server_host + "/user-center";
        public static string sign_up_url = Common.server_host + "/login";
        public static bool show_segmentation_option = false;
        public static class DispatcherHelper
        {
            [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            public static void DoEvents()
            {
                try
                {
                    DispatcherFrame nestedFrame = new DispatcherFrame();
                    // ExitFrames is queued at Background priority, so PushFrame first runs every
                    // pending item of higher priority; once the callback clears Continue,
                    // PushFrame returns.
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), nestedFrame);
                    Dispatcher.PushFrame(nestedFrame);
                }
                catch (System.InvalidOperationException)
                {
                    //Dispatcher already processing.
                }
                catch (System.Exception ex)
                {
                    // Other failures are written to the Rhino command line and are not passed on
                    // to the caller of Delay.
                    Rhino.RhinoApp.WriteLine("[IxleZo Scene Render] " + ex.Message);
                }
            }
 
            private static Object ExitFrames(Object frame)
            {
                try
                {
                    ((DispatcherFrame)frame).Continue = false;
                }
                catch (System.Exception)
                {
                }
                return null;
            }
        }

        // 比较两个版本号
        public static int CompareVersion(string version1, string version2)
        {
            string[] v1 = version1.Split('.');
            string[] v2 = version2.Split('.');

            // Missing trailing parts count as 0, so "1.2" and "1.2.0" return 0. Parts are compared
            // as integers, so "1.10" against "1.9" returns 1 at the second part. A non-numeric
            // part makes int.Parse throw FormatException.
            int maxLength = Math.Max(v1.Length, v2.Length);
            for (int i = 0; i < maxLength; i++)
            {
                int v1Part = i < v1.Length ? int.Parse(v1[i]) : 0;
                int v2Part = i < v2.Length ? int.Parse(v2[i]) : 0;

                if (v1Part < v2Part)
                    return -1;
                else if (v1Part > v2Part)
                    return 1;
            }

            return 0;
        }
    }
}
