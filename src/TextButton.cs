using UnityEngine.UI;

/// <summary>
/// The clickable area TextWithEvents lays over a link of its text. Being selectable, a press
/// selects it, which is how TextWithEvents finds the address to open.
/// </summary>
public class TextButton : Selectable
{
    public TextWithEvents TargetText { get; set; }

    public string UrlString { get; set; }
}
