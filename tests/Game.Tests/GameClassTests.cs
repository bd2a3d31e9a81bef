/*
 * Tests game classes both from Lua and directly: the mouse state OnGUI gets each frame, CsCrc over
 * the bytes fed since a reset, A* and PathFindManager on small walled grids (some with x wrapping
 * round), and a seagull kept at its offset from the hero. SeamGrid builds in .NET the same map
 * that GridLua writes through a byte buffer.
 */
using UnityEngine;
using Xunit;

public class GameClassTests
{
    // 20 x 10 cells of 8 units; walls in columns 0 (the looping seam) and 10, rows 0..7.
    const string GridLua = @"
pf = cs_Base:InitClass('PathFindManager')
g = cs_Base:InitClass('HHByteArray', CsInitObjectArr('int', 200))
for y = 0, 9 do for x = 0, 19 do CsByteWriteByte(g, ((x == 0 or x == 10) and y < 8) and 1 or 0) end end
pf:SetGrid(g.mByte, 160, 80, 1)
";

    /// <summary>
    /// Cell (x, y) is byte y * w + x, so (2, 1) on a 5-wide grid is byte 7; a 1 marks a wall.
    /// </summary>
    static byte[] Grid(int w, int h, params (int x, int y)[] walls)
    {
        var grid = new byte[w * h];
        foreach (var c in walls) grid[c.y * w + c.x] = 1;
        return grid;
    }

    static PathFindManager SeamGrid()
    {
        var pf = new PathFindManager();
        var walls = new System.Collections.Generic.List<(int, int)>();
        for (int y = 0; y < 8; y++) { walls.Add((0, y)); walls.Add((10, y)); }
        pf.SetGrid(Grid(20, 10, walls.ToArray()), 160, 80, 1);
        return pf;
    }

    [Fact]
    public void FrameHookCallsOnGuiWithTheMouse()
    {
        TestGame.Start(@"
MS = CsFindType('MouseState')
gui = {}
function OnGUI() gui[#gui + 1] = string.format('%g %g %s %g %g', MS.x, MS.y, tostring(MS.down), MS.deltaX, MS.deltaY) end
");
        Input.mousePosition = new Vector3(240, 160, 0);
        Input.SetMouseButton(0, true);
        Engine.Frame();
        Input.mousePosition = new Vector3(480, 480, 0);
        Engine.Frame();
        // Positions are fractions with y counted from the top. 480, 480 gives 0.5, 0.25 and 240,
        // 160 gave 0.25, 0.75, so the deltas are 0.25 and -0.5. After release, with the mouse
        // unmoved, down is false and both deltas are 0.
        Assert.Equal("0.5 0.25 true 0.25 -0.5", TestGame.Lua("gui[#gui]"));
        Input.SetMouseButton(0, false);
        Engine.Frame();
        Assert.Equal("0.5 0.25 false 0 0", TestGame.Lua("gui[#gui]"));
        Assert.Equal(3.0, TestGame.Lua("#gui"));
    }

    [Fact]
    public void CrcCoversTheUnreadBytesFedSinceTheReset()
    {
        TestGame.Start(@"
b = cs_Base:InitClass('HHByteArray', CsInitObjectArr('int', 16))
CsByteWriteUTF_2(b, 'x1234', 5)
CsCrc(b)
CsCrcReset()
CsByteReadByte(b)
CsCrc(b)
CsByteClear(b)
CsByteWriteUTF_2(b, '56789', 5)
crc = CsCrc(b)
");
        // The CsCrc before CsCrcReset is dropped. After the reset the 'x' is read off, so the sum
        // takes '1234' and then, after the clear, '56789', ending as one run over '123456789'.
        Assert.Equal((double)0x29B1, TestGame.Lua("crc"));
    }

    [Fact]
    public void PathFromLuaGoesRoundWallsThenThroughWaypoints()
    {
        TestGame.Start(GridLua + @"
round = table.concat(CsFindPath(40, 16, 120, 16), ',')
pf:SetSearchLimit(5)
CsAddPathPoint(1, 144, 72)
CsAddPathPoint(2, 16, 72)
CsAddPathLine(1, 2, true)
seam = table.concat(CsFindPath(144, 16, 16, 16), ',')
");
        // The wall in column 10 ends at row 7, so the way turns at (80, 64), which is cell (10,
        // 8). Results are in units and leave out the start.
        Assert.Equal("80,64,120,16", TestGame.Lua("round"));
        // With a search limit of 5 the route goes by the waypoints. 176 is cell 22, waypoint 2 at
        // cell 2 plus the width 20, so past the seam x counts on instead of wrapping back.
        Assert.Equal("144,72,176,72,176,16", TestGame.Lua("seam"));
        Assert.Equal(0.0, TestGame.Lua("#rec.errors"));
    }

    [Fact]
    public void SeagullsKeepTheirPlaceAroundTheHero()
    {
        TestGame.Start(@"
list = cs_Base:InitClass('UnityEngine.GameObject', CsInitObjectArr('string', 'gulls')):AddComponent(CsFindType('SeagullList'))
gull = cs_Base:InitClass('UnityEngine.GameObject', CsInitObjectArr('string', 'gull'))
CsSetPosition(gull.transform, 1, 2, 3)
CsSetHeroPosition(list, 10, 0, 0)
CsSetSeagull(list, gull)
CsSetHeroPosition(list, 20, 5, -1)
");
        Engine.Frame();
        // The gull was at (1, 2, 3) with the hero at (10, 0, 0), an offset of (-9, 2, 3). With the
        // hero at (20, 5, -1) the frame puts it at (11, 7, 2).
        Assert.Equal("11 7 2", TestGame.Lua("string.format('%g %g %g', gull.transform.position.x, gull.transform.position.y, gull.transform.position.z)"));
    }

    [Fact]
    public void AstarGoesRoundWallsAndAcrossTheEdgeWithinItsLimit()
    {
        var a = new Astar();
        a.SetGrid(Grid(10, 2), 10, 2, true);
        // On a looping map, -1 and -2 are cells 9 and 8 reached past the left edge: three steps
        // left instead of seven right. Results begin with the start cell.
        Assert.Equal(new[] { 1, 1, 0, 1, -1, 1, -2, 1 }, a.FindPath(new Point(1, 1), new Point(8, 1)));
        a.SetGrid(Grid(10, 2), 10, 2, false);
        Assert.Equal(new[] { 1, 1, 2, 1, 3, 1, 4, 1, 5, 1, 6, 1, 7, 1, 8, 1 }, a.FindPath(new Point(1, 1), new Point(8, 1)));

        a.SetGrid(Grid(5, 4, (2, 0), (2, 1), (2, 2)), 5, 4, false);
        // Column 2 is walled in rows 0 to 2, so the only way dips diagonally through (2, 3); a
        // limit of 2 cannot reach it.
        Assert.Equal(new[] { 0, 1, 1, 2, 2, 3, 3, 2, 4, 1 }, a.FindPath(new Point(0, 1), new Point(4, 1)));
        a.mSearchLimit = 2;
        Assert.Null(a.FindPath(new Point(0, 1), new Point(4, 1)));
        a.mSearchLimit = 2000;
        a.SetGrid(Grid(5, 4, (2, 0), (2, 1), (2, 2), (2, 3)), 5, 4, false);
        Assert.Null(a.FindPath(new Point(0, 1), new Point(4, 1)));
        // Row 0 is walkable like any other.
        a.SetGrid(Grid(5, 4, (2, 1), (2, 2), (2, 3)), 5, 4, false);
        Assert.Equal(new[] { 0, 1, 1, 1, 2, 0, 3, 1, 4, 1 }, a.FindPath(new Point(0, 1), new Point(4, 1)));
        // Each search stays on its own: 128 searches later the same search finds the same way.
        for (int i = 0; i < 127; i++) a.FindPath(new Point(4, 3), new Point(4, 3));
        Assert.Equal(new[] { 0, 1, 1, 1, 2, 0, 3, 1, 4, 1 }, a.FindPath(new Point(0, 1), new Point(4, 1)));
        // On a looping map x -1 and x 5 are cells of this row, not of the row above or below: the way is the straight diagonal.
        a.SetGrid(Grid(5, 5, (0, 0), (1, 0), (2, 0), (3, 0), (4, 0), (0, 3), (1, 3), (4, 3)), 5, 5, true);
        Assert.Equal(new[] { 1, 4, 2, 3, 3, 2, 4, 1 }, a.FindPath(new Point(1, 4), new Point(4, 1)));
    }

    [Fact]
    public void ReadUtfGivesBackTheTextWithoutItsTerminator()
    {
        var b = new HHByteArray(8);
        b.WriteUTF("ab");
        b.WriteUTF("c");
        Assert.Equal("ab", b.ReadUTF());
        Assert.Equal("c", b.ReadUTF());
    }

    [Fact]
    public void PathFindManagerRules()
    {
        PathFindManager pf = SeamGrid();
        // With correct size 0 the wall cell (10, 3) gives null; at 1 the open cell (11, 4) comes
        // back.
        Assert.Null(pf.NearValidPoint(10, 3));
        pf.SetCorrectSize(1);
        Point p = pf.NearValidPoint(10, 3);
        Assert.Equal((11, 4), (p.X, p.Y));
        Assert.Equal(new[] { 2, 2, 9, 9 }, pf.SimplifyPath(new[] { 2, 2, 3, 3, 9, 9 }));
        Assert.Equal(new[] { 5, 2, 10, 8, 15, 2 }, pf.SimplifyPath(new[] { 5, 2, 9, 8, 10, 8, 11, 8, 15, 2 }));

        // A* reaches the waypoint at cell 0 as x 20 (the width): what follows moves on by a width.
        pf.SetSearchLimit(30);
        Assert.Null(pf.FindPath(144, 16, 40, 16));
        pf.AddPathPoint(1, 0, 72);
        pf.AddPathPoint(2, 32, 72);
        pf.AddPathLine(2, 1, false);
        // Unlike CsFindPath, this answers in cells and starts with the start cell (18, 2);
        // waypoint 2 does not appear.
        Assert.Equal(new[] { 18, 2, 20, 9, 25, 2 }, pf.FindPath(144, 16, 40, 16));
        pf.AddPathLine(1, 2, false);
        Assert.Equal(new[] { 18, 2, 20, 9, 25, 2 }, pf.FindPath(144, 16, 40, 16));
    }
}
