/*
 * The two halves of an animation export: a frame shooter captures the current view in its own
 * layout and hands each frame to a callback; an exporter writes the numbered frames and closes
 * its output in Finish.
 */
using System.Collections;
using UnityEngine;

namespace selratia.export
{
    public delegate void CameraFrameCB(CameraFrame frame);

    public interface IFrameShooter
    {
        IEnumerator Capture(CameraFrameCB cb);
        Vector2Int GetResolution();
    }

    public interface IAnimationExporterImpl
    {
        bool WriteFrame(CameraFrame frame, int currentFrame);
        void Finish();
    }
}
