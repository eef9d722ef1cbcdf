// Stand-in for UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Text, Shadow, Outline: stored values, no rendering.
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        private int m_FadeId;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // The nearest active, enabled Canvas at or above this object.
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // Unity requires a CanvasRenderer on every Graphic; here it is added on first use.
        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                if (r == null)
                {
                    r = gameObject.AddComponent<CanvasRenderer>();
                }
                return r;
            }
        }

        // Fades the CanvasRenderer's alpha over duration; at once when duration <= 0 or the object is inactive (Unity's TweenRunner rule).
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            m_FadeId++;
            CanvasRenderer r = canvasRenderer;
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                r.SetAlpha(alpha);
                return;
            }
            StartCoroutine(Fade(r, r.GetAlpha(), alpha, duration, ignoreTimeScale, m_FadeId));
        }

        private IEnumerator Fade(CanvasRenderer r, float from, float to, float duration, bool ignoreTimeScale, int id)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                if (id != m_FadeId || r == null)
                {
                    yield break;
                }
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                r.SetAlpha(from + (to - from) * Mathf.Clamp01(elapsed / duration));
                yield return null;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        // Unity stores null as "".
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        /// <summary>No font metrics here: half the font size a character.</summary>
        public float preferredWidth { get { return m_Text.Length * m_FontSize * 0.5f; } }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }
    }

    /// <summary>
    /// Shadow derives from UIBehaviour here and changes no mesh; in Unity it is a BaseMeshEffect
    /// that adds shadow vertices to its Graphic.
    /// </summary>
    public class Shadow : UIBehaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }

    public class Outline : Shadow
    {
    }
}
