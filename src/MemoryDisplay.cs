/*
 * Samples the process's resident and virtual memory sizes every frame, keeps a running average,
 * low and high for each, and draws them on screen as two boxes of colored labels. Update feeds
 * both MemVal trackers on every frame, but their text labels are only rebuilt once per half second
 * of unscaled time, and OnGUI draws those labels. The Reset button logs a summary and then clears
 * the statistics. The Free button starts ReleaseAsync through Runnable unless a release is already
 * running or the application is not playing. Static helpers format byte counts as abbreviated unit
 * strings.
 */
using Platform.Logging;
using System;
using UnityEngine;
using Logger = Platform.Logging.Logger;

public partial class MemoryDisplay : MonoBehaviour
{
	#region Properties

	/// <summary>
	/// Free checks this so that a second release cannot start while one is running.
	/// </summary>
	public static bool IsReleasing { get; private set; }

	public static long ResidentInUse
	{
		get { return OS.GetResidentSize(); }
	}

	public static long VirtualInUse
	{
		get { return OS.GetVirtualSize(); }
	}

	#endregion


	#region Fields

	private const float BORDER_WIDTH = 10;
	private const float LINE_HEIGHT = 40;
	private const float UPDATE_INTERVAL = 0.5f;
	private const int FONT_SIZE = 30;

	private const long MB = 1048576; // 1024 * 1024

	/// <summary>
	/// Counts down using unscaled delta time, so a changed or zero timeScale does not stall label
	/// refreshes.
	/// </summary>
	private float m_timeLeft;

	private readonly Rect m_resTextArea = new Rect(10, 10, 210, 155);
	private readonly Rect m_virTextArea = new Rect(225, 10, 210, 155);

	/// <summary>
	/// The thresholds are in bytes: 209715200 is 200 MB (yellow) and 262144000 is 250 MB (red). For
	/// virtual memory they are 700 MB and 1000 MB.
	/// </summary>
	private readonly MemVal m_resident = new MemVal("RM", () =>
	{
		return ResidentInUse;
	}, 209715200, 262144000);

	private readonly MemVal m_virtual = new MemVal("VM", () =>
	{
		return VirtualInUse;
	}, 734003200, 1048576000);
	#endregion

	#region UnityEngine


	private void Start()
	{
		m_timeLeft = UPDATE_INTERVAL;
	}

	private void OnDestroy()
	{
		Logger.LogStatus("Mem", ToString());
	}

	private void Update()
	{
		m_timeLeft -= Time.unscaledDeltaTime;

		// Every frame's sample goes into the statistics, and only the displayed strings wait for
		// the interval. The timer is reset to the full interval, so any overshoot past zero is
		// dropped.
		bool update = m_timeLeft <= 0;

		m_resident.Update(update);
		m_virtual.Update(update);

		if (update)
		{
			m_timeLeft = UPDATE_INTERVAL;
		}
	}

	private void OnGUI()
	{
		GUI.Box(m_resTextArea, string.Empty);

		// Rect is a struct, so this copy absorbs RenderValues' changes. Afterwards it sits four
		// lines lower and 10 narrower, which puts the button below the labels.
		var position = m_resTextArea;
		RenderValues(ref position, m_resident);

		position.width -= BORDER_WIDTH;
		if (GUI.Button(position, "Reset"))
		{
			ResetValues();
		}

		GUI.Box(m_virTextArea, string.Empty);

		position = m_virTextArea;

		RenderValues(ref position, m_virtual);
		position.width -= BORDER_WIDTH;

		if (GUI.Button(position, "Free"))
		{
			Free();
		}
	}

	/// <summary>
	/// Shifts position in by the border, then moves it down one LINE_HEIGHT after each of the four
	/// labels. The caller reuses the final rectangle.
	/// </summary>
	private void RenderValues(ref Rect position, MemVal a_mem)
	{
		position.x += BORDER_WIDTH;
		position.width -= BORDER_WIDTH;
		position.height = LINE_HEIGHT;

		GUIStyle style = new GUIStyle(GUI.skin.label);
		style.fontStyle = FontStyle.Bold;

		style.normal.textColor = a_mem.GetColor(a_mem.Current);
		style.fontSize = FONT_SIZE;
		GUI.Label(position, string.Format("{1} = {0}", a_mem.CurrentLabel, a_mem.Label), style);

		position.y += LINE_HEIGHT;
		style.normal.textColor = a_mem.GetColor(a_mem.Average);
		style.fontSize = FONT_SIZE;
		GUI.Label(position, string.Format("AVG = {0}", a_mem.AverageLabel), style);

		position.y += LINE_HEIGHT;
		style.normal.textColor = a_mem.GetColor(a_mem.Low);
		style.fontSize = FONT_SIZE;
		GUI.Label(position, string.Format("LOW = {0}", a_mem.LowLabel), style);

		position.y += LINE_HEIGHT;
		style.normal.textColor = a_mem.GetColor(a_mem.High);
		style.fontSize = FONT_SIZE;
		GUI.Label(position, string.Format("HIGH = {0}", a_mem.HighLabel), style);

		position.y += LINE_HEIGHT;
	}

	#endregion


	public override string ToString()
	{
		return m_resident + " " + m_virtual;
	}

	public void ResetValues()
	{
		Logger.LogStatus("Mem", ToString());

		m_resident.Reset();
		m_virtual.Reset();
	}

	#region Freeing

	public static void Free()
	{
		if (IsReleasing || !Application.isPlaying) return;

		Runnable.Run(ReleaseAsync(), "ReleaseAsync");
	}


	public static string ToString(long a_resident, long a_virtual)
	{
		return "[ R: " + ToAbbreviatedString(a_resident, 1024) + " / V: " + ToAbbreviatedString(a_virtual, 1024) + " ]";
	}

	public static string ToAbbreviatedString(long a_bytes, long a_basis = 1024, bool a_suppressNegativeValue = false)
	{
		// Negative values keep their sign in the output, because the division below uses a_bytes
		// and not l_abs.
		if (a_bytes == 0 || a_suppressNegativeValue && a_bytes < 0) return "0";
		if (a_bytes == long.MaxValue) return "Max";

		var l_abs = Math.Abs(a_bytes);

		string[] units = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
		// For example, 1536 with basis 1024 gives log 1.06, so index 1, and 1536 / 1024 = 1.5
		// prints "1.5 KB". Values past the last unit are clamped to YB.
		int index = (int)Math.Log(l_abs, a_basis);
		if (index >= units.Length) index = units.Length - 1;

		// Scales by the chosen unit, so 1048576 with basis 1024 gives index 2 and
		// 1048576 / 1024^2 = 1, shown as "1 MB".
		return (a_bytes / Math.Pow(a_basis, index)).ToString("#.#") + " " + units[index];
	}

	#endregion
	#region MemVal class

	private class MemVal
	{
		public delegate long GetMemoryHandler();

		#region Fields

		private long m_count;
		private long m_average;
		private long m_current;
		private long m_total;

		private long m_low = long.MaxValue;
		private long m_high = long.MinValue;

		#endregion


		#region Properties

		public string Label { get; private set; }

		public long YellowThreshold { get; set; }

		public long RedThreshold { get; set; }

		public long Average { get { return m_average; } }

		public string AverageLabel { get; private set; }

		public long Current { get { return m_current; } }

		public string CurrentLabel { get; private set; }

		public long Low { get { return m_low; } }

		public string LowLabel { get; private set; }

		public long High { get { return m_high; } }

		public string HighLabel { get; private set; }

		public GetMemoryHandler GetMemory { get; private set; }

		#endregion

		public MemVal(string a_label, GetMemoryHandler a_getMemory, long a_yellowThreshold, long a_redThreshold)
		{
			Label = a_label;
			GetMemory = a_getMemory;
			YellowThreshold = a_yellowThreshold;
			RedThreshold = a_redThreshold;
		}


		public void Update(bool a_internvalUpdate)
		{
			m_count++;
			m_current = GetMemory();
			m_total += m_current;
			// Integer division, so the average truncates toward zero.
			m_average = m_total / m_count;
			m_high = Math.Max(m_current, m_high);
			m_low = Math.Min(m_current, m_low);

			if (a_internvalUpdate)
			{
				CurrentLabel = MemToString(m_current);
				AverageLabel = MemToString(m_average);
				HighLabel = MemToString(m_high);
				LowLabel = MemToString(m_low);
			}
		}

		public string MemToString(long a_memvalue)
		{
			// Multiplying by 1/1024 twice converts bytes to MB. For example, 262144000 gives
			// "250.0".
			return ((double)(a_memvalue * 0.0009765625 * 0.0009765625)).ToString("#,###.0");
		}

		/// <summary>
		/// Takes one last sample and refreshes the labels before logging, so the logged summary
		/// includes the current value. The labels then keep showing their old values until the next
		/// interval update.
		/// </summary>
		public void Reset()
		{
			Update(true);

			Logger.LogStatus(Label, ToString());

			m_count = 0;
			m_total = 0;
			m_average = 0;
			// These sentinels make the first sample after a reset become both the low and the
			// high.
			m_high = long.MinValue;
			m_low = long.MaxValue;
		}

		public Color GetColor(long a_memvalue)
		{
			// Green below the yellow threshold, yellow below the red threshold, and red otherwise.
			// For example, 230 MB resident shows yellow.
			if (a_memvalue < YellowThreshold) return Color.green;
			else if (a_memvalue < RedThreshold) return Color.yellow;

			return Color.red;
		}


		public override string ToString()
		{
			return string.Format("{3} Average[{0}] Low[{1}] High[{2}]", MemToString(m_average), MemToString(m_low), MemToString(m_high), Label);
		}
	}

	#endregion
}
