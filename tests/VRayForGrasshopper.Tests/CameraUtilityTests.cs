/*
 * Runs camera, exposure, domain, graph, timeline and render element components, then checks their
 * outputs or the scene the renderer exports. Each test builds a new Definition, sets inputs by
 * index or by name, and solves. Plain values come back through ComponentSteps.Out. Scene checks
 * wire the component to a named renderer input and compare plugin parameters as text. Menus are
 * filled through AppendMenuItems and clicked, protected key handlers are reached by reflection,
 * and a modal dialog is answered from a timer.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using VRayForGrasshopper;
using Xunit;

// The camera, its utilities, Domain³, Graph, Timeline and the render elements, as a user runs them.
public class CameraUtilityTests
{
    static double Number(IGH_Component c, int output = 0) => ComponentSteps.Out<GH_Number>(c, output).Value;
    /// <summary>
    /// Single throws unless exactly one input has that name, so a renamed input fails at once.
    /// </summary>
    static IGH_Param Input(IGH_Component c, string name) => c.Params.Input.Single(p => p.Name == name);
    // A key pressed in a menu's text box.
    static void Type(ToolStripTextBox box, string text, Keys key)
    {
        box.Text = text;
        // OnKeyDown is protected on Control, so reflection invokes it on the inner TextBox; the
        // text is set first so it is already in the box when the key arrives.
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box.TextBox, new object[] { new KeyEventArgs(key) });
    }

    [Fact]
    public void CameraTypeStereoExposureWhiteBalanceAndDof()
    {
        var d = new Definition();
        var camera = d.Add<VRayCameraComponent>();
        // The red of input 8 comes out below as Color(1, 0, 0): each 0 to 255 channel is scaled to
        // 0 to 1.
        d.Set(camera, 1, 1); d.Set(camera, 7, true); d.Set(camera, 8, System.Drawing.Color.FromArgb(255, 0, 0));
        d.Set(camera, 9, 4.0); d.Set(camera, 10, 125.0); d.Set(camera, 11, 200.0); d.Set(camera, 14, 12.0);
        d.Solve();
        // the type comes from the picker "Show controls" puts beside the input, its second option chosen from its menu
        Assert.True(ComponentSteps.Click(camera, Resource.Component_Menu_ShowControls));
        // The picker is the one document object whose recipients include camera input 0.
        var type = d.Doc.Objects.OfType<IGH_Param>().Single(p => p.Recipients.Contains(camera.Params.Input[0]));
        var menu = new ContextMenuStrip(); type.AppendMenuItems(menu);
        // DropDownItems[1] is the second option under the set option entry, and clicking it sets
        // the camera type before the export.
        menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == Resource.OptionPicker_Menu_SetOption).DropDownItems[1].PerformClick();
        var scene = ComponentSteps.Export(d, (int)VRayRendererComponent.Inputs.Camera, camera);
        Assert.Empty(d.Errors);
        var physical = scene.OfType("CameraPhysical").Single();
        // f_number 4 and iso 200 come from inputs 9 and 11.
        Assert.Equal("1", physical["exposure"]); Assert.Equal("4", physical["f_number"]); Assert.Equal("200", physical["iso"]);
        Assert.Equal("Color(1, 0, 0)", physical["white_balance"]); Assert.Equal("1", physical["use_dof"]);
        Assert.Equal("1", scene.OfType("RenderView").Single()["stereo_on"]);
        Assert.Equal("7", scene.OfType("SettingsCamera").Single()["type"]); // orthographic
        // 1000 = 4² × 125 × 100 / 200, the same form the exposure utility test checks with 8, 125
        // and 100.
        Assert.Equal(Math.Log(1000, 2), Number(camera, 2), 6);
        Assert.True(ComponentSteps.Preview(camera) > 0);
    }

    [Fact]
    public void CameraFromAndToTheActiveView()
    {
        var d = new Definition();
        var camera = d.Add<VRayCameraComponent>(); d.Solve();
        var view = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport;
        // SetCameraLocations takes the target first, so the view looks from (4, 5, 6) at (1, 2,
        // 3).
        view.SetCameraLocations(new Point3d(1, 2, 3), new Point3d(4, 5, 6));
        Assert.True(ComponentSteps.Click(camera, Resource.Camera_Menu_FromRhino)); d.Solve();
        // Input 2 now holds the camera location taken from the view.
        Assert.Equal(new Point3d(4, 5, 6), camera.Params.Input[2].VolatileData.AllData(true).OfType<GH_Point>().Single().Value);
        view.SetCameraLocations(Point3d.Origin, new Point3d(9, 9, 9));
        Assert.True(ComponentSteps.Click(camera, Resource.Camera_Menu_SetRhinoView));
        // The view was moved away, and pushing the inputs back puts its camera at (4, 5, 6) again.
        Assert.Equal(new Point3d(4, 5, 6), view.CameraLocation);
    }

    [Fact]
    public void ExposureUtilitiesAgree()
    {
        var d = new Definition();
        var ev = d.Add<VRayUtilCameraEVComponent>(); var iso = d.Add<VRayUtilCameraISOComponent>(); var fnumber = d.Add<VRayUtilCameraDefocusComponent>();
        d.Set(ev, 0, 100.0); d.Set(ev, 1, 8.0); d.Set(ev, 2, 125.0);
        // The ISO utility gets the EV output with the same 8 and 125, so it must give back the 100
        // that the EV utility started from.
        d.Wire(ev, 0, iso, 0); d.Set(iso, 1, 8.0); d.Set(iso, 2, 125.0); d.Set(fnumber, 0, 0.1);
        d.Solve();
        // 8² × 125 = 8000, so the EV is log2(8000), about 12.97.
        Assert.Equal(Math.Log(64 * 125, 2), Number(ev), 6);
        Assert.Equal(100, Number(iso), 6);
        Assert.Equal(Math.Exp(4.025351690735149), Number(fnumber), 6);
    }

    [Fact]
    public void DomainsFromIntervalsAndFromNumbers()
    {
        var d = new Definition();
        var intervals = (IGH_Component)d.Add(new VRayUtilInterval3DComponent().ComponentGuid);
        var numbers = (IGH_Component)d.Add(new VRayUtilInterval3DNumericComponent().ComponentGuid);
        // Input 1, the V domain, is left empty and must come out as 0 to 1.
        d.Set(intervals, 0, new Interval(1, 2)); d.Set(intervals, 2, new Interval(-3, 3));
        // Each named input gets twice its position: U 0 to 2, V 4 to 6, W 8 to 10.
        for (int i = 0; i < 6; i++) Program.Set(Input(numbers, new[] { "U Min", "U Max", "V Min", "V Max", "W Min", "W Max" }[i]), (double)(i * 2));
        d.Solve();
        var a = ComponentSteps.Out<VRayUtilInterval3DGoo>(intervals).Value;
        Assert.Equal((new Interval(1, 2), new Interval(0, 1), new Interval(-3, 3)), (a.U, a.V, a.W));
        var b = ComponentSteps.Out<VRayUtilInterval3DGoo>(numbers).Value;
        Assert.Equal((new Interval(0, 2), new Interval(4, 6), new Interval(8, 10)), (b.U, b.V, b.W));
    }

    [Fact]
    public void DomainParamPickerAndPrompts()
    {
        var d = new Definition();
        var param = new VRayUtilInterval3DParam(); d.Doc.AddObject(param, false);
        var menu = new ContextMenuStrip(); param.AppendMenuItems(menu);
        var picker = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Domain").DropDownItems.OfType<ToolStripControlHost>().Select(h => h.Control).OfType<GH_Interval3DPicker>().Single();
        picker.Interval = new UVWInterval(new Interval(0, 5), new Interval(1, 2), new Interval(3, 4));
        // After Interval is set, the change is raised by hand, and the solve must show U as 0 to
        // 5.
        picker.OnIntervalChanged(); d.Solve();
        Assert.Equal(new Interval(0, 5), param.VolatileData.AllData(true).OfType<VRayUtilInterval3DGoo>().Single().Value.U);
        // prompts: six numbers typed on the command line make one domain; "multiple" asks until a prompt is cancelled
        foreach (var n in new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }) Rhino.Input.RhinoGet.Typed.Enqueue(n);
        Assert.True(ComponentSteps.Click(param, "Set multiple Domain³")); d.Solve();
        Assert.Equal(new[] { new Interval(5, 6), new Interval(11, 12) }, param.VolatileData.AllData(true).OfType<VRayUtilInterval3DGoo>().Select(g => g.Value.W));
        // Three numbers do not make a domain, so the count stays at the two from before.
        foreach (var n in new double[] { 1, 2, 3 }) Rhino.Input.RhinoGet.Typed.Enqueue(n);
        Assert.True(ComponentSteps.Click(param, "Set one Domain³")); d.Solve();
        Assert.Equal(2, param.VolatileDataCount);
    }

    [Fact]
    public void GraphMapsItsInputAndInsertsKnots()
    {
        var d = new Definition();
        var graph = (VRayGraphComponent)d.Add(new VRayGraphComponent().ComponentGuid);
        d.Set(graph, 0, 0.3); d.Solve();
        Assert.Equal(graph.curve.Solution(0.3), Number(graph), 6);
        Assert.True(ComponentSteps.Click(graph, Resource.Graph_Menu_AddKey));
        // The new knot lands at index 3, with x at the input 0.3 and y at the output just read.
        Assert.Equal(0.3, graph.curve.points[3].X); Assert.Equal(Number(graph), graph.curve.points[3].Y, 6);
        // double-click the last knot (the graph's top right corner) and answer its dialog with y = 0.5
        var timer = new Timer { Interval = 20 };
        timer.Tick += (s, e) =>
        {
            // Ticks that come before the dialog opens find no form and wait for the next one. The
            // timer stops at once, so the form is answered only once, and setting DialogResult
            // closes it.
            var form = Application.OpenForms.OfType<VRayGraphPointForm>().FirstOrDefault(); if (form == null) return;
            timer.Stop(); form.textInput2.Value = 0.5; form.DialogResult = DialogResult.OK;
        };
        var a = (VRayGraphAttributes)graph.Attributes; timer.Start();
        // The top right corner is the pivot moved right by the component's width.
        var corner = new System.Drawing.PointF(a.Pivot.X + a.Size.Width, a.Pivot.Y);
        a.RespondToMouseDoubleClick(Grasshopper.Instances.ActiveCanvas, new Grasshopper.GUI.GH_CanvasMouseEvent(new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0), corner));
        // At input 1.0 the output must be the 0.5 just given to the last knot.
        d.Set(graph, 0, 1.0); d.Solve();
        Assert.Equal(0.5, Number(graph), 6);
        // a key at the last knot is already there
        Assert.True(ComponentSteps.Click(graph, Resource.Graph_Menu_AddKey)); Assert.Equal(7, graph.curve.points.Length);
    }

    [Fact]
    public void TimelineFramesRangeAndTypedFrame()
    {
        var d = new Definition();
        var timeline = d.Add<VRayTimelineComponent>();
        d.Set(timeline, 0, 5); d.Set(timeline, 1, 1); d.Set(timeline, 2, 3); d.Solve();
        var menu = new ContextMenuStrip(); timeline.AppendMenuItems(menu);
        var box = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == Resource.Timeline_Menu_CurrentFrame).DropDownItems.OfType<ToolStripTextBox>().Single();
        // Typing 4 and pressing Return sets the current frame, which output 1 reports after the
        // solve.
        Type(box, "4", Keys.Return); d.Solve();
        Assert.Equal(4, ComponentSteps.Out<GH_Integer>(timeline, 1).Value);
        Assert.Equal(1.0, Number(timeline, 2), 6);
        // start and end make the range that "play range" plays; one past the last frame is no range
        Assert.True(Program.Item(timeline, Resource.Timeline_Menu_PlayRange).Enabled);
        d.Set(timeline, 2, 5); d.Solve();
        Assert.False(Program.Item(timeline, Resource.Timeline_Menu_PlayRange).Enabled);
    }

    [Fact]
    public void DenoiserAndLightAnalysisElements()
    {
        var d = new Definition();
        var denoiser = d.Add<VRayREDenoiserComponent>(); var analysis = d.Add<VRayRELightAnalysisComponent>();
        // Inputs 0 and 2 of the denoiser, both 1, come out as engine 1 and mode 1.
        d.Set(denoiser, 0, 1); d.Set(denoiser, 2, 1);
        // The analysis takes quantity 2 and the domain 10 to 500, whose end becomes max_value.
        d.Set(analysis, 0, 2); d.Set(analysis, 1, new Interval(10, 500));
        // the input is grafted: each element makes its own scene
        var den = ComponentSteps.Export(d, (int)VRayRendererComponent.Inputs.RenderElements, denoiser).OfType("RenderChannelDenoiser").Single();
        Assert.Equal("1", den["engine"]); Assert.Equal("1", den["mode"]);
        var la = ComponentSteps.Export(d, (int)VRayRendererComponent.Inputs.RenderElements, analysis).OfType("RenderChannelLightingAnalysis").Single();
        Assert.Empty(d.Errors);
        Assert.Equal("2", la["quantity"]); Assert.Equal("500", la["max_value"]);
    }
}
