// Stand-in for RhinoCommon (Rhino 3D's SDK; Rhino is the host CAD program and is not on NuGet):
// the document with its layers and active view, the viewport and display modes, with only what the plug-in calls.
// The view's capture stands in for Rhino's renderer: it draws the document's layers in their colours.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; }

        public RhinoDoc()
        {
            Views = new ViewTable(new RhinoView(this));
        }

        public ViewTable Views { get; }

        public LayerTable Layers { get; } = new LayerTable();
    }
}

namespace Rhino.DocObjects
{
    public class Layer
    {
        public string Name { get; set; }

        public Color Color { get; set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class LayerTable
    {
        private readonly List<Layer> layers = new List<Layer>();

        public int Count => layers.Count;

        public Layer this[int index] => layers[index];

        public Layer FindIndex(int index)
        {
            return index >= 0 && index < layers.Count ? layers[index] : null;
        }

        public int Add(string layerName, Color layerColor)
        {
            layers.Add(new Layer { Name = layerName, Color = layerColor });
            return layers.Count - 1;
        }
    }

    public class ViewTable
    {
        internal ViewTable(RhinoView activeView)
        {
            ActiveView = activeView;
        }

        public RhinoView ActiveView { get; }
    }
}

namespace Rhino.Display
{
    public class RhinoView
    {
        private readonly RhinoDoc doc;

        internal RhinoView(RhinoDoc doc)
        {
            this.doc = doc;
        }

        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();

        /// <summary>
        /// This does nothing here, while Rhino repaints the view.
        /// </summary>
        public void Redraw()
        {
        }

        /// <summary>Stands in for Rhino's renderer: each layer of the document as a band in its colour now.</summary>
        public Bitmap CaptureToBitmap(DisplayModeDescription mode = null)
        {
            // The bitmap is always 400 by 300 and mode is never read, so every display mode gives
            // the same picture, while Rhino renders the view at its own size in the mode it is
            // given.
            Bitmap bitmap = new Bitmap(400, 300);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                int count = doc.Layers.Count;
                for (int i = 0; i < count; i++)
                {
                    using (SolidBrush brush = new SolidBrush(doc.Layers[i].Color))
                    {
                        graphics.FillRectangle(brush, i * bitmap.Width / count, 0, bitmap.Width / count, bitmap.Height);
                    }
                }
            }
            return bitmap;
        }
    }

    public class RhinoViewport
    {
        public DisplayModeDescription DisplayMode { get; set; } = DisplayModeDescription.GetDisplayModes()[0];

        public bool ConstructionGridVisible { get; set; } = true;

        public bool ConstructionAxesVisible { get; set; } = true;

        public bool WorldAxesVisible { get; set; } = true;

        public bool WallpaperVisible { get; private set; }

        public string WallpaperFilename { get; private set; }

        public bool WallpaperGrayscale { get; private set; }

        public void SetWallpaper(string imageFilename, bool grayscale, bool visible)
        {
            WallpaperFilename = imageFilename;
            WallpaperGrayscale = grayscale;
            WallpaperVisible = visible;
        }
    }

    public class DisplayModeDescription
    {
        /// <summary>
        /// Only Wireframe is listed, under a new Guid on each run, while Rhino ships several
        /// built-in modes with fixed ids.
        /// </summary>
        private static readonly List<DisplayModeDescription> modes = new List<DisplayModeDescription>
        {
            new DisplayModeDescription(Guid.NewGuid(), "Wireframe")
        };

        private DisplayModeDescription(Guid id, string englishName)
        {
            Id = id;
            EnglishName = englishName;
        }

        public Guid Id { get; }

        public string EnglishName { get; }

        public static DisplayModeDescription[] GetDisplayModes()
        {
            return modes.ToArray();
        }

        public static DisplayModeDescription GetDisplayMode(Guid id)
        {
            return modes.FirstOrDefault(mode => mode.Id == id);
        }

        public static bool DeleteDisplayMode(Guid id)
        {
            return modes.RemoveAll(mode => mode.Id == id) > 0;
        }

        /// <summary>Adds the mode that a display-mode file describes: its [DisplayMode\{id}] section and Name.</summary>
        public static Guid ImportFromFile(string filename)
        {
            Guid id = Guid.Empty;
            string name = null;
            foreach (string line in File.ReadAllLines(filename))
            {
                // Only the section id and the Name line are read, a later section header replaces
                // an earlier id, and every other setting in the file is ignored.
                Match section = Regex.Match(line, @"^\[DisplayMode\\\{?([0-9A-Fa-f-]{36})\}?\]");
                if (section.Success)
                {
                    id = new Guid(section.Groups[1].Value);
                }
                else if (line.StartsWith("Name="))
                {
                    name = line.Substring("Name=".Length).Trim();
                }
            }
            if (id == Guid.Empty || name == null)
            {
                return Guid.Empty;
            }
            modes.Add(new DisplayModeDescription(id, name));
            return id;
        }
    }
}
