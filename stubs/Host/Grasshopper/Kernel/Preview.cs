// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: viewport preview of goo.
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>
    /// GH_PreviewMeshArgs is empty here; Grasshopper's version carries the display pipeline and
    /// material.
    /// </summary>
    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(RhinoViewport viewport, DisplayPipeline pipeline, Color color, int thickness)
        {
            Viewport = viewport; Pipeline = pipeline; Color = color; Thickness = thickness;
        }

        public RhinoViewport Viewport { get; }
        public DisplayPipeline Pipeline { get; }
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
    }
}
