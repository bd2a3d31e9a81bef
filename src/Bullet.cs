/*
 * Moves a projectile each frame from a start point to an end point along a straight line lifted by
 * a sine arc, and reports when its flight time has passed. Update follows the live transforms
 * unless invalid is set, then moves selfTransform.
 */
using UnityEngine;

/**
 * 子弹数据结构
 */
public class Bullet {
    /// <summary>
    /// Shared scratch vector, written on each Update and then assigned to the position.
    /// </summary>
    private static Vector3 tVector3 = new Vector3(0, 0, 0);
    /**
     * 起始目标id
     */
    public int fromId;
    /**
     * 目标目标id
     */
    public int toId;
    /**
     * 子弹飞行开始时间
     */
    public float startTime = -1;
    /**
     * 子弹飞行时间
     */
    public float flyTime;
    /**
     * 子弹飞行的最大高度
     * 子弹飞行的曲线为 sin(pai*x)
     */
    public float flyHeight;
    /**
     * 起点transform
     */
    public Transform fromTransform;
    /**
     * 终点transform
     */
    public Transform toTransform;
    /**
     * from相对fromPoint的偏移
     */
    public float fromOffsetX;
    public float fromOffsetY;
    public float fromOffsetZ;
    /**
     * to相对toPoint的偏移
     */
    public float toOffsetX;
    public float toOffsetY;
    public float toOffsetZ;
    /**
     * fromPoint
     */
    public Vector3 fromPosition;
    /**
     * toPoint
     */
    public Vector3 toPosition;
    /**
     * 是否无效 无效时停留在原地
     */
    public bool invalid;
    /**
     * 子弹对象
     */
    public GameObject self;
    /**
     * 模型的transform
     */
    public Transform selfTransform;
    /// <summary>
    /// 每一帧刷新子弹的位置
    /// </summary>
    public void Update() {
        // Elapsed time is not clamped, so past flyTime the bullet moves beyond the end point. A
        // flyTime of 0 gives infinite or NaN values.
        float time = Time.time - this.startTime;
        if (!invalid) {
            // Equals(null) catches destroyed Unity objects; in that case the last stored position
            // is kept.
            if (fromTransform != null && !fromTransform.Equals(null)) {
                fromPosition = fromTransform.position;
            }
            if (toTransform != null && !toTransform.Equals(null)) {
                toPosition = toTransform.position;
            }
        }
        float mfromX = fromPosition.x + fromOffsetX;
        float mfromY = fromPosition.y + fromOffsetY;
        float mfromZ = fromPosition.z + fromOffsetZ;
        float mtoX = toPosition.x + toOffsetX;
        float mtoY = toPosition.y + toOffsetY;
        float mtoZ = toPosition.z + toOffsetZ;
        float mx = (mtoX - mfromX) * time / this.flyTime;
        float my = (mtoY - mfromY) * time / this.flyTime;
        float mz = (mtoZ - mfromZ) * time / this.flyTime;
        // The arc is 0 at both ends and peaks at flyHeight halfway: flyTime 2 and time 1 give
        // sin(pi/2) * flyHeight.
        float mh = Mathf.Sin(Mathf.PI * time / this.flyTime) * this.flyHeight;
        tVector3.x = mfromX + mx;
        tVector3.y = mfromY + my + mh;
        tVector3.z = mfromZ + mz;
        this.selfTransform.position = tVector3;
    }

    /// <summary>
    /// True once the elapsed time strictly exceeds flyTime.
    /// </summary>
    public bool IsOver() {
        float time = Time.time - this.startTime;
        return time > flyTime;
    }
}
