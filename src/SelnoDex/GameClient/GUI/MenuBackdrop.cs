using UnityEngine;

namespace SelnoDex.GameClient.GUI
{
	/// <summary>
	/// Backdrop settings of a menu object; a popup shown during suspended play asks for the pause
	/// banner through BackdropData.ShowPause.
	/// </summary>
	public class MenuBackdrop : MonoBehaviour
	{
		public class Data
		{
			public bool ShowPause { get; set; }
		}

		private Data m_backdropData = new Data();
		public Data BackdropData { get { return m_backdropData; } }
	}
}
