// Stand-in for DOTween (namespace DG.Tweening): a small working replacement for the calls the game
// makes. Tweens move their values each frame from the Update of a DontDestroyOnLoad object; one
// whose target is destroyed is dropped.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace DG.Tweening {
	public enum Ease { OutQuad, Linear }

	public delegate void TweenCallback();

	public class Tween {
		internal Object target;
		internal float duration, delay, elapsed;
		internal bool started, killed;
		internal Ease ease = Ease.OutQuad;
		internal Action begin;
		internal Action<float> apply;
		TweenCallback onComplete, onUpdate, onKill;

		public Tween SetDelay(float delay){ this.delay = delay; return this; }
		public Tween SetEase(Ease ease){ this.ease = ease; return this; }
		public Tween OnComplete(TweenCallback action){ onComplete = action; return this; }
		public Tween OnUpdate(TweenCallback action){ onUpdate = action; return this; }
		public Tween OnKill(TweenCallback action){ onKill = action; return this; }

		public void Kill(){
			if(killed)
				return;
			killed = true;
			onKill?.Invoke();
		}

		internal virtual bool TargetGone => (object)target != null && target == null;

		internal virtual void Restart(){
			started = false;
			elapsed = 0;
		}

		/// <summary>Moves the tween on; true once it has finished.</summary>
		internal virtual bool Step(float dt){
			if(!started){
				delay -= dt;
				if(delay > 0)
					return false;
				started = true;
				begin?.Invoke();
			}
			elapsed += dt;
			float k = duration > 0 ? Mathf.Min(1, elapsed/duration) : 1;
			apply(ease == Ease.Linear ? k : k*(2 - k));
			onUpdate?.Invoke();
			if(k < 1)
				return false;
			onComplete?.Invoke();
			return true;
		}
	}

	/// <summary>Plays its tweens one after another, loops times (-1: for ever).</summary>
	public class Sequence : Tween {
		List<Tween> items = new List<Tween>();
		int index, loops = 1;

		public Sequence Append(Tween t){
			DOTween.Runner().tweens.Remove(t);
			items.Add(t);
			return this;
		}

		public Sequence SetLoops(int loops){
			this.loops = loops;
			return this;
		}

		internal override bool TargetGone => items.Exists(t => t.TargetGone);

		internal override bool Step(float dt){
			if(index < items.Count && !items[index].Step(dt))
				return false;
			if(++index < items.Count)
				return false;
			if(loops != -1 && --loops <= 0)
				return true;
			index = 0;
			items.ForEach(t => t.Restart());
			return false;
		}
	}

	public class TweenRunner : MonoBehaviour {
		internal List<Tween> tweens = new List<Tween>();

		void Update(){
			foreach(Tween t in tweens.ToArray()){
				if(t.killed || t.TargetGone){
					tweens.Remove(t);
				}else if(t.Step(Time.deltaTime)){
					tweens.Remove(t);
					t.Kill();
				}
			}
		}
	}

	public static class DOTween {
		static TweenRunner runner;

		public static void Init(){ Runner(); }

		internal static TweenRunner Runner(){
			if(runner == null){
				GameObject go = new GameObject("[DOTween]");
				Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<TweenRunner>();
			}
			return runner;
		}

		internal static T Add<T>(T tween) where T : Tween {
			Runner().tweens.Add(tween);
			return tween;
		}

		public static Sequence Sequence(){ return Add(new Sequence()); }

		public static Tween To(Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration){
			return Value(null, getter, setter, endValue, duration, Vector2.Lerp);
		}

		public static Tween To(Func<int> getter, Action<int> setter, int endValue, float duration){
			return Value(null, getter, setter, endValue, duration, (a, b, k) => (int)Math.Round(a + (b - a)*k));
		}

		/// <summary>Goes from the value at its start to endValue.</summary>
		internal static Tween Value<T>(Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp){
			T from = default;
			return Add(new Tween{ target = target, duration = duration, begin = () => from = getter(), apply = k => setter(lerp(from, endValue, k)) });
		}

		/// <summary>Goes out from the value at its start by offset(k), which is back to zero at the end.</summary>
		internal static Tween Around(Transform t, Func<Vector3> getter, Action<Vector3> setter, float duration, Func<float, Vector3> offset){
			Vector3 from = default;
			return Add(new Tween{ target = t, duration = duration, ease = Ease.Linear, begin = () => from = getter(), apply = k => setter(from + offset(k)) });
		}

		internal static int Kill(Object target){
			List<Tween> hit = Runner().tweens.FindAll(t => !t.killed && (object)t.target == target);
			hit.ForEach(t => t.Kill());
			return hit.Count;
		}
	}

	public static class ShortcutExtensions {
		public static Tween DOMove(this Transform t, Vector3 endValue, float duration){
			return DOTween.Value(t, () => t.position, v => t.position = v, endValue, duration, Vector3.Lerp);
		}

		public static Tween DOMoveX(this Transform t, float endValue, float duration){
			return DOTween.Value(t, () => t.position.x, x => t.position = new Vector3(x, t.position.y, t.position.z), endValue, duration, Mathf.LerpUnclamped);
		}

		public static Tween DOMoveY(this Transform t, float endValue, float duration){
			return DOTween.Value(t, () => t.position.y, y => t.position = new Vector3(t.position.x, y, t.position.z), endValue, duration, Mathf.LerpUnclamped);
		}

		public static Tween DOMoveZ(this Transform t, float endValue, float duration){
			return DOTween.Value(t, () => t.position.z, z => t.position = new Vector3(t.position.x, t.position.y, z), endValue, duration, Mathf.LerpUnclamped);
		}

		public static Tween DOScale(this Transform t, Vector3 endValue, float duration){
			return DOTween.Value(t, () => t.localScale, v => t.localScale = v, endValue, duration, Vector3.Lerp);
		}

		public static Tween DORotate(this Transform t, Vector3 endValue, float duration){
			return DOTween.Value(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, Vector3.Lerp);
		}

		/// <summary>
		/// Only the y angle is set, with x and z zero, so the turn stays level. DOTween's DOLookAt,
		/// with its default free axis, can also tilt.
		/// </summary>
		public static Tween DOLookAt(this Transform t, Vector3 towards, float duration){
			Vector3 d = towards - t.position;
			return t.DORotate(new Vector3(0, Mathf.Atan2(d.x, d.z)*Mathf.Rad2Deg, 0), duration);
		}

		/// <summary>
		/// elasticity is ignored here. DOTween uses it to set how far the punch swings back past
		/// the start.
		/// </summary>
		public static Tween DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato, float elasticity){
			return DOTween.Around(t, () => t.localScale, v => t.localScale = v, duration, k => punch*(Mathf.Sin(k*Mathf.PI*Math.Max(1, vibrato))*(1 - k)));
		}

		/// <summary>
		/// vibrato, randomness, snapping and fadeOut are ignored here. Offsets are fresh random
		/// values each frame, scaled down linearly to zero. DOTween uses all four arguments.
		/// </summary>
		public static Tween DOShakePosition(this Transform t, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut){
			return DOTween.Around(t, () => t.position, v => t.position = v, duration, k => new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0)*strength*(1 - k));
		}

		public static Tween DOFade(this CanvasGroup g, float endValue, float duration){
			return DOTween.Value(g, () => g.alpha, a => g.alpha = a, endValue, duration, Mathf.LerpUnclamped);
		}

		public static Tween DOColor(this Graphic g, Color endValue, float duration){
			return DOTween.Value(g, () => g.color, c => g.color = c, endValue, duration, Color.Lerp);
		}

		/// <summary>Kills the tweens that move this target.</summary>
		public static int DOKill(this Component target){
			return DOTween.Kill(target);
		}
	}
}
