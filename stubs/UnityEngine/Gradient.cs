// Stand-in for UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (Unity engine API): colour gradients evaluated by blending keys.
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public Color Evaluate(float time)
        {
            var c = EvalColor(time);
            c.a = EvalAlpha(time);
            return c;
        }
        Color EvalColor(float t)
        {
            var k = m_ColorKeys;
            if (k == null || k.Length == 0) return Color.white;
            if (t <= k[0].time) return k[0].color;
            for (int i = 0; i < k.Length - 1; i++) {
                if (t <= k[i + 1].time) {
                    if (mode == GradientMode.Fixed) return k[i + 1].color;
                    float span = k[i + 1].time - k[i].time;
                    return Color.Lerp(k[i].color, k[i + 1].color, span > 0f ? (t - k[i].time) / span : 1f);
                }
            }
            return k[k.Length - 1].color;
        }
        float EvalAlpha(float t)
        {
            var k = m_AlphaKeys;
            if (k == null || k.Length == 0) return 1f;
            if (t <= k[0].time) return k[0].alpha;
            for (int i = 0; i < k.Length - 1; i++) {
                if (t <= k[i + 1].time) {
                    if (mode == GradientMode.Fixed) return k[i + 1].alpha;
                    float span = k[i + 1].time - k[i].time;
                    return Mathf.Lerp(k[i].alpha, k[i + 1].alpha, span > 0f ? (t - k[i].time) / span : 1f);
                }
            }
            return k[k.Length - 1].alpha;
        }
    }
}
