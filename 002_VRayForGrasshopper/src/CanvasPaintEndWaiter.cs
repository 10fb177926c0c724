/*
 * Blocks a caller until a Grasshopper canvas reports the end of a paint pass, by tying the
 * canvas's CanvasPaintEnd event to an auto-reset signal.
 */
using Grasshopper.GUI.Canvas;
using System.Threading;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Waits for the CanvasPaintEnd event.
    /// https://discourse.mcneel.com/t/wait-for-canvas-refresh-to-end/205140
    /// </summary>
    internal sealed class CanvasPaintEndWaiter : System.IDisposable
    {
        private readonly GH_Canvas canvas;

        private readonly AutoResetEvent syncContext = new AutoResetEvent(false);

        public CanvasPaintEndWaiter(GH_Canvas cnv)
        {
            canvas = cnv;
            canvas.CanvasPaintEnd += Canvas_CanvasPaintEnd;
        }

        private void Canvas_CanvasPaintEnd(GH_Canvas sender)
        {
            syncContext.Set();
        }

        public void Dispose()
        {
            canvas.CanvasPaintEnd -= Canvas_CanvasPaintEnd;
            syncContext.Dispose();
        }

        /// <summary>
        /// Blocks for up to timeout milliseconds; a paint that ended since the last wait leaves the
        /// signal set, so this returns at once and resets it.
        /// </summary>
        public void Wait(int timeout)
        {
            syncContext.WaitOne(timeout, true);
        }
    }
}
