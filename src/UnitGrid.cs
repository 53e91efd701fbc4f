/*
 * Lays a square grid of cells over the ground by casting a ray down above each cell, blocks cells
 * with no ground, on a no-walk layer or beyond a steep step, and offers static lookups to other
 * code. Awake copies unit size, grid size, cell count and corner into statics before generating,
 * so the static methods depend on this component having woken. Units register in every cell within
 * a number of neighbour rings. Each target registered for pathing gets an index; every Update
 * spreads each target's breadth-first distance field by one ring, storing step counts in each
 * cell's Paths entry at that index, and GetBestPath moves a unit toward the neighbour with the
 * lowest count.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitGrid : MonoBehaviour
{
    [System.Serializable]
    public class GridPoint
    {
        /// <summary>
        /// Set when the ray finds no ground or hits the NoWalk layer, or when the cell lies across
        /// a steep step; the distance spread never enters such cells.
        /// </summary>
        public bool Occupied;
        public int DamageZone;
        public Vector2 Position;
        public float GroundHeight;
        public Vector3 GroundNorm;

        public int Occupying;

        public int TDist;
        public float Penalty;
        public SpriteManager.Soldier Unit;

        public List<CharacterRenderer.CharacterTransform> AllUnits;
        public List<int> NearObstacles;

        /// <summary>
        /// Neighbour ids in order: +1, -1, +row, -row, then the four diagonals; a neighbour off the
        /// grid or past a row end is the cell's own id.
        /// </summary>
        public int[] Connections;

        /// <summary>
        /// One entry per path index, padded on demand by AddPathData.
        /// </summary>
        public List<WayPath> Paths;
        public int GId;

        public float GroundBoost;

        /// <summary>
        /// Visit mark used only during Occupy/UnoccupyPosition; both reset it before returning.
        /// </summary>
        public bool DoneSpread;

        public bool ObNear;
        public float SearchCounter = 0;

        public float pdst;

        public int nuketest;
    }

    public class WayPath
    {
        /// <summary>
        /// Steps from the target's cell; 999999 means not reached.
        /// </summary>
        public int MyDistance;
        public int BestRoute;
        /// <summary>
        /// Pass that wrote MyDistance; a value from another pass is treated as stale and
        /// overwritten.
        /// </summary>
        public int Pass;
    }

    public class PathToCompute
    {
        public int StartingGridPoint;
        public Transform Target;
        public List<GridPoint> ConnectionsCompute;
        public List<GridPoint> AllPoints;
        /// <summary>
        /// Counts the rings spread so far in the current pass; reaching PathRange starts a new
        /// pass.
        /// </summary>
        public int PointsRemaining;
        public int CurrentPass;
    }

    public int GridSize = 100;
    public float UnitSize = .5f;
    public float MaxBodyPile = 1;
    public float BodyRoof = 8;
    /// <summary>
    /// Static copies refreshed from MaxBodyPile and BodyRoof every Update.
    /// </summary>
    public static float MaxBody;
    public static float RoofBody;

    /// <summary>
    /// Copies of UnitSize, GridSize and the cell count, so the static methods can use them without
    /// an instance.
    /// </summary>
    public static float us;
    public static float gs;
    public static float total;

    public static Vector3 GridCenter;
    public static GridPoint[] TheGrid;
    public bool DebugGrid;
    public bool DebugObstacles;
    public bool DebugOccupied;

    public bool GenerateNew;
    static Vector3 gpos;

    public static int TotalTargets;
    public static List<PathToCompute> PathsToCompute;

    public int PathRange = 100;

    bool startpath;

    public LayerMask GroundCollision;

    /// <summary>
    /// Scratch list shared by Occupy/UnoccupyPosition; it is cleared at the start of each call, so
    /// those calls must not run interleaved.
    /// </summary>
    static List<GridPoint> gp;

    /// <summary>
    /// Layer numbers compared with the layer of the ground the ray hits.
    /// </summary>
    public int NoWalk = 20;
    public int DeathZone = 30;

    public int Obs;

    void Awake()
    {
        GridCenter = transform.position;
        gp = new List<GridPoint>();
        startpath = true;
        PathsToCompute = new List<PathToCompute>();
        us = UnitSize;
        gs = GridSize;
        total = (GridSize * GridSize);
        gpos = transform.position;

        GenerateGrid();
    }

    /// <summary>
    /// MaxBody and RoofBody follow the inspector values each frame; GenerateNew rebuilds the grid
    /// once and then clears itself.
    /// </summary>
    void Update()
    {
        MaxBody = MaxBodyPile;
        RoofBody = BodyRoof;
        if (GenerateNew)
        {
            GenerateGrid();
            GenerateNew = false;
        }

        if (DebugGrid)
        {
            if (TheGrid.Length > 0)
            {
                Vector3 TPos = transform.localPosition;

                for (int i = 0; i < TheGrid.Length; i++)
                {
                    Vector3 ToDraw = TPos;
                    ToDraw.x = TheGrid[i].Position.x;
                    ToDraw.z = TheGrid[i].Position.y;
                    ToDraw.y = TheGrid[i].GroundHeight;
                    Debug.DrawRay(ToDraw, new Vector3(UnitSize, 0, 0), Color.green);
                    Debug.DrawRay(ToDraw, new Vector3(-UnitSize, 0, 0), Color.green);
                    Debug.DrawRay(ToDraw, new Vector3(0, 0, UnitSize), Color.green);
                    Debug.DrawRay(ToDraw, new Vector3(0, 0, -UnitSize), Color.green);
                }
            }
        }

        if (DebugObstacles)
        {
            if (TheGrid.Length > 0)
            {
                Vector3 TPos = transform.localPosition;

                for (int i = 0; i < TheGrid.Length; i++)
                {
                    if (TheGrid[i].NearObstacles.Count > 0)
                    {
                        Vector3 ToDraw = TPos;
                        ToDraw.x = TheGrid[i].Position.x;
                        ToDraw.z = TheGrid[i].Position.y;
                        ToDraw.y = TheGrid[i].GroundHeight;
                        Debug.DrawRay(ToDraw, new Vector3(UnitSize, 0, 0), Color.red);
                        Debug.DrawRay(ToDraw, new Vector3(-UnitSize, 0, 0), Color.red);
                        Debug.DrawRay(ToDraw, new Vector3(0, 0, UnitSize), Color.red);
                        Debug.DrawRay(ToDraw, new Vector3(0, 0, -UnitSize), Color.red);
                    }
                }
            }
        }

        if (DebugOccupied)
        {
            if (TheGrid.Length > 0)
            {
                Vector3 TPos = transform.localPosition;

                for (int i = 0; i < TheGrid.Length; i++)
                {
                    if (TheGrid[i].AllUnits.Count > 0)
                    {
                        Vector3 ToDraw = TPos;
                        ToDraw.x = TheGrid[i].Position.x;
                        ToDraw.z = TheGrid[i].Position.y;
                        ToDraw.y = TheGrid[i].GroundHeight;
                        // Colour moves from red toward yellow by a quarter per unit: one unit
                        // gives 0.25, and four or more give full yellow.
                        float am = TheGrid[i].AllUnits.Count / 4f;
                        Color Coll = Color.Lerp(Color.red, Color.yellow, am);
                        Debug.DrawRay(ToDraw, new Vector3(UnitSize, 0, 0), Coll);
                        Debug.DrawRay(ToDraw, new Vector3(-UnitSize, 0, 0), Coll);
                        Debug.DrawRay(ToDraw, new Vector3(0, 0, UnitSize), Coll);
                        Debug.DrawRay(ToDraw, new Vector3(0, 0, -UnitSize), Coll);
                    }
                }
            }
        }

        // Each registered target advances one ring per frame.
        for (int i = 0; i < PathsToCompute.Count; i++)
        {
            ComputePath(i);
        }

    }


    /// <summary>
    /// Cell id is i * GridSize + j, where i steps x and j steps z by UnitSize from the transform's
    /// position; with GridSize 100 and UnitSize 0.5, cell 203 sits 1.0 along x and 1.5 along z.
    /// </summary>
    void GenerateGrid()
    {
        float t = Time.realtimeSinceStartup;
        TheGrid = new GridPoint[GridSize * GridSize];

        Vector2 TPos = new Vector2(transform.position.x, transform.position.z);

        float x = 0;
        for (int i = 0; i < GridSize; i++)
        {
            float y = 0;
            for (int j = 0; j < GridSize; j++)
            {
                GridPoint gp = new GridPoint();
                gp.Connections = new int[8];
                int tpt = (i * GridSize) + j;
                gp.Connections[0] = tpt + 1; gp.Connections[1] = tpt - 1;
                gp.Connections[2] = tpt + GridSize; gp.Connections[3] = tpt - GridSize;

                gp.Connections[4] = tpt + GridSize + 1; gp.Connections[5] = tpt + GridSize - 1;
                gp.Connections[6] = tpt - GridSize + 1; gp.Connections[7] = tpt - GridSize - 1;
                // A neighbour off the grid, or wrapped to the far end of a row, is the cell itself.
                for (int c = 0; c < 8; c++)
                {
                    // Example: at i = 1, j = 0 (id 100) the -1 neighbour is 99, and 99 % 100 = 99
                    // is more than one column from 0, so it becomes 100 itself.
                    if (gp.Connections[c] < 0 || gp.Connections[c] >= TheGrid.Length || Mathf.Abs(gp.Connections[c] % GridSize - j) > 1)
                    {
                        gp.Connections[c] = tpt;
                    }
                }

                gp.NearObstacles = new List<int>();
                gp.Position = new Vector2(TPos.x + x, TPos.y + y);
                gp.Paths = new List<WayPath>();
                gp.AllUnits = new List<CharacterRenderer.CharacterTransform>();
                gp.GId = tpt;
                TheGrid[tpt] = gp;
                y += UnitSize;
                gp.TDist = 999999;
                RaycastHit hit;
                hit = new RaycastHit();

                // Cast from y = 999 downward against GroundCollision; on a miss the hit stays
                // default, so height is 0 and the normal is zero.
                Physics.Raycast(new Vector3(gp.Position.x, 999, gp.Position.y), Vector3.down, out hit, 9999, GroundCollision);

                if (hit.transform && hit.transform.gameObject.layer == DeathZone)
                {
                    gp.DamageZone = int.Parse(hit.transform.gameObject.name);
                }

                if (hit.transform == false || hit.transform.gameObject.layer == NoWalk)
                {
                    gp.Occupied = true;
                    gp.ObNear = true;
                }

                gp.GroundHeight = hit.point.y;
                gp.GroundNorm = hit.normal;

            }
            x += UnitSize;
        }

        // A height difference of at least one cell width between neighbours counts as a wall.
        float MaxSlope = UnitSize;

        for (int i = 0; i < TheGrid.Length; i++)
        {
            for (int c = 0; c < TheGrid[i].Connections.Length; c++)
            {
                if (TheGrid[i].Connections[c] < TheGrid.Length - 1 && TheGrid[i].Connections[c] > 0)
                {
                    float diff = TheGrid[TheGrid[i].Connections[c]].GroundHeight - TheGrid[i].GroundHeight;

                    if (Mathf.Abs(diff) >= MaxSlope)
                    {
                        // The neighbour across the step is blocked and recorded, and every cell
                        // around it is flagged ObNear; Obs counts those flags, repeats included.
                        TheGrid[i].NearObstacles.Add(TheGrid[i].Connections[c]);
                        TheGrid[TheGrid[i].Connections[c]].Occupied = true;

                        for (int co = 0; co < TheGrid[TheGrid[i].Connections[c]].Connections.Length; co++)
                        {
                            if (TheGrid[TheGrid[i].Connections[c]].Connections[co] < TheGrid.Length - 1 && TheGrid[TheGrid[i].Connections[c]].Connections[co] > 0)
                            {
                                TheGrid[TheGrid[TheGrid[i].Connections[c]].Connections[co]].ObNear = true;
                                Obs++;
                            }
                        }
                    }
                }
            }
        }
        Debug.Log("Grid Process time = " + (Time.realtimeSinceStartup - t)+" Obs: "+Obs);
    }



    /// <summary>
    /// Cell size is `us`; the added us * 0.25 is in cell units. Points at or left/below the grid
    /// corner all map to cell 0, and ids are capped at the last cell, total - 1.
    /// </summary>
    public static int GetGridPosition(Vector3 pos)
    {
        int final = 0;

        if (pos.x > gpos.x && pos.z > gpos.z)
        {
            float x = ((pos.x - gpos.x) / us) + (us * .25f);
            float y = ((pos.z - gpos.z) / us) + (us * .25f);

            final = Mathf.Min((int)total - 1, ((int)x * (int)gs) + (int)y);

        }
        return final;
    }

    /// <summary>
    /// Spreads out in rings from GridSpot: GridSpread 0 touches only that cell, and each further
    /// step adds the unmarked neighbours of the cells added in the step before, then adds Trans to
    /// every cell reached.
    /// </summary>
    public static void OccupyPosition(int GridSpot, CharacterRenderer.CharacterTransform Trans, int GridSpread, bool DebugSpace)
    {
        gp.Clear();
        gp.Add(TheGrid[GridSpot]);
        int LastIteration = 0;
        // LastIteration and MaxIteration bound the cells added in the previous ring, so each ring
        // only expands the newest cells.
        for (int i = 0; i < GridSpread; i++)
        {

            int MaxIteration = gp.Count;


            for (int ic = LastIteration; ic < MaxIteration; ic++)
            {
                for (int c = 0; c < gp[ic].Connections.Length; c++)
                {
                    if (!TheGrid[gp[ic].Connections[c]].DoneSpread)
                    {
                        gp.Add(TheGrid[gp[ic].Connections[c]]);
                        TheGrid[gp[ic].Connections[c]].DoneSpread = true;
                    }
                }
            }

            LastIteration = MaxIteration;
        }
        // Clearing DoneSpread here lets the next call start with no cell marked.
        for (int gpl = 0; gpl < gp.Count; gpl++)
        {
            gp[gpl].AllUnits.Add(Trans);
            gp[gpl].DoneSpread = false;
        }
    }

    /// <summary>
    /// Repeats OccupyPosition's expansion so that, on the same grid, the same cells are visited;
    /// each visit removes one entry for Trans.
    /// </summary>
    public static void UnoccupyPosition(int GridSpot, CharacterRenderer.CharacterTransform Trans, int GridSpread)
    {
        gp.Clear();
        gp.Add(TheGrid[GridSpot]);
        int LastIteration = 0;
        for (int i = 0; i < GridSpread; i++)
        {

            int MaxIteration = gp.Count;


            for (int ic = LastIteration; ic < MaxIteration; ic++)
            {
                for (int c = 0; c < gp[ic].Connections.Length; c++)
                {
                    if (!TheGrid[gp[ic].Connections[c]].DoneSpread)
                    {
                        gp.Add(TheGrid[gp[ic].Connections[c]]);
                        TheGrid[gp[ic].Connections[c]].DoneSpread = true;
                    }
                }
            }

            LastIteration = MaxIteration;
        }
        for (int gpl = 0; gpl < gp.Count; gpl++)
        {
            gp[gpl].AllUnits.Remove(Trans);
            gp[gpl].DoneSpread = false;
        }
    }

    /// <summary>
    /// Later entries move down one index in PathsToCompute.
    /// </summary>
    public static void RemovePath(int TargetId)
    {
        PathsToCompute.RemoveAt(TargetId);
    }

    /// <summary>
    /// Starts a new distance field at the target's current cell and queues it for ComputePath.
    /// </summary>
    public static int ComputePathToTarget(Transform Target)
    {
        int Start = GetGridPosition(Target.position);
        PathToCompute ptc = new PathToCompute();
        ptc.StartingGridPoint = Start;
        ptc.ConnectionsCompute = new List<GridPoint>();
        ptc.Target = Target;
        for (int i = 0; i < TheGrid[Start].Connections.Length; i++)
        {
            ptc.ConnectionsCompute.Add(TheGrid[TheGrid[Start].Connections[i]]);
        }

        PathsToCompute.Add(ptc);

        // The returned id is one-based: the first target returns 1 and uses index 0, which
        // GetBestPath takes back off.
        return PathsToCompute.Count;
    }


    /// <summary>
    /// The first path to reach two rings has its count pushed to PathRange, forcing a new pass at
    /// once; startpath is one field for all paths, so this happens a single time.
    /// </summary>
    void ComputePath(int Path)
    {
        Vector3 pos = transform.position;
        if (startpath)
        {
            if (PathsToCompute[Path].PointsRemaining >= 2)
            {
                PathsToCompute[Path].PointsRemaining = PathRange;
                startpath = false;
            }
        }

        // After PathRange rings a pass ends: CurrentPass goes up and the frontier is cleared, so
        // older distances count as stale.
        if (PathsToCompute[Path].PointsRemaining >= PathRange)
        {
            PathsToCompute[Path].CurrentPass++;
            PathsToCompute[Path].PointsRemaining = 0;
            PathsToCompute[Path].ConnectionsCompute.Clear();
        }

        if (PathsToCompute[Path].PointsRemaining == 0)
        {
            int NewSpot = GetGridPosition(PathsToCompute[Path].Target.position);
            // If the target changed cells, the cells still in the frontier are set back to
            // unreached.
            if (NewSpot != PathsToCompute[Path].StartingGridPoint)
            {
                for (int i = 0; i < PathsToCompute[Path].ConnectionsCompute.Count; i++)
                {
                    TheGrid[PathsToCompute[Path].ConnectionsCompute[i].GId].Paths[Path].MyDistance = 999999;
                }
                PathsToCompute[Path].ConnectionsCompute.Clear();
            }

            PathsToCompute[Path].StartingGridPoint = NewSpot;
            AddPathData(PathsToCompute[Path].StartingGridPoint, Path);
            TheGrid[PathsToCompute[Path].StartingGridPoint].Paths[Path].MyDistance = 0;
            TheGrid[PathsToCompute[Path].StartingGridPoint].Paths[Path].Pass = PathsToCompute[Path].CurrentPass;
            PathsToCompute[Path].ConnectionsCompute.Add(TheGrid[PathsToCompute[Path].StartingGridPoint]);

            PathsToCompute[Path].AllPoints = new List<GridPoint>();
        }

        // Expands the frontier by one ring; each cell reached gets its parent's distance plus one.
        if (PathsToCompute[Path].PointsRemaining < PathRange)
        {
            List<GridPoint> NewCon = new List<GridPoint>();
            PathsToCompute[Path].PointsRemaining++;

            for (int i = 0; i < PathsToCompute[Path].ConnectionsCompute.Count; i++)
            {
                int TId = PathsToCompute[Path].ConnectionsCompute[i].GId;
                AddPathData(TId, Path);
                int Dist = TheGrid[TId].Paths[Path].MyDistance;
                Vector2 TPos = TheGrid[TId].Position;

                pos.x = TPos.x; pos.z = TPos.y;

                for (int g = 0; g < TheGrid[TId].Connections.Length; g++)
                {
                    AddPathData(TheGrid[TheGrid[TId].Connections[g]].GId, Path);
                    if (!TheGrid[TheGrid[TId].Connections[g]].Occupied)
                    {
                        // A neighbour is written if its distance exceeds the ring count or came
                        // from another pass; e.g. on ring 3 a frontier cell at 2 gives an
                        // unreached neighbour 3.
                        if (TheGrid[TheGrid[TId].Connections[g]].Paths[Path].MyDistance > PathsToCompute[Path].PointsRemaining || TheGrid[TheGrid[TId].Connections[g]].Paths[Path].Pass != PathsToCompute[Path].CurrentPass)
                        {
                            NewCon.Add(TheGrid[TheGrid[TId].Connections[g]]);
                            Vector2 NPos = TheGrid[TheGrid[TId].Connections[g]].Position;
                            Debug.DrawLine(pos, new Vector3(NPos.x, pos.y, NPos.y));
                            TheGrid[TheGrid[TId].Connections[g]].Paths[Path].MyDistance = Dist + 1;
                            TheGrid[TheGrid[TId].Connections[g]].Paths[Path].Pass = PathsToCompute[Path].CurrentPass;
                        }
                    }
                }
            }
            // The cells written this ring become the next frontier.
            PathsToCompute[Path].ConnectionsCompute = NewCon;
        }

    }

    /// <summary>
    /// Pads the cell's Paths with unreached entries so index PathId exists; with 1 entry and PathId
    /// 2, two are added.
    /// </summary>
    void AddPathData(int Point, int PathId)
    {
        if (TheGrid[Point].Paths.Count < PathId + 1)
        {
            int Diff = (PathId + 1) - TheGrid[Point].Paths.Count;

            for (int i = 0; i < Diff; i++)
            {
                WayPath p = new WayPath();
                p.MyDistance = 999999; p.BestRoute = -1;
                TheGrid[Point].Paths.Add(p);
            }
        }
    }

    /// <summary>
    /// Returns the x/z position of the neighbour with the smallest distance below 999 for the
    /// one-based path id, with y left 0; if none qualifies it returns the cell's own position.
    /// </summary>
    public static Vector3 GetBestPath(int id, int Path)
    {
        int Best = -1;
        // Only distances under 999 are accepted, so unreached cells (999999) are never chosen.
        float BestDist = 999;

        Vector2 TPos = TheGrid[id].Position;
        Vector3 ToReturn;
        ToReturn = new Vector3();
        ToReturn.x = TPos.x;
        ToReturn.z = TPos.y;

        Path = Path - 1;

        if (TheGrid[id].Paths.Count > 0)
        {
            for (int c = 0; c < TheGrid[id].Connections.Length; c++)
            {
                // A neighbour counts only if it has an entry for this path index.
                if (TheGrid[TheGrid[id].Connections[c]].Paths.Count > Path && TheGrid[TheGrid[id].Connections[c]].Paths[Path].MyDistance < BestDist)
                {
                    Best = TheGrid[id].Connections[c];
                    BestDist = TheGrid[TheGrid[id].Connections[c]].Paths[Path].MyDistance;
                }
            }

        }

        if (Best != -1)
        {
            Vector2 BPos = TheGrid[Best].Position;
            ToReturn.x = BPos.x; ToReturn.z = BPos.y;
        }

        return ToReturn;
    }


}
