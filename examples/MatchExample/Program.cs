/*
 * Shows the matching workflow end to end. Two construction-side objects named "Wall" are merged by
 * SelectUniqObjects into one entry whose Height carries both values, and an IFC-side root holding
 * a property set is built beside it. Each object gets a MatchStateChanged handler before any match
 * is made. As a result, every AddMatchedObject, RemoveMatchedObject and ClearMatchedObjects call
 * prints the transitions it causes, and Print lists the states after each phase.
 */
using System;
using System.Collections.Generic;
using IfcObjectsMatcher;

namespace MatchExample
{
    class Program
    {
        static void Main()
        {
            // Construction side: two objects named "Wall", merged into one entry.
            var first = new MatchObject<string>("Wall", MatchState.Unmatched, "W-1");
            first.Properties.Add("Height").AddValue("3000");
            var second = new MatchObject<string>("Wall", MatchState.Unmatched, "W-2");
            second.Properties.Add("Height").AddValue("2800");
            second.Properties.Add("Width").AddValue("200");
            // Both inputs share the name "Wall", so model[0] is the single merged wall. It carries
            // Height from both objects and Width from the second.
            var model = MatchObjectOperations<List<MatchObject<string>>, string>.SelectUniqObjects(
                new List<MatchObject<string>> { first, second }, true);
            var wall = model[0];
            var height = wall.FindProperty("Height", null);
            var width = wall.FindProperty("Width", null);
            Console.WriteLine($"Merged: {model.Count} object, {wall.Name} has Height {string.Join(", ", height.Values)} and Width {string.Join(", ", width.Values)}");

            // IFC side: a root with a property set.
            var ifcWall = new MatchObject<string>("IfcWall", MatchState.Unmatched, "Wall");
            // The set is added as a child object, and its properties are found below by passing
            // the set's name as FindProperty's second argument. Passing null searches only the
            // root's direct properties.
            var pset = ifcWall.Properties.Add(new MatchObject<string>("Pset_WallCommon", MatchState.Unmatched, null, null, MatchObjectType.PropertySet));
            pset.Properties.Add("Height");
            pset.Properties.Add("Width");
            var ifcHeight = ifcWall.FindProperty("Height", "Pset_WallCommon");
            var ifcWidth = ifcWall.FindProperty("Width", "Pset_WallCommon");

            // Handlers go on before the first AddMatchedObject, so the transitions it triggers are
            // printed.
            var all = new[] { wall, height, width, ifcWall, pset, ifcHeight, ifcWidth };
            foreach (var o in all)
                o.MatchStateChanged += (s, e) => Console.WriteLine($"  {((MatchObject<string>)s).CompoundName}: {e.OldState} -> {e.NewState}");

            Console.WriteLine("Matching the roots:");
            wall.AddMatchedObject(ifcWall);
            Console.WriteLine("Matching Height:");
            height.AddMatchedObject(ifcHeight);
            Console.WriteLine("Matching Width:");
            width.AddMatchedObject(ifcWidth);
            Print(all);

            Console.WriteLine("Removing the Width match:");
            width.RemoveMatchedObject(ifcWidth);
            Console.WriteLine("Clearing the construction root:");
            wall.ClearMatchedObjects();
            Print(all);
        }

        static void Print(IEnumerable<MatchObject<string>> objects)
        {
            foreach (var o in objects) Console.WriteLine($"{o.CompoundName,-26} {o.State}");
        }
    }
}
