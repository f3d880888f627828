/*
 * Smoke-tests the procedural model builders. Each test builds several MeshBuilder instances from
 * one model class and passes them to Check, which turns each into a mesh and asserts three things:
 * it has vertices, one color per vertex and bounds of non-zero size.
 */
using LastRide.ProcGen;
using LastRide.ProcGen.Models;
using Xunit;

namespace LastRide.Tests
{
    public class ProcGenTests
    {
        /// <summary>
        /// Builders are checked in argument order, and the first failing assertion throws, so the
        /// failure points at the first malformed mesh in the list.
        /// </summary>
        static void Check(params MeshBuilder[] builders)
        {
            foreach (var b in builders)
            {
                var m = b.ToMesh("t");
                Assert.True(m.vertices.Length > 0);
                // Colors are stored per vertex, so the color array must be exactly as long as the
                // vertex array.
                Assert.Equal(m.vertices.Length, m.colors.Length);
                // The squared bounds size is zero only when every vertex sits at the same point,
                // so this rejects geometry collapsed to a single point.
                Assert.True(m.bounds.size.sqrMagnitude > 0f);
            }
        }

        [Fact] public void Van() => Check(VanModel.BuildBody(), VanModel.BuildWheel(), VanModel.BuildWindow());
        [Fact] public void Robot() => Check(RobotModel.BuildPosed(RobotModel.Pose.Standing), RobotModel.BuildFrozen(RobotModel.FrozenPose.Lying, 3),
            RobotModel.BuildHead(), RobotModel.BuildArm(), RobotModel.BuildLeg(), RobotModel.BuildFirstPersonArm());
        [Fact] public void LampAndJar() => Check(LampModel.BuildFrame(), LampModel.BuildGlass(), LampModel.BuildDead(), LampModel.BuildSparkJar());
        [Fact] public void Beacon() => Check(BeaconModel.BuildTower(), BeaconModel.BuildLightRow(0), BeaconModel.BuildLantern(),
            BeaconModel.BuildLiftCage(), BeaconModel.BuildStation(), BeaconModel.BuildStationWindows());
        /// <summary>
        /// BuildRuin is called with both values of its boolean argument, so each variant must
        /// produce usable geometry.
        /// </summary>
        [Fact] public void Buildings() => Check(BuildingModels.BuildWorkshop(), BuildingModels.BuildShed(), BuildingModels.BuildRuin(5, true),
            BuildingModels.BuildRuin(6, false), BuildingModels.BuildTruckWreck());
        [Fact] public void Fuel() => Check(FuelModels.BuildKindling(1), FuelModels.BuildPlanks(2), FuelModels.BuildBriquette());
        [Fact] public void Nature() => Check(NatureModels.BuildTree(1), NatureModels.BuildRock(2, 1.5f), NatureModels.BuildPowerPole(), NatureModels.BuildMarker(3));
        [Fact] public void Flower() => Check(FlowerModel.BuildFlower(1f), FlowerModel.BuildMound());
    }
}
