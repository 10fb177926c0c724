/*
 * Builds every public, concrete, non-generic document object type in the plug-in assembly through
 * its parameterless constructor and collects each problem in one failure list, so a single run
 * reports every bad type at once. Checks on each object come first. Then come checks across
 * objects: duplicate ids, and whether the component server emits each type from its own id. Last
 * comes the lookup of the assembly info. Offered objects must also carry a nickname, the "V-Ray"
 * category, a subcategory and a 24px icon; hidden ones need only an id and a name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Xunit;

// The host's first pass over the plug-in: every public document object type with a parameterless
// constructor is made once and read for its id, names, category and icon; no two share an id.
public class ComponentCatalogueTests
{
    [Fact]
    public void EveryComponentAndParameterIsMadeOnceWithItsOwnId()
    {
        var plugin = typeof(VRayForGrasshopper.VRayComponent).Assembly;
        // Abstract types, open generic types and types without a parameterless constructor are
        // dropped because Activator.CreateInstance could not build them; any type left that still
        // throws is reported rather than skipped.
        var types = plugin.GetTypes().Where(t => t.IsPublic && !t.IsAbstract && !t.ContainsGenericParameters
            && typeof(IGH_DocumentObject).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null).ToList();
        var made = new List<IGH_DocumentObject>();
        var failures = new List<string>();
        foreach (var t in types)
            try
            {
                // Activator.CreateInstance wraps a constructor's exception in
                // TargetInvocationException, which is why the catch reports the inner exception
                // when there is one.
                var o = (IGH_DocumentObject)Activator.CreateInstance(t);
                made.Add(o);
                // Hidden objects (legacy components, helper parameters) are not offered on a tab.
                var offered = o.Exposure != GH_Exposure.hidden;
                // && binds tighter than ||, so the id and name are required of every object, and
                // the bracketed checks only of offered ones.
                if (o.ComponentGuid == Guid.Empty || string.IsNullOrEmpty(o.Name) || offered && (string.IsNullOrEmpty(o.NickName) || o.Category != "V-Ray" || string.IsNullOrEmpty(o.SubCategory) || o.Icon_24x24 == null))
                    failures.Add($"{t.FullName}: id {o.ComponentGuid}, name '{o.Name}'/'{o.NickName}', category {o.Category}/{o.SubCategory}, icon {o.Icon_24x24 != null}");
            }
            catch (Exception e) { failures.Add($"{t.FullName}: {(e.InnerException ?? e).GetType().Name} {(e.InnerException ?? e).Message}"); }
        // Grouping by ComponentGuid turns each id shared by two or more types into one failure
        // line naming all of them.
        failures.AddRange(made.GroupBy(o => o.ComponentGuid).Where(g => g.Count() > 1).Select(g => $"{g.Key} twice: {string.Join(", ", g.Select(o => o.GetType().FullName))}"));
        // The server must emit exactly this type for the id; a null from EmitObject gives a null
        // type through ?. and is reported like a wrong type.
        failures.AddRange(made.Where(o => Instances.ComponentServer.EmitObject(o.ComponentGuid)?.GetType() != o.GetType()).Select(o => $"{o.GetType().FullName} not emitted by its id"));
        Assert.True(failures.Count == 0, string.Join("\n", failures));
        // These two guard against an empty scan: at least one parameter and one visible component
        // must have been made.
        Assert.Contains(made, o => o is IGH_Param);
        Assert.Contains(made, o => o.Exposure != GH_Exposure.hidden && o is IGH_Component);
        // Single throws unless the assembly has exactly one GH_AssemblyInfo type, and the server
        // must then find that assembly by its Id.
        var info = (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().Single(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
        Assert.Same(info.GetType(), Instances.ComponentServer.FindAssembly(info.Id)?.GetType());
        Assert.False(string.IsNullOrEmpty(info.Name));
    }
}
