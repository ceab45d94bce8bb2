// Plain stand-in for the host (Grasshopper), written from GlassHopper's calls: the application-wide instances.
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        private static GH_Canvas _canvas;
        private static bool _canvasTried;

        public static GH_DocumentServer DocumentServer { get; } = new GH_DocumentServer();

        /// <summary>The canvas, made on first use; null where Windows Forms has no display (run under xvfb-run to have one).</summary>
        public static GH_Canvas ActiveCanvas
        {
            get
            {
                lock (DocumentServer)
                {
                    // This stub makes and caches its own canvas on first use, caching a failure
                    // too; in Grasshopper this is the editor's canvas.
                    if (!_canvasTried)
                    {
                        _canvasTried = true;
                        try
                        {
                            // No message loop runs here: keep async continuations of components off the Windows Forms context.
                            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
                            _canvas = new GH_Canvas();
                        }
                        catch (Exception) { _canvas = null; }
                    }
                    return _canvas;
                }
            }
        }

        public static void InvalidateCanvas() => ActiveCanvas?.Invalidate();
    }
}
