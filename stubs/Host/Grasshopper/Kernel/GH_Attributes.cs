// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: object attributes (layout, drawing, mouse).
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        RectangleF Bounds { get; set; }
        PointF Pivot { get; set; }
        bool Selected { get; set; }
        void PerformLayout();
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>Draws the component as a box; the host calls PerformLayout and RespondToMouseDown.</summary>
    public class GH_ComponentAttributes : IGH_Attributes
    {
        public GH_ComponentAttributes(GH_Component owner) { Owner = owner; }

        public GH_Component Owner { get; }
        public RectangleF Bounds { get; set; }
        public PointF Pivot { get; set; }
        public bool Selected { get; set; }

        /// <summary>
        /// Grasshopper sizes the box to fit the component's parameters and name; in this stub the
        /// size is fixed.
        /// </summary>
        public void PerformLayout() => Layout();

        /// <summary>Gives the component a 100 x 60 box at the pivot.</summary>
        protected virtual void Layout() => Bounds = new RectangleF(Pivot.X, Pivot.Y, 100, 60);

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects || graphics == null) return;
            using (var box = GH_Capsule.CreateTextCapsule(Bounds, Bounds, GH_Palette.Normal, Owner.NickName, 3, 0))
                box.Render(graphics, Selected, Owner.Locked, false);
        }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}
