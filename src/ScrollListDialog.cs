/*
 * Splits a text block into lines on real newlines or on a literal backslash-n pair. It wraps each
 * line to the width of the line prefab's box collider and adds each piece to the scroll list as a
 * copy of that prefab.
 */
using UnityEngine;

public class ScrollListDialog : Dialog
{
    public BriteviaScrollList list;
    public GameObject defaultItemPrefab;
    public string text;
    public bool textLocalized;

    private void AddTextLine(GameObject listLine, string lineOfText)
    {
        GameObject lineObject = Instantiate(listLine) as GameObject;
        BriteviaText component = lineObject.GetComponent<BriteviaText>();
        component.Text = lineOfText;
        this.list.AddObject(lineObject);
        lineObject.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Matches the two characters backslash and n, as found in text stored without escape
    /// processing.
    /// </summary>
    private static bool IsLineEndEmbeddedAsCharacters(string s, int i)
    {
        return (((i + 1) < s.Length) &&
            (s[i] == '\\') &&
            (s[i + 1] == 'n'));
    }

    private static bool IsLineEnd(string s, int i)
    {
        // The position just past the end counts as a line end, so the last segment is flushed.
        if (i == s.Length) {
            return true;
        }

        if (s[i] == '\n') {
            return true;
        }

        return IsLineEndEmbeddedAsCharacters(s, i);
    }
    
    protected void FormatAndAddTextToList(string tract, GameObject listLine)
    {
        BriteviaText component = listLine.GetComponent<BriteviaText>();
        string fontName = component.FontName;
        BriteviaFont font = BriteviaSettings.FindFont(fontName);
        float num = (listLine.collider as BoxCollider).size.x;
        int start = 0;
        for (int i = 0; i <= tract.Length; i++)
        {
            if (IsLineEnd(tract, i))
            {
                string text = tract.Substring(start, i - start);
                if (font != null)
                {
                    // The cut index is where the text stops fitting the collider width. The
                    // character at that index is dropped and the rest is measured again, until it
                    // fits or -1 comes back.
                    int index = font.StringCutOffIndex(text, component.KerningOffset, component.GlyphScale, (int)num);
                    while ((index < text.Length) && (index != -1))
                    {
                        AddTextLine(listLine, text.Substring(0, index));
                        text = text.Substring(index + 1);
                        index = font.StringCutOffIndex(text, component.KerningOffset, component.GlyphScale, (int)num);
                    }
                }
                AddTextLine(listLine, text);
                // Skips both characters of a literal pair: the characters a, b, backslash, n, c, d
                // yield "ab" and "cd".
                start = IsLineEndEmbeddedAsCharacters(tract, i) ? i + 2 : i + 1;
            }
        }
        // Reframe runs once, after all lines are added.
        this.list.Reframe();
    }

    private void Start()
    {
        string str = BriteviaCore.FindString(text, textLocalized);
        if (!string.IsNullOrEmpty(str) && (defaultItemPrefab != null))
        {
            FormatAndAddTextToList(str, defaultItemPrefab);
        }
    }
}
