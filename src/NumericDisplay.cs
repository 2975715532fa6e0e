/*
 * Floating number label that resets its timer, position and full opacity on enable and turns to
 * face away from the camera. Each frame it fades out and, if asked, moves along two curves; Init
 * sets its text through the shared abbreviator.
 */
using UnityEngine;

public class NumericDisplay : MonoBehaviour {
	public TextMesh mesh;
	public Color m_color;
	public AnimationCurve x;
    public AnimationCurve y;
	public float duration = 1;
	public float height = 3;
	
	private float startTime;
	private bool m_animate;
	
	void OnEnable()
	{
		startTime = Time.timeSinceLevelLoad;
		mesh.transform.localPosition = Vector3.zero;
		Color c = m_color;
		c.a = 1;
		mesh.color = c;
		Vector3 toCamera = Game.instance.GetCurrentCameraPosition() - this.transform.position;
		this.transform.LookAt(this.transform.position - toCamera);
	}
	
	void Update()
	{
		float time = (Time.timeSinceLevelLoad - startTime);
		// Alpha falls as 1 − t², so it stays near full early and reaches 0 at duration; halfway
		// through it is 0.75.
		float normalizedTime = Mathf.Clamp01(time / duration);

		Color c = mesh.color;
		c.a = 1 - normalizedTime * normalizedTime;
		mesh.color = c;

		if(m_animate)
		{
			// Both curves are sampled at the same normalized time and scaled by height.
			mesh.transform.localPosition = new Vector3(x.Evaluate(normalizedTime), y.Evaluate(normalizedTime), 0) * height;
		}
	}
	
	public void Init(BigInteger a_val, bool a_animate)
	{
    	m_animate = a_animate;
		mesh.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(a_val);
	}
	
	/// <summary>
	/// Same as the public Init, but always animates.
	/// </summary>
	internal void Init(BigInteger a_val)
	{
		m_animate = true;
		mesh.text = Game.instance.m_numericAbbreviator.GetNumericAbbreviatedValue(a_val);
	}
}
