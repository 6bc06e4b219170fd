// Stand-in for Unity's renderers, camera, canvas, animator, audio and particles: nothing is drawn or played, each keeps its state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material sharedMaterial { get; set; } = new Material();
		/// <summary>
		/// Returns the shared material itself, whereas Unity's material getter creates and returns
		/// a copy for this renderer only.
		/// </summary>
		public Material material { get => sharedMaterial; set => sharedMaterial = value; }
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		/// <summary>Size of what is drawn, in local units (a sprite's is its pixels over 100).</summary>
		internal virtual Vector2 LocalSize => Vector2.one;
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector2 l = LocalSize;
				return new Bounds(transform.position, new Vector3(Math.Abs(l.x * s.x), Math.Abs(l.y * s.y), 0));
			}
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		/// <summary>
		/// Sized from the whole texture at a fixed 100 pixels per unit; Unity uses the sprite's own
		/// rect and pixelsPerUnit.
		/// </summary>
		internal override Vector2 LocalSize => sprite && sprite.texture ? new Vector2(sprite.texture.width / 100f, sprite.texture.height / 100f) : Vector2.zero;
	}

	public class LineRenderer : Renderer
	{
		readonly Dictionary<int, Vector3> positions = new Dictionary<int, Vector3>();
		public void SetPosition(int index, Vector3 position) => positions[index] = position;
	}


	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5;
		public bool orthographic { get; set; } = true;
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>()) if (c.tag == "MainCamera") return c;
				return null;
			}
		}
		public float fieldOfView { get; set; } = 60;
		/// <summary>World units a pixel spans at a depth: fixed when orthographic, growing with the depth in perspective.</summary>
		float UnitsPerPixel(float depth) => (orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * Math.PI / 360)) * 2 / Screen.height;
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float u = UnitsPerPixel(p.z);
			return new Vector3(c.x + (p.x - Screen.width / 2f) * u, c.y + (p.y - Screen.height / 2f) * u, p.z + c.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float u = UnitsPerPixel(p.z - c.z);
			return new Vector3((p.x - c.x) / u + Screen.width / 2f, (p.y - c.y) / u + Screen.height / 2f, p.z - c.z);
		}
	}

	public class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1;
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	public class Animator : Behaviour
	{
		public List<string> layers = new List<string> { "Base Layer" };
		public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
		/// <summary>A stable hash of the name, the same for a state played and one asked for.</summary>
		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (char ch in name) h = (h ^ ch) * 16777619;
				return h;
			}
		}
		public int GetLayerIndex(string layerName) => layers.IndexOf(layerName);
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
		/// <summary>
		/// The state takes effect at once, whereas in Unity GetCurrentAnimatorStateInfo still
		/// reports the old state until the animator next updates.
		/// </summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) =>
			states[Math.Max(layer, 0)] = new AnimatorStateInfo { shortNameHash = stateNameHash, normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime };
		public void SetTrigger(string name) => parameters[name] = true;
		public void SetBool(string name, bool value) => parameters[name] = value;
		public void SetFloat(string name, float value) => parameters[name] = value;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(Math.Max(layerIndex, 0), out var state) ? state : default;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		public bool mute { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop, even for a clip that does not loop, whereas Unity
		/// clears it when the clip ends.
		/// </summary>
		public void Play() => isPlaying = clip != null;
		public void Stop() => isPlaying = false;
	}


	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}
