/*
 * Stands in for the Unity engine's built-in components and assets: camera and box-collider ray casts
 * with real geometry; renderers, materials, audio, animators, particles and canvases as state only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		/// <summary>
		/// With no enabled camera tagged MainCamera this falls back to any camera; Unity's
		/// Camera.main gives null then.
		/// </summary>
		public static Camera main { get { return Object.FindObjectsOfType(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera") ?? (Camera)Object.FindObjectOfType(typeof(Camera)); } }
		float aspect { get { return (float)Screen.width / Screen.height; } }
		float tanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		public Ray ScreenPointToRay(Vector3 p) {
			float x = (p.x / Screen.width * 2 - 1) * tanHalf * aspect, y = (p.y / Screen.height * 2 - 1) * tanHalf;
			Vector3 dir = transform.rotation * new Vector3(x, y, 1);
			return new Ray(transform.position, dir);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float x = c.x / (c.z * tanHalf * aspect), y = c.y / (c.z * tanHalf);
			return new Vector3((x + 1) / 2 * Screen.width, (y + 1) / 2 * Screen.height, c.z);
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		internal override bool isEnabled { get { return enabled; } }
		/// <summary>
		/// Only BoxCollider overrides this, so other colliders are never hit by Physics.Raycast
		/// here; in Unity every collider shape takes part.
		/// </summary>
		internal virtual bool raycast(Ray ray, out RaycastHit hit) { hit = default(RaycastHit); return false; }
	}
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero, size = Vector3.one;
		internal override bool raycast(Ray ray, out RaycastHit hit) {
			hit = default(RaycastHit);
			Vector3 o = transform.InverseTransformPoint(ray.origin), s = transform.lossyScale;
			Vector3 d = transform.InverseTransformDirection(ray.direction);
			d = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = 0; float sign = 1;
			for (int i = 0; i < 3; i++) {
				float lo = center[i] - size[i] / 2, hi = center[i] + size[i] / 2;
				if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < lo || o[i] > hi) return false; continue; }
				float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
				float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
				if (near > tmin) { tmin = near; axis = i; sign = t1 < t2 ? -1 : 1; }
				tmax = Math.Min(tmax, far);
			}
			if (tmin > tmax || tmin < 0) return false;
			Vector3 n = Vector3.zero; n[axis] = sign;
			hit.point = ray.GetPoint(tmin); hit.distance = tmin; hit.collider = this;
			hit.normal = (transform.rotation * new Vector3(n.x / s.x, n.y / s.y, n.z / s.z)).normalized;
			return true;
		}
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray, out hit, float.PositiveInfinity); }
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) {
			hit = default(RaycastHit); bool found = false;
			foreach (Collider c in Object.FindObjectsOfType(typeof(Collider)))
				if (c.enabled && c.raycast(ray, out var h) && h.distance <= maxDistance && (!found || h.distance < hit.distance)) { hit = h; found = true; }
			return found;
		}
	}

	public class Texture : Object {}
	public class Texture2D : Texture {}
	public class Sprite : Object {}
	public class TextAsset : Object
	{
		public byte[] bytes;
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}
	public class Material : Object
	{
		public Color color = Color.white;
		public Vector2 mainTextureOffset;
		public Material() {}
		public Dictionary<string, float> floats = new Dictionary<string, float>();
		public void SetTextureOffset(string prop, Vector2 offset) { mainTextureOffset = offset; }
		public void SetFloat(string prop, float v) { floats[prop] = v; }
	}
	public class Renderer : Component
	{
		public bool enabled = true;
		internal override bool isEnabled { get { return enabled; } }
		Material _material;
		public Material sharedMaterial;
		/// <summary>
		/// Gives the shared material itself until one is assigned; Unity makes and returns a
		/// per-renderer copy on first read.
		/// </summary>
		public Material material { get { return _material ?? sharedMaterial; } set { _material = value; } }
	}
	public class MeshRenderer : Renderer {}
	public class SpriteRenderer : Renderer { public Sprite sprite; }
	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[0];
		public Color startColor, endColor;
		public float startWidth, endWidth;
		public void SetVertexCount(int n) { Array.Resize(ref positions, n); }
		public void SetPosition(int i, Vector3 p) { positions[i] = p; }
		public void SetColors(Color a, Color b) { startColor = a; endColor = b; }
		public void SetWidth(float a, float b) { startWidth = a; endWidth = b; }
	}
	public class TextMesh : Component { public string text = ""; }
	public class ParticleSystem : Component
	{
		public bool isPlaying;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}
	public class Light : Behaviour {}
	public class Animator : Behaviour
	{
		public string state;
		public Dictionary<string, bool> bools = new Dictionary<string, bool>();
		public void Play(string name) { state = name; }
		public void SetBool(string name, bool v) { bools[name] = v; }
	}
	public class AudioClip : Object
	{
		public float length;
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}
	public class AudioSource : Behaviour
	{
		public AudioClip clip, lastOneShot;
		public float volume = 1, time;
		public bool loop, playOnAwake;
		bool playing;
		public bool isPlaying { get { return playing; } }
		/// <summary>
		/// Playback never ends by itself here; in Unity a clip that does not loop stops at its end.
		/// </summary>
		public void Play() { playing = clip != null; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; time = 0; }
		public void PlayOneShot(AudioClip c) { lastOneShot = c; }
	}
	public class Canvas : Behaviour {}
	public class CanvasGroup : Component { public float alpha = 1; }
	public static class Gizmos
	{
		public static Color color;
		public static void DrawLine(Vector3 a, Vector3 b) {}
		public static void DrawCube(Vector3 c, Vector3 s) {}
	}
}
