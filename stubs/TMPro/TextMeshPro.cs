// Stand-in for TextMesh Pro: text holders; the text's bounds are estimated from its length (no font rendering).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get { return value; } set { this.value = value ?? ""; } }
        public float fontSize { get; set; } = 36;
        public bool isRightToLeftText { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public void ForceMeshUpdate() { }

        // About half a font size per character, 600 units to a line.
        public Bounds bounds
        {
            get
            {
                string[] lines = value.Split('\n');
                float charWidth = fontSize * 0.5f, w = 0, h = 0;
                foreach (string l in lines)
                {
                    float lw = l.Length * charWidth;
                    int wraps = enableWordWrapping ? Mathf.Max(1, Mathf.CeilToInt(lw / 600f)) : 1;
                    w = Mathf.Max(w, enableWordWrapping ? Mathf.Min(lw, 600f) : lw);
                    h += wraps * fontSize * 1.2f;
                }
                return new Bounds(Vector3.zero, new Vector3(w, h, 0));
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
