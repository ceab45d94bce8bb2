// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: the canvas and its drawing helpers.
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay }
    public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }
    public enum GH_Palette { Normal, Grey, Black, White }

    public class GH_Viewport
    {
        /// <summary>
        /// The visible region is a fixed 800 by 600 rectangle at zoom 1, not tied to the control's
        /// size as in Grasshopper.
        /// </summary>
        public RectangleF VisibleRegion { get; set; } = new RectangleF(0, 0, 800, 600);
        public float Zoom { get; set; } = 1f;
    }

    public class GH_CanvasViewportChangedEventArgs : EventArgs
    {
    }

    /// <summary>A real Windows Forms control (needs a display).</summary>
    public class GH_Canvas : Control
    {
        public GH_Document Document { get; set; }
        public GH_Viewport Viewport { get; } = new GH_Viewport();
        public event EventHandler<GH_CanvasViewportChangedEventArgs> ViewportChanged;
    }

    public sealed class GH_Capsule : IDisposable
    {
        private RectangleF _box, _textBox;
        private GH_Palette _palette;
        private string _text;

        /// <summary>
        /// The radius and highlight arguments are ignored, so the capsule draws as a plain
        /// square-cornered rectangle, unlike Grasshopper, which rounds its corners and shades a
        /// highlight.
        /// </summary>
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, int radius, int highlight) =>
            new GH_Capsule { _box = box, _textBox = textbox, _palette = palette, _text = text };

        public void Render(Graphics graphics, bool selected, bool locked, bool hidden)
        {
            var fill = _palette == GH_Palette.Black ? Color.FromArgb(40, 40, 40) : _palette == GH_Palette.White ? Color.White
                : _palette == GH_Palette.Grey ? Color.Gray : Color.FromArgb(200, 200, 200);
            if (locked) fill = Color.FromArgb(150, 150, 150);
            using (var brush = new SolidBrush(fill)) graphics.FillRectangle(brush, _box);
            graphics.DrawRectangle(selected ? Pens.Green : Pens.Black, _box.X, _box.Y, _box.Width, _box.Height);
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                graphics.DrawString(_text ?? "", GH_FontServer.Standard, _palette == GH_Palette.Black ? Brushes.White : Brushes.Black, _textBox, format);
        }

        public void Dispose() { }
    }
}

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(PointF canvasLocation) { CanvasLocation = canvasLocation; }
        public PointF CanvasLocation { get; }
    }

    public static class GH_TextRenderingConstants
    {
        public static StringFormat FarCenter => new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
    }
}

namespace Grasshopper.Kernel
{
    public static class GH_FontServer
    {
        private static Font _standard;
        public static Font Standard => _standard ??= new Font(FontFamily.GenericSansSerif, 8f);
    }
}
