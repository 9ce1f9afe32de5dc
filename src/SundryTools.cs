using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public static class SundryTools {
	/// <summary>
	/// 将这个 GameObject 作为子对象，克隆到指定的目标下
	/// </summary>
	/// <param name="go">被克隆的对象</param>
	/// <param name="parent">父对象</param>
	/// <returns>相关副本</returns>
	public static GameObject CopyTo(this GameObject go, Transform parent) {
		var instance = UnityEngine.Object.Instantiate(go);
		// Passing false keeps the local transform values rather than the world position.
		instance.transform.SetParent(parent, false);
		return instance;
	}

	/// <summary>
	/// 将这个 GameObject 上的指定 Component 作为子对象，克隆到指定的目标下
	/// </summary>
	/// <typeparam name="T">被克隆的组件</typeparam>
	/// <param name="orig">被克隆的对象</param>
	/// <param name="parent">父对象</param>
	/// <returns>相关副本</returns>
	public static T CopyTo<T>(this T orig, Transform parent) where T : Component {
		T instance = UnityEngine.Object.Instantiate(orig);
		instance.transform.SetParent(parent, false);
		return instance;
	}

	/// <summary>
	/// 按照权重随机拿取其中的一个值
	/// </summary>
	/// <typeparam name="T">指定类型</typeparam>
	/// <param name="weight">权重集</param>
	/// <returns>随机到的值</returns>
	public static T RandomByWeight<T>(this IEnumerable<RandomWeight<T>> weight) {
		var weights = new List<RandomWeight<T>>(weight);
		if (weights.Count == 0) {
			return default(T);
		}
		// The int overload excludes the upper bound: weights 1 and 3 give 0 to 3, where 0 picks
		// the first and 1 to 3 the second.
		int randVal = UnityEngine.Random.Range(0, weights.Sum(w => w.weight));
		foreach (var w in weights) {
			if (randVal < w.weight) {
				return w.target;
			}
			randVal -= w.weight;
		}
		// Reached when no weight exceeds the running value, as when all weights are zero.
		return weights[0].target;
	}

	/// <summary>
	/// 为事件触发器追加回调
	/// </summary>
	/// <param name="trigger">事件触发器</param>
	/// <param name="type">事件类型</param>
	/// <param name="callback">追加的回调</param>
	public static void AddTrigger(this EventTrigger trigger, EventTriggerType type, UnityAction callback) {
		// Drops the event data and calls the parameterless callback.
		trigger.AddTrigger(type, (_event) => callback());
	}

	/// <summary>
	/// 为事件触发器追加回调
	/// </summary>
	/// <param name="trigger">事件触发器</param>
	/// <param name="type">事件类型</param>
	/// <param name="callback">追加的回调</param>
	public static void AddTrigger(this EventTrigger trigger, EventTriggerType type, UnityAction<BaseEventData> callback) {
		var callFunc = new EventTrigger.TriggerEvent();
		callFunc.AddListener(callback);
		// Adds a new entry on each call, even for a type already present.
		trigger.triggers.Add(new EventTrigger.Entry { eventID = type, callback = callFunc });
	}

	/// <summary>
	/// 帧追踪，用于追踪每帧过去的时间比例
	/// </summary>
	/// <param name="span">追踪的时间长度</param>
	/// <returns>每一帧，时间的过去比例，取值范围 (0, 1]</returns>
	public static IEnumerable<float> Frames(float span) {
		var startTime = Time.time;
		while (true) {
			float pass;
			// Time.time is fixed within a frame, so the caller must advance frames between steps
			// or the same value repeats.
			if ((pass = Time.time - startTime) >= span) {
				break;
			}
			yield return pass / span;
		}
		yield return 1;
	}
}
