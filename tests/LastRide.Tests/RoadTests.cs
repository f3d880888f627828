/*
 * Checks RoadPath and TerrainModel on a synthetic road. Road builds it from 201 points spaced one
 * metre apart along z, so distance along the road equals z. Evaluate clamps distance to the road's
 * ends, Project splits a world point into distance, lateral offset and height above the road,
 * ActAt reads the act markers, and TerrainModel lowers the ground by roadSink under the road.
 */
using LastRide.Core;
using LastRide.Level;
using UnityEngine;
using Xunit;

namespace LastRide.Tests
{
    public class RoadTests
    {
        // A straight 200 m road along +Z at height 10; act 2 from 40 m, act 3 from 70 m.
        static RoadPath Road()
        {
            var d = ScriptableObject.CreateInstance<RoadPathData>();
            d.points = new Vector3[201];
            for (int i = 0; i < d.points.Length; i++) d.points[i] = new Vector3(0f, 10f, i);
            d.markers = new[] { new RoadMarker { id = RoadPath.Act2StartMarker, distance = 40f }, new RoadMarker { id = RoadPath.Act3StartMarker, distance = 70f } };
            return new RoadPath(d);
        }

        [Fact]
        public void EvaluateClampsToTheRoad()
        {
            var r = Road();
            Assert.Equal(200f, r.Length);
            // Distances outside 0 to Length are clamped: -5 gives 0, and 500 gives the end point
            // at z = 200.
            Assert.Equal(0f, r.Evaluate(-5f).distance);
            Assert.Equal(new Vector3(0f, 10f, 200f), r.Evaluate(500f).position);
            Assert.Equal(12.5f, r.Evaluate(12.5f).position.z, 3);
            Assert.Equal(7f, r.Evaluate(12.5f).width);
        }

        [Fact]
        public void ProjectGivesDistanceAndLateral()
        {
            var r = Road();
            var right = r.Project(new Vector3(2f, 13f, 30.25f));
            Assert.Equal(30.25f, right.distance, 3);
            Assert.Equal(2f, right.lateral, 3);
            Assert.Equal(3f, right.height, 3);
            // The point at x = -3 lies on the negative-x side of the road, so its lateral offset
            // comes out as -3.
            Assert.Equal(-3f, r.Project(new Vector3(-3f, 10f, 120f), 118f).lateral, 3);
        }

        [Fact]
        public void ActAtFollowsMarkers()
        {
            var r = Road();
            Assert.Equal(ActId.Act1, r.ActAt(39f));
            // A marker's own distance already belongs to the new act: 39 m is act 1, and 40 m is
            // act 2.
            Assert.Equal(ActId.Act2, r.ActAt(40f));
            Assert.Equal(ActId.Act3, r.ActAt(150f));
        }

        [Fact]
        public void TerrainSitsUnderTheRoadAndTheSummit()
        {
            var s = ScriptableObject.CreateInstance<TerrainSettings>();
            var t = new TerrainModel(Road(), s);
            Assert.Equal(10f - s.roadSink, t.HeightAt(0f, 50f), 3);
            // At z = 230, past the 200 m end, the ground still sits roadSink below the road height
            // of 10.
            Assert.Equal(10f - s.roadSink, t.HeightAt(0f, 230f), 3);
            // Sixty metres to the side the height differs from the road's, so the lowering stays
            // local to the road.
            Assert.NotEqual(t.HeightAt(0f, 50f), t.HeightAt(60f, 50f));
        }
    }
}
