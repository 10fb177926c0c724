using System;
using System.Linq;
using System.Windows.Forms;
using VRay;
using VRayForGrasshopper;
using Xunit;

// The Swarm component on the swarm client's stand-in, which never finds a service.
public class SwarmTests
{
    // Clicks the item and answers the message boxes it shows (OK); gives their number.
    static int Answered(Action click)
    {
        int shown = 0;
        using (var timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) => { foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { shown++; f.Close(); } };
            timer.Start(); click();
        }
        return shown;
    }

    [Fact]
    public void NoServiceTagsAdminPageAndARenderSession()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        var swarm = d.Add<VRaySwarmComponent>();
        Assert.False(Program.Item(swarm.Params.Input[1], "Acquiring Tags...").Enabled);
        Assert.Equal(1, Answered(() => Assert.True(d.Click(swarm, "Admin page..."))));

        d.Wire(swarm, 0, render, (int)VRayRendererComponent.Inputs.Swarm); d.Solve();
        Assert.True(d.Click(render, Resource.Renderer_Menu_Render));
        var renderer = ((VRayRendererComponent)render).Renderer;
        bool client = false; renderer.StateChanged += (s, e) => client |= e.NewState == VRayRenderer.RendererState.Running && renderer.IsDRClientEnabled();
        Assert.True(d.Click(render, Resource.Renderer_Menu_Render));
        Assert.True(client);
        // the session's end switches the client off
        Assert.False(renderer.IsDRClientEnabled());
    }
}
