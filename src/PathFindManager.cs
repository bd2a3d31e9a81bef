/*
 * Finds walkable routes on a grid for Lua callers. Coordinates arrive in world units and are
 * divided by PathPointSize into grid cells. Paths are flat arrays of x, y pairs in cells and are
 * scaled back when returned to Lua. A search first tries a direct route between snapped endpoints,
 * either a straight line or Astar. Failing that, it joins start and goal to nearby waypoints of
 * the Path graph, shifting segments by the grid width where a route crosses an edge. Results are
 * then thinned by line-of-sight checks, and the static Lua callbacks act on self, the most
 * recently constructed instance.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using LuaInterface;
public class PathFindManager
{
    /// <summary>
    /// Instance used by the static Lua callbacks. The constructor sets it, so an instance must
    /// exist before any callback runs.
    /// </summary>
    protected static PathFindManager self;
    protected Path path;
    protected Astar astar;
    /// <summary>
    /// Search bounds for NearValidPoint, in grid cells: rings grow by CorrectSize until
    /// CorrectMaxSize is reached.
    /// </summary>
    private int CorrectMaxSize = 250;
    private int CorrectSize = 8;
    /// <summary>
    /// World units per grid cell, shared by all instances.
    /// </summary>
    public static int PathPointSize = 8;
    public PathFindManager()
    {
        astar = new Astar();
        path = new Path();
        self = this;
    }
    public void SetSearchLimit(int value)
    {
        astar.mSearchLimit = value;
    }
    public void SetPathPointSize(int value)
    {
        PathPointSize = value;
    }
    public void SetCorrectMaxSize(int value)
    {
        CorrectMaxSize = value;
    }
    public void SetCorrectSize(int value)
    {
        CorrectSize = value;
    }
    public void ClearPointAndLine()
    {
        path.ClearPointAndLine();
    }
    public void AddPathPoint(int id, int x, int y)
    {

        path.AddPoint(id, x , y );


    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaAddPathPoint(IntPtr luaState)
    {
        // Arguments are read by stack positions 1 to 3 and then popped; nothing is returned to
        // Lua.
        int id = (int)LuaDLL.lua_tonumber(luaState, 1);
        int x = (int)LuaDLL.lua_tonumber(luaState, 2);
        int y = (int)LuaDLL.lua_tonumber(luaState, 3);
        LuaDLL.lua_pop(luaState, 3);
        self.AddPathPoint(id, x, y);
        return 0;
    }

	public void AddPathLine(int start, int end, bool reverse)
	{

		path.AddLine(start, end, reverse);

	}

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaAddPathLine(IntPtr luaState)
    {
        // Same argument layout; the third argument is read as a boolean and passed to AddLine as
        // reverse.
        int start = (int)LuaDLL.lua_tonumber(luaState, 1);
        int end = (int)LuaDLL.lua_tonumber(luaState, 2);
        bool reverse = LuaDLL.lua_toboolean(luaState, 3);
        LuaDLL.lua_pop(luaState, 3);
        self.AddPathLine(start, end, reverse);
        return 0;
    }

    public void SetGrid(byte[] grid, int gridWidth, int gridHeight, int loop)
    {
        // Width and height arrive in world units, and integer division drops a partial cell: a
        // width of 1000 at 8 per cell gives 125 cells. A loop value of 1 turns on wrapping in
        // Astar.
        gridWidth = gridWidth / PathPointSize;
        gridHeight = gridHeight / PathPointSize;
        astar.SetGrid(grid, gridWidth, gridHeight, loop == 1);
        path.SetSize(gridWidth, gridHeight);

    }
    public int[] FindPath(int fromX, int fromY, int toX, int toY)
    {

		
        // Integer division maps world coordinates to cells; for example, x 100 with size 8 becomes
        // cell 12.
        fromX = fromX / PathPointSize;
        fromY = fromY / PathPointSize;
        toX = toX / PathPointSize;
        toY = toY / PathPointSize;
        int[] way = GetPath(fromX, fromY, toX, toY);
		

        // Fallback when the direct search fails: route from the start to a nearby waypoint,
        // between waypoints through the Path graph, and from a waypoint to the goal. Nearby
        // waypoints are tried in the order NearPathPoint returns them until one is reachable. Null
        // is returned if none is.
        if (way == null)
        {
            PathPoint[] pp1 = path.NearPathPoint(fromX, fromY);

			


            if (pp1[0] == null)
            {

                return null;
            }

            int[] way1 = null;
            int way1Index = 0;
			
            while (true)
            {
                way1 = GetPath(fromX, fromY, pp1[way1Index].x, pp1[way1Index].y);

				

                if (way1 != null)
                    break;

                way1Index++;
                if (way1Index >= pp1.Length)
                {
                    return null;
                }

            }

            PathPoint[] pp2 = path.NearPathPoint(toX, toY);
			

            int[] way2 = null;
            int way2Index = 0;
            while (true)
            {
                way2 = GetPath(pp2[way2Index].x, pp2[way2Index].y, toX, toY);

				

                if (way2 != null)
                    break;

                way2Index++;
                if (way2Index >= pp2.Length)
                {
                    return null;
                }

            }
           
            int[] pointWay = path.FindPathPointWay(pp2[way2Index], pp1[way1Index]);
            if (pointWay != null)
            {
                int lenWay1 = way1.Length;
                int lenPointWay = pointWay.Length;
                int lenWay2 = way2.Length;
                // Segments are flat x, y arrays, so index length minus 2 holds the last x. If a
                // segment ends past the left or right grid edge, every x of the next segment is
                // shifted by the grid width to keep the route continuous. Example: with width 100
                // and way1 ending at x -3, a next x of 98 becomes -2. The already shifted pointWay
                // then decides the shift of way2.
                int width = astar.mGridWidth;
                if (way1[lenWay1-2] < 0)
                {
                    Offset(pointWay, -width);
                }
                else if (way1[lenWay1-2] >= width)
                {
                    Offset(pointWay, width);
                }
                if (pointWay[lenPointWay-2] < 0)
                {
                    Offset(way2, -width);
                }
                else if (pointWay[lenPointWay-2] >= width)
                {
                    Offset(way2, width);
                }
              
                way = new int[lenWay1 + lenPointWay + lenWay2];
                Array.Copy(way1, 0, way, 0, lenWay1);
                Array.Copy(pointWay, 0, way, lenWay1, lenPointWay);
                Array.Copy(way2, 0, way, lenWay1 + lenPointWay, lenWay2);
            }
            else
            {
                // With no waypoint route, the two segments are joined directly, and the same edge
                // shift is applied to way2.
                int lenWay1 = way1.Length;
                int lenWay2 = way2.Length;

                int width = astar.mGridWidth;
                if (way1[lenWay1 - 2] < 0)
                {
                    Offset(way2, -width);
                }
                else if (way1[lenWay1 - 2] >= width)
                {
                    Offset(way2, width);
                }
                way = new int[lenWay1 + lenWay2];
                Array.Copy(way1, 0, way, 0, lenWay1);
                Array.Copy(way2, 0, way, lenWay1, lenWay2);
            }
        }
        // Both the direct and the joined result are thinned before returning.
        way = SimplifyPath(way);
		
		return way;
    }
    /// <summary>
    /// Shifts only x values, which sit at the even indexes of the pair array.
    /// </summary>
    public void Offset(int[] arr, int offset)
    {
        int len = arr.Length;
        for (int i = 0; i < len; i += 2)
        {
            arr[i] += offset;
        }
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int FindPath(IntPtr luaState)
    {
        int fromX = (int)LuaDLL.lua_tonumber(luaState, 1);
        int fromY = (int)LuaDLL.lua_tonumber(luaState, 2);

        int toX = (int)LuaDLL.lua_tonumber(luaState, 3);
        int toY = (int)LuaDLL.lua_tonumber(luaState, 4);
		LuaDLL.lua_pop (luaState, 4);

        int[] way = self.FindPath(fromX, fromY, toX, toY);

        if (way != null)
        {
            // Builds a 1-based Lua array from the path without its first pair (the start),
            // converted back to world units. Example: way {1,2,5,6} with size 8 yields {40, 48}.
            // When there is no path, no values are returned.
            LuaDLL.lua_createtable(luaState, way.Length - 2, 0);

            for (int i = 2; i < way.Length; i++)
            {
                LuaDLL.lua_pushnumber(luaState, i - 1);
                LuaDLL.lua_pushnumber(luaState, way[i] * PathPointSize);

                LuaDLL.lua_settable(luaState, -3);
            }
            return 1;

        }
        else
        {
            return 0;
        }

    }
    /// <summary>
    /// Reverses the order of points while keeping each x, y pair intact: {1,2,3,4} becomes
    /// {3,4,1,2}.
    /// </summary>
    public int[] ReverseArr(int[] path)
    {
        int length = path.Length;
        int[] newPath = new int[length];
        for (int i = 0; i < length; i += 2)
        {
            newPath[i] = path[length - i - 2];
            newPath[i + 1] = path[length - i - 1];
        }
        return newPath;
    }
    public int[] GetPath(int fromX, int fromY, int toX, int toY)
    {
		
		
        // Both ends are first moved to a nearby walkable cell; if either has none, there is no
        // path.
        Point fromP = NearValidPoint(fromX, fromY);
        Point toP = NearValidPoint(toX, toY);

        if (fromP == null || toP == null)

        {
            return null;
        }

        // A clear straight line gives a two-point path whose first pair is the requested start and
        // whose second is the snapped goal. Otherwise Astar searches between the snapped cells.
        if (NoHinder(fromP.X, fromP.Y, toP.X, toP.Y))
        {
		   
            return new int[] { fromX, fromY, toP.X, toP.Y };
        }
       return astar.FindPath(fromP, toP);
		
    }
    public int[] SimplifyPath(int[] path)
    {
        // Keeps the first point. From each kept point it scans back from the last point for the
        // farthest later point, beyond the next one, that is reachable in a straight line, and
        // jumps to it. If none is found, the loop leaves j at i + 2 and the next point is kept.
        // Example: four collinear points with a clear line give just the first and last. Expects
        // at least one pair.
        List<int> newPath = new List<int>();
        newPath.Add(path[0]);
        newPath.Add(path[1]);
        int i = 0;
		
        while (i <= path.Length - 2)
        {

            int j = path.Length - 2;
			
            for (; j > i + 2; j -= 2)

            {
                if (NoHinder(path[i], path[i + 1], path[j], path[j + 1]))
                {
                    newPath.Add(path[j]);
                    newPath.Add(path[j + 1]);
                    i = j;
                    break;
                }
            }
            if (j == i + 2)
            {
                newPath.Add(path[j]);
                newPath.Add(path[j + 1]);
                i += 2;
            }
            // Stops once the last point has been kept.
            if (i == path.Length - 2)
                break;
        }
        return newPath.ToArray();
    }
    public Point NearValidPoint(int x, int y)

    {
        // A walkable cell is returned as is. Otherwise square rings of growing size are searched
        // in steps of CorrectSize, testing only ring-edge cells in the four diagonal quadrants;
        // the first walkable in-range cell wins. Example with CorrectSize 8: ring 8 tests (±8,
        // ±8), and ring 16 tests (±8, ±16), (±16, ±8) and (±16, ±16). Offsets with a zero
        // component are not tested, and null is returned if nothing turns up before
        // CorrectMaxSize.
        if (astar.CouldWalk(x, y))
        {
            return new Point(x, y);
        }
        bool find = false;
        int X = x;
        int Y = y;

        int index = CorrectSize;
        while (index < CorrectMaxSize && !find)
        {

            for (int i = CorrectSize; i <= index && !find; i += CorrectSize)
            {
                for (int j = CorrectSize; j <= index && !find; j += CorrectSize)
                {

                    // Only the outer ring is tested, since inner cells were covered by the smaller
                    // rings.
                    if (i == index || j == index)
                    {
                        if (astar.ValidIndex(X + i, Y + j) && astar.CouldWalk(X + i, Y + j))
                        {
                            find = true;
                            X += i;
                            Y += j;
                            break;
                        }
                        if (astar.ValidIndex(X - i, Y + j) && astar.CouldWalk(X - i, Y + j))
                        {
                            find = true;
                            X -= i;
                            Y += j;
                            break;
                        }
                        if (astar.ValidIndex(X + i, Y - j) && astar.CouldWalk(X + i, Y - j))
                        {
                            find = true;
                            X += i;
                            Y -= j;
                            break;
                        }
                        if (astar.ValidIndex(X - i, Y - j) && astar.CouldWalk(X - i, Y - j))
                        {

                            find = true;
                            X -= i;
                            Y -= j;
                            break;
                        }

                    }


                }
            }

            index += CorrectSize;

        }
        if (find)

            return new Point(X, Y);
        return null;
    }



    public bool NoHinder(int fromX, int fromY, int toX, int toY)
    {
        // Walks from the start toward the goal in steps of one cell length, rounding each sample
        // to the nearest cell and failing on the first unwalkable one. It succeeds once a sample
        // is within one cell of the goal on both axes. The start and goal cells themselves are
        // therefore not tested, and equal endpoints return true at once.
        Vector2 from = new Vector2(fromX, fromY);
        Vector2 to = new Vector2(toX, toY);
        Vector2 direction = new Vector2(toX - fromX, toY - fromY);
        float dist = direction.magnitude;
        while (fromX != toX || fromY != toY)
        {
            if (Mathf.Abs(from.x - to.x) <= 1 && Mathf.Abs(from.y - to.y) <= 1)
            {
                return true;
            }
            from.x += direction.x / dist;
            from.y += direction.y / dist;
            if (!astar.CouldWalk(Convert.ToInt32(from.x), Convert.ToInt32(from.y)))
                return false;
        }
        return true;
    }
}
