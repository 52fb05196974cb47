using RhinoWindows.Controls;
using System;
using System.Runtime.InteropServices;

namespace VallaLin
{
    /// <summary>
    /// VallaLinPanelHost inherits from WpfElementHost
    /// and provides a ready-to-use hosting functionality.
    /// </summary>
    [Guid("F1BDA9DD-B4DF-4A17-9873-496924878DFE")]
    public class VallaLinPanelHost : WpfElementHost
    {
        public VallaLinPanelHost(uint docSn)
            : base(new SceneRenderPanel(docSn), null)
        {
        }

    }
}
