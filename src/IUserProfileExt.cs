using UnityEngine;
using System;
//Interface class to extend the functionality of Unity IUserProfile interface
public interface IUserProfileExt {
	/// <summary>
	/// Images can be requested by pixel size or by a type code, and each has its own loaded check.
	/// </summary>
	void ClearImage();
	void LoadImage(int a_width, int a_height, Action<bool> a_callback);
	void LoadImage(int a_type, Action<bool> a_callback);
	bool IsImageLoaded(int a_width, int a_height);
	bool IsImageLoaded(int a_type);
}
