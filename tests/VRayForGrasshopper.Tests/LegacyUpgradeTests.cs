/*
 * Walks the host's upgrade table for this plug-in. Each legacy (Obsolete) component must survive a
 * write/read round trip. Each upgrade chain starts from an UpgradeFrom id that no upgrader
 * targets, and must end in a visible component that keeps at least one incoming and one outgoing
 * wire. Walk records every obsolete id it passes, so a legacy component reached by no chain is
 * reported. Failures from round trips, walks and unreached ids all go into one list, asserted once
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using VRayForGrasshopper;
using Xunit;

// Old documents: every legacy component reads back what it wrote; placed with wires, the host's upgrade table
// runs its upgraders one after another until the current component stands in its place with the wires kept.
public class LegacyUpgradeTests
{
    static readonly System.Reflection.Assembly Plugin = typeof(VRayComponent).Assembly;

    [Fact]
    public void EveryChainEndsInTheCurrentComponentWithItsWires()
    {
        // Only upgraders defined in this plug-in's assembly take part.
        var upgraders = GH_UpgradeTable.Upgraders.Where(u => u.GetType().Assembly == Plugin).ToList();
        // Starts are UpgradeFrom ids that no upgrader has as UpgradeTo: for A→B and B→C, only A is
        // a start.
        var starts = upgraders.Select(u => u.UpgradeFrom).Except(upgraders.Select(u => u.UpgradeTo)).Distinct().ToList();
        // Legacy ids are the server ids whose emitted object comes from this assembly and is
        // marked Obsolete.
        var legacy = Instances.ComponentServer.ObjectIds.Where(id => Instances.ComponentServer.EmitObject(id) is IGH_DocumentObject o && o.GetType().Assembly == Plugin && o.Obsolete).ToList();
        var failures = new List<string>();
        var walked = new HashSet<Guid>();
        foreach (var id in legacy)
            try { ReadBack(id); }
            catch (Exception e) { failures.Add($"read back {Instances.ComponentServer.EmitObject(id).GetType().Name}: {e.Message}"); }
        foreach (var start in starts)
            try { Walk(start, walked); }
            catch (Exception e) { failures.Add($"chain from {Instances.ComponentServer.EmitObject(start)?.GetType().Name ?? start.ToString()}: {e.GetType().Name} {e.Message}"); }
        // Legacy ids missing from walked were passed by no chain from any start.
        failures.AddRange(legacy.Except(walked).Select(id => $"on no chain: {Instances.ComponentServer.EmitObject(id).GetType().Name}"));
        Assert.True(failures.Count == 0, string.Join("\n", failures));
        // The expected number of chain starts; adding or removing a start changes it.
        Assert.Equal(21, starts.Count);
        // No two upgraders may share an UpgradeFrom, so each obsolete id has exactly one upgrade
        // step.
        Assert.Equal(upgraders.Count, upgraders.Select(u => u.UpgradeFrom).Distinct().Count());
    }

    // A component made by its id reads what another wrote: its instance id, nickname and stored settings.
    static IGH_Component ReadBack(Guid id)
    {
        var old = (IGH_Component)Instances.ComponentServer.EmitObject(id);
        // A non-default nickname shows that the reader took the stored value rather than its
        // default.
        old.NickName = "old one";
        var chunk = new GH_Chunk("Object");
        Assert.True(old.Write(chunk));
        // A second, fresh instance of the same id reads the chunk; a matching InstanceGuid shows
        // the id came from the chunk.
        var read = (IGH_Component)Instances.ComponentServer.EmitObject(id);
        Assert.True(read.Read(chunk));
        Assert.Equal((old.GetType(), old.InstanceGuid, "old one"), (read.GetType(), read.InstanceGuid, read.NickName));
        return read;
    }

    static void Walk(Guid start, HashSet<Guid> walked)
    {
        var doc = new GH_Document();
        var old = ReadBack(start);
        // Each replacement must land on this pivot, checked after every step.
        var pivot = new PointF(300, 120);
        doc.AddObject(old, false);
        old.Attributes.Pivot = pivot;
        // One generic source per input and one generic receiver per output give wires whose
        // survival can be checked.
        var sources = old.Params.Input.Select(p => { var s = new Param_GenericObject(); doc.AddObject(s, false); p.AddSource(s); return (IGH_Param)s; }).ToList();
        var sinks = old.Params.Output.Select(p => { var r = new Param_GenericObject(); doc.AddObject(r, false); r.AddSource(p); return r; }).ToList();
        var render = new VRayRendererComponent();
        doc.AddObject(render, false);
        // Render input 6 is also wired from the first output, so a wire into a real plug-in
        // component is tracked as well.
        if (sinks.Count > 0) render.Params.Input[6].AddSource(old.Params.Output[0]);

        IGH_DocumentObject current = old;
        // Each step replaces current through GH_UpgradeTable.Upgrade until a non-obsolete
        // component stands; a missing upgrader fails the assert inside.
        while (current.Obsolete)
        {
            walked.Add(current.ComponentGuid);
            var upgrader = GH_UpgradeTable.Find(current.ComponentGuid);
            Assert.True(upgrader != null, $"no upgrader from {current.GetType().Name}");
            var next = GH_UpgradeTable.Upgrade(doc, current);
            // The upgrader's declared target must be the type it produced.
            Assert.True(next?.ComponentGuid == upgrader.UpgradeTo, $"{upgrader.GetType().Name} made {next?.GetType().FullName}, not {upgrader.UpgradeTo}");
            // The old object must leave the document and the new one join it.
            Assert.DoesNotContain(current, doc.Objects);
            Assert.Contains(next, doc.Objects);
            Assert.Equal(pivot, next.Attributes.Pivot);
            current = next;
        }
        var final = (IGH_Component)current;
        Assert.NotEqual(GH_Exposure.hidden, final.Exposure);
        var wired = final.Params.Input.SelectMany(p => p.Sources).ToList();
        // At least one original source must still feed the final inputs; a component with no
        // inputs passes.
        Assert.True(sources.Count == 0 || wired.Intersect(sources).Any(), $"{final.GetType().Name} lost every incoming wire");
        // Every source of the final inputs must belong to this document.
        Assert.All(wired, s => Assert.Contains(s.Attributes.GetTopLevel.DocObject, doc.Objects));
        // An outgoing wire counts if render input 6 or any receiver still takes a final output as
        // its source.
        Assert.True(sinks.Count == 0 || render.Params.Input[6].Sources.Concat(sinks.SelectMany(r => r.Sources)).Any(s => final.Params.Output.Contains(s)), $"{final.GetType().Name} lost every outgoing wire");
    }
}
