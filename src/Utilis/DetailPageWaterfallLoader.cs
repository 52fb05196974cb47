/*
 * Pages through artwork detail records from the server for a waterfall list, handing out only
 * records whose task has a non-empty "render_mode_argument". Each call to next fetches successive
 * server pages of loadingPageSize items. It stops once at least showingPageSize displayable items
 * are gathered, the server returns nothing, or the loaded count reaches the server's reported
 * total. Every fetched record is kept in loaded, whether it is shown or not.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaLin
{
    /// <summary>
    /// 副标题图片分页加载器
    /// </summary>
    class DetailPageWaterfallLoader
    {
        private int showingPageNumber = 0;
        LoginScreen loginWindow;
        private int currentLoadingPageNumber = 1;
        /// <summary>
        /// A large starting bound, so the first call to next keeps fetching until a response
        /// supplies "total"; has_next compares the loaded count against it.
        /// </summary>
        private int totalWanted = 99999999;
        private int loadingPageSize = 10;
        private int showingPageSize = 5;
        public DetailPageWaterfallLoader(LoginScreen window, int pageSize, int loadingSize)
        {
            this.loginWindow = window;
            this.showingPageSize = pageSize;
            this.loadingPageSize = loadingSize;
        }
        private List<JObject> loaded = new List<JObject>();
        private List<JObject> showing = new List<JObject>();
        private JArray LoadFromServer()
        {
            JObject result_page = RequestUtils.ArtworkDetailPage(loginWindow.userAccessToken, this.currentLoadingPageNumber, this.loadingPageSize);
            if (result_page != null && result_page.ContainsKey("list"))
            {
                // Advances only on a response that has "list", so a failed request fetches the
                // same page again next time.
                currentLoadingPageNumber++;
                if (result_page.ContainsKey("total"))
                {
                    totalWanted = (int)result_page["total"];
                }
                return (JArray)result_page["list"];
            }
            return null;
        }
        public List<JObject> next()
        {
            showingPageNumber++;
            List<JObject> showing_array = new List<JObject>(showingPageSize * 2);

            // A batch can hold more than showingPageSize items, since a whole server page is taken
            // at once. For example, with showingPageSize 5 and loadingPageSize 10, a page yielding
            // 8 displayable items returns all 8.
            while (loaded.Count < totalWanted && showing_array.Count < showingPageSize)
            {
                JArray page = LoadFromServer();
                // An empty or failed page ends the batch early, possibly with fewer than
                // showingPageSize items.
                if (page == null || page.Count == 0) break;
                foreach (JObject jo in page)
                {
                    loaded.Add(jo);
                    if (jo.ContainsKey("task"))
                    {
                        JObject task = jo.GetValue("task") as JObject;
                        if (task != null && task.ContainsKey("render_mode_argument"))
                        {
                            JToken render_mode_argument = task.GetValue("render_mode_argument");
                            if (render_mode_argument != null && render_mode_argument.HasValues)
                            {
                                showing.Add(jo);
                                showing_array.Add(jo);
                            }
                        }
                    }
                }
            }
            return showing_array;
        }
        public List<JObject> LoadedSubTasks { get { return loaded; } }
        public bool has_next
        {
            get { return loaded.Count < totalWanted; }
        }
        public int CurrentPage { get { return showingPageNumber; } }
    }
}
