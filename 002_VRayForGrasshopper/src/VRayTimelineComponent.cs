/*
 * Holds a timeline's frame count, optional run range and current frame, and outputs them on every
 * solution as a VRayTimelineGoo together with the current frame and its fraction. SolveInstance
 * reads the inputs and flags out-of-range values. The current frame is kept across solutions and
 * clamped by its setter, so changing the frame count pulls it back into range. The attributes
 * class drags the frame, and the context menu plays all frames or the run range, or takes a typed
 * frame. Playback steps the frame, re-solves and waits on the canvas, stops early when Escape is
 * pressed, and then restores the frame it started from.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Grasshopper;
using Grasshopper.GUI;

namespace VRayForGrasshopper
{
    public class VRayTimelineComponent : VRayComponent
	{
        /// <summary>
        /// The order matches the input indices 0, 1 and 2 that SolveInstance reads.
        /// </summary>
        internal enum Inputs
        {
            Frames,
            Start,
            End,
        }

        private int m_frames;
        /// <summary>
        /// Null when the Start or End input has no data; IsRunRangeSet needs both.
        /// </summary>
        private int? m_start;
        private int? m_end;
        /// <summary>
        /// Kept across solutions; SolveInstance only re-clamps it, so a dragged or typed frame
        /// stays in place.
        /// </summary>
        private int m_current;

        /// <summary>
        /// Polled for Escape during playback; a nonzero return, meaning the key is down or was
        /// pressed since the previous call, stops it.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern short GetAsyncKeyState(int key);

        public VRayTimelineComponent()
            : base("Timeline", "Render", "{8F67F2F3-B16B-4358-8644-3A383A9FF926}", Resource.Timeline, GH_Exposure.secondary)
        {
            // With Frames at 0 the CurrentFrame setter yields 0 until the first solution sets a
            // count.
            this.m_frames = 0;
            this.m_current = 0;
            this.m_start = null;
            this.m_end = null;
        }

        public override void CreateAttributes()
        {
            this.m_attributes = new VRayTimelineAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A goo with no owner is made only to read its default frame count; Start and End get
            // no default value.
            VRayTimelineGoo baseGoo = new VRayTimelineGoo(null);
            pManager.AddIntegerParameter(Resource.Timeline_Frames_Name, Resource.Timeline_Frames_Nickname, Resource.Timeline_Frames_Description, GH_ParamAccess.item, baseGoo.frames);
            pManager.AddIntegerParameter(Resource.Timeline_Start_Name, Resource.Timeline_Start_Nickname, Resource.Timeline_Start_Description, GH_ParamAccess.item);
            pManager.AddIntegerParameter(Resource.Timeline_End_Name, Resource.Timeline_End_Nickname, Resource.Timeline_End_Description, GH_ParamAccess.item);

            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Timeline_Animation_Name, Resource.Timeline_Animation_Nickname, Resource.Timeline_Animation_Description, GH_ParamAccess.item);
            pManager.AddIntegerParameter(Resource.Timeline_Current_Name, Resource.Timeline_Current_Nickname, Resource.Timeline_Current_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.Timeline_Fraction_Name, Resource.Timeline_Fraction_Nickname, Resource.Timeline_Fraction_Description, GH_ParamAccess.item);
        }

		public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);

            // Play All
            Menu_AppendItem(menu, Resource.Timeline_Menu_Play, OnPlayFull);

            // Play Range
            Menu_AppendItem(menu, Resource.Timeline_Menu_PlayRange, OnPlayRange, IsRunRangeSet);

            // Current frame number
            ToolStripMenuItem item = Menu_AppendItem(menu, Resource.Timeline_Menu_CurrentFrame);
            // The text box shows the current frame, and OnCurrentFrame applies a new value on
            // Return.
            Menu_AppendTextItem(item.DropDown, this.CurrentFrame.ToString(), OnCurrentFrame, null, true);
        }

        private void OnPlayRange(object sender, EventArgs ea)
        {
            // Start and End fall back to 0 and Frames minus 1 when no valid range is set.
            int startFrame = this.Start;
            int endFrame = this.End;

            // The frame from before playback is put back afterwards, so playing does not move the
            // marker.
            int savedFrame = this.CurrentFrame;
            using (CanvasPaintEndWaiter waiter = new CanvasPaintEndWaiter(Instances.ActiveCanvas))
            {
                // Dummy call to eat any ESC key presses from a previous render
                GetAsyncKeyState((int)Keys.Escape);
                // For each frame the code sets it, re-solves, then calls waiter.Wait(1000) on the
                // active canvas before checking Escape.
                for (int frame = startFrame; frame <= endFrame; ++frame)
                {
                    this.CurrentFrame = frame;
                    this.ExpireSolution(true);
                    waiter.Wait(1000);

                    if (GetAsyncKeyState((int)Keys.Escape) != 0)
                    {
                        break;
                    }
                }
            }

            this.CurrentFrame = savedFrame;
            this.ExpireSolution(true);
        }

        private void OnPlayFull(object sender, EventArgs ea)
        {
            int frames = this.Frames;

            int savedFrame = this.CurrentFrame;
            using (var waiter = new CanvasPaintEndWaiter(Instances.ActiveCanvas))
            {
                // Dummy call to eat any ESC key presses from a previous render
                GetAsyncKeyState((int)Keys.Escape);
                // Plays every frame from 0 to Frames minus 1; with 30 frames that is 30 solutions
                // unless Escape cuts it short.
                for (int frame = 0; frame < frames; ++frame)
                {
                    this.CurrentFrame = frame;
                    this.ExpireSolution(true);
                    waiter.Wait(1000);

                    if (GetAsyncKeyState((int)Keys.Escape) != 0)
                    {
                        break;
                    }
                }
            }

            this.CurrentFrame = savedFrame;
            this.ExpireSolution(true);
        }

        private void OnCurrentFrame(GH_MenuTextBox sender, KeyEventArgs e)
        {
            // Only Return with edited text counts; other keys and an unchanged box do nothing.
            if (e.KeyCode != Keys.Return || sender.OriginalText == sender.Text)
            {
                return;
            }

            int frame;
            // Text that is not an integer is ignored; an out-of-range number is clamped by the
            // setter, so 99 with 30 frames becomes 29.
            if (int.TryParse(sender.Text, out frame) && frame != this.CurrentFrame)
            {
                CurrentFrame = frame;
                this.ExpireSolution(true);
            }
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            VRayTimelineGoo goo = new VRayTimelineGoo(this, DA.Iteration);

            // Both range values are reset before reading, so a Start or End with no data stays
            // null instead of keeping the previous solution's value.
            this.m_start = this.m_end = null;
            DA.GetData(0, ref m_frames);
            DA.GetData(1, ref m_start);
            DA.GetData(2, ref m_end);

            // Errors are reported but do not stop the solution; the Frames setter then raises a
            // count below 1 to 1 and the goo is still output.
            if (m_frames < 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.Timeline_Error_UndershootFrames);
            }

            if (m_start != null && m_start < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.Timeline_Error_UndeshootStart);
            }
            if (m_start != null && m_start >= m_frames)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.Timeline_Error_OvershootStart);
            }
            // When m_start is null this comparison is false, so End is only checked against Start
            // when both are given.
            if (m_end != null && m_end < m_start)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.Timeline_Error_UndershootEnd);
            }
            if (m_end != null && m_end >= m_frames)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.Timeline_Error_OvershootEnd);
            }

            // Frames is set first so that CurrentFrame re-clamps the kept frame to the new count;
            // when 30 frames drop to 10, frame 25 becomes 9.
            this.Frames = this.m_frames;
            this.CurrentFrame = this.m_current;

            goo.frames = this.Frames;
            goo.start = m_start ?? 0;
            goo.end = m_end ?? 0;
            goo.currentFrame = this.CurrentFrame;
            goo.currentFraction = this.CurrentFraction;

            DA.SetData(0, goo);
            DA.SetData(1, this.CurrentFrame);
            DA.SetData(2, this.CurrentFraction);

            this.UpdateHashMatrix(goo);
        }

        /// <summary>
        /// True only for a fully given range inside 0 to Frames minus 1 with End not before Start;
        /// otherwise the range is neither played nor shaded.
        /// </summary>
        public bool IsRunRangeSet
        {
            get
            {
                return this.m_start != null && this.m_end != null &&
                    this.m_start >= 0 &&
                    this.m_end >= this.m_start &&
                    this.m_end < this.m_frames;
            }
        }

        public int Frames
        {
            get
            {
                return this.m_frames;
            }
            set
            {
                // Keeping at least one frame means Frames minus 1 is not negative once a count has
                // been set.
                if (value < 1)
                {
                    value = 1;
                }
                this.m_frames = value;
            }
        }

        public int Start
        {
            get
            {
                return IsRunRangeSet ? (this.m_start ?? 0) : 0;
            }
        }

        public double StartFraction
        {
            get
            {
                // Reads m_start even when the range is invalid; Render only uses it when
                // IsRunRangeSet holds.
                return this.m_frames <= 1 ? 0.0 : (double)(this.m_start ?? 0) / (this.m_frames - 1);
            }
        }

        public int End
        {
            get
            {
                return IsRunRangeSet ? (this.m_end ?? 0) : Frames - 1;
            }
        }

        public double EndFraction
        {
            get
            {
                return this.m_frames <= 1 ? 0.0 : (double)(this.m_end ?? 0) / (this.m_frames - 1);
            }
        }

        public int CurrentFrame
        {
            get
            {
                return this.m_current;
            }
            set
            {
                // The upper bound is checked first, so with Frames at 0 a value becomes -1 and
                // then 0.
                if (value > m_frames - 1)
                {
                    value = m_frames - 1;
                }

                if (value < 0)
                {
                    value = 0;
                }

                this.m_current = value;
            }
        }

        public double CurrentFraction
        {
            get
            {
                // Dividing by Frames minus 1 maps the last frame to 1.0; with 30 frames, frame 10
                // gives 10/29, about 0.345. A single frame maps to 0, which avoids dividing by
                // zero.
                return this.m_frames <= 1 ? 0.0 : (double)this.m_current / (this.m_frames - 1);
            }
        }
    }
}
