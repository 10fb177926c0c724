// Stand-in for the visual-programming host's upgrade table (Grasshopper.Kernel): the upgraders of the loaded assemblies, run on a document's objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Grasshopper.Kernel
{
    public static class GH_UpgradeTable
    {
        // Every public upgrader type with a parameterless constructor, made once per loaded assembly.
        static readonly Dictionary<Assembly, List<IGH_UpgradeObject>> made = new Dictionary<Assembly, List<IGH_UpgradeObject>>();
        public static IEnumerable<IGH_UpgradeObject> Upgraders => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
        {
            if (!made.TryGetValue(a, out var list))
            {
                Type[] types; try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                made[a] = list = types.Where(t => t.IsPublic && !t.IsAbstract && typeof(IGH_UpgradeObject).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                    .Select(t => (IGH_UpgradeObject)Activator.CreateInstance(t)).ToList();
            }
            return list;
        });
        // The newest upgrader from this component id, or null.
        public static IGH_UpgradeObject Find(Guid from) => Upgraders.Where(u => u.UpgradeFrom == from).OrderByDescending(u => u.Version).FirstOrDefault();
        // Replaces the object by what its upgrader makes, then solves the document (objects that remove themselves at the end of a solution go then).
        public static IGH_DocumentObject Upgrade(GH_Document document, IGH_DocumentObject target)
        {
            var upgraded = Find(target.ComponentGuid)?.Upgrade(target, document);
            if (upgraded != null) document.NewSolution(false);
            return upgraded;
        }
    }
}
