// Stand-in for the Unity engine: cameras with their projections, renderers, materials, line
// renderers, textures, sounds (no sound is played) and ray casts against sphere colliders. Nothing
// is drawn: each part keeps what it is given, so the host and the tests can read it back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Textures, clips, materials and renderers only store what is set on them; the camera maps
	/// between world, viewport and screen from its transform and the Screen size, which Physics
	/// uses through Ray.
	/// </summary>
	public class Texture2D : Texture
	{
		public int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; name = "texture"; }
		public Texture2D(string name) { this.name = name; }
	}

	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioSource : Behaviour
	{
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
		Dictionary<string, float> floats = new Dictionary<string, float>();

		public Material() { name = "material"; }
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			textures = new Dictionary<string, Texture2D>(source.textures);
			floats = new Dictionary<string, float>(source.floats);
		}

		public Texture2D mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetTexture(string propertyName, Texture2D texture) { textures[propertyName] = texture; }
		public Texture2D GetTexture(string propertyName) { Texture2D t; return textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float f; return floats.TryGetValue(propertyName, out f) ? f : 0f; }
	}

	public class Texture : Object { }

	public class Renderer : Component
	{
		public bool enabled = true;
		/// <summary>
		/// A plain field shared by whoever reads it, whereas Unity's renderer.material gives the
		/// renderer its own copy of the material on first access.
		/// </summary>
		public Material material = new Material();
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[2];
		public Color startColor = Color.white, endColor = Color.white;

		public void SetVertexCount(int count) { Array.Resize(ref positions, count); }
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;

		// The enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.gameObjects)
				{
					if (go.tag != "MainCamera" || !go.inScene) continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		float aspect { get { return (float)Screen.width / Screen.height; } }
		float HalfHeight(float depth) { return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f); }

		// x and y from 0 to 1 across the view, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = HalfHeight(local.z);
			if (h == 0) h = 1e-6f;
			return new Vector3(0.5f + local.x / (h * aspect) / 2f, 0.5f + local.y / h / 2f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 viewport)
		{
			float h = HalfHeight(viewport.z);
			Vector3 local = new Vector3((viewport.x * 2f - 1f) * h * aspect, (viewport.y * 2f - 1f) * h, viewport.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
		}

		public Ray ScreenPointToRay(Vector3 screen)
		{
			Vector3 viewport = new Vector3(screen.x / Screen.width, screen.y / Screen.height, 1f);
			Vector3 through = ViewportToWorldPoint(viewport);
			if (orthographic)
				return new Ray(through - transform.forward, transform.forward);
			// The perspective ray starts at the camera's position, whereas Unity starts it on the
			// near clip plane.
			return new Ray(transform.position, through - transform.position);
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct RaycastHit
	{
		public Collider collider;
		public Vector3 point;
		public float distance;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
	}

	public static class Physics
	{
		// The nearest sphere collider in the scene that the ray meets.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			float best = float.MaxValue;
			foreach (GameObject go in Engine.gameObjects)
			{
				SphereCollider s = go.GetComponent<SphereCollider>();
				if (s == null || !s.enabled || !go.inScene) continue;
				Vector3 scale = go.transform.lossyScale;
				float r = s.radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
				Vector3 toCentre = go.transform.TransformPoint(s.center) - ray.origin;
				float along = Vector3.Dot(toCentre, ray.direction);
				float offSquared = Vector3.Dot(toCentre, toCentre) - along * along;
				if (offSquared > r * r) continue;
				float half = (float)Math.Sqrt(r * r - offSquared);
				// A ray that starts inside a sphere hits its far side here (along + half), whereas
				// Unity's raycast does not detect a collider the ray starts inside.
				float distance = along - half >= 0 ? along - half : along + half;
				if (distance < 0 || distance >= best) continue;
				best = distance;
				hitInfo.collider = s;
				hitInfo.distance = distance;
				hitInfo.point = ray.GetPoint(distance);
			}
			return hitInfo.collider != null;
		}
	}
}
