/*
 * Builds rounded-rectangle outlines for GDI+ drawing. RoundRectangle keeps a rectangle and a
 * corner radius, and produces one closed GraphicsPath of four straight edges joined by cubic
 * Bézier corners.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace GARDENIA.UI.RTA
{
    public static class Utility
    {
        /// <summary>
        /// A rectangle with rounded corners.
        /// </summary>
        public class RoundRectangle
        {
            private readonly Rectangle rect;
            private readonly int radius;

            public RoundRectangle(Rectangle rect_, int radius_)
            {
                rect = rect_;
                radius = radius_;
            }

            /// <summary>
            /// The outline with each corner drawn as a Bézier quarter circle.
            /// </summary>
            public GraphicsPath ToGraphicsBezierPath()
            {
                GraphicsPath path = new GraphicsPath();
                // The radius is clamped to half the shorter side so opposite corners never
                // overlap: a 100×30 rectangle with radius 20 uses r = 15.
                int r = System.Math.Min(radius, System.Math.Min(rect.Width, rect.Height) / 2);
                // A zero or negative radius gives a plain rectangle.
                if (r <= 0)
                {
                    path.AddRectangle(rect);
                    return path;
                }
                // 0.5523 ≈ 4/3·(√2−1), the usual control-point distance for approximating a
                // quarter circle with one cubic Bézier; r = 10 gives c ≈ 5.52.
                float c = r * 0.5523f;
                int left = rect.Left, top = rect.Top, right = rect.Right, bottom = rect.Bottom;
                // The outline runs clockwise from the end of the top-left corner, and each curve
                // starts where the previous line ends.
                path.AddLine(left + r, top, right - r, top);
                path.AddBezier(right - r, top, right - r + c, top, right, top + r - c, right, top + r);
                path.AddLine(right, top + r, right, bottom - r);
                path.AddBezier(right, bottom - r, right, bottom - r + c, right - r + c, bottom, right - r, bottom);
                path.AddLine(right - r, bottom, left + r, bottom);
                path.AddBezier(left + r, bottom, left + r - c, bottom, left, bottom - r + c, left, bottom - r);
                path.AddLine(left, bottom - r, left, top + r);
                path.AddBezier(left, top + r, left, top + r - c, left + r - c, top, left + r, top);
                path.CloseFigure();
                return path;
            }
        }
    }
}
