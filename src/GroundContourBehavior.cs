/*
 * Collects MD5 digests of the app's packaged classes.dex and two managed DLLs and of three native
 * libraries, plus hex hash codes of the package's signing signatures, then sends them with the app
 * version in one "GROUND" analytics event. Start stores the first instance in a static slot and
 * calls Run. The static running and complete flags keep Run from starting a second pass, either
 * while one is in progress or after one has finished. RunInternal reads the packaged files one
 * after another through FindGround coroutines and hashes the native files and signatures
 * synchronously. It then waits for ClientConfig to initialize before logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public class GroundContourBehavior : MonoBehaviour
{
	private void Start()
	{
		// Later instances keep the first one as the host, and their own Run call returns early
		// once a pass is running or done.
		if (m_instance == null)
		{
			m_instance = this;
		}

		Run();
	}

	private void Run()
	{
		if (m_running || m_complete)
		{
			return;
		}

		if (m_instance == null)
		{
			GameObject obj = new GameObject();
			m_instance = obj.AddComponent<GroundContourBehavior>();
		}

		m_running = true;

		// The coroutine runs on the stored instance, so it lives as long as that object, not the
		// caller.
		m_instance.StartCoroutine(m_instance.RunInternal());
	}

	private IEnumerator RunInternal()
	{
		// Get the DEX and DLL hash as close to the game code as possible

		string point1 = string.Empty;
		// Each URL names an entry inside the archive at Application.dataPath. If the read fails,
		// the callback gets an empty string and the event is still sent.
		yield return StartCoroutine(FindGround(string.Format("jar:file://{0}!/classes.dex", Application.dataPath), (string a_result) => { point1 = a_result; }));
		
		string point2 = string.Empty;
		yield return StartCoroutine(FindGround(string.Format("jar:file://{0}!/assets/bin/Data/Managed/Assembly-CSharp.dll", Application.dataPath), (string a_result) => { point2 = a_result; }));

		string point3 = string.Empty;
		yield return StartCoroutine(FindGround(string.Format("jar:file://{0}!/assets/bin/Data/Managed/mscorlib.dll", Application.dataPath), (string a_result) => { point3 = a_result; }));		

		// Get the native hash

		string ray1 = string.Empty;
		string ray2 = string.Empty;
		string ray3 = string.Empty;
		// These reads and hashes run synchronously in the current frame, unlike the packaged-file
		// reads above.
		ClampToGround(out ray1, out ray2, out ray3);

		// Get the signature hash

		List<string> smoothedPoints = new List<string>();
		Smooth(ref smoothedPoints);

		// If Analytics isn't ready, wait

		while (!ClientConfig.Instance().IsInitialized)
		{
			yield return null;
		}

		Platform.Analytics.Analytics.Instance().LogEvent("GROUND", 
			ClientConfig.Instance().Get<string>("AppVersion"),
			point1, 
			point2,
			point3, 
			ray1, 
			ray2,
			ray3,
			string.Join(",", smoothedPoints.ToArray()));

		// Clearing running and setting complete means any later Run call returns at once.
		m_running = false;
		m_complete = true;
	}
	
	private void ClampToGround(out string a_ray1, out string a_ray2, out string a_ray3)
	{	
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		// The current Android activity supplies both the native library directory and the package
		// manager.
		AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaObject applicationInfo = activity.Call<AndroidJavaObject>("getApplicationInfo");

		string path = applicationInfo.Get<string>("nativeLibraryDir");

		a_ray1 = FindNearestPoint(Path.Combine(path, "libmain.so"));
		a_ray2 = FindNearestPoint(Path.Combine(path, "libmono.so"));
		a_ray3 = FindNearestPoint(Path.Combine(path, "libunity.so"));
	}

	private void Smooth(ref List<string> a_smoothedPositions)
	{
		// package: GetPackageManager().GetPackageInfo(getPackageName(), GET_SIGNATURES)
		// get the app's package
		AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
		string packageName = activity.Call<string>("getPackageName");

		int signaturesFlag = 64;	// PackageManager.GET_SIGNATURES

		AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, signaturesFlag);
		AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");

		if (a_smoothedPositions == null)
		{
			a_smoothedPositions = new List<string>();
		}

		for (int i = 0; i < signatures.Length; ++i)
		{
			// Each signature's Java hashCode is written as unpadded uppercase hex, so 255 gives
			// "FF". The values are joined with commas when logged.
			a_smoothedPositions.Add(signatures[i].Call<int>("hashCode").ToString("X"));	
		}
	}

	private string FindNearestPoint(string a_point)
	{        
		using (FileStream file = new FileStream(a_point, FileMode.Open, FileAccess.Read))
		{
			var hash = new MD5CryptoServiceProvider();
			byte[] bytes = hash.ComputeHash(file);
			file.Close();

			return GetPoint(bytes);
		}
	}

	// How close can we get to assuming the ground of the app is this string?
	public static IEnumerator FindGround(string a_point, Action<string> a_callback)
	{
		// The request is polled once per frame until done.
		WWW request = new WWW(a_point);

		while (request.isDone == false)
		{
			yield return null;
		}

		if (string.IsNullOrEmpty(request.error) == false)
		{
			if (a_callback != null)
			{
				a_callback(string.Empty);
			}
			yield break;
		}

		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hash = md5.ComputeHash(request.bytes);

		if (a_callback != null)
		{
			a_callback(GetPoint(hash));
		}
	}

	private static string GetPoint(byte[] a_hash)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		// Each byte becomes two lowercase hex digits, so 0x0a gives "0a" and a 16-byte MD5 digest
		// gives 32 characters.
		for (int i = 0; i < a_hash.Length; i++) 
		{
			sb.Append(a_hash[i].ToString("x2"));
		}

		return sb.ToString();
	}

	/// <summary>
	/// These static fields are shared by every instance, so at most one pass runs at a time.
	/// </summary>
	private static GroundContourBehavior m_instance = null;
	private static bool m_running = false;
	private static bool m_complete = false;
}
