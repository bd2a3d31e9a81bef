using System.Collections.Generic;

/// <summary>
/// Waypoint graph PathFindManager searches when A* finds no way. Points are kept in cells. The map
/// loops horizontally, so distances and lines take the shorter way round.
/// </summary>
public class Path {
	private Dictionary<int, PathPoint> mPoints = new Dictionary<int, PathPoint>();
	private Dictionary<int, List<int>> mLines = new Dictionary<int, List<int>>();
	private int mWidth;

	public void ClearPointAndLine() {
		mPoints.Clear();
		mLines.Clear();
	}

	/// <summary>x and y are in map units.</summary>
	public void AddPoint(int id, int x, int y) {
		mPoints[id] = new PathPoint(id, x / PathFindManager.PathPointSize, y / PathFindManager.PathPointSize);
	}

	/// <summary>Joins start to end, and end to start as well when reverse is true.</summary>
	public void AddLine(int start, int end, bool reverse) {
		AddLink(start, end);
		if (reverse) {
			AddLink(end, start);
		}
	}

	private void AddLink(int start, int end) {
		List<int> links;
		if (!mLines.TryGetValue(start, out links)) {
			links = new List<int>();
			mLines[start] = links;
		}
		links.Add(end);
	}

	/// <summary>In cells; the width is the loop length.</summary>
	public void SetSize(int width, int height) {
		mWidth = width;
	}

	/// <summary>
	/// The x step from fromX to toX the shorter way round; with width 100, 98 to 2 gives 4.
	/// </summary>
	private int DeltaX(int fromX, int toX) {
		int dx = toX - fromX;
		if (mWidth > 0) {
			dx = (dx % mWidth + mWidth) % mWidth;
			if (dx > mWidth / 2) {
				dx -= mWidth;
			}
		}
		return dx;
	}

	private double Distance(int fromX, int fromY, int toX, int toY) {
		double dx = DeltaX(fromX, toX);
		double dy = toY - fromY;
		return System.Math.Sqrt(dx * dx + dy * dy);
	}

	/// <summary>
	/// Every point, nearest first. With no points the array holds a single null.
	/// </summary>
	public PathPoint[] NearPathPoint(int x, int y) {
		if (mPoints.Count == 0) {
			return new PathPoint[1];
		}
		List<PathPoint> list = new List<PathPoint>(mPoints.Values);
		list.Sort((p, q) => Distance(x, y, p.x, p.y).CompareTo(Distance(x, y, q.x, q.y)));
		return list.ToArray();
	}

	/// <summary>
	/// Shortest way over the lines from b to a, as x, y pairs starting at b and ending at a. The x
	/// values continue across the loop edge instead of wrapping, so they can run below 0 or past
	/// the width. Returns null when a cannot be reached from b.
	/// </summary>
	public int[] FindPathPointWay(PathPoint a, PathPoint b) {
		Dictionary<int, double> dist = new Dictionary<int, double>();
		Dictionary<int, int> prev = new Dictionary<int, int>();
		List<int> open = new List<int>();
		dist[b.id] = 0;
		open.Add(b.id);
		while (open.Count > 0) {
			int best = 0;
			for (int i = 1; i < open.Count; i++) {
				if (dist[open[i]] < dist[open[best]]) {
					best = i;
				}
			}
			int id = open[best];
			open.RemoveAt(best);
			if (id == a.id) {
				break;
			}
			List<int> links;
			if (!mLines.TryGetValue(id, out links)) {
				continue;
			}
			PathPoint p = mPoints[id];
			foreach (int next in links) {
				PathPoint q;
				if (!mPoints.TryGetValue(next, out q)) {
					continue;
				}
				double d = dist[id] + Distance(p.x, p.y, q.x, q.y);
				double old;
				bool seen = dist.TryGetValue(next, out old);
				if (!seen || d < old) {
					dist[next] = d;
					prev[next] = id;
					if (!seen) {
						open.Add(next);
					}
				}
			}
		}
		if (!dist.ContainsKey(a.id)) {
			return null;
		}
		List<PathPoint> way = new List<PathPoint>();
		int cur = a.id;
		way.Add(mPoints[cur]);
		while (cur != b.id) {
			cur = prev[cur];
			way.Add(mPoints[cur]);
		}
		way.Reverse();
		int[] result = new int[way.Count * 2];
		int x = way[0].x;
		for (int i = 0; i < way.Count; i++) {
			if (i > 0) {
				x += DeltaX(way[i - 1].x, way[i].x);
			}
			result[i * 2] = x;
			result[i * 2 + 1] = way[i].y;
		}
		return result;
	}
}
