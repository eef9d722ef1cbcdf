// Stand-in for DOTween's shortcut extension methods (DG.Tweening.ShortcutExtensions and the UI module) the game calls on
// Transform, RectTransform, ScrollRect, Text and Component.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Every snapping argument in this stub is ignored, unlike DOTween, where snapping set to true
    /// rounds the tweened values to whole numbers.
    /// </summary>
    public static class ShortcutExtensions
    {
        static Tweener Make(object target, float duration, Func<Action<float>> startup)
        {
            return DOTween.Add(new Tweener(target, duration, startup));
        }

        static Vector3 Lerp(Vector3 a, Vector3 b, float e)
        {
            return a + (b - a) * e;
        }

        static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f)
            {
                d -= 360f;
            }
            else if (d < -180f)
            {
                d += 360f;
            }
            return d;
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () =>
            {
                Vector3 start = target.position;
                return e => target.position = Lerp(start, endValue, e);
            });
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () =>
            {
                float start = target.position.x;
                return e =>
                {
                    Vector3 p = target.position;
                    p.x = start + (endValue - start) * e;
                    target.position = p;
                };
            });
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                return e => target.localPosition = Lerp(start, endValue, e);
            });
        }

        // Blendable: moves by the change since the last step, so several can run on one transform.
        public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () =>
            {
                float last = 0f;
                return e =>
                {
                    target.position = target.position + byValue * (e - last);
                    last = e;
                };
            });
        }

        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () =>
            {
                float last = 0f;
                return e =>
                {
                    target.localPosition = target.localPosition + byValue * (e - last);
                    last = e;
                };
            });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return e => target.localScale = Lerp(start, endValue, e);
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, duration, () =>
            {
                Vector3 start = target.rotation.eulerAngles;
                Vector3 change = new Vector3(DeltaAngle(start.x, endValue.x), DeltaAngle(start.y, endValue.y), DeltaAngle(start.z, endValue.z));
                return e => target.rotation = Quaternion.Euler(start + change * e);
            });
        }

        // Shakes in x/y around the start position, weaker towards the end when fadeOut; ends where it started.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10,
            float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            // The randomness argument is ignored here. The shake points come from a generator
            // seeded with the target's instance id, so a transform repeats the same path for the
            // same duration and vibrato; DOTween uses randomness to vary each shake direction and
            // draws fresh random values.
            return Make(target, duration, () =>
            {
                Vector3 start = target.localPosition;
                Vector3[] points = ShakePoints(duration, vibrato, fadeOut, strength, target.GetInstanceID(), true);
                return e => target.localPosition = start + Along(points, e);
            });
        }

        // Shakes the z rotation around the start rotation; ends where it started.
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10,
            float randomness = 90f, bool fadeOut = true)
        {
            return Make(target, duration, () =>
            {
                Vector3 start = target.localRotation.eulerAngles;
                // Here too randomness is ignored, and the path is fixed by the target's instance
                // id, unlike DOTween's freshly random shakes.
                Vector3[] points = ShakePoints(duration, vibrato, fadeOut, strength, target.GetInstanceID(), false);
                return e => target.localRotation = Quaternion.Euler(start + Along(points, e));
            });
        }

        // Springs the scale out by punch and back, vibrato times, settling at the start scale.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            // Elasticity is ignored, so the scale always swings past the start in both directions.
            // This is what DOTween does only with elasticity 1; lower values there shorten the
            // swing back beyond the start.
            return Make(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return e => target.localScale = start + punch * ((float)Math.Sin(e * Math.PI * Math.Max(vibrato, 1)) * (1f - e));
            });
        }

        // Moves to endValue in numJumps hops of height jumpPower (a Sequence, as in DOTween).
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            int jumps = Math.Max(numJumps, 1);
            Tweener move = Make(target, duration, () =>
            {
                Vector3 start = target.position;
                return e =>
                {
                    float hop = e * jumps % 1f;
                    if (e >= 1f)
                    {
                        hop = 0f;
                    }
                    target.position = Lerp(start, endValue, e) + Vector3.up * (jumpPower * 4f * hop * (1f - hop));
                };
            }).SetEase(Ease.Linear);
            return DOTween.Sequence().Append(move);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () =>
            {
                float start = target.anchoredPosition.x;
                return e => target.anchoredPosition = new Vector2(start + (endValue - start) * e, target.anchoredPosition.y);
            });
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () =>
            {
                float start = target.anchoredPosition.y;
                return e => target.anchoredPosition = new Vector2(target.anchoredPosition.x, start + (endValue - start) * e);
            });
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, duration, () =>
            {
                float start = target.horizontalNormalizedPosition;
                return e => target.horizontalNormalizedPosition = start + (endValue - start) * e;
            });
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return Make(target, duration, () =>
            {
                float start = target.color.a;
                return e =>
                {
                    Color c = target.color;
                    c.a = start + (endValue - start) * e;
                    target.color = c;
                };
            });
        }

        // Kills the tweens whose target is this component; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.KillTarget(target, complete);
        }

        static Vector3[] ShakePoints(float duration, int vibrato, bool fadeOut, float strength, int seed, bool inPlane)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            System.Random random = new System.Random(seed);
            Vector3[] points = new Vector3[count + 1];
            for (int i = 1; i < count; i++)
            {
                float s = fadeOut ? strength * (1f - (float)i / count) : strength;
                double angle = random.NextDouble() * Math.PI * 2;
                points[i] = inPlane
                    ? new Vector3((float)Math.Cos(angle) * s, (float)Math.Sin(angle) * s, 0f)
                    : new Vector3(0f, 0f, (float)Math.Cos(angle) * s);
            }
            return points;
        }

        static Vector3 Along(Vector3[] points, float e)
        {
            float f = Math.Max(0f, Math.Min(1f, e)) * (points.Length - 1);
            int i = Math.Min((int)f, points.Length - 2);
            return Lerp(points[i], points[i + 1], f - i);
        }
    }
}
