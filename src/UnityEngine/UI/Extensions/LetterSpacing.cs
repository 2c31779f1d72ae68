/*
 * Mesh effect that spreads out the characters of a sibling Text by sliding each character's quad
 * sideways. It walks the UI vertex stream six vertices per character, line by line, and offsets
 * each character by its index times a spacing scaled to font size. It then shifts the whole line
 * back by an amount set by horizontal alignment, so left, centred and right text stay anchored.
 * Changing spacing marks the vertices dirty, which makes ModifyMesh run again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Effects/Extensions/Letter Spacing")]
    [SDKScript(Full = true)]
    public class LetterSpacing : BaseMeshEffect
    {
        [SerializeField] private float m_spacing;

        protected LetterSpacing()
        { }

        public float spacing
        {
            get { return m_spacing; }
            set
            {
                // An equal value skips the rebuild.
                if (m_spacing == value)
                    return;
                m_spacing = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            List<UIVertex> vertices = new List<UIVertex>();
            vh.GetUIVertexStream(vertices);

            var text = GetComponent<Text>();
            if (text == null)
            {
                Debug.LogWarning("LetterSpacing: Missing Text component");
                return;
            }
            string[] lines = text.text.Split('\n');

            Vector3 pos;

            // Spacing is measured in hundredths of the font size. Example: spacing 10 at font size
            // 20 gives 2 units per character.
            float letterOffset = spacing * (float)text.fontSize / 100f;
            float alignmentFactor;
            // Running character index into the vertex stream, counted across all lines.
            float list_count = 0;

            // Left alignment keeps the first character fixed, right the last, and centre the
            // middle. Any other value is treated as left.
            switch (text.alignment)
            {
                case TextAnchor.LowerLeft:
                case TextAnchor.MiddleLeft:
                case TextAnchor.UpperLeft:
                    alignmentFactor = 0f;
                    break;
                case TextAnchor.LowerCenter:
                case TextAnchor.MiddleCenter:
                case TextAnchor.UpperCenter:
                    alignmentFactor = 0.5f;
                    break;
                case TextAnchor.LowerRight:
                case TextAnchor.MiddleRight:
                case TextAnchor.UpperRight:
                    alignmentFactor = 1f;
                    break;
                default:
                    alignmentFactor = 0f;
                    break;
            }

            for (int j = 0; j < lines.Length; j++)
            {
                string line_ = lines[j];

                // Example: a centred line of 3 characters with letterOffset 2 gives lineOffset 2,
                // so the characters move by -2, 0 and +2.
                float lineOffset = (line_.Length - 1) * letterOffset * alignmentFactor;
                for (int i = 0; i < line_.Length; ++i)
                {
                    // Each character fills six vertices, two triangles, starting at list_count *
                    // 6.
                    int start = ((int)list_count * 6) + 0;
                    int start2 = ((int)list_count * 6) + 1;
                    int start3 = ((int)list_count * 6) + 2;
                    int end = ((int)list_count * 6) + 3;
                    int end2 = ((int)list_count * 6) + 4;
                    int end3 = ((int)list_count * 6) + 5;
                    // If the stream holds fewer characters than the text, the method returns
                    // before the mesh is replaced, so none of the shifts are applied.
                    if (end3 > vertices.Count - 1)
                        return;

                    UIVertex v = vertices[start];
                    UIVertex v2 = vertices[start2];
                    UIVertex v3 = vertices[start3];
                    UIVertex v4 = vertices[end];
                    UIVertex v5 = vertices[end2];
                    UIVertex v6 = vertices[end3];

                    pos = Vector3.right * (letterOffset * (float)i - lineOffset);
                    v.position += pos;
                    v2.position += pos;
                    v3.position += pos;
                    v4.position += pos;
                    v5.position += pos;
                    v6.position += pos;

                    vertices[start] = v;
                    vertices[start2] = v2;
                    vertices[start3] = v3;
                    vertices[end] = v4;
                    vertices[end2] = v5;
                    vertices[end3] = v6;

                    list_count++;
                }
                // Skips one six-vertex slot for the '\n' that ended this line.
                list_count++;
            }
            // Rebuilds the mesh from the shifted stream.
            vh.Clear();

            vh.AddUIVertexTriangleStream(vertices);
        }
    }
}
