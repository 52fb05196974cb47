/*
 * A WPF user control that lets code style a spinner, made of a background arc and a foreground arc
 * on a canvas, through plain properties. Each property reads or writes the named XAML elements
 * directly and stores nothing itself.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Microsoft.Expression.Shapes;

namespace VallaLin
{
    /// <summary>
    /// Interaction logic for LoadingSpinner.xaml
    /// </summary>
    public partial class LoadingSpinner : UserControl
    {
        public LoadingSpinner()
        {
            // This builds arcBackground, arcForeground and mainCanvas; the properties below
            // dereference them, so they only work after it runs.
            InitializeComponent();
        }

        public System.Windows.Media.Brush SpinnerBackground { 
            get
            {
                return this.arcBackground.Fill;
            }
            set
            {

                this.arcBackground.Fill = value;
            }
        }

        public System.Windows.Media.Brush SpinnerForeground
        {
            get
            {
                return this.arcForeground.Fill;
            }
            set
            {

                this.arcForeground.Fill = value;
            }
        }

        public double SpinnerThickness
        {
            get
            {
                // Reads only the foreground arc; the setter keeps both arcs equal, so either would
                // give the same value.
                return this.arcForeground.ArcThickness;
            }
            set
            {
                this.arcForeground.ArcThickness = value;
                this.arcBackground.ArcThickness = value;
            }
        }

        /// <summary>
        /// The value is used as the full width and height of the canvas and of both arcs, not a
        /// radius; setting 40 makes all three 40 by 40.
        /// </summary>
        public double SpinnerRadius
        {
            get
            {
                return this.mainCanvas.Width;
            }
            set
            {
                this.mainCanvas.Width = value;
                this.mainCanvas.Height = value;
                this.arcForeground.Width = value;
                this.arcForeground.Height = value;
                this.arcBackground.Height = value;
                this.arcBackground.Width = value;
            }
        }
    }
}
