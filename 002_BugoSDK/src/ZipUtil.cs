/*
 * Zips and unzips files through static methods of an Android Java class, opening and disposing a
 * class handle on each call; it needs the Android runtime.
 */
using UnityEngine;
public class ZipUtil
{
	public static void Unzip(string zipFilePath, string location)
	{
		using (AndroidJavaClass cls = new AndroidJavaClass("com.solravik.zipper"))
		{
			cls.CallStatic("unzip", new object[] { zipFilePath, location });
		}
	}
	public static void Zip(string zipFileName, params string[] files)
	{
		using (AndroidJavaClass cls = new AndroidJavaClass("com.solravik.zipper"))
		{
			// The params array is passed to Java as one argument, alongside the zip file name.
			cls.CallStatic("zip", new object[] { zipFileName, files});
		}
	}
}
