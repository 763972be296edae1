/*
 * Unit tests for MatchObject's property tree, for two-way matching and unmatching, and for how
 * parent states and counts follow their properties. Each test builds a construction-side tree and
 * an IFC-side tree with the shared Root and Set builders and links them through AddMatchedObject.
 * The tests fix which matches must throw and that a removal can be cancelled. They also check that
 * clearing a root reaches properties in sets and sub-properties on both sides, and that a copy
 * keeps the tree but drops matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IfcObjectsMatcher;
using Xunit;

namespace IfcObjectsMatcher.Tests
{
    public class MatchObjectTests
    {
        /// <summary>
        /// Builds an unmatched root whose third constructor argument is its lower-cased name, with
        /// one plain property per extra argument.
        /// </summary>
        internal static MatchObject<string> Root(string name, params string[] properties)
        {
            var root = new MatchObject<string>(name, MatchState.Unmatched, name.ToLowerInvariant());
            foreach (string p in properties) root.Properties.Add(p);
            return root;
        }

        /// <summary>
        /// Builds an unparented PropertySet object with null for the two optional constructor
        /// arguments, ready to be added under a root.
        /// </summary>
        internal static MatchObject<string> Set(string name)
        {
            return new MatchObject<string>(name, MatchState.Unmatched, null, null, MatchObjectType.PropertySet);
        }

        [Fact]
        public void BuildsATreeAndFindsPropertiesInIt()
        {
            var wall = Root("Wall", "Length");
            var pset = wall.Properties.Add(Set("Pset"));
            var height = pset.Properties.Add("Height");

            Assert.Same(pset, height.Parent);
            Assert.Same(wall.Properties.First(), wall.FindProperty("Length", null));
            Assert.Same(height, wall.FindProperty("Height", "Pset"));
            // A property inside a set is found only by naming that set. Null searches direct
            // properties only, and an unknown set name yields null. CompoundName skips the set and
            // joins just the root and property names.
            Assert.Null(wall.FindProperty("Height", null));
            Assert.Null(wall.FindProperty("Height", "Other"));
            Assert.Equal("Wall.Height", height.CompoundName);
            // A property inside a set must reject sub-properties, while later tests nest them
            // under a direct property. A property with no root makes GetRoot throw.
            Assert.Throws<InvalidOperationException>(() => height.Properties.Add("Sub"));
            var loose = new MatchObject<string>("Loose", MatchState.Unmatched, null, null, MatchObjectType.Property);
            Assert.Throws<InvalidOperationException>(() => loose.GetRoot());
        }

        [Fact]
        public void MatchIsTwoWayAndRootStatesFollowTheProperties()
        {
            var wall = Root("Wall", "Height", "Width");
            var ifc = Root("IfcWall", "Height", "Width");
            var heard = new List<MatchObject<string>>();
            ifc.PropertyMatchAdded += (s, e) => heard.Add(e.MatchedObject);

            wall.AddMatchedObject(ifc);
            wall.FindProperty("Height", null).AddMatchedObject(ifc.FindProperty("Height", null));

            // The roots are matched but only one of their two properties is, so both roots are
            // partially matched. The IFC root's PropertyMatchAdded reports its own Height
            // property.
            Assert.True(wall.MatchesObject(ifc) && ifc.MatchesObject(wall));
            Assert.Equal(MatchState.PartiallyMatchedNode, wall.State);
            Assert.Equal(MatchState.PartiallyMatchedNode, ifc.State);
            Assert.Equal(new[] { ifc.FindProperty("Height", null) }, heard);

            // Matching the remaining Width lifts both roots to Matched.
            wall.FindProperty("Width", null).AddMatchedObject(ifc.FindProperty("Width", null));
            Assert.Equal(MatchState.Matched, wall.State);
            Assert.Equal(MatchState.Matched, ifc.State);
        }

        [Fact]
        public void MatchingRejectsSetsSecondMatchesAndMixedKinds()
        {
            var wall = Root("Wall", "Height");
            var ifc = Root("IfcWall", "A", "B");
            var pset = ifc.Properties.Add(Set("Pset"));
            wall.AddMatchedObject(ifc);

            // Each call must throw for a different reason. A property set can't be matched, the
            // wall root already holds its match to ifc, and a root can't be matched to a property.
            Assert.Throws<ApplicationException>(() => pset.AddMatchedObject(Set("Other")));
            Assert.Throws<ApplicationException>(() => wall.AddMatchedObject(Root("Other")));
            Assert.Throws<ApplicationException>(() => Root("Slab").AddMatchedObject(ifc.FindProperty("A", null)));

            // A OneToMany property accepts both A and B.
            var layers = wall.Properties.Add("Layers", null, MatchType.OneToMany);
            layers.AddMatchedObject(ifc.FindProperty("A", null));
            layers.AddMatchedObject(ifc.FindProperty("B", null));
            Assert.Equal(2, layers.MatchedObjects.Count);

            var height = wall.FindProperty("Height", null);
            // Height has no match yet, but A is already matched by layers. The call must throw and
            // leave no one-sided link on Height.
            Assert.Throws<ApplicationException>(() => height.AddMatchedObject(ifc.FindProperty("A", null)));
            Assert.Empty(height.MatchedObjects);
        }

        [Fact]
        public void RemovingAMatchIsTwoWayAndCanBeCancelled()
        {
            var wall = Root("Wall", "Height");
            var ifc = Root("IfcWall", "Height");
            var height = wall.FindProperty("Height", null);
            var ifcHeight = ifc.FindProperty("Height", null);
            height.AddMatchedObject(ifcHeight);

            // A removal returns true, unlinks both sides and returns each to its DefaultState. The
            // root's matched-property count drops to 0.
            Assert.True(height.RemoveMatchedObject(ifcHeight));
            Assert.False(height.MatchesObject(ifcHeight) || ifcHeight.MatchesObject(height));
            Assert.Equal(height.DefaultState, height.State);
            Assert.Equal(ifcHeight.DefaultState, ifcHeight.State);
            Assert.Equal(0, wall.MatchedPropertiesCount);

            height.AddMatchedObject(ifcHeight);
            // Setting Cancel in a MatchRemoving handler makes RemoveMatchedObject return false and
            // keeps the link on both sides.
            height.MatchRemoving += (s, e) => e.Cancel = true;
            Assert.False(height.RemoveMatchedObject(ifcHeight));
            Assert.True(height.MatchesObject(ifcHeight) && ifcHeight.MatchesObject(height));
        }

        [Fact]
        public void RemovingASubPropertyMatchLowersItsPropertyParentsCount()
        {
            var beam = Root("Beam", "Profile");
            var ifc = Root("IfcBeam", "Profile");
            var width = beam.FindProperty("Profile", null).Properties.Add(new MatchObject<string>("Width", MatchState.Unmatched, null, null, MatchObjectType.Property));
            var ifcWidth = ifc.FindProperty("Profile", null).Properties.Add(new MatchObject<string>("Width", MatchState.Unmatched, null, null, MatchObjectType.Property));
            var removed = new List<MatchObject<string>>();
            // Width sits under Profile on both sides, and the roots are never matched. Removing
            // the match must fire PropertyMatchRemoved on Profile with Width and bring both
            // Profile counts back to 0.
            width.Parent.PropertyMatchRemoved += (s, e) => removed.Add(e.MatchedObject);

            width.AddMatchedObject(ifcWidth);
            width.RemoveMatchedObject(ifcWidth);

            Assert.Equal(0, width.Parent.MatchedPropertiesCount);
            Assert.Equal(0, ifcWidth.Parent.MatchedPropertiesCount);
            Assert.Equal(new[] { width }, removed);
        }

        [Fact]
        public void ClearingARootClearsItsPropertiesAndThoseOfItsSets()
        {
            var wall = Root("Wall", "Length");
            var ifc = Root("IfcWall", "Length");
            wall.Properties.Add(Set("Pset")).Properties.Add("Height");
            ifc.Properties.Add(Set("Pset")).Properties.Add("Height");
            var unit = wall.FindProperty("Length", null).Properties.Add(new MatchObject<string>("Unit", MatchState.Unmatched, null, null, MatchObjectType.Property));
            var ifcUnit = ifc.FindProperty("Length", null).Properties.Add(new MatchObject<string>("Unit", MatchState.Unmatched, null, null, MatchObjectType.Property));
            // The matches span the roots, the direct Length, Height inside Pset and Unit under
            // Length. Clearing the wall root must undo all of them on both sides.
            wall.AddMatchedObject(ifc);
            unit.AddMatchedObject(ifcUnit);
            wall.FindProperty("Length", null).AddMatchedObject(ifc.FindProperty("Length", null));
            wall.FindProperty("Height", "Pset").AddMatchedObject(ifc.FindProperty("Height", "Pset"));

            wall.ClearMatchedObjects();

            foreach (var o in new[] { wall, ifc, wall.FindProperty("Length", null), ifc.FindProperty("Length", null), wall.FindProperty("Height", "Pset"), ifc.FindProperty("Height", "Pset"), unit, ifcUnit })
            {
                Assert.Empty(o.MatchedObjects);
                Assert.Equal(o.DefaultState, o.State);
            }
            Assert.Equal(0, wall.MatchedPropertiesCount);
            Assert.Equal(0, unit.Parent.MatchedPropertiesCount);
        }

        [Fact]
        public void AllPropertiesNotNeedingAMatchMakeTheParentSo()
        {
            var wall = Root("Wall", "Height", "Width");
            var reported = new List<string>();
            wall.MatchStateChanged += (s, e) => reported.Add(e.OldState + ">" + e.NewState);

            // After Height alone the root stays Unmatched, because Width still needs a match. Only
            // setting Width moves the root to DontNeedMatch, so exactly one transition is
            // reported.
            foreach (var p in wall.Properties) p.State = MatchState.DontNeedMatch;

            Assert.Equal(MatchState.DontNeedMatch, wall.State);
            Assert.Equal(new[] { "Unmatched>DontNeedMatch" }, reported);
        }

        [Fact]
        public void CopyHoldsTheSourceTreeButNoMatches()
        {
            var wall = Root("Wall", "Height");
            var ifc = Root("IfcWall", "Height");
            wall.FindProperty("Height", null).AddValue("3000");
            wall.AddMatchedObject(ifc);
            wall.FindProperty("Height", null).AddMatchedObject(ifc.FindProperty("Height", null));

            // The copy is made while the source is fully matched. It must get its own property
            // objects parented to it and the same values, but no matches and the Unmatched state.
            var copy = new MatchObject<string>(wall);

            Assert.Equal("Wall", copy.Name);
            Assert.Equal(wall.Values, copy.Values);
            var height = Assert.Single(copy.Properties);
            Assert.NotSame(wall.Properties.First(), height);
            Assert.Same(copy, height.Parent);
            Assert.Equal(new[] { "3000" }, height.Values);
            Assert.Empty(copy.MatchedObjects);
            Assert.Empty(height.MatchedObjects);
            Assert.Equal(MatchState.Unmatched, copy.State);
        }
    }
}
