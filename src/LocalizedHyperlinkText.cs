/*
 * Strips anchor-tag markup from assigned text and displays only the link text. It records each
 * link's character range keyed by its href and gives each href a transparent clickable child
 * object. Each time the mesh is rebuilt, it reads the generated character quads and turns every
 * link occurrence into one bounding rect per line it spans, exposed through AreaForClass. Clicking
 * a child it created fires PointerClick, which finds that child's LocalizedHyperlinkTextButton and
 * passes its stored key to Application.OpenURL. The ranges must be parsed through the text setter
 * before a mesh pass can fill the areas.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

[Serializable]
[RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
[AddComponentMenu("SelnoDex/Localized Hyperlink Text", 4)]
public class LocalizedHyperlinkText : LocalizedText
{
    public LocalizedHyperlinkText() { }

    #region CUSTOM CODE
    /// <summary>
    /// Split keeps all three capture groups. So "a &lt;a href=x&gt;b&lt;/a&gt; c" becomes "a ",
    /// "x", "b", "&lt;/a&gt;", " c", and a link's href always sits two elements before a
    /// "&lt;/a&gt;".
    /// </summary>
    private static Regex _regex = new Regex("<a href=([^>\\n\\s]+)>(.*?)(</a>)", RegexOptions.Singleline);

    private string sourceText;

    private StringBuilder m_sb = new StringBuilder();

    /// <summary>
    /// Each entry is an inclusive start and end index into the stripped text, one per occurrence of
    /// that href. Empty link text gives an end one less than the start.
    /// </summary>
    private Dictionary<string, List<int[]>> m_charsIdForClass = new Dictionary<string, List<int[]>>();
    
    /// <summary>
    /// This runs parallel to m_charsIdForClass. Each occurrence holds one rect per text line it
    /// covers.
    /// </summary>
    private Dictionary<string, List<HashSet<Rect>>> m_areaForClass = new Dictionary<string, List<HashSet<Rect>>>();

    public Dictionary<string, List<HashSet<Rect>>> AreaForClass { get { return m_areaForClass; } }

    public Dictionary<string, List<int[]>> CharsIdForClass { get { return m_charsIdForClass; } }

    public override string text
    {
        get { return base.text; }
        set
        {
            // The value is compared with the raw markup, not base.text, because base.text holds
            // the stripped string.
            if (sourceText != value)
            {
                sourceText = value;
                base.text = OnBeforeValueChange(value);
                SetAllDirty();
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        // Forces a mesh pass, so OnPopulateMesh fills the areas once the text has been laid out.
        this.SetVerticesDirty();
    }

    /// <summary>
    /// parse our string
    /// </summary>
    /// <param name="strToParse"></param>
    private string OnBeforeValueChange(string strToParse)
    {
        // Both maps are cleared before the empty check, so null or empty text also drops all
        // links. Child boxes from earlier text are left in place.
        m_charsIdForClass.Clear();
        m_areaForClass.Clear();

        if (string.IsNullOrEmpty(strToParse))
        {
            return string.Empty;
        }

        string[] urlSplit = _regex.Split(strToParse);
        int count = 0;
        m_sb.Length = 0;
        m_sb.EnsureCapacity(strToParse.Length);

        foreach (string s in urlSplit)
        {
            // In the example above, at "x" the element two ahead is "</a>". The range is then {2,
            // 2+1-1} = {2, 2}, and "x" itself is never appended.
            if (count + 2 < urlSplit.Length && urlSplit[count + 2] == "</a>")            //if we have found a link
            {
                int[] chars = new int[] { m_sb.Length, m_sb.Length + urlSplit[count + 1].Length - 1 };

                // Removing quotes makes href="x" and href=x give the same key. That key also names
                // the child object.
                string key = s.Replace("\"", string.Empty);
                if (m_charsIdForClass.ContainsKey(key))
                {                    
                    m_charsIdForClass[key].Add(chars);
                }
                else
                {
                    m_charsIdForClass.Add(key, new List<int[]>() { chars });

                    // Only the first occurrence of a key reaches here, so repeated links with one
                    // href share a single child. That child is resized to cover the whole text
                    // rect.
                    RectTransform trL = GetComponent<RectTransform>();
                    Transform clickableBox = null;
                    for (int i = 0; i < transform.childCount; ++i)
                    { 
                        Transform curTr = transform.GetChild(i);
                        if (curTr.name == key)
                        { 
                             clickableBox = curTr;
                             break;
                        }
                    }
                    if (clickableBox != null)
                    {
                        clickableBox.gameObject.SetActive(true);
                        RectTransform trClickableBox = clickableBox.GetComponent<RectTransform>();
                        trClickableBox.sizeDelta = new Vector2(trL.rect.width, trL.rect.height);
                    }
                    else if (Application.isPlaying)//create a clickable box
                    {
                        GameObject clickableObj = new GameObject(key);
                        RectTransform trClickableObj = clickableObj.AddComponent<RectTransform>();
                        trClickableObj.SetParent(transform, false);
                        trClickableObj.sizeDelta = new Vector2(trL.rect.width, trL.rect.height);

                        Image mask = clickableObj.AddComponent<Image>();
                        // The Image is fully transparent but still a graphic, so the box can
                        // receive pointer raycasts.
                        mask.color = new Color(0, 0, 0, 0);

                        LocalizedHyperlinkTextButton bt = clickableObj.AddComponent<LocalizedHyperlinkTextButton>();
                        bt.TargetText = this;
                        bt.UrlString = key;

                        EventTrigger trigger = clickableObj.AddComponent<EventTrigger>();

                        EventTrigger.Entry entry = new EventTrigger.Entry();
                        entry.eventID = EventTriggerType.PointerClick;
                        // This binds the BaseEventData overload below.
                        entry.callback.AddListener(OpenUrl);
                        if (trigger.triggers == null)
                        {
                            trigger.triggers = new List<EventTrigger.Entry>();
                        }
                        trigger.triggers.Add(entry);
                    }
                }
            }
            else if (s != "</a>" && s != string.Empty)
            { 
                m_sb.Append(s);
            }
            count ++;
        }

        return m_sb.ToString();
    }

    /// <summary>
    /// The clicked object is taken from selectedObject first and from pointerPress second. Any
    /// missing link in that chain silently ignores the click.
    /// </summary>
    private void OpenUrl(BaseEventData eventData)
    {
        if (eventData == null)
        {
            return ;
        }
        GameObject obj = null;
        if (eventData.selectedObject != null)
        {
            obj = eventData.selectedObject;
        }
        else
        {
            PointerEventData pEventData = eventData as PointerEventData;
            if (pEventData != null)
            {
                obj = pEventData.pointerPress;
            }
        }
        if (obj == null)
        {
            return;
        }
        LocalizedHyperlinkTextButton bt = obj.GetComponent<LocalizedHyperlinkTextButton>();
        if (bt == null)
        {
            return ;
        }
        OpenUrl(bt.UrlString);
    }

    public void OpenUrl(string a_url)
    {
        Application.OpenURL(a_url);
    }

    /// <summary>
    /// override to populate custom style mesh
    /// </summary>
    /// <param name="a_vh"></param>
    protected override void OnPopulateMesh(VertexHelper a_vh)
    {
        base.OnPopulateMesh(a_vh);

        // Copies the vertices the base text generated. The area math below indexes these as four
        // vertices per character.
        List<UIVertex> verts = new List<UIVertex>(a_vh.currentVertCount);
        UIVertex vertex = new UIVertex();
        for (int i = 0; i < a_vh.currentVertCount; i++)
        {
            a_vh.PopulateUIVertex(ref vertex, i);
            verts.Add(vertex);
        }

        UpdateCachedAreas(verts);
    }

    protected void UpdateCachedAreas(List<UIVertex> a_verts)
    {
        // With no links parsed, any areas from before stay cleared by OnBeforeValueChange.
        if (m_charsIdForClass.Count == 0)
        {
            return;
        }
        TextGenerator generator = cachedTextGenerator;
        if (generator == null)
        {
            generator = cachedTextGeneratorForLayout;
        }

        //calculate hyperlink area
        foreach (var pair in m_charsIdForClass)
        {
            if (m_areaForClass.ContainsKey(pair.Key))
            {
                m_areaForClass[pair.Key].Clear();
            }
            else
            {
                m_areaForClass.Add(pair.Key, new List<HashSet<Rect>>());
            }
            int index = 0;

            foreach (int[] cursor in pair.Value)
            {
                m_areaForClass[pair.Key].Add(new HashSet<Rect>());
                if (generator.lineCount > 1 && GetLineIndex(generator, cursor[0]) != GetLineIndex(generator, cursor[1]))
                {
                    for (int i = 0; i < generator.lineCount - 1; i++)
                    {
                        if (cursor[0] >= generator.lines[i].startCharIdx && cursor[0] < generator.lines[i + 1].startCharIdx)
                        {
                            m_areaForClass[pair.Key][index].Add(CreateBoundingRect(a_verts, cursor[0], generator.lines[i + 1].startCharIdx - 1));
                        }
                        else if (cursor[1] >= generator.lines[i].startCharIdx && cursor[1] < generator.lines[i + 1].startCharIdx)
                        {
                            // The end falls on a line before the last, so no later lines can
                            // belong to this link.
                            m_areaForClass[pair.Key][index].Add(CreateBoundingRect(a_verts, generator.lines[i].startCharIdx, cursor[1]));
                            break;
                        }
                        else if (cursor[0] < generator.lines[i + 1].startCharIdx)
                        {
                            m_areaForClass[pair.Key][index].Add(CreateBoundingRect(a_verts, generator.lines[i].startCharIdx, generator.lines[i + 1].startCharIdx - 1));
                        }
                        if (i == generator.lineCount - 2)
                        {
                            // If the end character's quad lies past the generator's vertices, as
                            // can happen with trailing characters that have no quad, the rect
                            // stops at the last quad that exists.
                            if (cursor[1] * 4 + 3 > generator.vertexCount - 1)
                            {
                                m_areaForClass[pair.Key][index].Add(CreateBoundingRect(a_verts, generator.lines[i + 1].startCharIdx, a_verts.Count / 4 - 1));
                            }
                            else
                            {
                                m_areaForClass[pair.Key][index].Add(CreateBoundingRect(a_verts, generator.lines[i + 1].startCharIdx, cursor[1]));
                            }
                        }
                    }
                }
                else
                {
                    if (cursor[1] * 4 + 3 > generator.vertexCount - 1)
                    {
                        m_areaForClass[pair.Key][index].Add(CreateBoundingRect(a_verts, cursor[0], a_verts.Count / 4 - 1));
                    }
                    else
                    {
                        m_areaForClass[pair.Key][index].Add(CreateBoundingRect(a_verts, cursor[0], cursor[1]));
                    }
                }
                index++;
            }
        }
    }

    /// <summary>
    /// Given a char index, find the last line whose startCharIdx is not bigger than given `a_charIndex`.
    /// </summary>
    private static int GetLineIndex(TextGenerator a_generator, int a_charIndex)
    {
        for (int i = a_generator.lineCount - 1; i >= 0; i--)
        {
            if (a_charIndex >= a_generator.lines[i].startCharIdx)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The rect spans every vertex of characters a_first through a_last inclusive, with character n
    /// using vertices n*4 to n*4+3.
    /// </summary>
    private static Rect CreateBoundingRect(IList<UIVertex> a_verts, int a_first, int a_last)
    {
        float xMax = a_verts[a_first * 4].position.x, xMin = a_verts[a_first * 4].position.x, yMax = a_verts[a_first * 4].position.y, yMin = a_verts[a_first * 4].position.y;

        for (int i = a_first; i <= a_last; i++)
        {
            for (int j = 0; j < 4; j++)
            {
                xMax = Math.Max(xMax, a_verts[i * 4 + j].position.x);
                xMin = Math.Min(xMin, a_verts[i * 4 + j].position.x);
                yMax = Math.Max(yMax, a_verts[i * 4 + j].position.y);
                yMin = Math.Min(yMin, a_verts[i * 4 + j].position.y);
            }
        }

        // Width and height are each padded by one unit.
        return new Rect(xMin, yMin, xMax - xMin + 1, yMax - yMin + 1);
    }

    #endregion
}
