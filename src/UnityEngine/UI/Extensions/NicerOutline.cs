/*
 * Mesh effect that draws an outline behind a Graphic by adding eight shifted, recoloured copies of
 * its vertices: the four diagonals, left and right, and up and down, each by effectDistance.
 * ModifyMesh reads the vertex stream into a reused buffer and scales the distance when the sibling
 * Text uses best fit. It then calls ApplyShadow eight times, each time using the most recently
 * appended block as the source. The property setters mark the vertices dirty so the mesh is
 * rebuilt with the new settings.
 */
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    [SDKScript(Full = true)]
    [AddComponentMenu("UI/Effects/Extensions/Nicer Outline")]
    public class NicerOutline : BaseMeshEffect
    {
        [SerializeField]
        private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        [SerializeField]
        private bool m_UseGraphicAlpha = true;
        /// <summary>
        /// Reused across rebuilds so that each rebuild does not allocate a new list.
        /// </summary>
        readonly List<UIVertex> _vertBuffer = new List<UIVertex>();

        public NicerOutline()
        {
        }

        public Color effectColor {
            get {
                return m_EffectColor;
            }
            set {
                m_EffectColor = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                // Each axis is clamped to -600..600 before the comparison, so an out-of-range
                // value is stored at the limit.
                if (value.x > 600)
                    value.x = 600;
                if (value.x < -600)
                    value.x = -600;
                if (value.y > 600)
                    value.y = 600;
                if (value.y < -600)
                    value.y = -600;

                if (m_EffectDistance == value)
                    return;

                m_EffectDistance = value;

                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set
            {
                m_UseGraphicAlpha = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {

            // Reserves room up front so that the Add calls in the loop do not have to grow the
            // list.
            var neededCapacity = verts.Count * 2;
            if (verts.Capacity < neededCapacity)
                verts.Capacity = neededCapacity;

            // For each index in [start, end), the unchanged vertex is appended and the slot itself
            // is overwritten with the shifted, recoloured copy. The shadow therefore sits where
            // the source was, and the originals move to the end of the list.
            for (int i = start; i < end; ++i)
            {
                UIVertex vt = verts[i];
                verts.Add(vt);

                Vector3 v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;
                var newColor = color;
                // Multiplies in the source vertex's alpha, since verts[i] still holds the original
                // here. Example: effect alpha 128 with vertex alpha 128 gives 64.
                if (m_UseGraphicAlpha)
                    newColor.a = (byte)((newColor.a * verts[i].color.a) / 255);
                vt.color = newColor;
                verts[i] = vt;
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            var neededCapacity = verts.Count * 2;
            if (verts.Capacity < neededCapacity)
                verts.Capacity = neededCapacity;

            // Adds only a second capacity check before the same work.
            ApplyShadowZeroAlloc(verts, color, start, end, x, y);
        }

        public override void ModifyMesh(VertexHelper vh)
        {

            if (!IsActive())
                return;
            var verts = _vertBuffer;
            verts.Clear();
            vh.GetUIVertexStream(verts);

            var text = GetComponent<Text>();

            var scale = 1f;
            if (text && text.resizeTextForBestFit)
            {
                // Example: best fit chose size 20 with resizeTextMaxSize 41, so scale is 0.5 and a
                // distance of (1, -1) becomes (0.5, -0.5).
                scale = (float)text.cachedTextGenerator.fontSizeUsedForBestFit / (text.resizeTextMaxSize - 1);
            }

            var start = 0;
            var end = verts.Count;

            float x, y;
            {
                Vector2 distance = effectDistance;
                x = distance.x * scale;
                y = distance.y * scale;
            }
        
            // Each call turns the block [start, Count) into one shadow and appends the originals
            // after it. Moving start and end to the newly appended block makes the next call work
            // on the originals again. With N vertices, the eight calls leave 9N, with the
            // originals last so they draw over the shadows.
            ApplyShadow(verts, effectColor, start, verts.Count, x, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, x, -y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, -y);
            start = end;
            end = verts.Count;
            // The last four passes add straight offsets along one axis to fill the gaps between
            // the diagonals.
            ApplyShadow(verts, effectColor, start, verts.Count, x, 0);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, -x, 0);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0, y);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, verts.Count, 0, -y);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
