/*
 * Plays back recorded camera and sun animation along a shared timeline. Handle caches each
 * incoming track and grows TotalTime to fit the longest one. While Playing, Update advances
 * CurrentTime by the frame time and writes Progress; Progress's change handler turns that back
 * into a clamped time and samples every cached track at 30 frames per second. Camera transforms go
 * to the CameraController, and sun direction and cloud offset/phase values go to the
 * EnvironmentController; Start finds both by object name and must run before Handle or Update.
 * Clear empties the cache and resets every timeline parameter.
 */
using System.Collections.Generic;
using UnityEngine;
using selratia;
using Animation = colibri.Animation;
using Action = colibri.Action;

public class AnimationController: MonoBehaviour
{

    public UIParam<bool> HasAnimation = new UIParam<bool>(false);
    public UIParam<bool> Playing = new UIParam<bool>(false);
    public UIParam<bool> LoopAnimation = new UIParam<bool>(false);
    public UIParam<float> CurrentTime = new UIParam<float>(0);
    public UIParam<float> TotalTime = new UIParam<float>(0);
    /// <summary>
    /// Fraction of TotalTime from 0 to 1; writing it, from Update or from outside, seeks the
    /// timeline through SetProgress.
    /// </summary>
    public UIParam<float> Progress = new UIParam<float>(0);

    private CameraController cameraController;
    private EnvironmentController envController;
    private Dictionary<string, AnimationCached> animations;

    /// <summary>
    /// Frame rate of the recorded data: 2.5 s maps to frame 75, and a 90-frame track lasts 3 s.
    /// </summary>
    private const float VRAY_FPS = 30;

    public void Start()
    {
        cameraController = GameObject.Find("Camera").GetComponent<CameraController>();
        envController = GameObject.Find("Sun").GetComponent<EnvironmentController>();

        animations = new Dictionary<string, AnimationCached>();

        // Any camera re-initialisation stops playback.
        cameraController.OnCameraInit += () =>
        {
            Playing.Value = false;
        };

        // Temporal antialiasing is off while playing and back on once stopped.
        this.Playing.OnChange += (playing) =>
        {
            cameraController.TemporalAntialiasingON.Value = !playing;
        };

        this.Progress.OnChange += SetProgress;
    }

    public void Update()
    {
        if (Playing.Value)
        {
            CurrentTime.Value += Time.deltaTime;
            // Past the end the time wraps to 0; without looping, playback also stops, so the last
            // pose written is frame 0 rather than the final frame.
            if (CurrentTime.Value > TotalTime.Value)
            {
                CurrentTime.Value = 0;
                if (!LoopAnimation.Value)
                {
                    Playing.Value = false;
                }
            }
            // Sampling happens through Progress's change handler, e.g. 1.5 s of a 3 s timeline
            // writes 0.5.
            Progress.Value = CurrentTime.Value / TotalTime.Value;
        }
    }

    private void UpdateAnimatedObjects()
    {
        // Splits time into a whole frame and a blend weight: 1.25 s gives 37.5, so frame 37 and t0
        // 0.5.
        float frameFloat = CurrentTime.Value * VRAY_FPS;
        int frame = (int)frameFloat;
        float t0 = frameFloat - frame;

        foreach (var animData in animations.Values)
        {
            Animation animation = animData.animation;
            if ((animation.pluginType == Animation.PluginType.Camera)
                && (animation.propertyName == "transform"))
            {
                // Before the last frame, frame and frame+1 are blended; from the last frame on, f
                // holds the final sample, so a shorter track freezes at its end while longer ones
                // keep moving.
                int f = Mathf.Min(frame, animation.totalFrames - 1);
                if (frame < animation.totalFrames - 1)
                {
                    Mat4 m0 = animData.matData[frame];
                    Mat4 m1 = animData.matData[frame + 1];
                    cameraController.SetAnimatiedTransform(Mat4.Lerp(m0, m1, t0));
                }
                else
                {
                    Mat4 m = animData.matData[f];
                    cameraController.SetAnimatiedTransform(m);
                }
            }

            if (animation.pluginType == Animation.PluginType.Sun)
            {
                if (animation.propertyName == "direction")
                {
                    int f = Mathf.Min(frame, animation.totalFrames - 1);
                    if (frame < animation.totalFrames - 1)
                    {
                        var d0 = animData.vector3Data[frame];
                        var d1 = animData.vector3Data[frame + 1];
                        envController.SetSunDirection(Convert.Vector(Vec3.Lerp(d0, d1, t0)));
                    }
                    else
                    {
                        var d = animData.vector3Data[f];
                        envController.SetSunDirection(Convert.Vector(d));
                    }
                }

                // Cloud values are blended one component at a time with the same weight t0.
                if (animation.propertyName == "offsetAndPhases")
                {
                    int f = Mathf.Min(frame, animation.totalFrames - 1);
                    if (frame < animation.totalFrames - 1)
                    {
                        Vec4 d0 = animData.vector4Data[frame];
                        Vec4 d1 = animData.vector4Data[frame + 1];
                        var x0 = d0.x; var y0 = d0.y; var z0 = d0.z; var w0 = d0.w;
                        var x1 = d1.x; var y1 = d1.y; var z1 = d1.z; var w1 = d1.w;
                        var x = Mathf.Lerp(x0, x1, t0);
                        var y = Mathf.Lerp(y0, y1, t0);
                        var z = Mathf.Lerp(z0, z1, t0);
                        var w = Mathf.Lerp(w0, w1, t0);
                        envController.SetCloudsOffsetAndPhases(x, y, z, w);
                    }
                    else
                    {
                        Vec4 d = animData.vector4Data[f];
                        var x = d.x; var y = d.y; var z = d.z; var w = d.w;
                        envController.SetCloudsOffsetAndPhases(x, y, z, w);
                    }
                }
            }
        }
    }

    public void Clear()
    {
        animations.Clear();

        LoopAnimation.Value = false;
        Playing.Value = false;
        Progress.Value = 0;
        CurrentTime.Value = 0;
        TotalTime.Value = 0;
        HasAnimation.Value = false;
    }

    /// <summary>
    /// Tracks of two frames or fewer are ignored. A track with the same name replaces the earlier
    /// one, but TotalTime only grows: a 90-frame track after a 150-frame one keeps 5 s.
    /// </summary>
    public void Handle(Action action, Animation animation)
    {
        if (animation.totalFrames > 2)
        {
            animations[animation.name] = new AnimationCached(animation);
            float duration = animation.totalFrames / VRAY_FPS;
            TotalTime.Value = Mathf.Max(duration, TotalTime.Value);
            HasAnimation.Value = true;
        }
    }

    /// <summary>
    /// Ignored until a track has been cached; e.g. 1.2 on a 4 s timeline clamps to 1 and seeks to 4
    /// s.
    /// </summary>
    private void SetProgress(float progress)
    {
        if (!HasAnimation.Value)
        {
            return;
        }

        progress = Mathf.Clamp(progress, 0, 1);
        CurrentTime.Value = progress * TotalTime.Value;
        UpdateAnimatedObjects();
    }
}
