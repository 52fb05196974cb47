/*
 * Captures the active Rhino view twice, once in a "seg" display mode and once in a "lineart" mode,
 * and returns both bitmaps keyed by mode name. Before capturing, it hides the grid, axes and
 * wallpaper and recolours each layer whose name matches an entry in an embedded JSON class list.
 * The old viewport flags are kept in fields and the old layer colours in _modifiedLayers, and a
 * finally block restores them, so the document gets its prior look back even when a capture
 * throws. Each display mode is found by English name or imported from an embedded .ini file copied
 * to a temp folder. The capture switches to that mode, then the previous mode is restored and the
 * capture mode deleted.
 */
using Newtonsoft.Json;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects.Tables;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VallaLin
{
    class CustomDisplayModeCapture
    {
        /// <summary>
        /// Cached instance that is reused while the active document stays the same and replaced
        /// when RhinoDoc.ActiveDoc changes.
        /// </summary>
        static private CustomDisplayModeCapture _activeViewCapture;

        private RhinoDoc doc;
        /// <summary>
        /// Viewport state saved by ModifyViewportSettging and written back by
        /// RestoreViewportSettging; the two calls must pair up on the same instance.
        /// </summary>
        private bool grid;
        private bool worldAxes;
        private bool cplaneAxes;
        private bool wallpaperVisible;
        private bool wallpaperGrayscale;
        private string wallpaperFilename;

        /// <summary>
        /// 获取当前 CustomDisplayModeCapture
        /// </summary>
        static public CustomDisplayModeCapture ActiveViewCapture
        {
            get
            {
                if (_activeViewCapture == null || _activeViewCapture.doc != RhinoDoc.ActiveDoc)
                {
                    _activeViewCapture = new CustomDisplayModeCapture(RhinoDoc.ActiveDoc);
                }

                return _activeViewCapture;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="doc"></param>
        public CustomDisplayModeCapture(RhinoDoc doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// 渲染草稿图
        /// </summary>
        /// <returns>渲染图的bitmap</returns>
        public Dictionary<string, Bitmap> CaptureToBitmaps()
        {
            // Both keys exist from the start, so callers can index either one; a value stays null
            // when there is no active view or its capture threw.
            Dictionary<string, Bitmap> bitmaps = new Dictionary<string, Bitmap>
            {
                { SegDiaplayModeName, null },
                { LineartDisplayModeName, null },
            };

            RhinoView rhinoView = doc.Views.ActiveView;

            if (rhinoView == null)
            {
                return bitmaps;
            }

            try
            {
                // Settings are changed once for both captures, so the seg and lineart images share
                // the same hidden grid and layer colours.
                ModifyDocSettings();

                bitmaps[SegDiaplayModeName] = CaptureToBitmap(SegDiaplayModeName, SegDiaplayModeFilename);
                bitmaps[LineartDisplayModeName] = CaptureToBitmap(LineartDisplayModeName, LineartDiaplayModeFilename);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("An exception occurred when switching display modes to view capture. exception message: {0}",
                    ex.Message);
            }
            finally
            {
                // Runs even if changing the settings stopped partway; only layers already recorded
                // in _modifiedLayers get their colour back.
                RestoreDocSettings();

                // Emptied so that a later call on the cached instance starts with no recorded
                // layers; otherwise Add would throw on an index it already holds.
                _modifiedLayers.Clear();

                // Redraws so the restored settings show on screen.
                rhinoView.Redraw();
            }

            return bitmaps;
        }

        #region private methods

        /// <summary>
        /// 渲染图片，并保存为bitmap
        /// </summary>
        /// <param name="displayModeName">显示模式名称</param>
        /// <param name="diaplayModeFilename">显示模式文件名</param>
        /// <returns>渲染图的bitmap</returns>
        private Bitmap CaptureToBitmap(string displayModeName, string diaplayModeFilename)
        {
            RhinoView rhinoView = doc.Views.ActiveView;
            // Remembered so the finally block can return the viewport to the mode it showed
            // before.
            DisplayModeDescription oldMode = rhinoView.ActiveViewport.DisplayMode;
            DisplayModeDescription newMode = null;
            try
            {
                newMode = AddDisplayMode(displayModeName, diaplayModeFilename);
                // Switches only when the mode differs, which avoids a needless redraw.
                if (newMode != null && oldMode != newMode)
                {
                    rhinoView.ActiveViewport.DisplayMode = newMode;
                    rhinoView.Redraw();
                }
                // newMode is passed to the capture explicitly as well as being set on the
                // viewport.
                return rhinoView.CaptureToBitmap(newMode);
            }
            finally
            {
                // If the view still shows its old mode, no switch happened and nothing is restored
                // or deleted. Otherwise the old mode is put back and the capture mode is removed
                // from the display mode list.
                if (oldMode != rhinoView.ActiveViewport.DisplayMode)
                {
                    rhinoView.ActiveViewport.DisplayMode = oldMode;
                    if (newMode != null)
                    {
                        DisplayModeDescription.DeleteDisplayMode(newMode.Id);
                    }
                }
            }
        }

        /// <summary>
        /// 修改视图设置
        /// </summary>
        private void ModifyDocSettings()
        {
            ModifyViewportSettging(doc.Views.ActiveView.ActiveViewport);
            ModifyLayerColorByADE20K(doc.Layers);
        }

        /// <summary>
        /// 修改视口设置
        /// </summary>
        /// <param name="viewport"></param>
        private void ModifyViewportSettging(RhinoViewport viewport)
        {
            grid = viewport.ConstructionGridVisible;
            worldAxes = viewport.WorldAxesVisible;
            cplaneAxes = viewport.ConstructionAxesVisible;
            wallpaperVisible = viewport.WallpaperVisible;
            wallpaperFilename = viewport.WallpaperFilename;
            wallpaperGrayscale = viewport.WallpaperGrayscale;

            viewport.ConstructionGridVisible = false;
            viewport.ConstructionAxesVisible = false;
            viewport.WorldAxesVisible = false;
            // Keeps the current wallpaper file and grayscale flag but passes false for visibility,
            // so only the wallpaper's visibility changes.
            viewport.SetWallpaper(wallpaperFilename, wallpaperGrayscale, false);
        }

        /// <summary>
        /// 根据图层名称修改图层颜色
        /// </summary>
        /// <param name="layers"></param>
        private void ModifyLayerColorByADE20K(LayerTable layers)
        {
            // Loaded from the embedded JSON on first use; a missing resource gives null, and then
            // no layer colours change.
            SemanticSegmentationClass[] segClasses = SemanticSegmentationConfig.Instance.SegClasses;
            if (segClasses == null) return;
            for (int i = 0; i < layers.Count; i++)
            {
                var layer = layers[i];

                // An exact, case-insensitive key match wins over a substring match, each searched
                // in class order. For example, if class A has key "oor" and class B has key
                // "floor", a layer named "Floor" gets B even though A also matches as a substring.
                var matched = segClasses.FirstOrDefault(s =>
                    s.MatchKeys.Any(key => string.Equals(layer.Name, key, StringComparison.OrdinalIgnoreCase))) ??
                    segClasses.FirstOrDefault(s =>
                        s.MatchKeys.Any(key => layer.Name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0));

                if (matched != null)
                {
                    // Stores the original colour by layer index for RestoreLayerColor; keys stay
                    // unique because each index is visited once per call.
                    _modifiedLayers.Add(i, layer.Color);
                    layer.Color = matched.Color;
                }
            }
        }

        /// <summary>
        /// 恢复视口设置
        /// </summary>
        /// <param name="viewport"></param>
        private void RestoreViewportSettging(RhinoViewport viewport)
        {
            viewport.ConstructionGridVisible = grid;
            viewport.ConstructionAxesVisible = cplaneAxes;
            viewport.WorldAxesVisible = worldAxes;
            viewport.SetWallpaper(wallpaperFilename, wallpaperGrayscale, wallpaperVisible);
        }

        /// <summary>
        /// 恢复视图设置
        /// </summary>
        private void RestoreDocSettings()
        {
            RestoreViewportSettging(doc.Views.ActiveView.ActiveViewport);
            RestoreLayerColor(doc.Layers);
        }

        /// <summary>
        /// 恢复图层颜色
        /// </summary>
        /// <param name="layers"></param>
        private void RestoreLayerColor(LayerTable layers)
        {
            foreach (var pair in _modifiedLayers)
            {
                // Looks the layer up again by its stored index and skips it when the lookup
                // returns null.
                var layer = layers.FindIndex(pair.Key);
                if (layer != null)
                {
                    layer.Color = pair.Value;
                }
            }
            _modifiedLayers.Clear();
        }

        /// <summary>
        /// 添加显示模式
        /// </summary>
        /// <returns></returns>
        private DisplayModeDescription AddDisplayMode(string name, string filename)
        {
            // An existing mode with the same English name, compared without regard to case, is
            // reused instead of importing another copy.
            DisplayModeDescription newMode = DisplayModeDescription.GetDisplayModes()
                    .FirstOrDefault(mode => string.Equals(mode.EnglishName, name, StringComparison.CurrentCultureIgnoreCase));

            if (newMode == null)
            {
                // ImportFromFile takes a file path, so the embedded .ini is extracted first
                // through GetResourceFile.
                newMode = DisplayModeDescription.GetDisplayMode(DisplayModeDescription.ImportFromFile(GetResourceFile(filename)));
            }
            return newMode;
        }

        /// <summary>
        /// Maps a layer index to its original colour; filled by ModifyLayerColorByADE20K and
        /// emptied after restoring.
        /// </summary>
        private readonly Dictionary<int, Color> _modifiedLayers = new Dictionary<int, Color>();

        #endregion

        #region static tools

        /// <summary>
        /// These names are the public keys of the dictionary from CaptureToBitmaps and the English
        /// names AddDisplayMode searches for.
        /// </summary>
        static public readonly string SegDiaplayModeName = "seg";
        static public readonly string LineartDisplayModeName = "lineart";
        static private readonly string SegDiaplayModeFilename = "seg.ini";
        static private readonly string LineartDiaplayModeFilename = "lineart.ini";

        static private readonly string ADE20kClassesFilename = "ade20k_classes.json";

        private class SemanticSegmentationClass
        {
            public string Name { get; set; }
            public string HexColor { get; set; }
            /// <summary>
            /// Name holds keys separated by semicolons, for example "wall; fence" gives "wall" and
            /// "fence" after trimming; the array is computed on first access and cached.
            /// </summary>
            public string[] MatchKeys => _matchKeys ?? (_matchKeys = Name?.Split(';').Select(s => s.Trim()).ToArray());
            /// <summary>
            /// HexColor is parsed once with ColorTranslator.FromHtml and cached in _color; for
            /// example, "#FF0000" gives red.
            /// </summary>
            public Color Color => _color ?? (_color = ColorTranslator.FromHtml(HexColor)).Value;

            private string[] _matchKeys;
            private Color? _color;
        }

        private class SemanticSegmentationConfig
        {
            public static SemanticSegmentationConfig Instance { get; } = new SemanticSegmentationConfig();

            /// <summary>
            /// Loads on first access; a null result from a missing resource is tried again on each
            /// later access, because the null check sees it again.
            /// </summary>
            public SemanticSegmentationClass[] SegClasses
            {
                get
                {
                    if (_segClasses == null)
                    {
                        _segClasses = LoadFromJson();
                    }

                    return _segClasses;
                }
            }

            /// <summary>
            /// Deserializes the embedded class list with Json.NET, and the using blocks close the
            /// reader and the stream.
            /// </summary>
            static public SemanticSegmentationClass[] LoadFromJson()
            {
                Stream stream = GetResourceStream(ADE20kClassesFilename);

                if (stream == null)
                    return null;

                JsonSerializer serializer = new JsonSerializer();

                using (StreamReader sr = new StreamReader(stream))
                using (JsonReader reader = new JsonTextReader(sr))
                {
                    return serializer.Deserialize<SemanticSegmentationClass[]>(reader);
                }
            }

            private SemanticSegmentationClass[] _segClasses;
        }

        static public Stream GetResourceStream(string name)
        {
            Assembly thisExe = Assembly.GetExecutingAssembly();
            string assemblyName = thisExe.GetName().Name;

            // Embedded resources are named assembly name, then "EmbeddedResources", then the file
            // name, so "seg.ini" in an assembly named Asm becomes "Asm.EmbeddedResources.seg.ini".
            var file = String.Format("{0}.EmbeddedResources.{1}", assemblyName, name);

            return thisExe.GetManifestResourceStream(file);
        }

        /// <summary>
        /// Extracts an embedded resource into a folder named after the assembly under the temp path
        /// and returns the file's full path. A file already there is returned as it is without
        /// being rewritten, and a missing resource returns null.
        /// </summary>
        static public string GetResourceFile(string name)
        {
            Stream resulst_stream = GetResourceStream(name);
            if (resulst_stream == null) return null;

            FileInfo file = new FileInfo(Path.Combine(Path.Combine(Path.GetTempPath(), Assembly.GetExecutingAssembly().GetName().Name), name));
            if (file.Exists) { resulst_stream.Dispose(); return file.FullName; }
            else
            {
                if (!file.Directory.Exists) { file.Directory.Create(); }
            }
            using (resulst_stream)
            using (FileStream fileStream = File.Create(file.FullName))
            {
                // Rewinds before copying in case the stream's position is not at its start.
                resulst_stream.Seek(0, SeekOrigin.Begin);
                resulst_stream.CopyTo(fileStream);
                fileStream.Flush();
                return file.FullName;
            }
        }

        #endregion
    }
}
