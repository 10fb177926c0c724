/*
 * Builds the animation playback bar and binds its controls to shared parameters on the animation
 * controller found on RootNode; the environment controller on Sun is used when scrubbing. The
 * buttons, slider and labels read and write those parameters directly, so playback state lives in
 * the controller and the panel only reflects it.
 */
using System;
using VUI;
using UnityEngine;

internal class AnimationUI : MonoBehaviour
{
    private AnimationController animationController;
    private EnvironmentController envController;
    
    private int timelineIconsSize = 24;

    public GameObject Initialize()
    {
        animationController = GameObject.Find("RootNode").GetComponent<AnimationController>();
        envController = GameObject.Find("Sun").GetComponent<EnvironmentController>();

        var panelGO = this.gameObject;
        
        //hide the panel if the opened scene doesn't contain any animation
        panelGO.SetActive(false);
        
        // The subscription comes after the panel is hidden, so the panel appears only when
        // HasAnimation next changes to true, and it hides again when the flag turns false.
        animationController.HasAnimation.OnChange += panelGO.SetActive;


        //---- Timeline Row ---- 
        var iconsRow = ComponentFactory.Create<IconsRow>(this.gameObject, "IconsRow").Init();
        
        //playButton
        var playButton = iconsRow.AddItem<IconToggle>("Play").Init(false, "Play", animationController.Playing, null, true, true, timelineIconsSize, "Play/Pause");
        
        //repeatButton
        var repeatButton = iconsRow.AddItem<IconToggle>("Repeat").Init(false, "Repeat", animationController.LoopAnimation, null, true, true, timelineIconsSize, "Repeat Animation");

        //rewindButton
        var rewindButton = iconsRow.AddItem<IconButton>("Rewind").Init(() =>
        {
            // Progress is reset before playback stops. Both are shared parameters, so the slider
            // and the play toggle update through their own listeners.
            animationController.Progress.Value = 0;
            animationController.Playing.Value = false;
        }, "Rewind", true, timelineIconsSize, null, "Rewind");

        //CurrentTime value
        var currentTimeLabel = iconsRow.AddItem<Label>("CurrentTime").Init("00:00", true, 16, 0, TextAnchor.MiddleRight,  animationController.CurrentTime.ToStringListener(ParamFormatters.AnimationTime(animationController.TotalTime)));
        
        //Timeline (Slider Percentage)
        var slider = iconsRow.AddItem<TimeSlider>("Timeline").Init(animationController.Progress, percentage =>
        {
            // Runs on every slider change and resets the environment's temporal effects after the
            // jump.
            envController.ResetTemporalEffects();
        });

        //TotalTime value
        var totalTimeLabel = iconsRow.AddItem<Label>("TotalTime").Init("00:00", true, 16, 0, TextAnchor.MiddleRight, animationController.TotalTime.ToStringListener(ParamFormatters.AnimationTime(animationController.TotalTime)));


        return panelGO;
    }
}
