/*
 * Stands in for the Unity engine's Transform and RectTransform: the parent / child tree with local
 * and world poses (world pose kept when reparenting), rotations and point transforms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal void copyPose(Transform t) { localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale; }
		internal void detach() { if (_parent != null) _parent.children.Remove(this); _parent = null; }
		internal void setParentLocal(Transform p) {
			detach();
			_parent = p;
			if (p != null) { p.children.Add(this); Engine.roots.Remove(gameObject); }
			else if (!Engine.roots.Contains(gameObject)) Engine.roots.Add(gameObject);
		}
		internal IEnumerable<Transform> selfAndDescendants() {
			yield return this;
			foreach (var c in children.ToArray()) foreach (var d in c.selfAndDescendants()) yield return d;
		}

		public Transform parent { get { return _parent; } set { SetParent(value); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (p == this || p == _parent && p != null) return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			setParentLocal(p);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
			if (wasActive && !gameObject.activeInHierarchy) Engine.deactivateTree(gameObject);
			else if (!wasActive && gameObject.activeInHierarchy) Engine.activateTree(gameObject);
		}
		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return children.Count; } }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		public Transform Find(string name) {
			foreach (var c in children) if (c.name == name) return c;
			if (name.Contains("/")) {
				var parts = name.Split(new[] { '/' }, 2);
				var first = Find(parts[0]);
				return first == null ? null : first.Find(parts[1]);
			}
			return null;
		}

		/// <summary>
		/// In this stub, lossyScale is the per-axis product of the local scales up the chain, and
		/// parent rotations are ignored. Unity builds it from the full world matrix, so under a
		/// rotated parent with non-uniform scale the two differ.
		/// </summary>
		public Vector3 lossyScale { get { var s = _parent == null ? Vector3.one : _parent.lossyScale; return Vector3.Scale(s, localScale); } }
		public Vector3 position {
			get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		/// <summary>
		/// This stub scales by lossyScale and then rotates, with no skew. Unity applies the full
		/// local-to-world matrix, which can shear when a rotated child sits under a parent with
		/// non-uniform scale. Points then land elsewhere, and the same holds for
		/// InverseTransformPoint and the world position kept by SetParent.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
		}
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Rotate(Vector3 euler, Space relativeTo = Space.Self) {
			Quaternion q = Quaternion.Euler(euler);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d, worldUp);
		}
		public void Translate(Vector3 v, Space relativeTo = Space.Self) { position += relativeTo == Space.Self ? rotation * v : v; }
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }
		/// <summary>Searches this object and its children depth first; only active objects unless includeInactive.</summary>
		public new T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type t) { return selfAndDescendants().Where(d => d.gameObject.activeInHierarchy).Select(d => d.gameObject.GetComponent(t)).FirstOrDefault(c => c != null); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return selfAndDescendants().Where(d => includeInactive || d.gameObject.activeInHierarchy).SelectMany(d => d.gameObject.components.Where(c => !c.destroyed).OfType<T>()).ToArray();
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100);
		public Vector2 offsetMin {
			get { return anchoredPosition - Vector2Scale(sizeDelta, pivot); }
			set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2Scale(d, new Vector2(1 - pivot.x, 1 - pivot.y)); }
		}
		public Vector2 offsetMax {
			get { return anchoredPosition + Vector2Scale(sizeDelta, new Vector2(1 - pivot.x, 1 - pivot.y)); }
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2Scale(d, pivot); }
		}
		static Vector2 Vector2Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
		Vector2 parentSize {
			get {
				var p = parent as RectTransform;
				return p == null ? new Vector2(Screen.width, Screen.height) : p.rect.size;
			}
		}
		public Rect rect {
			get {
				Vector2 ps = parentSize;
				float w = (anchorMax.x - anchorMin.x) * ps.x + sizeDelta.x, h = (anchorMax.y - anchorMin.y) * ps.y + sizeDelta.y;
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}
	}
}
