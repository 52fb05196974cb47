// Stand-in for Blend's Microsoft.Expression.Drawing (not on NuGet): the Arc shape that
// LoadingSpinner.xaml draws, a ring sector from StartAngle to EndAngle (degrees, clockwise from the top)
// ArcThickness wide, inside the shape's Width and Height.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Shapes")]

namespace Microsoft.Expression.Shapes
{
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register("StartAngle",
            typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register("EndAngle",
            typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ArcThickness is always in pixels here, while Blend's Arc also has ArcThicknessUnit,
        /// which can make the thickness a fraction of the radius.
        /// </summary>
        public static readonly DependencyProperty ArcThicknessProperty = DependencyProperty.Register("ArcThickness",
            typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        public double ArcThickness
        {
            get { return (double)GetValue(ArcThicknessProperty); }
            set { SetValue(ArcThicknessProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Width and Height are the values set on the element, which are NaN when left
                // unset, while Blend's Arc draws inside the size that layout gives it, so this
                // stub needs both set.
                Point center = new Point(Width / 2, Height / 2);
                double outer = Math.Min(Width, Height) / 2;
                double inner = Math.Max(outer - ArcThickness, 0);
                double sweep = Math.Min(Math.Max(EndAngle - StartAngle, 0), 359.99);
                double end = StartAngle + sweep;

                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(PointAt(center, outer, StartAngle), true, true);
                    context.ArcTo(PointAt(center, outer, end), new Size(outer, outer), 0, sweep > 180, SweepDirection.Clockwise, true, false);
                    context.LineTo(PointAt(center, inner, end), true, false);
                    context.ArcTo(PointAt(center, inner, StartAngle), new Size(inner, inner), 0, sweep > 180, SweepDirection.Counterclockwise, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }

        private static Point PointAt(Point center, double radius, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            return new Point(center.X + radius * Math.Sin(radians), center.Y - radius * Math.Cos(radians));
        }
    }
}
