/*
 * Static settings: resource and data paths that start empty, installer and overall version
 * numbers, a resource server base address and a platform tag.
 */
using UnityEngine;

public class Config  {
    public static string ResPath = string.Empty;
	public static string DataPath = string.Empty;
    // 版本信息，程序安装包的版本
    public static int VersionCode = 7;
    public static string VersionName = "1.6";
    // 程序整体版本
    public static string Version = "1.2.1.6";
    // 基准版本,用来检测是否覆盖安装
    public static string BaseVersion = "1.2.1.6";
	public static string ResUrl = "http://203.0.113.10/version/";
	public static string platform = "uc";
}
