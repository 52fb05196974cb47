/*
 * xUnit creates a new instance for each test, so each test gets its own RenderServer on a free
 * loopback port and points the static Common.server_url at it. Each test therefore starts with no
 * logins, uploads or artworks, and Dispose stops that server's listener. Calls go through
 * RequestUtils just as the panel jobs make them, and SignIn, Upload and CreateTask wrap the steps
 * that repeat. Parallel runs are turned off for the assembly because Common.server_url and
 * RhinoDoc.ActiveDoc are statics that tests running at the same time would overwrite for each
 * other.
 */
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json.Linq;
using RenderService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VallaLin.Tests
{
    /// <summary>The service calls behind each panel job, through RequestUtils, on the stand-in render service.</summary>
    public class RenderServiceTests : IDisposable
    {
        /// <summary>
        /// Initialised before the constructor body runs, so Url is ready when it is copied into
        /// Common.server_url.
        /// </summary>
        private readonly RenderServer server = new RenderServer();

        public RenderServiceTests()
        {
            Common.server_url = server.Url;
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Signs in with an account from the server's accounts data and keeps only the access
        /// token.
        /// </summary>
        private static string SignIn()
        {
            return RequestUtils.EmailLogin("designer@example.com", "render-2026").Value<string>("access_token");
        }

        /// <summary>
        /// Each upload gets a fresh random file name, because the server stores uploads by name and
        /// a repeated name would replace an earlier image. The method returns the URL the image can
        /// be fetched from.
        /// </summary>
        private static string Upload(Bitmap image, string token)
        {
            return RequestUtils.UploadBase64Image(RequestUtils.BitmapToBase64(image), Guid.NewGuid().ToString("N") + ".png", token);
        }

        /// <summary>
        /// Creates a task for count images with fixed arguments and no line-art or segmentation
        /// image, and returns only the task id, which is null if the service refused.
        /// </summary>
        private static string CreateTask(string structUrl, int count, string token)
        {
            JObject result = RequestUtils.CreateRenderGeneration(structUrl, 0.8, null, 0.3, "a bright living room", null,
                count, -1, "INTERIOR_LIVING_ROOM", "STRICT_RENDER", "MODERN", null, null, token);
            return result.Value<string>("task_id");
        }

        [Fact]
        public void SignInGivesATokenAndTheUserInfoOrTheServicesErrorMessage()
        {
            JObject data = RequestUtils.EmailLogin("designer@example.com", "render-2026");
            Assert.False(string.IsNullOrEmpty(data.Value<string>("access_token")));
            Assert.Equal("u1001", data.Value<string>("user_id"));
            UserInfo userInfo = data.Value<JObject>("user_info").ToObject<UserInfo>();
            Assert.Equal("designer@example.com", userInfo.email);
            // The reward of 10 comes from the account data and is the balance the charging tests
            // spend from.
            Assert.Equal(10, userInfo.reward);

            // A wrong password gives back the service's refusal instead of login data, so callers
            // detect failure by the missing access_token and can show error_message.
            JObject refused = RequestUtils.EmailLogin("designer@example.com", "wrong");
            Assert.False(refused.ContainsKey("access_token"));
            Assert.Equal("Incorrect email or password", refused.Value<string>("error_message"));
        }

        [Fact]
        public void ConfigHoldsTheRhinoPluginConfigScenesAndCategoriesAndProfileNeedsAToken()
        {
            string token = SignIn();
            JObject config = RequestUtils.GetRenderModeConfig(token);

            // Single also fails the test if there is no "rhino" entry or more than one.
            JObject rhino = config["plugin_configs"].Children<JObject>().Single(c => (string)c["name"] == "rhino");
            Assert.True((bool)rhino["segmentation_enabled"]);

            // Only scenes flagged rhino_enabled count as offered in Rhino, and every scene that a
            // category child lists must exist among scene_configs.
            string[] rhinoScenes = config["scene_configs"].Children<JObject>().Where(s => (bool)s["rhino_enabled"])
                .Select(s => (string)s["render_mode_application_scene"]).ToArray();
            Assert.Contains("INTERIOR_LIVING_ROOM", rhinoScenes);
            Assert.DoesNotContain("LANDSCAPE_GARDEN", rhinoScenes);
            Assert.All(config["category_configs"].SelectMany(c => c["children"]).SelectMany(c => c["scene"]),
                scene => Assert.Contains((string)scene, config["scene_configs"].Select(s => (string)s["render_mode_application_scene"])));
            // The server writes its own address into the config, so cover URLs point at it and the
            // image can be downloaded.
            string cover = (string)config["scene_configs"][0]["cover_image"];
            Assert.StartsWith(server.Url, cover);
            Assert.NotNull(RequestUtils.GetBitmapFromUrl(cover));

            Assert.Equal(10, (int)RequestUtils.GetUserProfile(token)["reward"]);
            // Without a token the profile call is refused, and GetUserProfile returns null.
            Assert.Null(RequestUtils.GetUserProfile());
        }

        [Fact]
        public void UploadedCaptureComesBackWithTheSamePixels()
        {
            // Only two pixels are set; (3, 3) keeps the transparent default, so the round trip
            // must preserve alpha as well as colour.
            Bitmap capture = new Bitmap(8, 6);
            capture.SetPixel(0, 0, Color.FromArgb(255, 120, 120, 120));
            capture.SetPixel(7, 5, Color.FromArgb(255, 4, 200, 3));

            Bitmap back = RequestUtils.GetBitmapFromUrl(Upload(capture, SignIn()));

            Assert.Equal(capture.Size, back.Size);
            Assert.Equal(capture.GetPixel(0, 0), back.GetPixel(0, 0));
            Assert.Equal(capture.GetPixel(7, 5), back.GetPixel(7, 5));
            Assert.Equal(capture.GetPixel(3, 3), back.GetPixel(3, 3));
        }

        [Fact]
        public void GenerateChargesTheFreeCreditsAndKeepsTheSegmentationAndLineartImages()
        {
            string token = SignIn();
            string structUrl = Upload(new Bitmap(4, 4), token);
            string segmentUrl = Upload(new Bitmap(4, 4), token);
            string lineartUrl = Upload(new Bitmap(4, 4), token);

            JObject result = RequestUtils.CreateRenderGeneration(structUrl, 0.8, null, 0.3, "a bright living room", null,
                2, 1234567, "INTERIOR_LIVING_ROOM", "STRICT_RENDER", "MODERN", lineartUrl, segmentUrl, token);

            string taskId = result.Value<string>("task_id");
            Assert.NotNull(taskId);
            // Two images were charged against the free reward, taking it from 10 to 8.
            Assert.Equal(8, (int)RequestUtils.GetUserProfile(token)["reward"]);
            // render_mode_argument echoes what was sent, so it shows how CreateRenderGeneration
            // packed the seed and the two extra images, each tagged with its image_purpose.
            JObject argument = (JObject)RequestUtils.ListArtworksByTaskID(taskId, token)[0]["task"]["render_mode_argument"];
            Assert.Equal(1234567, (int)argument["seed"]);
            Assert.Equal(segmentUrl, (string)argument["additional_images"].Single(i => (string)i["image_purpose"] == "segmentation")["image_url"]);
            Assert.Equal(lineartUrl, (string)argument["additional_images"].Single(i => (string)i["image_purpose"] == "lineart")["image_url"]);

            // Nine images cost more than the 8 reward left plus the account's credit, so the
            // request is refused and the reward stays at 8.
            JObject tooMany = RequestUtils.CreateRenderGeneration(structUrl, 0.8, null, 0.3, "", null,
                9, -1, "INTERIOR_LIVING_ROOM", "STRICT_RENDER", "MODERN", null, null, token);
            Assert.False(tooMany.ContainsKey("task_id"));
            Assert.NotNull(tooMany.Value<string>("error_message"));
            Assert.Equal(8, (int)RequestUtils.GetUserProfile(token)["reward"]);

            // The same call with no token is refused as not logged in.
            JObject signedOut = RequestUtils.CreateRenderGeneration(structUrl, 0.8, null, 0.3, "", null,
                1, -1, "INTERIOR_LIVING_ROOM", "STRICT_RENDER", "MODERN", null, null);
            Assert.Equal("The account is not logged in", signedOut.Value<string>("error_message"));
        }

        [Fact]
        public void GalleryPagesNewestFirstAndANewTaskFinishesAfterItsFirstRead()
        {
            string token = SignIn();
            string structUrl = Upload(new Bitmap(4, 4), token);
            string first = CreateTask(structUrl, 1, token);
            string second = CreateTask(structUrl, 2, token);

            // The first listing of a new task reads RUNNING with a null img_url. That read itself
            // marks the task, so the second listing reads FINISHED and every image URL is the
            // structure image.
            JArray running = RequestUtils.ListArtworksByTaskID(second, token);
            Assert.Equal(2, running.Count);
            Assert.Equal("RUNNING", (string)running[0]["task"]["status"]);
            Assert.Equal(JTokenType.Null, running[0]["img_url"].Type);
            JArray finished = RequestUtils.ListArtworksByTaskID(second, token);
            Assert.All(finished, a => Assert.Equal("FINISHED", (string)a["task"]["status"]));
            Assert.All(finished, a => Assert.Equal(structUrl, (string)a["img_url"]));

            // There are three artworks in all, newest first. With a page size of 2, the server
            // skips (page_no - 1) * 2: page 1 skips 0 and gets the second task's two artworks, and
            // page 2 skips 2 and gets the first task's one.
            JObject page1 = RequestUtils.ArtworkDetailPage(token, 1, 2);
            JObject page2 = RequestUtils.ArtworkDetailPage(token, 2, 2);
            Assert.Equal(3, (int)page1["total"]);
            Assert.Equal(new[] { second, second }, page1["list"].Select(a => (string)a["task_id"]));
            Assert.Equal(new[] { first }, page2["list"].Select(a => (string)a["task_id"]));
        }

        [Fact]
        public void ShareFlipsIsPublicAndDeleteRemovesTheArtworkFromThePages()
        {
            string token = SignIn();
            string taskId = CreateTask(Upload(new Bitmap(4, 4), token), 2, token);
            string artworkId = (string)RequestUtils.ListArtworksByTaskID(taskId, token)[0]["id"];

            // ShareArtwork returns true when the service accepts, and each change shows in the
            // next listing.
            Assert.True(RequestUtils.ShareArtwork(artworkId, true, token));
            Assert.True((bool)RequestUtils.ListArtworksByTaskID(taskId, token).Single(a => (string)a["id"] == artworkId)["is_public"]);
            Assert.True(RequestUtils.ShareArtwork(artworkId, false, token));
            Assert.False((bool)RequestUtils.ListArtworksByTaskID(taskId, token).Single(a => (string)a["id"] == artworkId)["is_public"]);

            // After the delete, the default page lists only the task's other artwork. A second
            // delete of the same id is refused, so DeleteArtwork returns false.
            Assert.True(RequestUtils.DeleteArtwork(artworkId, token));
            JObject page = RequestUtils.ArtworkDetailPage(token);
            Assert.Equal(1, (int)page["total"]);
            Assert.DoesNotContain(artworkId, page["list"].Select(a => (string)a["id"]));
            Assert.False(RequestUtils.DeleteArtwork(artworkId, token));
        }
    }
}
