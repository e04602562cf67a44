using UnityEngine;
using System;

namespace Weather
{
	// definer of atmospheric conditions such as fog, rain, snow etc..
	// this class can be used to modify atmospheric conditions, but
	// the weather manager is prefered as its used to manage this class
	public class WeatherEffect : ScriptableObject
	{
		[Header ("Duration")]
		// How fast should effect trasition from previous one.
		// Essentially how fast will fog, lighting and clouds change
		[Tooltip("How fast should effect trasition from previous one. Essentially how fast will fog, lighting and clouds change")]
		public float beginingLength = 5;
		// How long should effect last after it has finished begining phase.
		// Value is random between this and 'iterationMaxLength'
		[Tooltip("How long should effect last after it has finished begining phase. Value is random between this and 'iterationMaxLength'")]
		public float iterationMinLength = 30;
		// How long should effect last after it has finished begining phase.
		// Value is random between this and 'iterationMinLength'
		[Tooltip("How long should effect last after it has finished begining phase. Value is random between this and 'iterationMinLength'")]
		public float iterationMaxLength = 30;
		/// <summary>
		/// Rolled in Init uniformly between the two limits, e.g. 20 and 40 with Random.value 0.25
		/// gives 25 seconds. Swapped limits still give a value between them.
		/// </summary>
		private float iterationLength = 30;

		private bool _hasBegun;
		private bool _hasEnded;
		private float _timer;
		private float _currentPhaseTimer;
		/// <summary>
		/// Progress from 0 to 1 through the beginning phase; SetIterationPercent only works once
		/// this is 1.
		/// </summary>
		public float beginingPercent;

		[Header("Effects")]
		[Tooltip("During which phase should particles spawn")]
		public WeatherPhase particleSpawnTime = WeatherPhase.ITERATION;
		[Tooltip("can this effect be played more than once")]
		public bool canLoop;
		[Tooltip("What particles should be played during the Effect (rain, snow etc.)")]
		public GameObject particles;
		[Tooltip("Weather Manager can add an offset to the particle system based on how fast is followed rigidbody moving. Usefull for world space particles")]
		public float particlesVelocityOffset;
		[Tooltip("How long (in seconds) should it take for particles to reach full emmision")]
		public float particleEaseSpeed;
		public bool useWipers;
		[Tooltip("What sound should be played during the Effect")]
		public AudioClip soundToLoop;

		// EFFECT'S AVAILIBE TIME OF LIFE
		[Header("Time settings")]
		[Tooltip("Should occurance of this effect depend on accual time of day")]
		public bool dependsOnTimeOfDay; // can this weather effect spawn over the course of a day
		[Tooltip("What time should this effect start occuring")]
		public float availableTimeSpanStart = 0; // what time start of day should this effect start to be avaliable
		/// <summary>
		/// Both bounds are minutes of the day, with 1440 being 24 times 60.
		/// </summary>
		[Tooltip("What time should this effect stop occuring")]
		public float availableTimeSpanEnd = 1440; // what time start of day should this effect stop being avaliable

		[Tooltip("Eg. to render road wet during rain")]
		public MaterialEffects[] materialEffects; // what variable should be changed, how long should it take, towards what value etc.

		[Tooltip("Eg. to render road wet during rain")]
		public GlobalShaderChanges[] globalShaderEffects; // what variable should be changed, how long should it take, towards what value etc.

		// used to set the parameters the cloud shader (if any)
		[Serializable]
		public struct CloudSettings{
			[Range(0,1)]
			[Tooltip("Transparency")]
			public float density;
			[Range(-0.5f, 0.5f)]
			public float contrast;
			public Vector2 speed;
			public float cutout;
			[Tooltip("How close to the ground clouds seem to be")]
			public float size;
		}

		public CloudSettings cloudSettings;

		// use for changing fog
		[Serializable]
		public struct FogSettings{
			public Color color;
			public float density;
			public float skyboxMaxFogLimit;
			public float skyboxMinFogLimit;
		}

		public bool overrideFog;
		[Tooltip("What color and density should fog be during the Effect - Dayt time")]
		public FogSettings daytimeFog;
		[Tooltip("What color and density should fog be during the Effect - Night time")]
		public FogSettings nighttimeFog;

		[Serializable]
		public struct LightSettings{
			//day
			[Header("Day")]
			public Color ambientSkyDay;
			public Color ambientEquilatorDay;
			public Color ambientGroundDay;
			//night
			[Header("Night")]
			public Color ambientSkyNight;
			public Color ambientEquilatorNight;
			public Color ambientGroundNight;
		}

		public bool overrideAmbientLight;
		public LightSettings ambientLightSettings;

		public bool overrideSunLight;
		public Gradient sunLightSettings;

		public bool environmentUseLights;

		[Serializable]
		public struct GlobalShaderChanges{
			[Tooltip("Ask your friendly neighbourhood programist about details")]
			public string variableName; // which variable should be changed
			public float value; // towards what value
			[Tooltip("How long should it take to change this variable")]
			public float changeTime; // how long should it take - use it if you don't want the effect to spawn instadly - fog value is taken from then from other variables
			[HideInInspector]
			public float defaultValue;
		}

		[Serializable]
		public struct MaterialEffects{
			public Material material; // material that should be changed
			[Tooltip("Ask your friendly neighbourhood programist about details")]
			public string variableName; // which variable should be changed
			public float value; // towards what value
			[Tooltip("How long should it take to change this variable")]
			public float changeTime; // how long should it take - use it if you don't want the effect to spawn instadly - fog value is taken from then from other variables
			[HideInInspector]
			public float defaultValue; // default value of the variable
			[Tooltip("How long after choosing this effect should materials change")]
			public float effectDelay; // should the material change instantly or with a small delay
		}

		public enum WeatherPhase {BEGIN, ITERATION};

		public ParticleSystem sceneParticleSystem;
		public AudioSource sceneAudioSource;

		private WeatherPhase _currentPhase;

		public Color debugColor;

		// sets the appropriate variables to appropriate conditions
		public void Init(ParticleSystem sceneParticles = null, AudioSource sceneAudioSource = null)
		{
			// Runtime state lives on the asset itself, so it is reset here before each play of the
			// effect.
			_hasBegun = false;
			_hasEnded = false;
			_timer = 0;
			_currentPhaseTimer = 0;
			beginingPercent = 0;
			this.sceneAudioSource = sceneAudioSource;
			if (sceneAudioSource != null){
				sceneAudioSource.clip = soundToLoop;
			}
			sceneParticleSystem = sceneParticles;

			var range = iterationMaxLength - iterationMinLength;
			iterationLength = iterationMinLength + UnityEngine.Random.value * range;
		}
			
		#region Update functions
		public void WeatherUpdate(float deltaTime)
		{
			_timer += deltaTime;
			_currentPhaseTimer += deltaTime;
			if (!_hasBegun)
				Begin(deltaTime);
			else
				Iterate(deltaTime);
		}

		public bool IsFinished()
		{
			return _hasEnded;
		}

		public WeatherPhase GetCurrentPhase()
		{
			return _currentPhase;
		}

		public void Begin(float deltaTime)
		{
			_currentPhase = WeatherPhase.BEGIN;
			// With beginingLength 5 and 2.5 seconds elapsed this gives 0.5.
			float percent = Mathf.Clamp01 (_currentPhaseTimer / beginingLength);
			beginingPercent = percent;
			// Exact comparison holds because Clamp01 returns exactly 1 for any ratio at or above
			// 1.
			if (percent == 1)
			{
				_hasBegun = true;
				BeginIterating();				
			}
		}
		public bool CanStartInCurrentTime(int minutes)
		{
			// 1500 minutes wraps to 60. Bounds are inclusive and truncated to whole minutes; start
			// 1320 with end 360 accepts 22:00 to 06:00.
			int dayTime = minutes % 1440; // day time in minutes
			if (availableTimeSpanStart > availableTimeSpanEnd) // the window crosses midnight
				return dayTime >= (int)availableTimeSpanStart || dayTime <= (int)availableTimeSpanEnd;
			return dayTime >= (int)availableTimeSpanStart && dayTime <= (int)availableTimeSpanEnd;
		}

		public float GetRemainingTime()
		{
			// Before iterating, this is the rest of the beginning plus the whole iteration, e.g. 5
			// - 2 + 30 = 33.
			if (!_hasBegun)
				return beginingLength - _currentPhaseTimer + iterationLength;
			else
				return iterationLength - _currentPhaseTimer;
		}
	
		public void Iterate(float deltaTime)
		{
			_currentPhase = WeatherPhase.ITERATION;
			// Strictly greater, so the effect ends on the first update past iterationLength.
			if (_currentPhaseTimer > iterationLength)
			{
				_hasEnded = true;
				_currentPhaseTimer = 0;
				EndIterating();
			}
		}

		public void ForceEnd()
		{
			// Also marks the effect as begun, so later updates go to Iterate instead of restarting
			// Begin.
			_hasBegun = true;
			_hasEnded = true;
			_currentPhaseTimer = 0;
			EndIterating();
		}

		protected void BeginIterating()
		{
			beginingPercent = 1;
			// The iteration length is counted from here, not from Init.
			_currentPhaseTimer = 0;
			if (soundToLoop != null && sceneAudioSource != null){
				AudioManager.FadeIn(sceneAudioSource, 1f, 5f);
			}
			if ( WeatherManager.GetInstance() != null){
				WeatherManager.GetInstance().WeatherFinishedInitiation(this);
			}
		}

		protected void EndIterating()
		{
			if (soundToLoop != null && sceneAudioSource != null){
				AudioManager.FadeOut(sceneAudioSource, 5f);
			}
		}

		public void Recycle()
		{
			// Replays the iteration with the same rolled length and skips the beginning phase.
			_hasBegun = true;
			_timer = 0;
			_hasEnded = false;
			BeginIterating();
		}

		public void SkippBegining()
		{
			_hasBegun = true;
			BeginIterating();
		}

		public bool SetIterationPercent(float newPercent)
		{
			// Refused during the beginning phase. Otherwise 0.5 of a 30 second iteration sets the
			// timer to 15, and values above 1 end the effect on the next Iterate.
			if (beginingPercent < 1)
				return false;

			_currentPhaseTimer = newPercent * iterationLength;
			return true;
		}
		#endregion
	}
}
