/*
 * Tests how SelectUniqObjects merges same-named roots. Property lists are unioned in order of
 * first appearance, also inside property sets. Value lists drop repeats and are capped by the
 * static ValueItemsMaxNumber. A OneToMany property still takes several matches after the merge.
 * The Operations alias fixes the generic arguments, and the static using brings in the Root and
 * Set builders from MatchObjectTests.
 */
using System.Collections.Generic;
using System.Linq;
using IfcObjectsMatcher;
using Xunit;
using static IfcObjectsMatcher.Tests.MatchObjectTests;
using Operations = IfcObjectsMatcher.MatchObjectOperations<System.Collections.Generic.List<IfcObjectsMatcher.MatchObject<string>>, string>;

namespace IfcObjectsMatcher.Tests
{
    public class MatchObjectOperationsTests
    {
        [Fact]
        public void SelectUniqObjectsMergesSameNamedObjects()
        {
            var first = Root("Wall", "Height");
            first.FindProperty("Height", null).AddValue("1");
            first.FindProperty("Height", null).AddValue("2");
            var second = Root("Wall", "Height", "Width");
            foreach (string v in new[] { "2", "3", "4" }) second.FindProperty("Height", null).AddValue(v);
            // ValueItemsMaxNumber is static, so it is saved here and restored in the finally
            // block. That keeps the lowered cap from leaking into other tests.
            int max = Operations.ValueItemsMaxNumber;
            Operations.ValueItemsMaxNumber = 3;
            try
            {
                var result = Operations.SelectUniqObjects(new List<MatchObject<string>> { first, Root("Slab"), second }, true);

                Assert.Equal(new[] { "Wall", "Slab" }, result.Select(o => o.Name));
                Assert.Equal(new[] { "Height", "Width" }, result[0].Properties.Select(p => p.Name));
                // Heights 1,2 are merged with 2,3,4. The repeated 2 is kept once, and the cap of 3
                // stops before 4, leaving 1,2,3.
                Assert.Equal(new[] { "1", "2", "3" }, result[0].FindProperty("Height", null).Values);
            }
            finally
            {
                Operations.ValueItemsMaxNumber = max;
            }
        }

        [Fact]
        public void SelectUniqObjectsMergesInsidePropertySetsWithSeveralProperties()
        {
            var first = Root("Wall");
            var firstSet = first.Properties.Add(Set("Pset"));
            firstSet.Properties.Add("A").AddValue("a1");
            firstSet.Properties.Add("B").AddValue("b1");
            var second = Root("Wall");
            var secondSet = second.Properties.Add(Set("Pset"));
            secondSet.Properties.Add("C").AddValue("c1");
            secondSet.Properties.Add("A").AddValue("a2");

            var wall = Assert.Single(Operations.SelectUniqObjects(new List<MatchObject<string>> { first, second }, true));

            var pset = Assert.Single(wall.Properties);
            // A, present in both sets, collects a1 then a2, and B keeps b1. C is new in the second
            // set, so it is appended after the existing properties.
            Assert.Equal(new[] { "A: a1 a2", "B: b1", "C: c1" }, pset.Properties.Select(p => p.Name + ": " + string.Join(" ", p.Values)));
        }

        [Fact]
        public void SelectUniqObjectsKeepsAOneToManyProperty()
        {
            var wall = Root("Wall");
            wall.Properties.Add("Layers", null, MatchType.OneToMany);
            var ifc = Root("IfcWall", "Layer1", "Layer2");

            var layers = Operations.SelectUniqObjects(new List<MatchObject<string>> { wall }, true)[0].FindProperty("Layers", null);
            layers.AddMatchedObject(ifc.FindProperty("Layer1", null));
            layers.AddMatchedObject(ifc.FindProperty("Layer2", null));

            Assert.Equal(2, layers.MatchedObjects.Count);
        }
    }
}
