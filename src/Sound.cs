/*
 * Wraps a SoundEffect and plays it with a random pitch offset in the range [-pitchShift,
 * pitchShift) unless a pitch is given. Dispose releases the effect and sets it to null, which is
 * the state IsDisposed checks.
 */
using System;
using Microsoft.Xna.Framework.Audio;

namespace PENKUdroid
{
	public class Sound : IDisposable
	{
		private SoundEffect sound;
		private float pitchShift;
		protected Random random;

		public Sound(SoundEffect sound, float pitchShift)
		{
			this.sound = sound;
			this.pitchShift = pitchShift;
			this.random = new Random();
		}

		public void Play()
		{
			this.Play(1f, 0f);
		}

		public virtual void Play(float volume, float pan = 0f, float? pitch = null)
		{
			// Pitch shifting based on this.pitchShift
			if (pitch == null)
				pitch = (((float)random.NextDouble() - 0.5f) * 2f * this.pitchShift);

			// For example, with pitchShift 0.2 and NextDouble 0.75, the pitch is (0.25)*2*0.2 =
			// 0.1.
			sound.Play (volume, (float) pitch, pan);
		}

		public void Dispose()
		{
			if (this.sound != null)
				this.sound.Dispose();
			this.sound = null;
		}

		public bool IsDisposed
		{
			get
			{
				// Assigning SoundEffect after Dispose makes this false again.
				return (this.sound == null);
			}
		}

		public float PitchShift
		{
			get
			{
				return pitchShift;
			}
			set
			{
				this.pitchShift = value;
			}
		}
		public SoundEffect SoundEffect
		{
			get
			{
				return this.sound;
			}
			set
			{
				this.sound = value;
			}
		}
	}
}
