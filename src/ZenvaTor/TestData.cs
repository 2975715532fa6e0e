/*
 * Plain data holder with a string, an arbitrary object, and client and server times.
 */
using System;

namespace ZenvaTor
{
	public class TestData
	{
		#region Public Fields
		public System.String TestString;
		public object TestObject;
		public System.DateTime ClientTime;
		public System.DateTime ServerTime;
		#endregion

		/// <summary>
		/// Null fields print as empty text, since string concatenation treats null as empty.
		/// </summary>
		public override string ToString()
		{
			return "{String: " + TestString + ", Object: " + TestObject + ", ClientTime: " + ClientTime + ", ServerTime: " + ServerTime + "}";
		}
	}
}
