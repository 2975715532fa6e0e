using System;
using Platform;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = Platform.Logging.Logger;


namespace Platform.CSR
{
	/// <summary>
	/// FPSDisplay for debugging. Uses Unity's immediate mode GUI. Attach to gameobject to
	/// use.
	/// </summary>
	public class FPSDisplay : MonoBehaviour
	{
		/// <summary>
		/// THe size of the delta borders.
		/// </summary>
		private const float BORDER_WIDTH = 10;

		/// <summary>
		/// The height of each line of text.
		/// </summary>
		private const float LINE_HEIGHT = 40;

		/// <summary>
		/// How often the numbers are updated.
		/// </summary>
		private const float UPDATE_INTERVAL = 0.5f;

		/// <summary>
		/// The size of the font.
		/// </summary>
		private const int FONT_SIZE = 30;

		/// <summary>
		/// Time, Frame counters and readouts on current FPS.
		/// </summary>
		private float m_accum = 0;
		private int m_frames = 0;
		private float m_fpsCurrent = 0.0f;
		private float m_timeLeft = 0.0f;

		/// <summary>
		/// Summary data to store aggregate information.
		/// </summary>
		private float m_fpsAverage = 0.0f;
		private float m_fpsHigh = float.MinValue;
		private float m_fpsLow = float.MaxValue;
		private float m_fpsTotal = 0.0f;
		private int m_averageCount = 1;

		/// <summary>
		/// These labels are drawn by OnGUI. They are null until the first interval elapses.
		/// </summary>
		private string m_sceneLabel;
		private string m_fpsAverageLabel;
		private string m_fpsCurrentLabel;
		private string m_fpsLowLabel;
		private string m_fpsHighLabel;

		/// <summary>
		/// The area on the screen the debug values will be put.
		/// </summary>
		private readonly Rect m_textArea = new Rect (BORDER_WIDTH, BORDER_WIDTH, 265.0f + BORDER_WIDTH, 265.0f + BORDER_WIDTH);

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			this.m_timeLeft = UPDATE_INTERVAL;
			this.m_averageCount = 1;
		}

		/// <summary>
		/// Called when [destroy].
		/// </summary>
		private void OnDestroy()
		{
			// Record values as destroyed
			Logger.LogStatus ("FPS", ToString());
		}

		/// <summary>
		/// Called once every frame.
		/// </summary>
		private void Update()
		{
			// Update variables
			this.m_timeLeft -= Time.unscaledDeltaTime;
			// This is the instantaneous FPS of this frame. For example, a 0.02 s frame adds 50. A
			// zero delta would add infinity.
			this.m_accum += 1.0f/Time.unscaledDeltaTime;
			this.m_frames++;

			// Calculate current
			this.m_fpsCurrent = this.m_accum / this.m_frames;

			// Calculate average
			this.m_fpsTotal += this.m_fpsCurrent;
			// The average is taken over every frame, not over every interval. The post-increment
			// divides by the count before bumping it, so the first frame divides by 1.
			this.m_fpsAverage = this.m_fpsTotal / this.m_averageCount++;

			// Calculate high and low
			this.m_fpsHigh = Math.Max(this.m_fpsCurrent, this.m_fpsHigh);
			// High and low track per-frame smoothed values and are not reset by the interval
			// refresh, only by ResetValues.
			this.m_fpsLow = Math.Min(this.m_fpsCurrent, this.m_fpsLow);

			// Update on Update tick interval
			if (this.m_timeLeft <= 0.0f)
			{
				// Create labels once on UPDATE_INTERVAL
				Scene scene = SceneManager.GetActiveScene();
				this.m_sceneLabel = (scene.IsValid() ? scene.name : "NOT FOUND");
				this.m_fpsCurrentLabel = this.m_fpsCurrent .ToString( "f2");
				this.m_fpsAverageLabel = this.m_fpsAverage .ToString( "f2");
				this.m_fpsHighLabel = this.m_fpsHigh .ToString( "f2");
				this.m_fpsLowLabel = this.m_fpsLow .ToString( "f2");

				// Reset update variables
				this.m_timeLeft = UPDATE_INTERVAL;
				// Only the interval accumulators reset here. The running average, high and low
				// keep going.
				this.m_accum = 0f;
				this.m_frames = 0;
			}
		}

		/// <summary>
		/// Handles OnGUI unity call and draws the readouts.
		/// </summary>
		private void OnGUI()
		{
			GUI.Box(this.m_textArea, string.Empty);

			Rect rect = this.m_textArea;
			rect.x += BORDER_WIDTH;
			rect.width -= BORDER_WIDTH;
			rect.height = LINE_HEIGHT;

			//Scene Name
			var styleLabel = new GUIStyle(GUI.skin.label);
			styleLabel.fontStyle = FontStyle.Bold;

			styleLabel.fontSize = FONT_SIZE;
			GUI.Label(rect, string.Format("Scene = {0}", this.m_sceneLabel) , styleLabel);
			styleLabel.fontStyle = FontStyle.Normal;
			// CUR
			rect.y += LINE_HEIGHT;
			// The colour is based on the live value, while the text shows the last interval's
			// label, so the two can briefly disagree.
			styleLabel.normal.textColor = GetColorForFPS(this.m_fpsCurrent) ;
			styleLabel.fontSize = FONT_SIZE;
			GUI.Label(rect, string.Format("CUR = {0}", this.m_fpsCurrentLabel) , styleLabel);

			// AVG
			rect.y += LINE_HEIGHT;
			styleLabel.normal.textColor = GetColorForFPS(this.m_fpsAverage) ;
			styleLabel.fontSize = FONT_SIZE;
			GUI.Label(rect, string.Format("AVG = {0}", this.m_fpsAverageLabel) , styleLabel);

			// LOW
			rect.y += LINE_HEIGHT;
			styleLabel.normal.textColor = GetColorForFPS(this.m_fpsLow) ;
			styleLabel.fontSize = FONT_SIZE;
			GUI.Label(rect, string.Format("LOW = {0}", this.m_fpsLowLabel) , styleLabel);

			// HIGH
			rect.y += LINE_HEIGHT;
			styleLabel.normal.textColor = GetColorForFPS(this.m_fpsHigh) ;
			styleLabel.fontSize = FONT_SIZE;
			GUI.Label(rect, string.Format("HIGH = {0}", this.m_fpsHighLabel) , styleLabel);

			// RESET
			rect.y += LINE_HEIGHT;
			// The button is narrowed one more border so it sits inside the box.
			rect.width -= BORDER_WIDTH;
			if (GUI.Button(rect, "Reset"))
			{
				this.ResetValues();
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="Platform.CSR.FPSDisplay"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="Platform.CSR.FPSDisplay"/>.</returns>
		public override string ToString()
		{
			return string.Format("Scene[{0}] Average[{1}] Low[{2}] High[{3}]",
				this.m_sceneLabel,
				this.m_fpsAverage .ToString("f0"),
				this.m_fpsLow .ToString("f0"),
				this.m_fpsHigh .ToString("f0"));
		}

		/// <summary>
		/// Resets the values.
		/// </summary>
		public void ResetValues()
		{
			Logger.LogStatus ("FPS", ToString());

			// The first value after a scene load is bogus
			this.m_fpsTotal = 0.0f;
			this.m_averageCount = 1;
			this.m_fpsAverage = 0.0f;
			// The sentinels make the next frame become both high and low. Before any frame, they
			// print as extreme values.
			this.m_fpsHigh = float.MinValue;
			this.m_fpsLow = float.MaxValue;
		}

		/// <summary>
		/// Gets the color for fps based on template criteria. Can be calibrated
		/// per device.
		/// </summary>
		/// <returns>The color for FPS.</returns>
		/// <param name="a_fps">Fps.</param>
		private static Color GetColorForFPS(float a_fps)
		{
			// At 30 or more the colour is green, from 15 up to 30 it is yellow, and below 15 it is
			// red.
			if (a_fps >= 30)
			{
				return Color.green;
			}
			else if (a_fps >= 15)
			{
				return Color.yellow;
			}

			return Color.red;
		}
	}
}
