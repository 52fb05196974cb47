/*
 * Builds small RhinoDoc instances with coloured layers and captures them, either through
 * ScreenCapture on the active document or through a CustomDisplayModeCapture made for a given
 * document. Band then reads the colours back. The expectations rest on the capture drawing one
 * equal-width vertical strip per layer, in the order the layers were added, so Band(capture, i, n)
 * samples layer i of n. RhinoDoc.ActiveDoc is static, so each test either sets it before capturing
 * or passes its document directly.
 */
using System.Collections.Generic;
using System.Drawing;
using Rhino;
using Rhino.Display;
using Xunit;

namespace VallaLin.Tests
{
    /// <summary>The screen capture and the segmentation and line-art capture, on documents built through the Rhino stand-in.</summary>
    public class CaptureTests
    {
        /// <summary>
        /// Colour the segmentation capture is expected to give a layer assigned to the wall class;
        /// both "wALL" and "Wall_North" are expected to get it.
        /// </summary>
        private static readonly Color WallColor = ColorTranslator.FromHtml("#787878");

        /// <summary>
        /// Samples the centre of strip band out of bands equal vertical strips, at half height. For
        /// a 200-pixel-wide capture with bands = 2, band 0 reads x = 200 * 1 / 4 = 50 and band 1
        /// reads x = 200 * 3 / 4 = 150. Multiplying before dividing keeps the integer result near
        /// the strip centre.
        /// </summary>
        private static Color Band(Bitmap capture, int band, int bands)
        {
            return capture.GetPixel(capture.Width * (2 * band + 1) / (2 * bands), capture.Height / 2);
        }

        [Fact]
        public void SegCaptureRecoloursClassLayersThenRestoresLayersViewportAndDisplayMode()
        {
            RhinoDoc doc = new RhinoDoc();
            doc.Layers.Add("wALL", Color.Red);
            doc.Layers.Add("Misc", Color.Blue);
            RhinoDoc.ActiveDoc = doc;
            RhinoViewport viewport = doc.Views.ActiveView.ActiveViewport;
            // Puts the viewport in a non-default state (grayscale wallpaper, world axes hidden)
            // and records the display mode and the number of installed modes, so the checks after
            // the capture can tell whether it restored everything it changed.
            viewport.SetWallpaper("plan.png", true, true);
            viewport.WorldAxesVisible = false;
            DisplayModeDescription oldMode = viewport.DisplayMode;
            int modeCount = DisplayModeDescription.GetDisplayModes().Length;

            // Goes through the active document, the same path ScreenCapture offers the plug-in.
            Dictionary<string, Bitmap> captures = ScreenCapture.CustomModeCaptureAsBitmaps();

            Bitmap seg = captures[CustomDisplayModeCapture.SegDiaplayModeName];
            // "wALL" matches the wall class despite its casing and is recoloured, while "Misc"
            // matches no class and keeps its own blue.
            Assert.Equal(WallColor.ToArgb(), Band(seg, 0, 2).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), Band(seg, 1, 2).ToArgb());
            Assert.NotNull(captures[CustomDisplayModeCapture.LineartDisplayModeName]);

            // After the capture, layer colours, grid, axes, wallpaper, display mode and the count
            // of display modes must all be as they were; an unchanged count means the capture
            // removed the modes it imported.
            Assert.Equal(Color.Red, doc.Layers[0].Color);
            Assert.Equal(Color.Blue, doc.Layers[1].Color);
            Assert.True(viewport.ConstructionGridVisible);
            Assert.True(viewport.ConstructionAxesVisible);
            Assert.False(viewport.WorldAxesVisible);
            Assert.True(viewport.WallpaperVisible);
            Assert.True(viewport.WallpaperGrayscale);
            Assert.Equal("plan.png", viewport.WallpaperFilename);
            Assert.Same(oldMode, viewport.DisplayMode);
            Assert.Equal(modeCount, DisplayModeDescription.GetDisplayModes().Length);

            // Importing the bundled .ini resources again must yield modes whose English names
            // equal the keys of the capture dictionary; each one is deleted again so the installed
            // modes are left as they were found.
            foreach (string name in new[] { CustomDisplayModeCapture.SegDiaplayModeName, CustomDisplayModeCapture.LineartDisplayModeName })
            {
                DisplayModeDescription mode = DisplayModeDescription.GetDisplayMode(
                    DisplayModeDescription.ImportFromFile(CustomDisplayModeCapture.GetResourceFile(name + ".ini")));
                Assert.Equal(name, mode.EnglishName);
                DisplayModeDescription.DeleteDisplayMode(mode.Id);
            }

            // A second document, made active with one green "Misc" layer, must give a single green
            // strip, so the active-view capture reads whichever document is active at call time,
            // not the one from the first capture.
            RhinoDoc opened = new RhinoDoc();
            opened.Layers.Add("Misc", Color.Green);
            RhinoDoc.ActiveDoc = opened;
            Bitmap openedSeg = ScreenCapture.CustomModeCaptureAsBitmaps()[CustomDisplayModeCapture.SegDiaplayModeName];
            Assert.Equal(Color.Green.ToArgb(), Band(openedSeg, 0, 1).ToArgb());
        }

        [Fact]
        public void ExactClassNameWinsAndOtherwiseALayerTakesTheClassItsNameContains()
        {
            RhinoDoc doc = new RhinoDoc();
            doc.Layers.Add("Wall_North", Color.Red);
            doc.Layers.Add("Swivel Chair", Color.Red);

            // Built for doc directly, without making it the active document.
            Bitmap seg = new CustomDisplayModeCapture(doc).CaptureToBitmaps()[CustomDisplayModeCapture.SegDiaplayModeName];

            Assert.Equal(WallColor.ToArgb(), Band(seg, 0, 2).ToArgb());
            // "Swivel Chair" is expected to take the colour of a class named inside it instead of
            // keeping its red.
            Assert.Equal(ColorTranslator.FromHtml("#0A00FF").ToArgb(), Band(seg, 1, 2).ToArgb());
        }

        [Fact]
        public void ScreenshotIsTheActiveViewsCapture()
        {
            RhinoDoc doc = new RhinoDoc();
            doc.Layers.Add("Wall", Color.Red);
            RhinoDoc.ActiveDoc = doc;

            // With one red layer the whole width is red, which shows that Screenshot captures the
            // view of the active document.
            Assert.Equal(Color.Red.ToArgb(), Band(ScreenCapture.Screenshot(), 0, 1).ToArgb());
        }
    }
}
