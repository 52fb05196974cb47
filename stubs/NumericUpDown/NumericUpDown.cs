// Stand-in for the NumericUpDown control library (not on NuGet): the control that
// ActionPanelSceneSelector.xaml places; the plug-in uses none of its members.
using System.Windows.Controls;

namespace ControlLib
{
    public class NumericUpDown : Control
    {
    }
}
