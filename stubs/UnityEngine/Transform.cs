// Stands in for the engine's Transform: a real hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable {
		[NonSerialized] internal Vector3 _localPosition, _localScale = Vector3.one;
		[NonSerialized] internal Quaternion _localRotation = Quaternion.identity;
		[NonSerialized] internal Transform _parent;
		[NonSerialized] internal readonly List<Transform> _children = new List<Transform>();

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

		public Vector3 position {
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Here lossyScale is just the per-axis product of local scales up the chain, ignoring
		/// rotation, whereas Unity's value also reflects rotated parents.
		/// </summary>
		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 r = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
			return _parent == null ? r : _parent.TransformPoint(r);
		}
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (_parent != null) p = _parent.InverseTransformPoint(p);
			Vector3 r = Quaternion.Inverse(_localRotation) * (p - _localPosition);
			return new Vector3(Div(r.x, _localScale.x), Div(r.y, _localScale.y), Div(r.z, _localScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		static float Div(float a, float b) => b == 0f ? 0f : a / b;

		public void Translate(Vector3 v) => Translate(v, Space.Self);
		public void Translate(Vector3 v, Space space) { position += space == Space.World ? v : TransformDirection(v); }
		public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
		public void Rotate(Vector3 eulers, Space space) {
			Quaternion q = Quaternion.Euler(eulers);
			if (space == Space.Self) _localRotation = _localRotation * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
		public void Rotate(float x, float y, float z, Space space) => Rotate(new Vector3(x, y, z), space);
		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
		public void Rotate(Vector3 axis, float angle, Space space) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (space == Space.Self) _localRotation = _localRotation * q; else rotation = q * rotation;
		}

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount => _children.Count;
		public Transform GetChild(int index) => _children[index];
		/// <summary>
		/// Enumerates a copy of the child list, so reparenting inside a foreach does not disturb
		/// the loop; Unity's enumerator reads the live children by index.
		/// </summary>
		public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == _parent) return;
			for (Transform t = p; t != null; t = t._parent) if (t == this) return;
			bool wasActive = _go.activeInHierarchy;
			Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
			_parent?._children.Remove(this);
			_parent = p;
			if (p != null) p._children.Add(this);
			if (p != null && p.gameObject._asset) MarkAsset(this);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (wasActive != _go.activeInHierarchy) _go.ActivateTree(!wasActive);
		}
		internal static void MarkAsset(Transform t) { t.gameObject._asset = true; foreach (Transform c in t._children) MarkAsset(c); }

		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform found = null;
				foreach (Transform c in t._children) if (c.gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
	}
}
