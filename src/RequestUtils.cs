/*
 * Wraps HttpWebRequest calls to a backend whose base address is Common.server_url, and converts
 * images between URLs, byte arrays, base64 text, GDI+ Bitmaps and WPF BitmapImages. Each public
 * API method builds a JObject body and passes it to PostJObjectToUrl, GetJObjectFromUrl or
 * DeleteFromUrl. Those three build the request with HttpRequest, parse the JSON reply, and return
 * null on any HTTP failure. The API method then unwraps the reply's "success"/"data" envelope. All
 * requests share one lazily created cookie container, so cookies set by an earlier reply, such as
 * a login, are sent with later calls. Errors are written to the Rhino command line and, when the
 * body carries "detail", also shown in a message box.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;

namespace VallaLin
{
    /// <summary>
    /// 请求工具类
    /// </summary>
    public static class RequestUtils
    {
        /// <summary>
        /// 请求 CookieContainer
        /// </summary>
        static System.Net.CookieContainer cookieJar = null;
        
        /// <summary>
        /// GET/POST 请求
        /// </summary>
        /// <param name="TargetUrl">URL</param>
        /// <param name="Method">POST/GET</param>
        /// <param name="ContentData">如果是POST,传入请求字符串</param>
        /// <param name="ContentType">application/json;charset=utf-8</param>
        /// <param name="Accept">application/json</param>
        /// <param name="Timeout">时长</param>
        /// <param name="accessToken">授权凭据</param>
        /// <returns>HttpWebRequest</returns>
        private static HttpWebRequest HttpRequest(string TargetUrl, string Method = "POST",string ContentData = null, string ContentType = "application/json;charset=utf-8", string Accept= "application/json", Int32 Timeout = 300000,string accessToken = null)
        {
            HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(TargetUrl);
            // Sharing one container across every request lets cookies returned by one call go out
            // automatically with all later calls.
            hwr.CookieContainer = CurrentCookieJar;
            hwr.Method = Method;
            hwr.AutomaticDecompression = DecompressionMethods.GZip;
            hwr.Accept = Accept;
            hwr.ContentType = ContentType;
            // With AllowAutoRedirect on, at most one redirect is followed. A second redirect makes
            // GetResponse throw WebException, which the JSON wrappers catch and log.
            hwr.MaximumAutomaticRedirections = 1;
            hwr.AllowAutoRedirect = true;
            hwr.Timeout = Timeout;
            // This fixed device header is sent on every request, including the image downloads in
            // GetBitmapFromUrl and GetByteArrayFromUrl.
            hwr.Headers.Add("X-Device-ID","RHINO");
            // The token is optional. When it is null no header is added, which is how the login
            // and SMS calls are made before any token exists.
            if (accessToken != null)
            {
                hwr.Headers.Add("xauthorization",accessToken);
            }
            // Bodiless requests (GET and DELETE, or a POST with null data) declare a zero length.
            if (ContentData == null)
            {
                hwr.ContentLength = 0;
            }
            else
            {
                // ContentLength must be the encoded byte count, not the character count. For
                // example, a one-character Chinese prompt is 1 char but 3 UTF-8 bytes, so using
                // string length would cut the body short.
                byte[] PostData = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(ContentData);
                hwr.ContentLength = PostData.Length;
                // Obtaining the request stream starts sending. After this, HttpWebRequest rejects
                // header or property changes, so callers may only call GetResponse on the returned
                // object.
                Stream newStream = hwr.GetRequestStream();
                newStream.Write(PostData, 0, PostData.Length);
                newStream.Close();
            }
            return hwr;
        }
        
        /// <summary>
        /// 获取 String
        /// </summary>
        /// <param name="myResponse">HttpWebResponse</param>
        /// <returns>String</returns>
        private static String GetStringFromHttpWebResponse(HttpWebResponse myResponse)
        {
            // The body is always decoded as UTF-8, whatever charset the response declares.
            StreamReader myStreamReader = new StreamReader(myResponse.GetResponseStream(), System.Text.Encoding.UTF8);
            string retString = myStreamReader.ReadToEnd();
            myStreamReader.Close();
            // The response is closed here, so each response can be read only once. This is why
            // PrintDetailFromHttpWebResponse gets a response that has not been read yet.
            myResponse.Close();
            return retString;
        }
        
        /// <summary>
        /// 获取 byte[]
        /// </summary>
        /// <param name="myResponse">HttpWebResponse</param>
        /// <returns>byte[]</returns>
        private static byte[] GetBytesFromHttpWebResponse(HttpWebResponse myResponse)
        {
            // Copies the whole body into memory before returning, so large downloads are held
            // entirely in RAM.
            System.IO.Stream streamResult = myResponse.GetResponseStream();
            MemoryStream buffer = new MemoryStream();
            streamResult.CopyTo(buffer);
            byte[] retBytes = buffer.ToArray();
            // Closing the response stream releases the underlying response.
            streamResult.Close();
            return retBytes;
        }

        /// <summary>
        /// 获取 JObject
        /// </summary>
        /// <param name="myResponse">HttpWebResponse</param>
        /// <returns>JObject</returns>
        private static JObject GetJsonObjectFromHttpWebResponse(HttpWebResponse myResponse)
        {
            // This read also closes the response, so the JSON below is the only copy of the body.
            string response = RequestUtils.GetStringFromHttpWebResponse(myResponse);
            try
            {
                // A null or empty body falls through to an empty JObject instead of throwing, so
                // callers can always call ContainsKey on the result.
                if (response != null && response.Length > 0)
                {
                    return JObject.Parse(response); 
                }
            }
            catch (JsonReaderException)
            {
                // A non-JSON body, such as an HTML error page, is echoed raw to the command line
                // and replaced by an empty JObject.
                RhinoApp.WriteLine("[IxleZo Scene Render] " + response);
            }
            return new JObject();
        }

        /// <summary>
        /// 获取 Detail 消息
        /// </summary>
        /// <param name="myResponse">HttpWebResponse</param>
        private static void PrintDetailFromHttpWebResponse(HttpWebResponse myResponse)
        {
            // A WebException raised before any reply arrived (timeout, name resolution failure)
            // has a null Response, so there is nothing to read.
            if (myResponse == null)
            {
                return;
            }
            JObject myResponseObject = RequestUtils.GetJsonObjectFromHttpWebResponse(myResponse);
            // Only a top-level "detail" string is surfaced. Error bodies of any other shape are
            // read and dropped without output.
            if (myResponseObject.ContainsKey("detail"))
            {
                RhinoApp.WriteLine("[IxleZo Scene Render] " + myResponseObject.Value<string>("detail"));
                // The message box blocks the calling thread until the user dismisses it.
                MessageBox.Show(myResponseObject.Value<string>("detail"));
            }
        }

        /// <summary>
        /// 获取正常的 JObject 对象
        /// </summary>
        /// <param name="TargetUrl">URL</param>
        /// <param name="accessToken">授权凭据</param>
        /// <returns>JObject</returns>
        private static JObject GetJObjectFromUrl(string TargetUrl,string accessToken = null)
        {
            // Returns the parsed reply only for status 200, and null otherwise. Most 4xx/5xx codes
            // make GetResponse throw WebException and land in the catch block. The else branch
            // handles non-200 statuses that do not throw. A 200 reply with a non-JSON body makes
            // JObject.Parse throw JsonReaderException, which is not caught here.
            try
            {
                HttpWebRequest hwr = RequestUtils.HttpRequest(TargetUrl, "GET", null, accessToken: accessToken);
                HttpWebResponse myResponse = (HttpWebResponse)hwr.GetResponse();
                // Only exactly 200 counts as success, so a 201 or 204 reply takes the error branch
                // and yields null.
                if(myResponse.StatusCode == HttpStatusCode.OK)
                {
                    return JObject.Parse(RequestUtils.GetStringFromHttpWebResponse(myResponse));
                }
                else
                {
                    RhinoApp.WriteLine("[IxleZo Scene Render] " + "-----HTTP ERROR----- ");
                    RhinoApp.WriteLine("[IxleZo Scene Render] " + myResponse.StatusCode.ToString() + "," + myResponse.StatusDescription);
                    RequestUtils.PrintDetailFromHttpWebResponse(myResponse);
                }
            }
            catch (WebException exception)
            {
                RhinoApp.WriteLine("[IxleZo Scene Render] " + "-----HTTP ERROR----- ");
                RhinoApp.WriteLine("[IxleZo Scene Render] " + exception.Message);
                // The error response body, if any, is passed on so a server "detail" message can
                // still be shown.
                RequestUtils.PrintDetailFromHttpWebResponse((HttpWebResponse)exception.Response);
            }
            return null;
        }
        
        /// <summary>
        /// POST JOBJECT
        /// </summary>
        /// <returns>JObject</returns>
        private static JObject PostJObjectToUrl(string TargetUrl, JObject PostData = null, string accessToken = null)
        {
            // Follows the same status handling and null-on-failure rule as GetJObjectFromUrl, but
            // sends a POST with a JSON body.
            try
            {
                // A null PostData keeps this null, so HttpRequest sends an empty POST with
                // ContentLength 0.
                string postDataString = null;
                if (PostData != null)
                {
                    // JObject.ToString emits indented JSON, so the server receives formatted text
                    // with newlines.
                    postDataString = PostData.ToString();
                }
                HttpWebRequest hwr = RequestUtils.HttpRequest(TargetUrl, "POST",postDataString,accessToken:accessToken);
                HttpWebResponse myResponse = (HttpWebResponse)hwr.GetResponse();
                if(myResponse.StatusCode == HttpStatusCode.OK)
                {
                    return JObject.Parse(RequestUtils.GetStringFromHttpWebResponse(myResponse));
                }
                else
                {
                    RhinoApp.WriteLine("[IxleZo Scene Render] " + "-----HTTP ERROR----- ");
                    RhinoApp.WriteLine("[IxleZo Scene Render] " + myResponse.StatusCode.ToString() + "," + myResponse.StatusDescription);
                    RequestUtils.PrintDetailFromHttpWebResponse(myResponse);
                }
            }
            catch (WebException exception)
            {
                RhinoApp.WriteLine("[IxleZo Scene Render] " + "-----HTTP ERROR----- ");
                RhinoApp.WriteLine("[IxleZo Scene Render] " + exception.Message);
                RequestUtils.PrintDetailFromHttpWebResponse((HttpWebResponse)exception.Response);
            }
            return null;
        }
                
        /// <summary>
        /// Deletes the resource at the URL with a bodiless DELETE. It applies the same 200-only
        /// success rule, logging and null return as the GET and POST wrappers.
        /// </summary>
        private static JObject DeleteFromUrl(string TargetUrl, string accessToken = null)
        {
            try
            {
                HttpWebRequest hwr = RequestUtils.HttpRequest(TargetUrl, "DELETE",accessToken:accessToken);
                HttpWebResponse myResponse = (HttpWebResponse)hwr.GetResponse();
                if(myResponse.StatusCode == HttpStatusCode.OK)
                {
                    return JObject.Parse(RequestUtils.GetStringFromHttpWebResponse(myResponse));
                }
                else
                {
                    RhinoApp.WriteLine("[IxleZo Scene Render] " + "-----HTTP ERROR----- ");
                    RhinoApp.WriteLine("[IxleZo Scene Render] " + myResponse.StatusCode.ToString() + "," + myResponse.StatusDescription);
                    RequestUtils.PrintDetailFromHttpWebResponse(myResponse);
                }
            }
            catch (WebException exception)
            {
                RhinoApp.WriteLine("[IxleZo Scene Render] " + "-----HTTP ERROR----- ");
                RhinoApp.WriteLine("[IxleZo Scene Render] " + exception.Message);
                RequestUtils.PrintDetailFromHttpWebResponse((HttpWebResponse)exception.Response);
            }
            return null;
        }

        /// <summary>
        /// CurrentCookieJar
        /// </summary>
        private static System.Net.CookieContainer CurrentCookieJar
        {
            get
            {
                // The container is created on first use and then reused for the lifetime of the
                // process.
                if (cookieJar == null)
                {
                    cookieJar = new System.Net.CookieContainer();
                }
                return cookieJar;
            }
        }
        
        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="mobile">手机号</param>
        public static JObject SendSmsCode(string mobile)
        {
            // Unlike the other API methods, this returns the whole reply envelope rather than its
            // "data", so callers check "success" themselves. It returns null on HTTP failure.
            JObject postDataObject = new JObject();
            postDataObject.Add("mobile", mobile);
            postDataObject.Add("scene", 1);

            return RequestUtils.PostJObjectToUrl(Common.server_url + "/v1/auth/send-sms-code", postDataObject);
        }
        
        /// <summary>
        /// 短信登录
        /// </summary> 
        /// <param name="mobile">手机号</param>
        /// <param name="sms_code">短信验证码</param>
        public static JObject SmsLogin(string mobile,string sms_code)
        {
            JObject postDataObject = new JObject();
            postDataObject.Add("mobile", mobile);
            postDataObject.Add("code", sms_code);

            // No token is passed, because the user is not logged in yet. Any session cookie in the
            // reply still lands in the shared jar.
            JObject response = RequestUtils.PostJObjectToUrl(Common.server_url + "/v1/auth/sms-login", postDataObject, null);
            // Returns only the "data" object on success. A rejected code and a network error both
            // give null, so callers cannot tell them apart.
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<JObject>("data");
            }
            return null;
        }

        /// <summary>
        /// 邮箱登录
        /// </summary>
        /// <param name="email"> 邮箱</param>
        /// <param name="password">密码</param>
        public static JObject EmailLogin(string email,string password)
        {
            JObject postDataObject = new JObject();
            postDataObject.Add("email", email);
            postDataObject.Add("password", password);

            // The email and password go in the JSON body of a POST, without an authorization
            // header.
            JObject response = RequestUtils.PostJObjectToUrl(Common.server_url + "/v1/auth/mail-login", postDataObject);

            // There are three outcomes: the "data" object on success; a new object {success:false,
            // error_message} when the server rejects with a message; or null for HTTP failure or
            // any other reply shape.
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<JObject>("data");
            }
            if ((response != null) && response.ContainsKey("success") && !response.Value<bool>("success") && response.ContainsKey("error_message"))
            {
                // The error object is rebuilt with just these two keys, so callers can test
                // "success" to tell it from a data object.
                JObject errorObject = new JObject();
                errorObject.Add("success", false);
                errorObject.Add("error_message", (string)response["error_message"]);
                return errorObject;
            }
            return null;
        }

        /// <summary>
        /// 获取用户配置
        /// </summary>
        public static JObject GetUserProfile(string accessToken = null)
        {
            // The profile request is a GET with the token in the xauthorization header. It returns
            // "data" on success, otherwise null.
            JObject response = RequestUtils.GetJObjectFromUrl(Common.server_url + "/v1/myself",accessToken);
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<JObject>("data");
            }
            return null;
        }

        /// <summary>
        /// 获取场景配置
        /// </summary>
        public static JObject GetRenderModeConfig(string accessToken = null)
        {
            // Same unwrap rule as GetUserProfile, applied to the scene configuration list
            // endpoint.
            JObject response = RequestUtils.GetJObjectFromUrl(Common.server_url + "/v1/render_mode/config",accessToken);
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<JObject>("data");
            }
            return null;
        }

        /// <summary>
        /// 创建效果图任务
        /// </summary>
        public static JObject CreateRenderGeneration(string StructImageUrl, double StructImageSimilarity,
                                                     string StyleImageUrl, double StyleImageSimilarity,
                                                     string Prompt, string NegativePrompt,
                                                     int OutputImageCount,int Seed,
                                                     string RenderModeApplicationScene,string RenderScene, string RenderStyle,
                                                     string LineartImageUrl, string SegmentImageUrl, string accessToken = null)
        {
            // Every scalar argument is copied into the body as is. Null strings become JSON nulls
            // rather than being omitted.
            JObject postDataObject = new JObject();
            postDataObject.Add("style_image_url", StyleImageUrl);
            postDataObject.Add("style_image_similarity", StyleImageSimilarity);
            postDataObject.Add("struct_image_url", StructImageUrl);
            postDataObject.Add("struct_image_similarity", StructImageSimilarity);
            postDataObject.Add("seed", Seed);
            postDataObject.Add("render_style", RenderStyle);
            postDataObject.Add("render_scene", RenderScene);
            postDataObject.Add("render_mode_application_scene", RenderModeApplicationScene);
            postDataObject.Add("prompt", Prompt);
            postDataObject.Add("output_image_count", OutputImageCount);
            postDataObject.Add("negative_prompt", NegativePrompt);
            
            // The lineart image is only sent together with a segmentation image. Segment plus
            // lineart gives [segmentation, lineart]; segment alone gives [segmentation]; lineart
            // without segment is dropped and no additional_images key is sent.
            if (SegmentImageUrl != null)
            {
                JArray additional_images = new JArray();
                JObject additional_image_0 = new JObject();
                
                additional_image_0.Add("image_purpose", "segmentation");
                additional_image_0.Add("image_url", SegmentImageUrl);
                additional_images.Add(additional_image_0);
                
                if (LineartImageUrl != null)
                {
                    JObject additional_image_1 = new JObject();
                    additional_image_1.Add("image_purpose", "lineart");
                    additional_image_1.Add("image_url", LineartImageUrl);
                    additional_images.Add(additional_image_1);
                }
                postDataObject.Add("additional_images", additional_images);
            }

            JObject response = RequestUtils.PostJObjectToUrl(Common.server_url + "/v1/task/render_generation/create", postDataObject, accessToken);
            // Uses the same three-way result as EmailLogin: the "data" object, a {success:false,
            // error_message} object, or null.
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<JObject>("data");
            }
            if ((response != null) && response.ContainsKey("success") && !response.Value<bool>("success") && response.ContainsKey("error_message"))
            {
                JObject errorObject = new JObject();
                errorObject.Add("success", false);
                errorObject.Add("error_message", (string)response["error_message"]);
                return errorObject;
            }
            return null;
        }
        
        /// <summary>
        /// 根据TaskID查询所有的效果图
        /// </summary>
        /// <param name="TaskID">任务ID</param>
        /// <param name="accessToken">授权标识</param>
        /// <returns>JArray</returns>
        public static JArray ListArtworksByTaskID(string TaskID,string accessToken = null)
        {
            // The task ID is concatenated directly as a path segment. On success the reply's
            // "data" is returned as an array, otherwise null.
            JObject response = RequestUtils.GetJObjectFromUrl(Common.server_url + "/v1/artwork/list_by_task/" + TaskID, accessToken);
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<JArray>("data");
            }
            return null;
        }
        
        
        /// <summary>
        /// Requests one page of generated artworks. pageNumber starts at 1 by default, pageSize
        /// defaults to 10, and the tab is fixed to "GENERATE". It returns the "data" object or
        /// null.
        /// </summary>
        public static JObject ArtworkDetailPage(string accessToken = null, int pageNumber = 1,int pageSize = 10)
        {
            JObject postDataObject = new JObject();
            postDataObject.Add("page_no", pageNumber);
            postDataObject.Add("page_size", pageSize);
            postDataObject.Add("page_tab", "GENERATE");

            JObject response = RequestUtils.PostJObjectToUrl(Common.server_url + "/v1/artwork/detail_page",postDataObject, accessToken);
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<JObject>("data");
            }
            return null;
        }
        
        /// <summary>
        /// 删除效果图
        /// </summary>
        /// <param name="ArtworkId">效果图ID</param>
        /// <param name="accessToken">授权标识</param>
        public static bool DeleteArtwork(string ArtworkId,string accessToken = null)
        {
            // Returns true only when the DELETE reply is 200 and its "success" is true. Any HTTP
            // or server failure gives false.
            JObject response = RequestUtils.DeleteFromUrl(Common.server_url + "/v1/artwork/delete/" + ArtworkId,accessToken);
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 分享效果图
        /// </summary>
        /// <param name="ArtworkId">效果图ID</param>
        /// <param name="accessToken">授权标识</param>
        public static bool ShareArtwork(string ArtworkId,bool is_public = true,string accessToken = null)
        {
            JObject postDataObject = new JObject();
            // The same endpoint both publishes and unpublishes; passing is_public false sends
            // false.
            postDataObject.Add("is_public", is_public);
            
            JObject response = RequestUtils.PostJObjectToUrl(Common.server_url + "/v1/artwork/public/" + ArtworkId, postDataObject,accessToken);
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="base64Data">图片base64</param>
        /// <param name="accessToken">授权标识</param>
        /// <returns>file_name</returns>
        public static string UploadBase64Image(string base64Data,string fileName,string accessToken = null)
        {
            JObject postDataObject = new JObject();
            postDataObject.Add("base64", base64Data);
            postDataObject.Add("file_name", fileName);
            
            // On success, "data" is read as a plain string and returned, otherwise null.
            JObject response = RequestUtils.PostJObjectToUrl(Common.server_url + "/v1/upload_file/image",postDataObject, accessToken);
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<string>("data");
            }
            return null;
        }
        
        /// <summary>
        /// 获取上传凭据
        /// </summary>
        public static JObject GetUploadFileCredencial(string accessToken = null)
        {
            // The comment text and the size of 0 are fixed values sent on every call.
            JObject postDataObject = new JObject();
            postDataObject.Add("comment", "Rhino插件上传文件");
            postDataObject.Add("size",0);
            JObject response = RequestUtils.PostJObjectToUrl(Common.server_url + "/v1/upload_file/credential",postDataObject, accessToken);
            if ((response != null) && response.ContainsKey("success") && response.Value<bool>("success"))
            {
                return response.Value<JObject>("data");
            }
            return null;
        }

        /// <summary>
        /// 获取一个Url网络路径的图片
        /// </summary>
        /// <param name="url">url</param>
        /// <returns>BitmapImage</returns>
        public static BitmapImage GetBitmapImageFromUrl(string url)
        {
            // For a remote URI, WPF downloads the image itself, so the shared cookie jar, token
            // and device header from HttpRequest are not used here.
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(url);
            bitmap.EndInit();
            return bitmap;
        }
        
        /// <summary>
        /// 从URL获取 Bitmap图像
        /// </summary>
        /// <param name="url">网络URL</param>
        /// <returns>Bitmap</returns>
        public static Bitmap GetBitmapFromUrl(string url)
        {
            // This goes through HttpRequest, so it shares the cookie jar and device header. Any
            // WebException is not caught and reaches the caller.
            HttpWebRequest req = RequestUtils.HttpRequest(url, "GET");
            using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
            using (Stream stream = res.GetResponseStream())
            using (Image img = Image.FromStream(stream))
            {
                // GDI+ needs the source stream open for as long as an Image made from it lives.
                // Copying into a new Bitmap detaches the result before the using blocks close the
                // stream.
                return new Bitmap(img);
            }
        }
        
        /// <summary>
        /// Url转换为 byte[]
        /// </summary>
        /// <param name="url">网络URL</param>
        /// <returns>byte[]</returns>
        public static byte[] GetByteArrayFromUrl(string url)
        {
            // The response is not checked for status. Errors surface as a WebException thrown by
            // GetResponse.
            HttpWebRequest req = RequestUtils.HttpRequest(url, "GET");
            HttpWebResponse myResponse = (HttpWebResponse)req.GetResponse();
            return RequestUtils.GetBytesFromHttpWebResponse(myResponse);
        }

        /// <summary>
        /// 将 byt[] 转换为 Bitmap
        /// </summary>
        /// <param name="Bytes">byte[]</param>
        /// <returns>Bitmap</returns>
        public static Bitmap ByteArrayToBitmap(byte[] Bytes)
        {
            MemoryStream stream = null;
            try
            {
                stream = new MemoryStream(Bytes);
                // Bitmap's stream constructor throws ArgumentException when the bytes are not a
                // readable image.
                using (Bitmap streamBitmap = new Bitmap(stream))
                {
                    // As in GetBitmapFromUrl, copying lets the returned Bitmap outlive the stream,
                    // which is closed in the finally block.
                    return new Bitmap(streamBitmap);
                }
            }
            catch (ArgumentNullException ex)
            {
                throw ex;
            }
            catch (ArgumentException ex)
            {
                throw ex;
            }
            finally
            {
                stream.Close();
            }
        }
        
        /// <summary>
        /// 将 Bitmap 转换为 byte[] 
        /// </summary>
        /// <param name="image">Bitmap</param>
        /// <returns>byte[]</returns>
        public static byte[] BitmapToByteArray(Bitmap image)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                // PNG is lossless and keeps alpha, so the bytes round-trip back through
                // ByteArrayToBitmap without quality loss.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                Byte[] bytes = new Byte[ms.Length];
                // Save leaves the position at the end, so it must be rewound or Read would copy
                // nothing.
                ms.Position = 0;
                ms.Read(bytes, 0, (int)ms.Length);
                ms.Close();
                return bytes;
            }
            catch (Exception ex)
            {
                // Any save failure is logged and turned into a null return instead of being
                // thrown.
                RhinoApp.WriteLine("[IxleZo Scene Render] " + ex.Message);
            }
            return null;
        }
        
        /// <summary>
        /// 将Bitmap转换为Base64
        /// </summary>
        /// <param name="img">Bitmap</param>
        /// <returns>Base64</returns>
        public static string BitmapToBase64(Bitmap img)
        {
            // A null from BitmapToByteArray is passed on as a null string.
            byte[] myByte = RequestUtils.BitmapToByteArray(img);
            if (myByte != null)
            {
                return Convert.ToBase64String(myByte);
            }
            return null;
        }
        
        /// <summary>
        /// 将 Base64 转换为 Bitmap
        /// </summary>
        /// <param name="imageB64">Base64</param>
        /// <returns>Bitmap</returns>
        public static Bitmap Base64ToBitmap(string imageB64)
        {
            // Invalid base64 makes FromBase64String throw FormatException.
            byte[] myByte = Convert.FromBase64String(imageB64);
            if (myByte != null)
            {
                return ByteArrayToBitmap(myByte);
            }
            return null;
        }
        
        /// <summary>
        /// 将Bitmap 转换为 BitmapImage
        /// </summary>
        /// <param name="bitmap">Bitmap</param>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            BitmapImage bitmapimage = new BitmapImage();
            using (MemoryStream memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                bitmapimage.BeginInit();
                bitmapimage.StreamSource = memory;
                // OnLoad makes EndInit decode the whole image immediately, so the MemoryStream can
                // be disposed when the using block ends.
                bitmapimage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapimage.EndInit();
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that created it.
                bitmapimage.Freeze();
            }
            return bitmapimage;
        }
    }
}
