// Stand-in for the engine's audio and animation clocks (UnityEngine), written from the calls in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal int lengthSamples, channels = 1, frequency = 1;
		internal float[] data; // interleaved samples; null until SetData

		AudioClip() {}

		public float length => frequency > 0 ? (float)lengthSamples / frequency : 0;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.lengthSamples = lengthSamples;
			c.channels = channels;
			c.frequency = frequency;
			return c;
		}

		public bool SetData(float[] data, int offsetSamples)
		{
			if (this.data == null)
				this.data = new float[lengthSamples * channels];
			int start = offsetSamples * channels;
			int n = Math.Min(data.Length, this.data.Length - start);
			if (n > 0)
				Array.Copy(data, 0, this.data, start, n);
			return true;
		}
	}

	public class AudioSource : Behaviour
	{
		// Every source made; AudioListener mixes the ones playing.
		internal static readonly List<AudioSource> live = new List<AudioSource>();

		bool playing;

		public AudioSource() { live.Add(this); }

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1;
		public float volume { get; set; } = 1;
		public float spatialBlend { get; set; }
		public float time { get; set; }
		public bool isPlaying => playing && clip != null;

		public void Play()
		{
			time = 0;
			playing = clip != null;
		}

		public void Stop()
		{
			playing = false;
			time = 0;
		}

		// Audio runs on real time, at the source's pitch.
		internal override void EngineUpdate()
		{
			if (!playing || !enabled)
				return;
			if (clip == null)
			{
				playing = false;
				return;
			}
			float len = clip.length;
			time += Time.unscaledDeltaTime * pitch;
			if (time >= len)
			{
				if (loop && len > 0)
					time %= len;
				else
				{
					playing = false;
					time = 0;
				}
			}
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1;

		// Mixes, from each playing source's current position on, the samples of the clips that carry them.
		public static void GetOutputData(float[] samples, int channel)
		{
			Array.Clear(samples, 0, samples.Length);
			AudioSource.live.RemoveAll(s => s == null);
			foreach (AudioSource s in AudioSource.live)
			{
				AudioClip c = s.clip;
				if (!s.isPlaying || !s.enabled || !s.gameObject.activeInHierarchy || c == null || c.data == null || c.lengthSamples <= 0)
					continue;
				int ch = channel < c.channels ? channel : 0;
				int pos = (int)(s.time * c.frequency);
				for (int k = 0; k < samples.Length; k++)
				{
					int i = pos + k;
					if (i >= c.lengthSamples)
					{
						if (!s.loop)
							break;
						i %= c.lengthSamples;
					}
					samples[k] += c.data[i * c.channels + ch] * s.volume;
				}
			}
			for (int k = 0; k < samples.Length; k++)
				samples[k] *= volume;
		}
	}

	public class AnimationClip : Object
	{
		internal float clipLength; // set by the host: a blank clip has a length and no curves

		public AnimationClip() {}

		public float length => clipLength;
	}

	[Serializable]
	public class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; set; }
		public float length => clip != null ? clip.length : 0;
		public float speed { get; set; } = 1;
		public float time { get; set; }
		public float weight { get; set; }
		public bool enabled { get; set; }
	}

	// Legacy animation: one state per clip; a playing state's time runs at its speed until the clip's length.
	public class Animation : Behaviour
	{
		AnimationClip defaultClip;
		List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip
		{
			get => defaultClip;
			set
			{
				defaultClip = value;
				if (value != null && this[value.name] == null)
					states.Add(new AnimationState { name = value.name, clip = value });
			}
		}

		public AnimationState this[string name] => states.Find(s => s.name == name);

		public bool isPlaying => states.Exists(s => s.enabled);

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = this[newName];
			if (s == null)
				states.Add(new AnimationState { name = newName, clip = clip });
			else
				s.clip = clip;
		}

		public bool Play()
		{
			AnimationState s = defaultClip != null ? this[defaultClip.name] : null;
			if (s == null)
				return false;
			StopOthers(s);
			s.time = 0;
			s.weight = 1;
			s.enabled = true;
			return true;
		}

		public void CrossFade(string animation, float fadeLength)
		{
			AnimationState s = this[animation];
			if (s == null)
				return;
			StopOthers(s);
			s.weight = 1;
			s.enabled = true;
		}

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState s = this[animation];
			if (s == null)
				return;
			s.weight = targetWeight;
			s.enabled = true;
		}

		void StopOthers(AnimationState keep)
		{
			foreach (AnimationState o in states)
				if (o != keep && o.enabled)
				{
					o.enabled = false;
					o.time = 0;
				}
		}

		internal override void EngineUpdate()
		{
			if (!enabled)
				return;
			foreach (AnimationState s in states)
			{
				if (!s.enabled)
					continue;
				float d = Time.deltaTime * s.speed;
				s.time += d;
				if (d > 0 && s.time >= s.length)
				{
					s.enabled = false;
					s.time = 0;
				}
			}
		}
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
	}

	// Mecanim: output only; remembers the clip last played on each layer.
	public class Animator : Behaviour
	{
		internal List<AnimationClip> clips = new List<AnimationClip>(); // set by the host
		AnimationClip[] layerClips = new AnimationClip[0];

		public float speed { get; set; } = 1;

		public void Play(string stateName, int layer, float normalizedTime)
		{
			AnimationClip c = clips.Find(x => x != null && x.name == stateName);
			if (c == null)
				return;
			if (layer >= layerClips.Length)
				Array.Resize(ref layerClips, layer + 1);
			layerClips[layer] = c;
		}

		// Nothing is posed here, so the weights have no effect.
		public void SetLayerWeight(int layerIndex, float weight) { }

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			if (layerIndex < layerClips.Length && layerClips[layerIndex] != null)
				return new[] { new AnimatorClipInfo { clip = layerClips[layerIndex] } };
			return new AnimatorClipInfo[0];
		}
	}
}
