/*
 * Wrappers over DOTween and Spine for common UI animations: scaling, fading through a CanvasGroup,
 * vertical moves, punches, retargeting running tweens and generic float tweens. Each returns the
 * tween it creates, or null when the target is null. An optional callback runs when the tween
 * completes. The Spine helpers subscribe to a SkeletonGraphic's completion event and unsubscribe
 * themselves after a set number of matching completions.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Spine;
using Spine.Unity;
using UnityEngine;


namespace Calveno.Ani
{
    public class AnimationUtils
    {
        /// <summary>
        /// Resets the transform to a uniform scale of startValue before tweening, so the animation
        /// always starts from that size. For example, 0 to 1 pops the object in from nothing.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(Transform transform, float startValue, float endValue, float duration, System.Action callback = null)
        {
            if (transform != null)
            {
                transform.localScale = Vector3.one * startValue;
                var tween = transform.DOScale(endValue, duration);
                if (callback != null)
                {
                    tween.onComplete += () =>
                    {
                        callback();
                    };
                }
                return tween;
            }
            return null;
        }
        /// <summary>
        /// Passes NaN as the start value, which the four-argument overload reads as "keep the
        /// current alpha". The callback is attached only when a tween was actually created.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(Transform transform, float endValue, float duration, System.Action callback = null)
        {
            var tween = DOFade(transform, float.NaN, endValue, duration);
            if (callback != null && tween != null)
            {
                tween.onComplete += () =>
                {
                    callback();
                };
            }
            return tween;
        }

        /// <summary>
        /// Fades through a CanvasGroup, adding one to the object when it has none, so the alpha
        /// change applies to the whole hierarchy under the transform.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> DOFade(Transform transform, float startValue, float endValue, float duration)
        {
            if (transform != null)
            {
                var canvasGroup = transform.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = transform.gameObject.AddComponent<CanvasGroup>();
                }
                if (canvasGroup != null)
                {
                    // NaN is the marker for "no start value"; any real number, including 0,
                    // overwrites the alpha before the tween begins.
                    if (!float.IsNaN(startValue))
                    {
                        canvasGroup.alpha = startValue;
                    }
                    return canvasGroup.DOFade(endValue, duration);
                }
            }
            return null;
        }


        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(Transform transform, float endValue, float duration, System.Action callback = null, bool snapping = false)
        {
            if (transform != null)
            {
                var tween = transform.DOLocalMoveY(endValue, duration, snapping);
                if (callback != null)
                {
                    tween.onComplete += () =>
                    {
                        callback();
                    };
                }
                return tween;
            }
            return null;
        }

        /// <summary>
        /// Uses vibrato 1 and elasticity 1, so the object makes one overshoot along the given
        /// offset and returns, with no snapping.
        /// </summary>
        public static Tweener DOPunchPosition(Transform transform, float x, float y, float z, float duration)
        {
            if (transform != null)
            {
                return transform.DOPunchPosition(new Vector3(x, y, z), duration, 1, 1f, false);
            }
            return null;
        }

        /// <summary>
        /// Thin null-guarded wrappers over DOTween's ChangeEndValue, ChangeStartValue and
        /// ChangeValues for Vector3 tweens; each returns null when no tweener is given.
        /// </summary>
        public static Tweener ChangeEndValue(TweenerCore<Vector3, Vector3, VectorOptions> tweener, Vector3 newEndValue, bool snapStartValue)
        {
            if(tweener!=null)
            {
                return tweener.ChangeEndValue(newEndValue, snapStartValue);
            }
            return null;
        }
        /// <summary>
        /// In DOTween, a newDuration of zero or below keeps the tween's current duration, so the
        /// default of -1 only changes values.
        /// </summary>
        public static Tweener ChangeStartValue(TweenerCore<Vector3, Vector3, VectorOptions> tweener, Vector3 newStartValue, float newDuration = -1)
        {
            if(tweener!=null)
            {
                return tweener.ChangeStartValue(newStartValue, newDuration);
            }
            return null;
        }

        public static Tweener ChangeValues(TweenerCore<Vector3, Vector3, VectorOptions> tweener, Vector3 newStartValue, Vector3 newEndValue, float newDuration = -1)
        {
            if(tweener!=null)
            {
                return tweener.ChangeValues(newStartValue, newEndValue, newDuration);
            }
            return null;
        }
         

        /// <summary>
        /// Tweens a value read through getter toward endValue with linear easing, overriding
        /// DOTween's default ease.
        /// </summary>
        public static TweenerCore<float, float, FloatOptions> To(DG.Tweening.Core.DOGetter<float> getter, 
            DG.Tweening.Core.DOSetter<float> setter, float endValue, float duration, System.Action callback = null)
        {
            var tween = DOTween.To(getter, setter, endValue, duration);
            tween.SetEase(Ease.Linear);
            if (callback != null)
            {
                tween.onComplete += () =>
                {
                    callback();
                };
            }
            return tween;
        }
        /// <summary>
        /// Tweens from an explicit start value instead of reading one, and leaves the default ease
        /// in place, unlike the getter overload.
        /// </summary>
        public static Tweener To(DG.Tweening.Core.DOSetter<float> setter, float startVaue, float endValue, float duration,
            System.Action callback = null)
        {
            var tween = DOTween.To(setter, startVaue, endValue, duration);
            if (callback != null)
            {
                tween.onComplete += () =>
                {
                    callback();
                };
            }
            return tween;
        }





        /// <summary>
        /// Runs callback on every Complete event of the skeleton's AnimationState, on any track.
        /// Only completions whose entry string equals animationName count down callbackCount. For
        /// example, with a count of 2, the handler unsubscribes after the second matching
        /// completion. It returns null without subscribing when spine or callback is null or the
        /// count is not positive.
        /// </summary>
        public static Spine.AnimationState.TrackEntryDelegate AddSpineEvent(SkeletonGraphic spine, string animationName, System.Action<string> callback = null, int callbackCount = 1)
        {
            // The variable is declared before the lambda so the lambda can capture it and remove
            // itself from the event.
            Spine.AnimationState.TrackEntryDelegate deleate = null;
            if (spine != null && callbackCount > 0 && callback != null)
            {
                deleate = (entry) =>
                {
                    if (animationName == entry.ToString())
                    {
                        callbackCount--;
                    }
                    if (callback != null)
                    {
                        callback(entry.ToString());
                    }
                    if (callbackCount == 0)
                    {
                        spine.AnimationState.Complete -= deleate;
                    }
                };
                // The returned delegate lets the caller detach early with RemoveSpineEvent before
                // the count runs out.
                spine.AnimationState.Complete += deleate;
            }
            return deleate;
        }

        public static void RemoveSpineEvent(SkeletonGraphic spine, Spine.AnimationState.TrackEntryDelegate deleate)
        {
            if (spine != null && deleate != null)
            {
                spine.AnimationState.Complete -= deleate;
            }
        }
    }
}
