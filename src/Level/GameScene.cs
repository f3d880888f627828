/*
 * Builds the whole Game scene at runtime from the road path, the terrain settings and the
 * GameLayout tables. Build loads the path first and stops if it is missing. It then works out the
 * pickup spots and the flat terrain pads and hands the pads to the TerrainModel before any road or
 * terrain mesh samples heights, so skirts, terrain and pickups agree on ground level. Ground
 * meshes and walls go under a "Ground" root; story objects go under an inactive "Level" root that
 * is switched on only after all of them are wired. The helpers turn a distance along the path into
 * a RoadSample and build boxes and meshes in that sample's right/flatTangent frame.
 */
using System.Collections.Generic;
using LastRide.Core;
using LastRide.Fire;
using LastRide.Narrative;
using LastRide.ProcGen;
using LastRide.ProcGen.Models;
using LastRide.UI;
using UnityEngine;
using static LastRide.Level.ActorFactory;

namespace LastRide.Level
{
    /// <summary>
    /// What the Game scene held, built from Resources/RoadPath, TerrainSettings and
    /// <see cref="GameLayout"/>: road, terrain near it and invisible walls; the van, the robot,
    /// the cameras and the sun; the prologue and breakdown directors, the garage with the spark jar, the level
    /// triggers, fuel pickups and surface zones; the beacon and the credits stage past the end of
    /// the road; the HUD panels. Story objects are assembled under an inactive root and switched on
    /// at the end, so every Awake and OnEnable finds its fields set.
    /// </summary>
    public static class GameScene
    {
        /// <summary>
        /// PickupSpacing is the gap between pickups within one segment: A1_P1 at 420 m with "KKkp"
        /// puts its four pickups at 420, 432, 444 and 456 m. BeaconAhead is how far past the road's
        /// end the beacon stands; the summit pad uses it too.
        /// </summary>
        const float PickupSpacing = 12f, BeaconAhead = 9f;

        public static void Build()
        {
            RoadPath path = RoadPath.Load();
            // Without the path nothing has a position, so the method logs and returns before
            // creating any object.
            if (path == null)
            {
                Debug.LogError("[GameScene] Resources/RoadPath не найден — сцена пуста.");
                return;
            }
            TerrainSettings ts = TerrainSettings.Load();
            // A fresh instance carries the declared default values of TerrainSettings, so the rest
            // of the build still has numbers to work with.
            if (ts == null) ts = ScriptableObject.CreateInstance<TerrainSettings>();
            RoadSample end = path.Evaluate(path.Length);
            // The beacon, the credits stage and the summit pad all sit at this height, roadSink
            // below the road's last point.
            float summitY = end.position.y - ts.roadSink;

            // Pickups behind the walls, the garage and the summit stand on flat pads of terrain.
            var terrain = new TerrainModel(path, ts);
            // Spots are added in Pickups order and then fuel order; BuildPickups walks the same
            // loops with a running index, so both loops must stay in step.
            var spots = new List<Vector3>();
            var pads = new List<TerrainPad>();
            foreach (var seg in GameLayout.Pickups)
                for (int k = 0; k < seg.fuels.Length; k++)
                {
                    Vector3 spot = PickupSpot(path, terrain, ts, seg.at + k * PickupSpacing);
                    spots.Add(spot);
                    // Each pickup gets a pad 2.5 m wide in radius, blended over 3 m, and flattened
                    // to the spot's own height.
                    pads.Add(new TerrainPad { center = new Vector2(spot.x, spot.z), radius = 2.5f, blend = 3f, height = spot.y, ignoreRoadFade = true });
                }
            RoadSample start = path.Evaluate(0f);
            // The garage centre lies half the workshop depth behind the road's start, so its front
            // wall sits at the start.
            Vector3 garage = start.position - start.flatTangent * (BuildingModels.WorkshopSize.z / 2f) + Vector3.up * ts.roadLift;
            pads.Add(new TerrainPad { center = new Vector2(garage.x, garage.z), radius = 7f, blend = 6f, height = start.position.y - ts.roadSink, ignoreRoadFade = true });
            // With a 24 m radius, this pad covers the beacon (9 m ahead, 6 m to the side of the
            // centre) and the credits stage (3 m ahead, 6 m left: about 13.4 m from the centre).
            Vector3 summit = end.position + end.flatTangent * BeaconAhead + end.right * 6f;
            pads.Add(new TerrainPad { center = new Vector2(summit.x, summit.z), radius = 24f, blend = 12f, height = summitY, ignoreRoadFade = true });
            // Pads must be set before BuildRoad, BuildTerrain and anything else that calls
            // HeightAt, or those meshes would ignore the flattening.
            terrain.SetPads(pads);

            Transform ground = new GameObject("Ground").transform;
            BuildRoad(ground, path, terrain, ts);
            BuildTerrain(ground, path, terrain, ts);
            BuildWalls(ground, path, ts);

            RoadSample v = path.Evaluate(GameLayout.VanAt);
            // The van is a root of its own, outside Level, lifted 0.6 m above the road sample 11 m
            // along and facing down the road.
            ActorFactory.BuildVan(v.position + Vector3.up * 0.6f, Quaternion.LookRotation(v.flatTangent));
            var level = new GameObject("Level");
            // While Level is inactive, the components added under it do not run Awake or OnEnable,
            // so their fields can be filled first.
            level.SetActive(false);
            Transform lt = level.transform;
            Transform gt = BuildGarage(lt, garage, Quaternion.LookRotation(start.flatTangent));
            // The robot starts in the garage facing the jar on the bench.
            ActorFactory.BuildRobot(gt.TransformPoint(new Vector3(BuildingModels.WorkshopBenchTop.x, 0.1f, 0f)),
                gt.rotation * Quaternion.Euler(0f, 180f, 0f));
            // The main camera and the sun are separate roots, built outside Level.
            ActorFactory.BuildMainCamera();
            ActorFactory.BuildSun();

            Child(lt, "PrologueStart", Vector3.zero).gameObject.AddComponent<PrologueStart>();
            Child(lt, "BreakdownDirector", Vector3.zero).gameObject.AddComponent<BreakdownDirector>();

            // Triggers and zones use this layer so that raycasts with the default mask pass
            // through them.
            int ignore = LayerMask.NameToLayer("Ignore Raycast");
            foreach (var t in GameLayout.Triggers)
            {
                // Each trigger is a 4 m deep slab across the corridor at its distance along the
                // road.
                var trigger = Across(lt, "Trigger_" + t.id, path, ts, t.at, 4f, ignore).AddComponent<LevelTrigger>();
                trigger.kind = t.kind;
                trigger.id = t.id;
                trigger.distance = t.at;
                trigger.hintText = t.hint;
                trigger.act = ActId.Act2;
            }
            foreach (var z in GameLayout.Zones)
                // Short pieces follow the bends of the road.
                for (float d = z.from; d < z.to; d += 20f)
                {
                    // Ice from 690 to 760 m becomes pieces centred at 700, 720 and 740 m (20 m
                    // long) and a last one centred at 755 m (10 m long); each is 0.5 m longer, so
                    // neighbouring pieces overlap.
                    float len = Mathf.Min(20f, z.to - d);
                    var zone = Across(lt, z.type + "Zone", path, ts, d + len / 2f, len + 0.5f, ignore).AddComponent<SurfaceZone>();
                    zone.type = z.type;
                    // Ice gets priority 2 and deep snow 1.
                    zone.priority = z.type == SurfaceType.Ice ? 2 : 1;
                }
            // Spots are consumed in the order they were collected above.
            BuildPickups(lt, spots);
            BuildBeacon(lt, end, summitY);
            BuildCreditsStage(lt, end, summitY);
            // Switching Level on wakes every story object under it at once, with all fields
            // already set.
            level.SetActive(true);

            // The HUD panels are built last, each as its own root outside Level.
            new GameObject("Hud").AddComponent<Hud>();
            new GameObject("StovePanel").AddComponent<StovePanel>();
            new GameObject("LampPanel").AddComponent<LampPanel>();
            new GameObject("InteractionPrompt").AddComponent<InteractionPromptView>();
        }

        // ------------------------------------------------------------------ ground

        /// <summary>Road strips, flat over the shoulders, with a skirt down to the sunk terrain under the walls; one mesh collider per chunk.</summary>
        static void BuildRoad(Transform parent, RoadPath path, TerrainModel terrain, TerrainSettings ts)
        {
            // The lower bounds keep the loops finite: the step is at least 0.25 m and a chunk is
            // at least one step long.
            float step = Mathf.Max(0.25f, ts.roadStep), chunk = Mathf.Max(step, ts.roadChunkLength);
            for (float from = 0f; from < path.Length; from += chunk)
            {
                var verts = new List<Vector3>();
                var tris = new List<int>();
                float to = Mathf.Min(path.Length, from + chunk);
                // The last step is clamped to the chunk's end, so each chunk ends with a row at
                // exactly `to` and the next chunk starts with a row at the same distance, leaving
                // no gap. A 50 m chunk with 2 m steps gives 26 rows.
                for (float d = from; ; d = Mathf.Min(to, d + step))
                {
                    RoadSample s = path.Evaluate(d);
                    float outer = s.width / 2f + ts.shoulderWidth;
                    Vector3 top = s.position + Vector3.up * ts.roadLift;
                    // Each row has four vertices: the left skirt on the terrain beyond the wall,
                    // the left and right outer edges of the shoulders, and the right skirt.
                    verts.Add(Skirt(terrain, s.position - s.right * (outer + ts.wallOffset)));
                    verts.Add(top - s.right * outer);
                    verts.Add(top + s.right * outer);
                    verts.Add(Skirt(terrain, s.position + s.right * (outer + ts.wallOffset)));
                    // From the second row on, the previous row (count-8) and this row (count-4)
                    // are joined by 3 quads, or 6 triangles.
                    if (verts.Count > 4) Strip(tris, verts.Count - 8, verts.Count - 4, 4);
                    if (d >= to) break;
                }
                Solid(parent, "Road", verts, tris);
            }
        }

        /// <summary>
        /// The skirt vertex keeps p's x and z and sits 0.02 m above the terrain height there.
        /// </summary>
        static Vector3 Skirt(TerrainModel terrain, Vector3 p) => new Vector3(p.x, terrain.HeightAt(p.x, p.z) + 0.02f, p.z);

        /// <summary>Terrain chunks with colliders wherever a chunk comes within nearBand of the path.</summary>
        static void BuildTerrain(Transform parent, RoadPath path, TerrainModel model, TerrainSettings ts)
        {
            float size = ts.nearChunkSize, band = ts.nearBand;
            // n is the number of quads per chunk side, and reach the number of cells to check
            // around each point; for example, size 64 and spacing 2 give n = 32, and band 100
            // gives reach 2.
            int n = Mathf.Max(1, Mathf.RoundToInt(size / ts.nearSpacing)), reach = Mathf.CeilToInt(band / size);
            // The set keeps each cell once, however many path points come near it.
            var cells = new HashSet<(int, int)>();
            for (int i = 0; i < path.PointCount; i++)
            {
                Vector3 p = path.PointAt(i);
                int cx = Mathf.FloorToInt(p.x / size), cz = Mathf.FloorToInt(p.z / size);
                for (int x = cx - reach; x <= cx + reach; x++)
                    for (int z = cz - reach; z <= cz + reach; z++)
                    {
                        // dx and dz are the distances from the point to the cell's square along
                        // each axis, and 0 when the point is inside that span; the cell is kept
                        // when the nearest corner or edge lies within the band.
                        float dx = Mathf.Max(0f, Mathf.Max(x * size - p.x, p.x - (x + 1) * size));
                        float dz = Mathf.Max(0f, Mathf.Max(z * size - p.z, p.z - (z + 1) * size));
                        if (dx * dx + dz * dz <= band * band) cells.Add((x, z));
                    }
            }
            foreach (var (x, z) in cells)
            {
                var verts = new List<Vector3>((n + 1) * (n + 1));
                var tris = new List<int>();
                for (int j = 0; j <= n; j++)
                {
                    for (int i = 0; i <= n; i++)
                    {
                        // Vertices are placed by world coordinates, so cells that touch compute
                        // identical border heights and their edges meet.
                        float wx = (x + i / (float)n) * size, wz = (z + j / (float)n) * size;
                        verts.Add(new Vector3(wx, model.HeightAt(wx, wz), wz));
                    }
                    if (j > 0) Strip(tris, (j - 1) * (n + 1), j * (n + 1), n + 1);
                }
                Solid(parent, "Terrain", verts, tris);
            }
        }

        /// <summary>RoadWall boxes along both sides, one per path segment (farther out on the act 3 trail).</summary>
        static void BuildWalls(Transform parent, RoadPath path, TerrainSettings ts)
        {
            int layer = LayerMask.NameToLayer(Layers.RoadWall);
            // When the trail marker is missing, trail is negative and the normal wall offset is
            // used along the whole road. The box is wallHeight + 2 tall and centred wallHeight/2 -
            // 1 up, so it spans from 2 m below the path point to wallHeight above it.
            float trail = path.MarkerOrNegative(RoadPath.Act3StartMarker), rise = ts.wallHeight / 2f - 1f;
            for (int i = 0; i + 1 < path.PointCount; i++)
            {
                Vector3 a = path.PointAt(i), b = path.PointAt(i + 1);
                // The sample at the segment's midpoint supplies the width and right vector for
                // both boxes of that segment.
                RoadSample s = path.Evaluate((i + 0.5f) * path.Step);
                float off = s.width / 2f + ts.shoulderWidth + ts.wallThickness / 2f
                            + (trail >= 0f && s.distance >= trail ? ts.trailWallOffset : ts.wallOffset);
                // Boxes are 0.5 m longer than their segment, so neighbours overlap at bends.
                var size = new Vector3(ts.wallThickness, ts.wallHeight + 2f, (b - a).magnitude + 0.5f);
                for (int side = -1; side <= 1; side += 2)
                    Box(parent, "RoadWall", (a + b) / 2f + s.right * (side * off) + Vector3.up * rise,
                        Quaternion.LookRotation(b - a), size, layer, false);
            }
        }

        /// <summary>A fuel spot just behind the wall, on the side where the ground lies nearer the road's level.</summary>
        static Vector3 PickupSpot(RoadPath path, TerrainModel terrain, TerrainSettings ts, float distance)
        {
            RoadSample s = path.Evaluate(distance);
            // This puts the spot 1 m beyond the outer face of a wall at the normal offset.
            float off = s.width / 2f + ts.shoulderWidth + ts.wallOffset + ts.wallThickness + 1f;
            float y = s.position.y - ts.roadSink;
            Vector3 left = s.position - s.right * off, right = s.position + s.right * off;
            // The side whose terrain lies closer to the target height wins; a tie goes right. The
            // height is then forced to the target, and the spot's pad flattens the ground to
            // match.
            Vector3 spot = Mathf.Abs(terrain.HeightAt(left.x, left.z) - y) < Mathf.Abs(terrain.HeightAt(right.x, right.z) - y) ? left : right;
            spot.y = y;
            return spot;
        }

        // ------------------------------------------------------------------ story objects

        /// <summary>The garage (the workshop model) behind the start of the road, its wide door opening onto
        /// the road, with the spark jar on its bench. Its side door stays shut.</summary>
        static Transform BuildGarage(Transform parent, Vector3 position, Quaternion rotation)
        {
            Vector3 size = BuildingModels.WorkshopSize, bench = BuildingModels.WorkshopBenchTop;
            // hw and hd are half the width and half the depth; wall is the collider thickness, and
            // door is half the width of the front opening.
            float hw = size.x / 2f, hd = size.z / 2f, h = size.y, wall = 0.16f, door = 1.8f;
            var root = new GameObject("Garage");
            Transform t = root.transform;
            t.SetParent(parent, false);
            t.SetPositionAndRotation(position, rotation);
            Model(root, BuildingModels.BuildWorkshop(), "Garage");
            // The floor slab is 0.5 m thick, centred 0.17 m down, so its top is 0.08 m above the
            // origin.
            AddBox(root, new Vector3(0f, -0.17f, 0f), new Vector3(size.x, 0.5f, size.z), false);
            AddBox(root, new Vector3(0f, h / 2f, -hd), new Vector3(size.x, h, wall), false);
            AddBox(root, new Vector3(-hw, h / 2f, 0f), new Vector3(wall, h, size.z), false);
            AddBox(root, new Vector3(hw, h / 2f, 0f), new Vector3(wall, h, size.z), false);
            foreach (float side in new[] { -1f, 1f })
                AddBox(root, new Vector3(side * (hw + door) / 2f, h / 2f, hd), new Vector3(hw - door, h, wall), false);
            AddBox(root, new Vector3(bench.x, 0.5f, bench.z), new Vector3(2.4f, 0.94f, 0.8f), false);

            // The box reaches up to the robot's eye line, so the jar is aimed at without looking down.
            GameObject jar = Box(t, "SparkJar", t.TransformPoint(bench), rotation, new Vector3(0.5f, 0.6f, 0.5f),
                LayerMask.NameToLayer(Layers.Interactable), true);
            // The 0.6 m box then spans from 0.15 m below the bench top to 0.45 m above it.
            jar.GetComponent<BoxCollider>().center = new Vector3(0f, 0.15f, 0f);
            Model(jar, LampModel.BuildSparkJar(), "SparkJar");
            AddLight(Child(jar.transform, Anchors.JarLight, LampModel.FlamePoint).gameObject, 3f, 1f);
            jar.AddComponent<SparkJarPickup>();
            return t;
        }

        static void BuildPickups(Transform parent, List<Vector3> spots)
        {
            GameConfig config = GameConfig.Load();
            // Without a config, every pickup is built with a null fuel.
            FuelType[] fuels = config != null ? config.fuelTypes : new FuelType[0];
            int interactable = LayerMask.NameToLayer(Layers.Interactable), next = 0;
            foreach (var seg in GameLayout.Pickups)
            {
                var segment = new GameObject(seg.id);
                segment.transform.SetParent(parent, false);
                // The segment root sits at its first spot; Box places each child by world
                // position, so children land on their own spots regardless of the root.
                segment.transform.position = spots[next];
                segment.AddComponent<PickupSegment>().segmentId = seg.id;
                for (int k = 0; k < seg.fuels.Length; k++, next++)
                {
                    // Case is ignored here: k maps to 0, p to 1 and b to 2, matching the
                    // GameConfig.fuelTypes order.
                    int f = "kpb".IndexOf(char.ToLowerInvariant(seg.fuels[k]));
                    // The running index also turns each pickup by 47 degrees more than the one
                    // before, and seeds the kindling and plank models.
                    GameObject go = Box(segment.transform, seg.id + "_" + k, spots[next], Quaternion.Euler(0f, next * 47f, 0f),
                        new Vector3(0.9f, 0.9f, 0.9f), interactable, true);
                    Model(go, f == 0 ? FuelModels.BuildKindling(next) : f == 1 ? FuelModels.BuildPlanks(next) : FuelModels.BuildBriquette(), go.name);
                    var pickup = go.AddComponent<FuelPickup>();
                    pickup.fuel = f < fuels.Length ? fuels[f] : null;
                    pickup.pickupId = go.name;
                    // Lower-case letters mark the pickups that a difficulty may remove.
                    pickup.optional = char.IsLower(seg.fuels[k]);
                }
            }
        }

        /// <summary>The beacon past the end of the road, its socket facing the arriving robot.</summary>
        static void BuildBeacon(Transform parent, RoadSample end, float groundY)
        {
            Vector3 at = end.position + end.flatTangent * BeaconAhead;
            var root = new GameObject("Beacon");
            Transform t = root.transform;
            t.SetParent(parent, false);
            // The beacon faces back down the road, toward the arriving robot.
            t.SetPositionAndRotation(new Vector3(at.x, groundY, at.z), Quaternion.LookRotation(-end.flatTangent));
            Model(Child(t, Anchors.BeaconTower, Vector3.zero).gameObject, BeaconModel.BuildTower(), Anchors.BeaconTower);
            var tower = root.AddComponent<BoxCollider>();
            tower.center = new Vector3(0f, BeaconModel.TowerTop / 2f, 0f);
            tower.size = new Vector3(8f, BeaconModel.TowerTop, 8f);

            var lights = root.AddComponent<BeaconLights>();
            lights.rows = new Renderer[BeaconModel.LightRows];
            for (int i = 0; i < lights.rows.Length; i++)
                lights.rows[i] = Model(Child(t, Anchors.BeaconLightRowPrefix + i, Vector3.zero).gameObject, BeaconModel.BuildLightRow(i), "LightRow");
            lights.lantern = Model(Child(t, Anchors.BeaconLantern, Vector3.zero).gameObject, BeaconModel.BuildLantern(), Anchors.BeaconLantern);
            // The lantern light starts with zero intensity and a 60 m range.
            lights.lanternLight = AddLight(Child(t, "LanternLight", BeaconModel.LanternCenter).gameObject, 60f, 0f);
            GameObject station = Child(t, Anchors.BeaconStation, BeaconModel.StationOffset).gameObject;
            Model(station, BeaconModel.BuildStation(), Anchors.BeaconStation);
            var hall = station.AddComponent<BoxCollider>();
            hall.center = new Vector3(0f, 3.2f, 0f);
            hall.size = new Vector3(12f, 6.4f, 8f);
            lights.stationWindows = Model(Child(station.transform, Anchors.BeaconStationWindows, Vector3.zero).gameObject,
                BeaconModel.BuildStationWindows(), Anchors.BeaconStationWindows);

            var finale = root.AddComponent<BeaconFinale>();
            lights.finale = finale;
            finale.liftBottom = Child(t, Anchors.BeaconLiftBottom, BeaconModel.LiftBottom);
            finale.liftTop = Child(t, Anchors.BeaconLiftTop, BeaconModel.LiftTop);
            // The cage is created at the lift's bottom anchor.
            finale.cage = Child(t, Anchors.BeaconLiftCage, BeaconModel.LiftBottom);
            Model(finale.cage.gameObject, BeaconModel.BuildLiftCage(), Anchors.BeaconLiftCage);
            Transform lamp = Child(finale.cage, "CageLamp", new Vector3(0f, 0.08f, 0f));
            Model(lamp.gameObject, LampModel.BuildFrame(), "CageLamp");
            AddLight(Child(lamp, Anchors.FlameLight, LampModel.FlamePoint).gameObject, 6f, 2f);
            finale.cageLamp = lamp.gameObject;
            finale.socket = Child(t, Anchors.BeaconSocket, BeaconModel.SocketPoint);
            finale.socket.gameObject.layer = LayerMask.NameToLayer(Layers.Interactable);
            var socket = finale.socket.gameObject.AddComponent<BoxCollider>();
            // Tall enough to meet the eye line of a robot standing at the end of the road.
            socket.center = new Vector3(0f, 0.2f, 0f);
            socket.size = new Vector3(1.2f, 1.2f, 1f);
            socket.isTrigger = true;
            finale.socket.gameObject.AddComponent<BeaconSocket>();
        }

        /// <summary>The flower on its mound beside the end of the road; the credits switch the stage on.</summary>
        static void BuildCreditsStage(Transform parent, RoadSample end, float groundY)
        {
            // The stage stands 3 m past the road's end and 6 m to its left, on the summit pad.
            Vector3 at = end.position + end.flatTangent * 3f - end.right * 6f;
            var root = new GameObject("CreditsStage");
            // The root is built inactive.
            root.SetActive(false);
            Transform t = root.transform;
            t.SetParent(parent, false);
            t.SetPositionAndRotation(new Vector3(at.x, groundY, at.z), Quaternion.LookRotation(end.flatTangent));
            Model(Child(t, Anchors.FlowerMound, Vector3.zero).gameObject, FlowerModel.BuildMound(), Anchors.FlowerMound);
            var stage = root.AddComponent<CreditsStage>();
            stage.flower = Child(t, "Flower", new Vector3(0f, 0.03f, 0f)).gameObject.AddComponent<FlowerGrowth>();
            stage.cameraStart = Child(t, "CameraStart", new Vector3(0.5f, 0.35f, -1.3f));
            stage.cameraEnd = Child(t, "CameraEnd", new Vector3(0.15f, 0.22f, -0.55f));
            stage.lookTarget = Child(t, "LookTarget", new Vector3(0f, 0.15f, 0f));
            AddLight(Child(t, "StageLight", new Vector3(0.4f, 1.2f, -0.6f)).gameObject, 4f, 1f);
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>A trigger box across the whole corridor between the walls, centred on the road at distance.</summary>
        static GameObject Across(Transform parent, string name, RoadPath path, TerrainSettings ts, float distance, float length, int layer)
        {
            RoadSample s = path.Evaluate(distance);
            // Using the larger of the two wall offsets lets one box width fit both the road and
            // the trail: width 6, shoulder 1 and offsets 2 and 4 give 6 + 2·(1+4) + 2 = 18 m. The
            // box is centred 2 m up and 8 m tall, so it spans from 2 m below the road to 6 m above
            // it.
            float width = s.width + 2f * (ts.shoulderWidth + Mathf.Max(ts.wallOffset, ts.trailWallOffset)) + 2f;
            return Box(parent, name, s.position + Vector3.up * 2f, Quaternion.LookRotation(s.flatTangent),
                new Vector3(width, 8f, length), layer, true);
        }

        static void Solid(Transform parent, string name, List<Vector3> verts, List<int> tris)
        {
            var mesh = new Mesh { name = name };
            mesh.SetVertices(verts);
            // Bounds are computed here, and the same mesh serves both the renderer and the
            // collider.
            mesh.SetTriangles(tris.ToArray(), 0, true);
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
        }

        /// <summary>Two triangles per quad between two rows of cols vertices (back row a, front row c), facing up.</summary>
        static void Strip(List<int> tris, int a, int c, int cols)
        {
            // Each quad gets the triangles (a+j, c+j, a+j+1) and (a+j+1, c+j, c+j+1); with cols 4
            // that is 3 quads, or 6 triangles.
            for (int j = 0; j + 1 < cols; j++)
                tris.AddRange(new[] { a + j, c + j, a + j + 1, a + j + 1, c + j, c + j + 1 });
        }
    }
}
