// Stand-in for TextMeshPro: text components that keep their text, colour and margin, and lay out one quad per
// character (fixed advance) for the scripts that move the text's vertices.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private const float Advance = 10f;
        private const float GlyphHeight = 14f;

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private Vector4 _margin;

        private readonly List<UnityAction> _dirtyLayoutCallbacks = new List<UnityAction>();
        private TMP_TextInfo _textInfo;

        public string text
        {
            get => _text;
            set
            {
                value = value ?? string.Empty;
                if (value == _text) return;
                _text = value;
                foreach (var callback in _dirtyLayoutCallbacks.ToArray()) callback();
            }
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                color = new Color(c.r, c.g, c.b, value);
            }
        }

        public Vector4 margin
        {
            get => _margin;
            set => _margin = value;
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                // This stub never rebuilds the layout when the text changes, unlike TextMeshPro,
                // which rebuilds before drawing: textInfo keeps the old layout until
                // ForceMeshUpdate is called.
                if (_textInfo == null) ForceMeshUpdate();
                return _textInfo;
            }
        }

        /// <summary>Bounds of the visible characters' quads.</summary>
        public Bounds bounds
        {
            get
            {
                var info = textInfo;
                var result = new Bounds();
                bool any = false;
                for (int i = 0; i < info.characterCount; i++)
                {
                    if (!info.characterInfo[i].isVisible) continue;
                    var vertices = info.meshInfo[0].vertices;
                    int v = info.characterInfo[i].vertexIndex;
                    if (!any)
                    {
                        result = new Bounds(vertices[v], Vector3.zero);
                        any = true;
                    }
                    for (int k = 0; k < 4; k++) result.Encapsulate(vertices[v + k]);
                }
                return result;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void RegisterDirtyLayoutCallback(UnityAction action)
        {
            _dirtyLayoutCallbacks.Add(action);
        }

        public void UnregisterDirtyLayoutCallback(UnityAction action)
        {
            _dirtyLayoutCallbacks.Remove(action);
        }

        /// <summary>Lays the text out again: one quad per character, left to right on the baseline y = 0.</summary>
        public void ForceMeshUpdate()
        {
            // TextMeshPro measures glyphs from the font and size, wraps lines, applies margins and
            // strips rich-text tags; this stub gives every character of the raw string a 10-by-14
            // quad. For "Hi", H spans x 0 to 10 and i spans 10 to 20; a space keeps its quad but
            // is marked invisible.
            int count = _text.Length;
            var info = new TMP_TextInfo
            {
                characterCount = count,
                characterInfo = new TMP_CharacterInfo[count],
                meshInfo = new[] {new TMP_MeshInfo {vertices = new Vector3[count * 4]}}
            };
            for (int i = 0; i < count; i++)
            {
                float x = i * Advance;
                int v = i * 4;
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    isVisible = !char.IsWhiteSpace(_text[i]),
                    vertexIndex = v,
                    materialReferenceIndex = 0,
                    baseLine = 0f
                };
                info.meshInfo[0].vertices[v] = new Vector3(x, 0f, 0f);
                info.meshInfo[0].vertices[v + 1] = new Vector3(x, GlyphHeight, 0f);
                info.meshInfo[0].vertices[v + 2] = new Vector3(x + Advance, GlyphHeight, 0f);
                info.meshInfo[0].vertices[v + 3] = new Vector3(x + Advance, 0f, 0f);
            }
            _textInfo = info;
        }

        /// <summary>Pushes edited vertices to the mesh; nothing is drawn, so the vertices just stay in textInfo.</summary>
        public void UpdateVertexData()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo;
        public TMP_MeshInfo[] meshInfo;
    }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public float baseLine;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
    }
}
