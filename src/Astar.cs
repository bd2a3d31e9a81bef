/*
 * Finds a path over a grid with A* across eight neighbours, where each step costs 1 and the map
 * can wrap horizontally. SetGrid must run first, because it stores the map and creates the record
 * cache and open list that FindPath uses. Each cell has a seven-int record in mCalcGrid holding F,
 * G, the parent's x and y, a status marker and the cell's own x and y. Records are kept between
 * searches, and per-search markers tell stale records apart. FindPath pops the lowest-F key
 * through OpenInsert and OpenPop, expands the neighbours that CouldWalk allows, then follows
 * parent links back to build the result.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>Astar 算法</summary>
public class Astar {
    /// <summary>地图数据 每格0表示可走,1表示障碍</summary>
	public byte[] mGrid;
    /// <summary>表示搜索节点为Open状态</summary>
	private int mOpenNodeValue = 1;
    /// <summary>表示搜索节点为Close状态</summary>
	private int mCloseNodeValue = 2;
    /// <summary>启发函数向下取整的系统</summary>
	private int mHEstimate = 2;
    /// <summary>地图宽</summary>
	public int mGridWidth;
    /// <summary>地图高</summary>
	public int mGridHeight;
    /// <summary>允许开放节点最大值</summary>
	public int mSearchLimit = 2000;

/// <summary>开放节点列表</summary>
	private List<int> mOpen;
    /// <summary>算法结束</summary>
    private bool mFound;
    /// <summary>停止计算</summary>
    private bool mStop;
    /// <summary>记录多少搜索节点已被处理</summary>
    private int mCloseNodeCounter;
    /// <summary>缓存计算的结果</summary>
	private Dictionary<int, int[]> mCalcGrid;
    
	/// <summary>八个方向,上,右,下,左,右上,右下,左下,左上</summary>
	private sbyte[,] mDirection = new sbyte[,] {{0,-1}, {1,0}, {0,1}, {-1,0}, {1,-1}, {1,1}, {-1,1}, {-1,-1} };
	
	/// <summary>
	/// When true, an x of -1 or of width reaches the edge cell on the opposite side.
	/// </summary>
	private bool mLoop;

    ///<summary>
    /// byte[] grid        是地图数据
    /// int gridWidth      地图的宽
    /// int gridHeight     地图的高
    /// bool loop          x==0 和 x == 地图宽度的绝对值 是否为同一格子
    /// </summary>
    public void SetGrid(byte[] grid, int gridWidth, int gridHeight, bool loop) {
		mGrid= grid;
		mLoop = loop;
		mGridWidth = gridWidth;
		mGridHeight = gridHeight;
		
		// Keys depend on the width, so cached records are dropped whenever the map is set.
		if(mCalcGrid == null) {
			mCalcGrid = new Dictionary<int, int[]>();
		} else {
            mCalcGrid.Clear();
		}
		mOpen = new List<int>();
	}
	
	private int[] GetCalcGrid(int key) {
		if(mCalcGrid.ContainsKey(key)) {
			return mCalcGrid[key];
		}
		// A new record is all zeros, so its status matches no search's markers, which start at 3
		// and 4.
		mCalcGrid[key] = new int[7];
		return mCalcGrid[key];
	}
	
	/// <summary>
	/// The record key of a cell, with x wrapped once, so -1 and width-1 share one record.
	/// </summary>
	private int WrappedKey(int x, int y) {
		// With width 10, x = -1 gives 9 and x = 10 gives 0. Only one width of overshoot is folded
		// back.
		return y * mGridWidth + (x + mGridWidth) % mGridWidth;
	}
	
	/// <summary>有序插入</summary>
	public void OpenInsert(int value) {
		// Binary-searches by F, which is index 0 of the record behind each key, so the value's
		// record must already exist. An equal F goes after existing ones: inserting 5 into F
		// values [3,5,5,7] probes index 2, then 3, then 2, and inserts at 3.
		if(mOpen.Count == 0) {
			mOpen.Add(value);return ;
		}
		
		int start = 0;
		int end = mOpen.Count;
		while(true) {
			int mid = (end - start) / 2 + start;
			if(mCalcGrid[(mOpen[mid])][0] > mCalcGrid[(value)][0]) {
				if(mid == start) {
					mOpen.Insert(start, value);
					return ;
				} else {
					end = mid;
				}
			} else {
				if(mid == start) {
					mOpen.Insert(start+1, value);
					return ;
				} else {
					start = mid;
				}
			}
		}
	}
	
	/// <summary>
	/// Takes the front key, which has the lowest F. The list must not be empty.
	/// </summary>
	public int OpenPop() {
		int value = mOpen[0];
		mOpen.RemoveAt(0);
		return value;
	}

    /// <summary>
    /// Returns x,y pairs from start to goal, or null when the open list empties or the search limit
    /// is passed. The start key is not wrapped, so start must lie inside the grid.
    /// </summary>
    public int[] FindPath(Point start, Point end) {
        //算法初始化 ,停止计算 = false,总共多少个搜索节点已被计算 =0 
        mFound = false;
        mStop = false;
        mCloseNodeCounter = 0;
        //为了允许重复搜索,修改mOpenNodeValue和mCloseNodeValue的值
        mOpenNodeValue += 2;
        mCloseNodeValue += 2;
        mOpen.Clear();

        int startKey = start.Y * mGridWidth + start.X;
        int[] sGrid = GetCalcGrid(startKey);
        sGrid[0] = mHEstimate;
        sGrid[1] = 0;
        // The start cell is its own parent, and that is where backtracking stops.
        sGrid[2] = start.X;
        sGrid[3] = start.Y;
        sGrid[4] = mOpenNodeValue;

        sGrid[5] = start.X;
        sGrid[6] = start.Y; 

        OpenInsert(startKey);

        while (mOpen.Count > 0 && !mStop) {
            //获取评估值最小的key
            var key = OpenPop();
            var currentGrid = GetCalcGrid(key);
            // Skips a duplicate key whose cell was already expanded in this search.
            if (currentGrid[4] == mCloseNodeValue) {
                continue;
            }

            //评估的Point坐标
            var tmpX = currentGrid[5];
            var tmpY = currentGrid[6];

            //我们是否已经找到目标坐标
            if ((tmpX + mGridWidth) % mGridWidth == (end.X + mGridWidth) % mGridWidth &&
                tmpY == end.Y) {
                //为了让Backtracking不失败做的设置
                end.X = tmpX;
                // The goal test compares x modulo width, so end takes the record's stepped x so
                // that backtracking starts from that record's coordinates.
                end.Y = tmpY;
                currentGrid[4] = mCloseNodeValue;
                mFound = true;
                break;
            } else {
                //防止卡死
                if (mCloseNodeCounter > mSearchLimit) {
                    mStop = true;
                    return null;
                }

                //以currentGrid为出发的 八个方向
                for (int i = 0; i < 8; i++) {
                    int gridX = tmpX + mDirection[i, 0];
                    int gridY = tmpY + mDirection[i, 1];
                    // Only the key is wrapped; gridX stays as stepped and can be -1 or width.
                    int nextKey = WrappedKey(gridX, gridY);
                    int[] nextGrid = GetCalcGrid(nextKey);
                    //计算出的Grid超过地图的Y值
                    if (gridY < 0 || gridY >= mGridHeight) {
                        continue;
                    } else if (!CouldWalk(gridX, gridY)) {
                        continue;
                    } else {
                        // 计算grid点的评估值 = currentGrid.G + 1
                        int g = currentGrid[1] + 1;
                        // An open or closed neighbour is kept unless the new G is strictly
                        // smaller. A closed cell that gets a better G is reopened.
                        if ((nextGrid[4] == mOpenNodeValue || nextGrid[4] == mCloseNodeValue) && nextGrid[1] <= g) {
                            continue;
                        }
                        nextGrid[5] = gridX;
                        nextGrid[6] = gridY;
                        nextGrid[2] = tmpX;
                        nextGrid[3] = tmpY;
                        nextGrid[1] = g;

                        //计算点的H(n) 找到x最小的一个点（注意地图是横向循环的）
                        //根据横向循环的特性 确定两个Y值（xmax,y)(xmin,y)
                        int estimate = 0;
                        // Takes the smaller of the direct and the wrapped Manhattan distance. With
                        // width 10, gridX 1, end.X 8 and the same y: h1 = 2*7 = 14 and h2 =
                        // 2*|1-8+10| = 6, so the estimate is 6.
                        if (gridX < end.X) {
                            int h1 = mHEstimate * (Mathf.Abs(gridX - end.X) + Mathf.Abs(gridY - end.Y));
                            int h2 = mHEstimate * (Mathf.Abs(gridX - end.X + mGridWidth) + Mathf.Abs(gridY - end.Y));
                            estimate = System.Math.Min(h1, h2);
                        } else {
                            int h1 = mHEstimate * (Mathf.Abs(gridX - end.X) + Mathf.Abs(gridY - end.Y));
                            int h2 = mHEstimate * (Mathf.Abs(gridX - end.X - mGridWidth) + Mathf.Abs(gridY - end.Y));
                            estimate = System.Math.Min(h1, h2);
                        }

                        nextGrid[0] = g + estimate;

                        OpenInsert(nextKey);
                        nextGrid[4] = mOpenNodeValue;
                    }
                }

                // Counts this cell toward mSearchLimit, then closes it.
                mCloseNodeCounter += 1;
                currentGrid[4] = mCloseNodeValue;
            }
        }

        // Follows parents from the goal until a record is its own parent, adding y then x at each
        // step. Reversing the list gives x,y pairs from start to goal: the path
        // (0,0)->(1,0)->(2,1) collects [1,2,0,1,0,0] and returns [0,0,1,0,2,1]. The x values are
        // as stepped, so across the wrap they can fall outside 0..width-1.
        if (mFound) {
            var tmpX = end.X;
            var tmpY = end.Y;
            var g = GetCalcGrid(WrappedKey(end.X, end.Y));
            List<int> list = new List<int>();
            while (!(tmpX == g[2] && tmpY == g[3])) {
                list.Add(tmpY);
                list.Add(tmpX);
                tmpX = g[2];
                tmpY = g[3];

                g = GetCalcGrid(WrappedKey(tmpX, tmpY));
            }

            list.Add(tmpY);
            list.Add(tmpX);
            mStop = true;
            //          路径已经找到,反转数组使得起始点在第一个
            list.Reverse();
            return list.ToArray();
        }

        mStop = true;
        return null;
    }
	 

	/// <summary>
	/// Rows outside the map are never walkable. With mLoop, x is folded by (x + width) % width;
	/// without it, x outside the map is rejected. A cell is walkable when its map byte is 0.
	/// </summary>
	public bool CouldWalk(int x, int y) {
		if(y >= mGridHeight || y < 0 ) {
			return false;
		}
		if(!mLoop) {
			if(x >= mGridWidth || x < 0) {
				return false;
			}
		} 
		int index= ((x+mGridWidth)%mGridWidth) +  y * mGridWidth;
		return mGrid[index] == 0;
	}

	/// <summary>
	/// Plain bounds test with no wrapping, whatever mLoop is.
	/// </summary>
	public bool ValidIndex(int x, int y) {
		if(x <0 || x >= mGridWidth || y < 0 || y >= mGridHeight ) {
			return false;
		}
		return true;
	}
}
