// Stand-in for RhinoWindows (Rhino 3D's Windows UI assembly, not on NuGet): the Windows Forms panel
// that hosts a WPF element in a Rhino panel. Only the constructor touches WPF interop, so the type
// loads where WindowsFormsIntegration does not (Mono).
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace RhinoWindows.Controls
{
    public class WpfElementHost : UserControl
    {
        public WpfElementHost(UIElement wpfElement, object helpCommand)
        {
            this.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = wpfElement });
        }
    }
}
