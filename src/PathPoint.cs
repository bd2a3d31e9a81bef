/// <summary>A waypoint of Path, in cells.</summary>
public class PathPoint {
	public int id;
	public int x;
	public int y;
	public PathPoint(int id, int x, int y) {
		this.id = id;
		this.x = x;
		this.y = y;
	}
}
