/*
 * Drives the Ani animation helpers from a Lua script and from C#, advancing the engine in fixed
 * 0.1 s frames and checking values both midway and after the tweens end. The Lua test reads the
 * script's table fields back through luaInstance, so its callbacks and setters must write into
 * self. Tween changes are tested on a running scale tween, and every helper is checked to return
 * null for a null target. Spine events are counted through a list callback across two tracks, and
 * then one registration is removed mid-run.
 */
using System.Collections.Generic;
using Calveno.Ani;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using Xunit;

namespace Calveno.Tests
{
    public class AnimationTests : LuaTest
    {
        /// <summary>
        /// Rounds seconds to whole 0.1 s frames, so Seconds(0.5f) runs 5 frames and Seconds(0.6f)
        /// runs 6. Calling 0.5 and then 0.6 puts every 1 s tween past its end at 1.1 s.
        /// </summary>
        static void Seconds(float s) => Engine.Frames((int)System.Math.Round(s / 0.1f), 0.1f);

        [Fact]
        public void TweensRunOnTheFramesWithTheirCallbacks()
        {
            var script = Script("tweens", @"
local M = { done = 0, linear = 0, eased = 0 }
local A = CS.Calveno.Ani.AnimationUtils
local function made(name) return CS.UnityEngine.GameObject(name).transform end
function M:Play()
    local count = function() self.done = self.done + 1 end
    local t = made('t')
    A.DOScale(t, 0.5, 2, 1, count)
    print('scale', t.localScale.x)
    A.DOFade(made('f'), 0, 1, count)
    A.DOFade(made('g'), 0.2, 1, 1)
    t.localPosition = CS.UnityEngine.Vector3(3, 0, 0)
    A.DOLocalMoveY(t, 100, 1, count)
    A.DOPunchPosition(made('p'), 10, 0, 0, 1)
    A.To(function() return self.linear end, function(v) self.linear = v end, 10, 1, count)
    A.To(function(v) self.eased = v end, 0, 10, 1)
end
return M");
            script.CallLuaFunction("Play", null);
            // The start scale is applied as soon as DOScale is called, before any frame has run.
            Assert.Contains("scale\t0.5", Log);
            Transform t = GameObject.Find("t").transform, f = GameObject.Find("f").transform, g = GameObject.Find("g").transform, p = GameObject.Find("p").transform;
            var tweens = script.luaInstance;

            // DOFade with a separate start value sets it at once, so g is already at 0.2 before
            // its fade to 1 begins.
            Assert.Equal(0.2f, g.GetComponent<CanvasGroup>().alpha);
            Seconds(0.5f);
            // This is halfway through the 1 s To tweens. The getter/setter form moved linearly
            // from 0 to 10 and gives 5, while the setter-only form is eased and has covered 0.75
            // of its range.
            Assert.Equal(5, tweens.Get<float>("linear"), 3);
            Assert.Equal(7.5f, tweens.Get<float>("eased"), 3);
            Assert.True(p.localPosition.x > 1);
            // No completion callback has run yet. Four tweens were given count (the scale, the
            // fade of f, the move and the linear To), and all four have fired by 1.1 s.
            Assert.Equal(0, tweens.Get<int>("done"));
            Seconds(0.6f);
            Assert.Equal(4, tweens.Get<int>("done"));
            Assert.Equal(Vector3.one * 2, t.localScale);
            Assert.Equal(0, f.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(1, g.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(new Vector3(3, 100, 0), t.localPosition);
            Assert.Equal(Vector3.zero, p.localPosition);
            Assert.Equal(10, tweens.Get<float>("linear"));
        }

        [Fact]
        public void ChangeValuesOnARunningTweenAndNullArguments()
        {
            var t = new GameObject("t").transform;
            var tween = AnimationUtils.DOScale(t, 1, 2, 1);
            // Half a second into a 1 s tween from 1 to 2. Passing true makes the current scale the
            // new start value, and the remaining time carries it to 4.
            Seconds(0.5f);
            AnimationUtils.ChangeEndValue(tween, Vector3.one * 4, true);
            Assert.Equal(t.localScale, tween.startValue);
            Seconds(1);
            Assert.Equal(Vector3.one * 4, t.localScale);
            // Giving a new start value with a 2 s duration still ends at the end value of 4 after
            // those 2 s.
            AnimationUtils.ChangeStartValue(tween, Vector3.zero, 2);
            Seconds(2);
            Assert.Equal(Vector3.one * 4, t.localScale);
            AnimationUtils.ChangeValues(tween, Vector3.one, Vector3.one * 3);
            Seconds(2);
            Assert.Equal(Vector3.one * 3, t.localScale);

            Assert.Null(AnimationUtils.DOScale(null, 1, 2, 1));
            Assert.Null(AnimationUtils.DOFade(null, 1, 1));
            Assert.Null(AnimationUtils.DOLocalMoveY(null, 1, 1));
            Assert.Null(AnimationUtils.DOPunchPosition(null, 1, 1, 1, 1));
            Assert.Null(AnimationUtils.ChangeEndValue(null, Vector3.one, false));
            Assert.Null(AnimationUtils.ChangeStartValue(null, Vector3.one));
            Assert.Null(AnimationUtils.ChangeValues(null, Vector3.one, Vector3.one));
            Assert.Null(AnimationUtils.AddSpineEvent(null, "run", s => { }));
        }

        [Fact]
        public void SpineEventsCountDownAndRemove()
        {
            var spine = new GameObject("spine").AddComponent<SkeletonGraphic>();
            var calls = new List<string>();
            // The last argument limits how often the callback runs. Over about 3 s on two tracks
            // it receives exactly run, idle and run, in that order.
            AnimationUtils.AddSpineEvent(spine, "run", calls.Add, 2);
            spine.AnimationState.SetAnimation(0, "run", true);
            spine.AnimationState.SetAnimation(1, "idle", false);
            Seconds(3.05f);
            Assert.Equal(new[] { "run", "idle", "run" }, calls);

            calls.Clear();
            var early = AnimationUtils.AddSpineEvent(spine, "run", calls.Add, 5);
            Seconds(1);
            // Removing the returned registration after 1 s stops further calls, so only one entry
            // arrives even though 5 were allowed.
            AnimationUtils.RemoveSpineEvent(spine, early);
            Seconds(2);
            Assert.Equal(new[] { "run" }, calls);
        }
    }
}
