/*
 * Builds a level in the scene from a Level description. It clears the previous level's children
 * and gives the EdgeCollider2D the level's points as the 2D road. From each pair of consecutive
 * points it builds one textured mesh segment with a collider. It then instantiates the obstacle
 * prefabs, registers their obstacle and enemy components with the given TargetManager, and applies
 * the skybox. _currentUV carries the texture coordinate from segment to segment, so the road
 * texture continues without seams.
 */
using System.Linq;
using UnityEngine;

namespace Assets
{
    [RequireComponent(typeof(EdgeCollider2D))]
    public sealed class LevelView : Singleton<LevelView>
    {
        private EdgeCollider2D _edgeCollider;
        public GameObject _obstaclesParent;
        private float _currentUV;
        public float _winXCoordinate = float.MaxValue;
        public bool _useDust = true;

        public void InitWith(Level l, TargetManager t)
        {
            _winXCoordinate = l._winXCoordinate;
            _useDust = l._useDust;

            // cleanup
            foreach (Transform child in gameObject.transform)
            {
                // Destroy is deferred to the end of the frame, so deactivating first hides the old
                // level and keeps it out of physics straight away.
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }

            foreach (Transform child in _obstaclesParent.transform)
            {
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }

            // road collider. Defined by list of points in Level object
            _edgeCollider = GetComponent<EdgeCollider2D>();
            // The same points also shape the road meshes, so the 2D collider and the visible road
            // follow one path.
            _edgeCollider.points = l._points;

            // road bumps. Created as subobjects of the current gameobject
            CreateRoadMesh(l);

            // obstacles and environment. Actual object madel is in "me" object, so all i need to add is x,y coords
            CreateObstacles(l, t);

            // scenery
            CreateScenery(l);
        }

        public void InitWith(Level l)
        {
            // With no TargetManager nothing is registered, because both RegisterWith methods
            // return on null.
            InitWith(l,null);
        }

        private void CreateScenery(Level l)
        {
            var m = Singleton<ContentManager>.Instance.LoadLevelsMaterial(l._skyboxKey);
            if (m != null)
            {
                // Looks the shader up again by its name among those loaded at runtime and assigns
                // it back. If no material loads, the current skybox stays.
                m.shader = Shader.Find(m.shader.name);

                RenderSettings.skybox = m;
            }
        }

        private void CreateObstacles(Level l, TargetManager t)
        {
            if (l._obstacles == null)
                return;
            foreach (var levelObstacle in l._obstacles)
            {
                var prefabAsset = Singleton<ContentManager>.Instance.LoadLevelsPrefab(levelObstacle._prefabKey);
                if (!prefabAsset)
                {
                    // An unknown key is logged and skipped, and the remaining obstacles are still
                    // built.
                    Debug.LogError("Unknown obstacle asset - "+levelObstacle._prefabKey);
                    continue;
                }

                // Placed at the stored location with the prefab's own rotation, under
                // _obstaclesParent, so the next InitWith clears it.
                var obstacle = Instantiate(prefabAsset, levelObstacle._location, prefabAsset.transform.localRotation, _obstaclesParent.transform);
                obstacle.name = levelObstacle._prefabKey;
                var oss = obstacle.GetComponentsInChildren<ObstacleCollisionSource>();
                if (oss!=null && oss.Length>0)
                {
                    foreach (var o in oss)
                    {
                        o.RegisterWith(t);
                    }
                }

                var ess = obstacle.GetComponentsInChildren<Enemy>();
                if (ess != null && ess.Length > 0)
                {
                    foreach (var e in ess)
                    {
                        e.RegisterWith(t);
                    }
                }
            }
        }

        private void CreateRoadMesh(Level l)
        {
            var roadMaterial = Singleton<ContentManager>.Instance.LoadLevelsMaterial(l._roadMaterialKey);
            _currentUV = 0;
            // n points give n - 1 segments, and fewer than two points build no road mesh.
            for (var i = 1; i < l._points.Length; i++)
            {
                var p1 = l._points[i - 1];
                var p2 = l._points[i];

                var segmentObject = new GameObject("Segment_" + i);
                segmentObject.layer = 9;    // 9 = Road_bump_layer; see Unity->Edit->ProjectSettings->Player->Tagsandlayers
                segmentObject.AddComponent<Rigidbody>().isKinematic = true;
                segmentObject.transform.SetParent(transform, false);
                // The segment sits at the midpoint, and FillSegmentMesh places its vertices
                // relative to that centre.
                segmentObject.transform.localPosition = (p1 + p2) / 2;
                var mesh = new Mesh { name = "segment_" + i };
                var mf = segmentObject.AddComponent<MeshFilter>();
                mf.mesh = mesh;
                var mr = segmentObject.AddComponent<MeshRenderer>();
                mr.material = roadMaterial;
                FillSegmentMesh(l, mesh, p1, p2);
                var mc = segmentObject.AddComponent<MeshCollider>();
                // The collider shares the rendered mesh, so it matches the visible shape, bank
                // included.
                mc.sharedMesh = mesh;

                // objects must be static for shadow baking to work
                segmentObject.isStatic = true;
            }
        }

        private void FillSegmentMesh(Level l, Mesh mesh, Vector2 p1, Vector2 p2)
        {
            var oldU = _currentUV;
            // v grows by segment length / road width / 4. For example, a length of 8 with a width
            // of 2 adds 1.
            _currentUV += (p1 - (p2)).magnitude / l._roadWidth / 4f;
            var center = (p1 + p2) / 2;

            var s = (Vector3)(p1 - center);
            var e = (Vector3)(p2 - center);
            var roadLevelVector = new Vector3(0, 0, l._roadWidth / 2);
            // An incline of 0 points the bank straight down, (0, -bankWidth, 0). An incline of 90
            // points it flat outward, (0, 0, -bankWidth).
            var bumpVector = new Vector3(0, -Mathf.Cos(l._bankIncline * (Mathf.Deg2Rad)), -Mathf.Sin(l._bankIncline * (Mathf.Deg2Rad))) * l._bankWidth;

            // Triangles are cleared before the vertex array is replaced, so old indices never
            // point past the new vertices.
            mesh.triangles = null;
            // Vertices 0 and 1 lie on the +z edge and 2 and 3 on the -z edge. 4 and 5 are the
            // outer bank edge, offset from the -z edge by bumpVector.
            mesh.vertices = new[]
            {
                s + roadLevelVector,
                e + roadLevelVector,
                e - roadLevelVector,
                s - roadLevelVector,
                s - roadLevelVector + bumpVector,
                e - roadLevelVector + bumpVector
            };
            // The first two triangles form the road surface, and the last two the bank strip
            // between the -z edge and vertices 4 and 5.
            mesh.triangles = new[] { 0, 1, 3,
                                       /**/1, 2, 3,
                                       /**/2, 4, 3,
                                       /**/2, 5, 4 };
            var roadUpVector = (e - s).normalized;
            var x = roadUpVector.x;
            // Turning (x, y) into (-y, x) gives the in-plane perpendicular. For example, a segment
            // along +x gets the normal (0, 1, 0).
            roadUpVector.x = -roadUpVector.y;
            roadUpVector.y = x;
            var bumpNorm = -(bumpVector.normalized);
            var tem = bumpNorm.y;
            bumpNorm.y = bumpNorm.z;
            bumpNorm.z = tem;
            // The four road vertices share the road normal, and the two bank vertices share
            // bumpNorm.
            mesh.normals = Enumerable.Repeat(roadUpVector, 4).Concat(Enumerable.Repeat(bumpNorm, 2)).ToArray();
            // u runs from 0 to 0.25 across the road, and the bank edge sits at (bank + road) / (4
            // * road). Road 4 with bank 2 gives 0.375. v runs from oldU to _currentUV along the
            // segment.
            mesh.uv = new[] {
                new Vector2(0, oldU),
                new Vector2(0, _currentUV),
                new Vector2(0.25f, _currentUV),
                new Vector2(0.25f, oldU),
                new Vector2((l._bankWidth+l._roadWidth)/(l._roadWidth*4), oldU),
                new Vector2((l._bankWidth + l._roadWidth) / (l._roadWidth * 4), _currentUV),

            };
        }
    }
}
