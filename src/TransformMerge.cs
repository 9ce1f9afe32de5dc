/*
 * Captures a Transform's local position, scale and rotation as one value, so they can be
 * interpolated together and written back.
 */
using UnityEngine;

public struct TransformMerge {
	public Vector3 position;
	public Vector3 scale;
	public Quaternion rotation;

	public static TransformMerge From(Transform target) {
		return new TransformMerge {
			position = target.localPosition,
			rotation = target.localRotation,
			scale = target.localScale
		};
	}

	public void Apply(Transform target) {
		target.localPosition = position;
		target.localScale = scale;
		target.localRotation = rotation;
	}

	/// <summary>
	/// The Unity Lerp calls clamp rate to 0..1.
	/// </summary>
	public static TransformMerge Lerp(TransformMerge a, TransformMerge b, float rate) {
		return new TransformMerge {
			position = Vector3.Lerp(a.position, b.position, rate),
			scale = Vector3.Lerp(a.scale, b.scale, rate),
			rotation = Quaternion.Lerp(a.rotation, b.rotation, rate)
		};
	}

	/// <summary>
	/// Scale is zero, not one, so applying this collapses the target to a point.
	/// </summary>
	public static TransformMerge zero { get { return new TransformMerge {
		position = Vector3.zero,
		scale = Vector3.zero,
		rotation = Quaternion.identity
	};}}
};
