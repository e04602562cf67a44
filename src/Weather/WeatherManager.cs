/*
 * Runs weather effects one at a time from the effects array. Each Update ends a finished effect,
 * picks the next allowed one in cyclic order, advances its clock and blends its global shader
 * floats and material floats from default toward target values, keeping its particle object ahead
 * of the vehicle by its velocity. WeatherFinishedInitiation, when called, can start particles
 * meant for that phase and turn on the wipers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Weather
{
	public class WeatherManager : MonoBehaviour
	{
		private static WeatherManager instance;

		public WeatherEffect[] effects;
		public ParticleSystem sceneParticles;
		public AudioSource sceneAudioSource;
		/// <summary>
		/// Materials in this set are skipped by Apply, both while an effect runs and when it is
		/// reset.
		/// </summary>
		public HashSet<Material> pausedMaterialChanged = new HashSet<Material>();

		private WeatherEffect mCurrent;
		private WeatherEffect mLast;
		/// <summary>
		/// -1 makes the first search begin at index 0.
		/// </summary>
		private int mIndex = -1;
		private float mEffectTime;
		private GameObject mParticles;

		public static WeatherManager GetInstance()
		{
			return instance;
		}

		void Awake()
		{
			instance = this;
		}

		void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}

		void Update()
		{
			if (mCurrent != null && mCurrent.IsFinished())
			{
				StopEffect(mCurrent);
				mLast = mCurrent;
				mCurrent = null;
			}

			if (mCurrent == null)
				StartNextEffect();

			if (mCurrent == null)
				return;

			mEffectTime += Time.deltaTime;
			mCurrent.WeatherUpdate(Time.deltaTime);
			Apply(mCurrent, mEffectTime);

			if (mParticles != null)
				mParticles.transform.position = MGVehicleNavigator.vehiclePosition + MGVehicleNavigator.vehicleVelocity * mCurrent.particlesVelocityOffset;
		}

		void StartNextEffect()
		{
			for (int i = 1; i <= effects.Length; i++)
			{
				int index = (mIndex + i) % effects.Length;
				WeatherEffect effect = effects[index];
				// The effect that just ended is skipped unless it can loop, and time-dependent
				// effects must accept the profile's total minutes; if none qualifies, mCurrent
				// stays null and the search repeats next frame.
				if ((effect == mLast && !effect.canLoop) ||
					(effect.dependsOnTimeOfDay && !effect.CanStartInCurrentTime(GameController.Instance.currentProfile.profileData.totalMinutes)))
					continue;

				mIndex = index;
				mCurrent = effect;
				mEffectTime = 0f;
				// A repeat of the last effect is recycled instead of being initialised again.
				if (effect == mLast)
					effect.Recycle();
				else
					effect.Init(sceneParticles, sceneAudioSource);

				if (effect.particleSpawnTime == WeatherEffect.WeatherPhase.BEGIN)
					StartParticles(effect);
				return;
			}
		}

		public void WeatherFinishedInitiation(WeatherEffect effect)
		{
			if (effect.particleSpawnTime == WeatherEffect.WeatherPhase.ITERATION)
				StartParticles(effect);

			if (effect.useWipers)
				HudEvents.GetInstance().TurnOnWipers();
		}

		void StartParticles(WeatherEffect effect)
		{
			// Only one particle object exists at a time; a start while one is alive is ignored.
			if (effect.particles != null && mParticles == null)
				mParticles = Instantiate(effect.particles);
		}

		void StopEffect(WeatherEffect effect)
		{
			// Time -1 drives each blend with a delay of zero or more back to its default value.
			Apply(effect, -1f);

			if (mParticles != null)
				Destroy(mParticles);
			mParticles = null;

			if (effect.useWipers)
				HudEvents.GetInstance().TurnOffWipers();
		}

		void Apply(WeatherEffect effect, float time)
		{
			if (effect.globalShaderEffects != null)
			{
				foreach (WeatherEffect.GlobalShaderChanges change in effect.globalShaderEffects)
					Shader.SetGlobalFloat(change.variableName, Mathf.Lerp(change.defaultValue, change.value, Progress(time, 0f, change.changeTime)));
			}

			if (effect.materialEffects != null)
			{
				foreach (WeatherEffect.MaterialEffects change in effect.materialEffects)
				{
					if (change.material != null && !pausedMaterialChanged.Contains(change.material))
						change.material.SetFloat(change.variableName, Mathf.Lerp(change.defaultValue, change.value, Progress(time, change.effectDelay, change.changeTime)));
				}
			}
		}

		/// <summary>
		/// Fraction of the change done: time 3, delay 1, length 4 gives 0.5; a zero length jumps
		/// from 0 to 1 once the delay is reached.
		/// </summary>
		static float Progress(float time, float delay, float length)
		{
			if (length > 0f)
				return Mathf.Clamp01((time - delay) / length);
			return time >= delay ? 1f : 0f;
		}
	}
}
