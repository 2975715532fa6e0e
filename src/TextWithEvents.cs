/*
 * Renders text in which inline anchor tags become clickable links. The serialized base text, or
 * any value assigned to text, is parsed first. Parsing strips the tags from what is drawn and
 * records, per URL, each label's first and last character index in the stripped string. It also
 * shows or creates one child per URL that opens that URL when clicked. Each mesh rebuild then
 * turns those index ranges into rectangles from the character quads, so parsing must come first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
[AddComponentMenu("UI/TextWithEvents", 12)]
[System.Serializable]
public class TextWithEvents : Text
{
	[TextArea(3, 10)]
	[SerializeField]
	private string m_baseText;
	public string BaseText { get { return m_baseText; } }
	private StringBuilder sb = new StringBuilder();
	/// <summary>
	/// Per URL, one set of rectangles per link occurrence, in the same order as that URL's index
	/// pairs; filled in OnPopulateMesh.
	/// </summary>
	private Dictionary<string, List<HashSet<Rect>>> areaForClass = new Dictionary<string, List<HashSet<Rect>>>( );
	public Dictionary<string, List<HashSet<Rect>>> AreaForClass { get { return areaForClass; } }
	/// <summary>
	/// Per URL, the inclusive first and last index of each label in the stripped text, e.g. {3, 5}
	/// for the label of "pre&lt;a href=u&gt;lab&lt;/a&gt;post".
	/// </summary>
	private Dictionary<string, List<int[]>> charsIdForClass = new Dictionary<string, List<int[]>> ();
	public Dictionary<string, List<int[]>> CharsIdForClass { get { return charsIdForClass; } }
	/// <summary>
	/// The three capture groups make Split keep the URL, the label and the closing tag as separate
	/// entries: "pre&lt;a href=u&gt;lab&lt;/a&gt;post" splits into pre, u, lab, &lt;/a&gt;, post.
	/// </summary>
	private static Regex _regex = new Regex(@"<a href=([^>\n\s]+)>(.*?)(</a>)", RegexOptions.Singleline);
	protected override void Start()
	{
		base.Start();
		// Replaces any text set before Start with the parsed base text.
		UpdateText();
	}
	public new string text
	{
		get { return base.text; }
		set
		{
			// Clearing the text also drops the link ranges and hides their clickable areas, so that
			// none is rebuilt from old text.
			if (string.IsNullOrEmpty (value))
			{
				if (string.IsNullOrEmpty (base.text))
					return;
				
				base.text = OnBeforeValueChange (value);
				SetVerticesDirty();
			}
			else if (base.text != value)
			{
				base.text = OnBeforeValueChange(value);
				// A different non-empty text can change layout as well as the mesh, so everything
				// is marked dirty.
				SetAllDirty();
			}
		}
	}

	public void UpdateText()
	{
		base.text = OnBeforeValueChange(m_baseText);
	}

	private string OnBeforeValueChange(string strToParse)
	{
		// Every URL child from the previous parse is hidden, and only those whose URL reappears
		// are shown again below, so removed links stop catching clicks.
		foreach (string oldKey in charsIdForClass.Keys) {
			Transform oldChild = transform.FindChild (oldKey);
			if (oldChild != null)
				oldChild.gameObject.SetActive (false);
		}
		charsIdForClass.Clear ();
		areaForClass.Clear ();
		if (string.IsNullOrEmpty(strToParse))
		{
			return string.Empty;
		}
		string[] words = _regex.Split (strToParse);
		int index = 0;
		// The builder is reused across calls, so it is emptied first.
		sb.Length = 0;
		sb.EnsureCapacity (strToParse.Length);
		foreach (string Word in words) {
			// An entry two places before a closing tag is a URL and is never appended; the label
			// after it is appended on the next pass by the else branch.
			if (index + 2 < words.Length && words [index + 2] == "</a>") {
				// sb.Length is where the label will start, so "lab" appended at length 3 gives {3,
				// 5}; an empty label gives an end one below its start.
				int[] IdPair = new int[]{ sb.Length, sb.Length + words[index + 1].Length - 1 };
				// Quotes are dropped, so href="x" and href=x share one key.
				string urlKey = Word.Replace("\"", string.Empty);
				// A repeated URL only adds another range and reuses the existing child.
				if (charsIdForClass.ContainsKey (urlKey))
					charsIdForClass [urlKey].Add (IdPair);
				else {
					charsIdForClass.Add (urlKey, new List<int[]> (){ IdPair });

					RectTransform parentRect = GetComponent<RectTransform> ();
					Transform child = transform.FindChild (urlKey);
					if (child != null) {
						child.gameObject.SetActive (true);
						RectTransform childRect = child.GetComponent<RectTransform>();
						// The clickable child covers the whole text rect, not just the link.
						childRect.sizeDelta = new Vector2(parentRect.rect.width, parentRect.rect.height);
					} else {
						bool createClickableArea = true;
						if (createClickableArea) {
							GameObject go = new GameObject (urlKey);

							RectTransform rt = go.AddComponent<RectTransform> ();
							rt.SetParent (transform, false);
							rt.sizeDelta = new Vector2 (parentRect.rect.width, parentRect.rect.height);

							Image im = go.AddComponent<Image> ();
							// Fully transparent, so it draws nothing but is still a graphic the
							// pointer can hit.
							im.color = new Color (0f, 0f, 0f, 0f);

							TextButton tb = go.AddComponent<TextButton> ();
							tb.TargetText = this;
							tb.UrlString = urlKey;

							EventTrigger trigger = go.AddComponent<EventTrigger> ();
							EventTrigger.Entry entry = new EventTrigger.Entry ();
							entry.eventID = EventTriggerType.PointerClick;
							// The handler reads the URL from the TextButton on the event's
							// selected object.
							entry.callback.AddListener (OpenUrl);
							if (trigger.triggers == null)
								trigger.triggers = new List<EventTrigger.Entry> ();

							trigger.triggers.Add (entry);
						}
					}
				}
			} else if(Word != "</a>" && Word != string.Empty)
				sb.Append (Word);

			index++;
		}
		return sb.ToString ();
	}

	private void OpenUrl(BaseEventData eventData)
	{
		if (eventData == null)
			return;

		if (eventData.selectedObject == null) {
			return;
		}

		TextButton tb = eventData.selectedObject.GetComponent<TextButton> ();

		if (tb == null)
			return;

		OpenUrl (tb.UrlString);
	}

	public void OpenUrl(string a_url)
	{
		Application.OpenURL (a_url);
	}

	protected override void OnPopulateMesh(VertexHelper a_vh)
	{
		base.OnPopulateMesh (a_vh);
		// With no links in the last parse, the areas stay as that parse cleared them.
		if (charsIdForClass.Count == 0)
			return;

		// The helper's vertices, four a character, are read once for all the ranges.
		List<UIVertex> vertices = new List<UIVertex> (a_vh.currentVertCount);
		UIVertex vertex = new UIVertex ();
		for (int v = 0; v < a_vh.currentVertCount; v++)
		{
			a_vh.PopulateUIVertex (ref vertex, v);
			vertices.Add (vertex);
		}

		TextGenerator textGenerator = cachedTextGenerator ?? cachedTextGeneratorForLayout;
		foreach (var key in charsIdForClass)
		{
			if (areaForClass.ContainsKey (key.Key))
				areaForClass [key.Key].Clear ();
			else
				areaForClass.Add (key.Key, new List<HashSet<Rect>> ());
			
			// j counts occurrences, matching the order of the pairs in key.Value.
			int j = 0;
			foreach (var charId in key.Value)
			{
				areaForClass [key.Key].Add (new HashSet<Rect> ());
				if (textGenerator.lineCount > 1)
				{
					// The code treats a quad's vertex 0 as top-left, 1 as its right edge and 3 as
					// its bottom. A range spans lines when vertex 2 of its start quad lies above
					// vertex 0 of its end quad; an end past the last quad uses the last quad
					// instead.
					float topRight = vertices [charId [0] * 4 + 2].position.y;
					float bottomRight = vertices[charId[1] * 4 + 3 <= vertices.Count - 1 ? charId[1] * 4 : vertices.Count - 4].position.y;
					if (topRight > bottomRight)
					{
						// The line holding the start gets a rect to its last character's right
						// edge, which is vertex (n-1)*4+1 = n*4-3 for next line start n. The line
						// holding the end gets a rect and stops the loop, and a line between them
						// gets a full-line rect. A start exactly on a line's first character takes
						// the full-line branch.
						for (int i = 0; i < textGenerator.lineCount - 1; i++)
						{
							if (charId[0] > textGenerator.lines[i].startCharIdx && charId[0] < textGenerator.lines[i + 1].startCharIdx)
							{
								areaForClass[key.Key][j].Add(new Rect (vertices [charId [0] * 4].position.x, vertices [charId [0] * 4 + 3].position.y, 
								                          vertices[textGenerator.lines[i + 1].startCharIdx * 4 - 3].position.x - vertices[charId[0] * 4].position.x, 
								                          textGenerator.lines[i].height));
							}
							else if (charId [1] > textGenerator.lines[i].startCharIdx && charId [1] < textGenerator.lines[i + 1].startCharIdx)
							{
								areaForClass[key.Key][j].Add(new Rect(vertices[charId [1] * 4].position.x, vertices[charId [1] * 4 + 3].position.y, 
								                          vertices[charId[1] * 4 + 1].position.x - vertices[textGenerator.lines[i].startCharIdx * 4].position.x, 
								                          textGenerator.lines[i].height));
								break;
							}
							else if (charId [0] < textGenerator.lines[i + 1].startCharIdx)
								areaForClass[key.Key][j].Add(new Rect (vertices [textGenerator.lines [i].startCharIdx * 4].position.x, vertices [textGenerator.lines [i].startCharIdx * 4 + 3].position.y, 
								                          vertices[textGenerator.lines[i + 1].startCharIdx * 4 - 3].position.x - vertices[textGenerator.lines[i].startCharIdx * 4].position.x, 
								                          textGenerator.lines[i].height));
							// If the loop reaches its last step, the final line is added from its
							// first character to the end character, or to the last quad.
							if (i == textGenerator.lineCount - 2) {
								if (charId[1] * 4 + 3 > vertices.Count - 1) {
									areaForClass[key.Key][j].Add(new Rect (vertices [textGenerator.lines [i + 1].startCharIdx * 4].position.x, vertices[vertices.Count - 1].position.y, 
									                          vertices[vertices.Count - 3].position.x - vertices[textGenerator.lines[i + 1].startCharIdx * 4].position.x, 
									                          textGenerator.lines[i + 1].height));
								} else {
									areaForClass[key.Key][j].Add(new Rect (vertices [textGenerator.lines [i + 1].startCharIdx * 4].position.x, vertices [charId [1] * 4 + 3].position.y, 
									                          vertices[charId[1] * 4 + 1].position.x - vertices[textGenerator.lines[i + 1].startCharIdx * 4].position.x, 
									                          textGenerator.lines[i + 1].height));
								}
							}
						}
						// continue skips the single-line step, so j is advanced here.
						j++;
						continue;
					}
				}
				// Single-line range: one rect from the start's left to the end's right, as tall as
				// the start quad. An end past the last quad uses vertex Count-3, vertex 1 of the
				// last quad.
				if (charId [1] * 4 + 3 > vertices.Count - 1)
					areaForClass[key.Key][j].Add (new Rect (vertices[charId[0] * 4].position.x, vertices[charId[0] * 4 + 3].position.y, 
															vertices[vertices.Count - 3].position.x - vertices[charId[0] * 4].position.x, 
															vertices[charId[0] * 4].position.y - vertices[charId[0] * 4 + 3].position.y));
				else
					areaForClass [key.Key] [j].Add (new Rect (vertices [charId [0] * 4].position.x, vertices [charId [0] * 4 + 3].position.y, 
															  vertices [charId [1] * 4 + 1].position.x - vertices [charId [0] * 4].position.x, 
															  vertices [charId [0] * 4].position.y - vertices [charId [0] * 4 + 3].position.y));
				j++;
			}
		}
	}
}
