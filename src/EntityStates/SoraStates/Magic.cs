/*
 * Runs a character's spell and form-change skills as entity states. On entry each state checks the
 * ManaHandler, spends mana or checks drive, and picks its timings and damage from the current
 * form, the combo step and whether the body is grounded. FixedUpdate then acts on timers measured
 * by fixedAge. Blizzard fires a projectile, Thunder drops one to three lightning orbs on the
 * MagicLockOn target, and Magnet launches a gravity sphere. Reflect raises a flag on
 * AerialDodgeHandler and bursts back the value it holds, and the form changes explode before
 * calling ManaHandler's form switch. Spells chain through comboState: holding a skill in the last
 * 0.1 s starts that spell one step higher, and when a cast can't go ahead, duration 0 sends the
 * state back to main on its first tick.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using EntityStates;
using RoR2.Orbs;
using RoR2.Projectile;
using SoraKH2;

namespace EntityStates.SoraStates
{
	/// <summary>
	/// Projectile spell. Its values are chosen on the authority only, and its aim follows the
	/// lock-on target each tick until the single shot fires.
	/// </summary>
	public class Blizzard : BaseSkillState
	{
		/// <summary>
		/// Mana spent per cast. It is static, so every Blizzard instance shares it.
		/// </summary>
		public static float cost = 12f;
		private ManaHandler manaHandler;
		/// <summary>
		/// Length of the chain window at the end of the cast. It is also the time cut from the
		/// ArmorBoost buff, so the buff ends as the window opens. Example: duration 0.8 gives a 0.7
		/// s buff and chaining from 0.7 s.
		/// </summary>
		public float earlyExitDuration = 0.1f;
		public float damageCoefficient;
		/// <summary>
		/// Seconds after entry when Shoot runs. It is 15 on a failed cast, which is past any
		/// duration here, so no shot comes before the state ends.
		/// </summary>
		public float shootDelay;
		private float duration;
		private HurtBox lockOn;
		/// <summary>
		/// Written each tick in FixedUpdate after the shot check, so the shot uses the direction
		/// stored on the previous tick.
		/// </summary>
		private Vector3 AimDirection;
		private bool hasShot = false;
		private bool grounded;
		/// <summary>
		/// Step in a chain of spells. The previous state sets it before entry and raises it by one
		/// for each chained spell.
		/// </summary>
		public ComboState comboState = ComboState.Combo1;
		public enum ComboState
		{
			Combo1,
			Combo2,
			Combo3,
		}
		/// <summary>
		/// Whether the authority found a target at entry. lockOn is still tested each tick, so aim
		/// falls back to facing forward once the target object is gone.
		/// </summary>
		private bool HasLockOn;
		public override void OnEnter()
		{
			base.OnEnter();
			hasShot = false;
			lockOn = GetComponent<MagicLockOn>().GetTrackingTarget();
			manaHandler = GetComponent<ManaHandler>();
			// Read once at entry, so landing or leaving the ground mid-cast doesn't change the
			// chosen variant.
			grounded = base.characterMotor.isGrounded;
			// Other peers skip this block, so their duration stays 0 and their copy of the state
			// ends on its first tick without shooting.
			if (base.isAuthority)
				{
				if (lockOn)
					HasLockOn = true;
				else
					HasLockOn = false;
				// manaState alone gates the cast; the cost isn't compared against remaining mana
				// here.
				if (manaHandler.manaState)
				{
					manaHandler.SpendMana(cost);
					// Base and Wisdom forms split by combo step and grounded; Master uses one set
					// of values for every case.
					switch (manaHandler.currentForm)
					{
						case ManaHandler.Formchange.BaseForm:
							switch (comboState)
							{
								// Combo3 is the finisher, with damage 9 instead of 6 and, on the
								// ground, a longer animation.
								case ComboState.Combo3:
									if (grounded)
									{
										duration = 1.3f;
										PlayAnimation("FullBody, Override", "MagicBlizzardFinish", "Blizzard.playbackRate", duration);
										AkSoundEngine.PostEvent(2590706540u, base.characterBody.gameObject);
										// In base form only grounded casts get ArmorBoost; Wisdom
										// casts get none.
										base.characterBody.AddTimedBuff(BuffIndex.ArmorBoost, duration - this.earlyExitDuration);
										shootDelay = .6f;
										damageCoefficient = 9f;
									}
									else
									{
										duration = 1.3f;
										PlayAnimation("FullBody, Override", "MagicBlizzardAir", "Blizzard.playbackRate", duration);
										AkSoundEngine.PostEvent(2590706540u, base.characterBody.gameObject);
										shootDelay = .4f;
										damageCoefficient = 9f;
									}
									break;
								default:
									if (grounded)
									{
										duration = 0.8f;
										PlayAnimation("FullBody, Override", "MagicBlizzard", "Blizzard.playbackRate", duration);
										AkSoundEngine.PostEvent(4078968427u, base.characterBody.gameObject);
										base.characterBody.AddTimedBuff(BuffIndex.ArmorBoost, duration - this.earlyExitDuration);
										shootDelay = .3f;
										damageCoefficient = 6f;
									}
									else
									{
										duration = 1.3f;
										PlayAnimation("FullBody, Override", "MagicBlizzardAir", "Blizzard.playbackRate", duration);
										AkSoundEngine.PostEvent(4078968427u, base.characterBody.gameObject);
										shootDelay = .6f;
										damageCoefficient = 6f;
									}
									break;
							}
							break;
						case ManaHandler.Formchange.WisdomForm:
							switch (comboState)
							{
								case ComboState.Combo3:
									if (grounded)
									{
										duration = 1.5f;
										PlayAnimation("FullBody, Override", "MagicBlizzardFinish", "Blizzard.playbackRate", duration);
										// Wisdom also plays an attack animation on the Body layer
										// alongside the spell.
										PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
										AkSoundEngine.PostEvent(2590706540u, base.characterBody.gameObject);
										shootDelay = .35f;
										damageCoefficient = 9f;
									}
									else
									{
										duration = 1.3f;
										PlayAnimation("FullBody, Override", "MagicBlizzardAir", "Blizzard.playbackRate", duration);
										PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
										AkSoundEngine.PostEvent(2590706540u, base.characterBody.gameObject);
										shootDelay = .2f;
										damageCoefficient = 9f;
									}
									break;
								default:
									if (grounded)
									{
										duration = 0.8f;
										PlayAnimation("FullBody, Override", "MagicBlizzard", "Blizzard.playbackRate", duration);
										PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
										AkSoundEngine.PostEvent(4078968427u, base.characterBody.gameObject);
										shootDelay = .15f;
										damageCoefficient = 6f;
									}
									else
									{
										duration = 1.3f;
										PlayAnimation("FullBody, Override", "MagicBlizzardAir", "Blizzard.playbackRate", duration);
										PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
										AkSoundEngine.PostEvent(4078968427u, base.characterBody.gameObject);
										shootDelay = .4f;
										damageCoefficient = 6f;
									}
									break;
							}
							break;
						case ManaHandler.Formchange.MasterForm:
							duration = 1.3f;
							PlayAnimation("FullBody, Override", "MagicBlizzard", "Blizzard.playbackRate", duration);
							AkSoundEngine.PostEvent(2590706540u, base.characterBody.gameObject);
							shootDelay = .2f;
							damageCoefficient = 9f;
							// Resetting to Combo1 means a chained spell gets Combo2, so the Combo3
							// stop never ends a chain started from this form.
							comboState = ComboState.Combo1;
							break;
					}
				}
				else
				{
					// Failed cast: duration 0 returns to main on the first tick, and the 15 s
					// delay is never reached.
					duration = 0f;
					shootDelay = 15f;
					damageCoefficient = 0f;
				}
			}
		}
		/// <summary>
		/// Fires BlizzardProjectile from the body's position along AimDirection. Damage is the
		/// coefficient times damageStat, e.g. 6 × 12 = 72, with zero force and a crit rolled from
		/// critStat.
		/// </summary>
		public void Shoot()
		{
			hasShot = true;
			ProjectileManager.instance.FireProjectile(SoraKH2.SoraKH2.BlizzardProjectile, base.transform.position, Util.QuaternionSafeLookRotation(AimDirection), base.gameObject, this.damageCoefficient * this.damageStat, 0f, Util.CheckRoll(this.critStat, base.characterBody.master));
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Every tick the body is held level and each horizontal axis is clamped to ±1, so the
			// caster nearly hangs in place, even in the air.
			base.characterMotor.velocity.y = 0;
			base.characterMotor.velocity.x = Mathf.Clamp(base.characterMotor.velocity.x, -1, 1);
			base.characterMotor.velocity.z = Mathf.Clamp(base.characterMotor.velocity.z, -1, 1);
			// Only the authority settled the aim and damage, so only it shoots.
			if (base.isAuthority && base.fixedAge >= shootDelay && !hasShot)
			{
				Shoot();
			}
			// Chain window from duration − 0.1 s. Keys are checked in the order skill1, skill2,
			// skill3, so the first one held wins, and a Combo3 cast offers no chain.
			if (this.isAuthority && base.fixedAge >= this.duration - this.earlyExitDuration)
			{
				if (base.inputBank.skill1.down && comboState != ComboState.Combo3)
				{
					Fire fire = new Fire();
					// comboState + 1 is cast by integer value, so Combo1 becomes whichever
					// Fire.ComboState member has the value 1.
					fire.comboState = (Fire.ComboState)(comboState + 1);
					outer.SetNextState(fire);
					return;
				}
				if (base.inputBank.skill2.down && comboState != ComboState.Combo3)
				{
					Blizzard blizzard = new Blizzard();
					blizzard.comboState = comboState + 1;
					outer.SetNextState(blizzard);
					return;
				}
				if (base.inputBank.skill3.down && comboState != ComboState.Combo3)
				{
					Thunder thunder = new Thunder();
					thunder.comboState = (Thunder.ComboState)(comboState + 1);
					outer.SetNextState(thunder);
					return;
				}
			}
			// Checked after the chain window, so a chain started on the last tick takes precedence
			// over returning to main.
			if (base.fixedAge >= this.duration)
			{
				this.outer.SetNextStateToMain();
			}
			else if (lockOn && HasLockOn)
			{
				// Aim points from the body to the target, with y clamped to ±5, e.g. an offset of
				// (0, 12, 4) becomes (0, 5, 4). Setting moveVector turns the body toward it.
				AimDirection = lockOn.transform.position - this.transform.position;
				AimDirection.y = Mathf.Clamp(AimDirection.y, -5f, 5f);
				this.characterDirection.moveVector = AimDirection;
			}
			else
				AimDirection = this.characterDirection.forward;
		}
		public override void OnExit()
		{
			base.OnExit();
		}
		/// <summary>
		/// Other states need at least PrioritySkill to interrupt this one.
		/// </summary>
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}

	/// <summary>
	/// Lightning spell that needs a lock-on target. Up to three LightningStrikeOrbs land on it at
	/// shootDelay, shootDelay2 and shootDelay3.
	/// </summary>
	public class Thunder : BaseSkillState
	{
		public static float cost = 15f;
		private ManaHandler manaHandler;
		private bool hasShot = false;
		private bool hasShot2 = false;
		private bool hasShot3 = false;
		private float earlyExitDuration = 0.1f;
		private float duration;
		/// <summary>
		/// Every delay starts at 15, past each duration here, so a strike whose delay OnEnter
		/// leaves unset never happens. Only grounded Wisdom Combo3 and Master set all three.
		/// </summary>
		private float shootDelay = 15f;
		private float shootDelay2 = 15f, shootDelay3 = 15f;
		/// <summary>
		/// Damage of each strike, as a multiple of characterBody.damage.
		/// </summary>
		private float coreDamageCoefficient;
		private HurtBox lockOn;
		private bool grounded;
		public ComboState comboState = ComboState.Combo1;
		public enum ComboState
		{
			Combo1,
			Combo2,
			Combo3,
		}
		public override void OnEnter()
		{
			base.OnEnter();
			manaHandler = GetComponent<ManaHandler>();
			grounded = base.characterMotor.isGrounded;
			lockOn = GetComponent<MagicLockOn>().GetTrackingTarget();
			// Target, authority and mana are all required; if any is missing, the else branch ends
			// the state on its first tick.
			if (lockOn && base.isAuthority && manaHandler.manaState)
			{
				manaHandler.SpendMana(cost);
				switch (manaHandler.currentForm)
				{
					case ManaHandler.Formchange.BaseForm:
						switch (comboState)
						{
							case ComboState.Combo3:
								if (grounded)
								{
									duration = 1.3f;
									PlayAnimation("FullBody, Override", "MagicThunderFinish", "Thunder.playbackRate", duration);
									AkSoundEngine.PostEvent(1338056288u, base.characterBody.gameObject);
									shootDelay = 0.2f;
									coreDamageCoefficient = 8f;
									base.characterBody.AddTimedBuff(BuffIndex.ArmorBoost, duration - this.earlyExitDuration);
								}
								else
								{
									duration = 1.3f;
									PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
									AkSoundEngine.PostEvent(1338056288u, base.characterBody.gameObject);
									shootDelay = 0.2f;
									coreDamageCoefficient = 8f;
								}
								break;
							default:
								if (grounded)
								{
									duration = 1f;
									PlayAnimation("FullBody, Override", "MagicThunder", "Thunder.playbackRate", duration);
									AkSoundEngine.PostEvent(4078968427u, base.characterBody.gameObject);
									// Delay 0 makes the strike land on the first FixedUpdate tick.
									shootDelay = 0f;
									coreDamageCoefficient = 5f;
									base.characterBody.AddTimedBuff(BuffIndex.ArmorBoost, duration - this.earlyExitDuration);
								}
								else
								{
									duration = 1.3f;
									PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
									AkSoundEngine.PostEvent(4078968427u, base.characterBody.gameObject);
									shootDelay = 0.2f;
									coreDamageCoefficient = 5f;
								}
								break;
						}
						break;
					case ManaHandler.Formchange.WisdomForm:
						switch(comboState)
						{
							case ComboState.Combo3:
								if (grounded)
								{
									duration = 1.3f;
									PlayAnimation("FullBody, Override", "MagicThunderFinish", "Thunder.playbackRate", duration);
									PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
									AkSoundEngine.PostEvent(1338056288u, base.characterBody.gameObject);
									shootDelay = 0.2f;
									this.shootDelay2 = 0.35f;
									this.shootDelay3 = 0.5f;
									// Three strikes at 5 each, for 15 in all, instead of one
									// strike at 8.
									coreDamageCoefficient = 5f;
								}
								else
								{
									duration = 1.3f;
									PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
									PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
									AkSoundEngine.PostEvent(1338056288u, base.characterBody.gameObject);
									shootDelay = 0.2f;
									coreDamageCoefficient = 8f;
								}
								break;
							default:
								if (grounded)
								{
									duration = 1f;
									PlayAnimation("FullBody, Override", "MagicThunder", "Thunder.playbackRate", duration);
									PlayAnimation("Body", "AtckGroundWisdom", "GroundAttack.playbackRate", duration);
									AkSoundEngine.PostEvent(4078968427u, base.characterBody.gameObject);
									shootDelay = 0f;
									coreDamageCoefficient = 5f;
								}
								else
								{
									duration = 1.3f;
									PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
									PlayAnimation("Body", "AtckAirWisdom", "GroundAttack.playbackRate", duration);
									AkSoundEngine.PostEvent(4078968427u, base.characterBody.gameObject);
									shootDelay = 0.2f;
									coreDamageCoefficient = 5f;
								}
								break;
						}
						break;
					case ManaHandler.Formchange.MasterForm:
						// Master: strikes at 0.2, 0.35 and 0.5 s, each at 5× damage, plus the same
						// Combo1 reset as Blizzard's Master branch.
						duration = 1.3f;
						PlayAnimation("FullBody, Override", "MagicThunder", "Thunder.playbackRate", duration);
						AkSoundEngine.PostEvent(1338056288u, base.characterBody.gameObject);
						shootDelay = 0.2f;
						this.shootDelay2 = 0.35f;
						this.shootDelay3 = 0.5f;
						coreDamageCoefficient = 5f;
						comboState = ComboState.Combo1;
						break;
				}
			}
			else
			{
				duration = 0f;
				shootDelay = 15f;
				coreDamageCoefficient = 0f;
			}
		}
		/// <summary>
		/// Queues a LightningStrikeOrb on lockOn through OrbManager. Damage is characterBody.damage
		/// × coefficient, e.g. 12 × 5 = 60, and crit is rolled per strike, so each strike of a
		/// triple rolls on its own.
		/// </summary>
		public void Strike(float damageCoefficient)
		{
			LightningStrikeOrb lightningStrikeOrb = new LightningStrikeOrb();
			lightningStrikeOrb.attacker = base.gameObject;
			lightningStrikeOrb.damageColorIndex = DamageColorIndex.Default;
			lightningStrikeOrb.damageValue = base.characterBody.damage * damageCoefficient;
			lightningStrikeOrb.isCrit = Util.CheckRoll(base.characterBody.crit, base.characterBody.master);
			lightningStrikeOrb.procChainMask = default(ProcChainMask);
			lightningStrikeOrb.procCoefficient = 1f;
			lightningStrikeOrb.target = lockOn;
			OrbManager.instance.AddOrb(lightningStrikeOrb);
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Strikes have no authority check. On other peers the else branch of OnEnter keeps
			// every delay at 15 and ends the state first, so none fire there.
			if (base.fixedAge >= shootDelay && !hasShot)
			{
				Strike(coreDamageCoefficient);
				hasShot = true;
			}
			if (base.fixedAge >= shootDelay2 && !hasShot2)
			{
				Strike(coreDamageCoefficient);
				hasShot2 = true;
			}
			if (base.fixedAge >= shootDelay3 && !hasShot3)
			{
				Strike(coreDamageCoefficient);
				hasShot3 = true;
			}
			// Same chain window, key order and integer cast as Blizzard's.
			if (this.isAuthority && base.fixedAge >= this.duration - this.earlyExitDuration)
			{
				if (base.inputBank.skill1.down && comboState != ComboState.Combo3)
				{
					Fire fire = new Fire();
					fire.comboState = (Fire.ComboState)(comboState + 1);
					outer.SetNextState(fire);
					return;
				}
				if (base.inputBank.skill2.down && comboState != ComboState.Combo3)
				{
					Blizzard blizzard = new Blizzard();
					blizzard.comboState = (Blizzard.ComboState)(comboState + 1);
					outer.SetNextState(blizzard);
					return;
				}
				if (base.inputBank.skill3.down && comboState != ComboState.Combo3)
				{
					Thunder thunder = new Thunder();
					thunder.comboState = comboState + 1;
					outer.SetNextState(thunder);
					return;
				}
			}
			// Each horizontal axis is clamped to ±3, but only while the cast continues.
			if (base.fixedAge >= this.duration)
			{
				this.outer.SetNextStateToMain();
			}
			else
			{
				base.characterMotor.velocity.y = 0;
				base.characterMotor.velocity.x = Mathf.Clamp(base.characterMotor.velocity.x, -3f, 3f);
				base.characterMotor.velocity.z = Mathf.Clamp(base.characterMotor.velocity.z, -3f, 3f);
			}

		}
		public override void OnExit()
		{
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}

	/// <summary>
	/// Gravity spell costing 35 mana. It needs no target, fires one GravSphere at 0.4 s and can
	/// chain into a finisher.
	/// </summary>
	public class Magnet : BaseSkillState
	{
		public static float cost = 35f;
		private ManaHandler manaHandler;
		private bool hasShot = false;
		private float earlyExitDuration = 0.1f;
		private float duration;
		private float shootDelay;
		private HurtBox lockOn;
		private bool grounded;
		public override void OnEnter()
		{
			base.OnEnter();
			grounded = base.characterMotor.isGrounded;
			manaHandler = GetComponent<ManaHandler>();
			// Unlike Blizzard and Thunder, this block has no authority check.
			if (manaHandler.manaState)
			{
				manaHandler.SpendMana(cost);
				if (grounded)
				{
					duration = 1.3f;
					PlayAnimation("FullBody, Override", "MagicThunderFinish", "Thunder.playbackRate", duration);
					AkSoundEngine.PostEvent(3408704908u, gameObject);
					shootDelay = 0.4f;
					base.characterBody.AddTimedBuff(BuffIndex.ArmorBoost, duration - this.earlyExitDuration);
				}
				else
				{
					duration = 1.3f;
					PlayAnimation("FullBody, Override", "MagicThunderAir", "Thunder.playbackRate", duration);
					AkSoundEngine.PostEvent(3408704908u, base.characterBody.gameObject);
					shootDelay = 0.4f;
				}
			}
			else
			{
				duration = 0f;
				shootDelay = 15f;
			}
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.fixedAge >= shootDelay && !hasShot)
			{
				// The prefab is loaded from the game's Resources when fired. It spawns 2.5 units
				// above the body along the aim ray, with zero damage, zero force and no crit.
				ProjectileManager.instance.FireProjectile(Resources.Load<GameObject>("Prefabs/Projectiles/GravSphere"), base.transform.position + new Vector3(0, 2.5f, 0f), Util.QuaternionSafeLookRotation(base.GetAimRay().direction), base.gameObject, 0, 0, false, DamageColorIndex.Default, null, 0);
				hasShot = true;
			}
			// Any skill key held in the window chains straight to that spell's Combo3 finisher.
			// That finisher offers no further chain unless Master form resets its step.
			if (this.isAuthority && base.fixedAge >= this.duration - this.earlyExitDuration)
			{
				if (base.inputBank.skill1.down)
				{
					Fire fire = new Fire();
					fire.comboState = Fire.ComboState.Combo3;
					outer.SetNextState(fire);
					return;
				}
				if (base.inputBank.skill2.down)
				{
					Blizzard blizzard = new Blizzard();
					blizzard.comboState = Blizzard.ComboState.Combo3;
					outer.SetNextState(blizzard);
					return;
				}
				if (base.inputBank.skill3.down)
				{
					Thunder thunder = new Thunder();
					thunder.comboState = Thunder.ComboState.Combo3;
					outer.SetNextState(thunder);
					return;
				}
			}
			if (base.fixedAge >= this.duration)
			{
				this.outer.SetNextStateToMain();
			}
			else
			{
				// Each horizontal axis is clamped to ±2 while the cast runs.
				base.characterMotor.velocity.y = 0;
				base.characterMotor.velocity.x = Mathf.Clamp(base.characterMotor.velocity.x, -2f, 2f);
				base.characterMotor.velocity.z = Mathf.Clamp(base.characterMotor.velocity.z, -2f, 2f);
			}
		}
		public override void OnExit()
		{
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}

	/// <summary>
	/// Counter spell: a shield window during which AerialDodgeHandler.Reflecting is true, followed
	/// by a burst sized by handler.Reflect.
	/// </summary>
	public class Reflect : BaseSkillState
	{
		public static float cost = 20f;
		private ManaHandler manaHandler;
		private AerialDodgeHandler handler;
		private float duration;
		private float delay;
		private float lag;
		private GameObject shieldEffect;
		private GameObject burstEffect;
		private bool casting = false;
		private bool shield = false;
		private bool burst = false;
		public override void OnEnter()
		{
			base.OnEnter();
			manaHandler = GetComponent<ManaHandler>();
			if (manaHandler.manaState)
			{
				manaHandler.SpendMana(cost);
				handler = GetComponent<AerialDodgeHandler>();
				// Zeroed at the start, so the value read at the burst holds only what was stored
				// since this cast began.
				handler.Reflect = 0;
				duration = 1.5f;
				PlayAnimation("FullBody, Override", "MagicReflect", "Fire.playbackRate", duration);
				AkSoundEngine.PostEvent(3516126789u, base.characterBody.gameObject);
				// Timeline for duration 1.5: shield at delay 0.1 s, burst at duration − lag = 1.2
				// s, main at 1.5 s. ArmorBoost covers 0 to 1.2 s.
				delay = 0.1f;
				lag = 0.3f;
				base.characterBody.AddTimedBuff(BuffIndex.ArmorBoost, duration - lag);
				casting = true;
			}
			else
			{
				duration = 0f;
				// With no mana, casting stays false, so neither shield nor burst happens, and
				// duration 0 ends the state on the first tick.
				delay = 25f;
				lag = 25f;
			}
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (casting && this.fixedAge >= delay && !shield)
			{
				shieldEffect = UnityEngine.Object.Instantiate<GameObject>(Assets.ReflectEffect, base.transform.position, Util.QuaternionSafeLookRotation(characterDirection.forward));
				// The shield effect lives duration − (delay + lag) = 1.5 − 0.4 = 1.1 s, so it
				// vanishes at 1.2 s, when the burst fires.
				UnityEngine.Object.Destroy(shieldEffect, duration - (delay + lag));
				AkSoundEngine.PostEvent(2210046329u, base.characterBody.gameObject);
				handler.Reflecting = true;
				shield = true;
			}
			// The effect is instantiated without a parent, so it is moved to the body each tick.
			if (shieldEffect)
			{
				shieldEffect.transform.position = this.transform.position;
			}
			// Reflecting is cleared before handler.Reflect is read. If the value is 0 or less,
			// there is no burst and no drive gain.
			if (casting && base.fixedAge >= duration - lag && !burst)
			{
				handler.Reflecting = false;
				float Damage = handler.Reflect;
				if (Damage > 0)
				{
					burstEffect = UnityEngine.Object.Instantiate<GameObject>(Assets.ReflectBurst, base.transform.position, Util.QuaternionSafeLookRotation(characterDirection.forward));
					UnityEngine.Object.Destroy(burstEffect, 1f);
					AkSoundEngine.PostEvent(2264314142u, base.characterBody.gameObject);
					// Example: 40 stored and 200 full health give 120 damage to each enemy, not
					// scaled by damageStat, and 50 × 0.2 = 10 drive per enemy hit.
					SphereAttack(10f, 0, 3f * Damage, 1f, 50f * (Damage/healthComponent.fullHealth));
				}
				burst = true;
			}
			if (base.fixedAge >= duration)
			{
				this.outer.SetNextStateToMain();
			}
		}

		/// <summary>
		/// Hits each enemy HurtBoxGroup in the sphere once, even when several of its colliders
		/// overlap, and skips boxes on the caster's team. The centre is 0.8 above the body plus
		/// distance along the facing.
		/// </summary>
		public void SphereAttack(float radius, float distance, float DamageCoefficient, float ProcCoefficient, float DriveRecovery)
		{
			List<HurtBoxGroup> alreadyHit = new List<HurtBoxGroup>();
			Vector3 position = this.characterMotor.transform.position + Vector3.up * 0.8f + this.characterDirection.forward * distance;
			foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
			{
				HurtBox hurtbox = collider.GetComponentInChildren<HurtBox>();
				if (alreadyHit.Where(x => x == hurtbox.hurtBoxGroup).Count() <= 0 && hurtbox.GetComponent<HurtBox>().teamIndex != this.teamComponent.teamIndex)
				{
					alreadyHit.Add(hurtbox.hurtBoxGroup);
					DamageInfo damageInfo = new DamageInfo();
					// Damage is the coefficient itself, so the caller passes the final amount.
					damageInfo.damage = 1f * DamageCoefficient;
					damageInfo.attacker = base.gameObject;
					damageInfo.procCoefficient = ProcCoefficient;
					damageInfo.position = hurtbox.transform.position;
					damageInfo.crit = base.RollCrit();
					damageInfo.damageType = DamageType.Silent;
					HealthComponent healthComponent = hurtbox.healthComponent;
					healthComponent.TakeDamage(damageInfo);
					// GlobalEventManager runs on-hit effects for each enemy, and drive is gained
					// once per enemy inside the loop.
					GlobalEventManager.instance.OnHitEnemy(damageInfo, healthComponent.gameObject);
					GlobalEventManager.instance.OnHitAll(damageInfo, healthComponent.gameObject);
					manaHandler.GainDrive(DriveRecovery, 0);
				}
			}
		}

		public override void OnExit()
		{
			// Clears the flag if the state is interrupted between shield and burst. handler is
			// only fetched on a cast that had mana.
			if (handler)
			{
				handler.Reflecting = false;
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}

	/// <summary>
	/// Form change gated on driveAmount ≥ 3. It explodes at 0.2 s, holds the body still, and
	/// switches form through ChangeForm after ChangeDelay.
	/// </summary>
	public class WisdomFormchange : BaseSkillState
	{
		public float ChangeDelay = 1.25f;
		private float duration = 0f;
		private bool started = false;
		private bool hasExploded = false;
		private ManaHandler manaHandler;
		private GameObject explosionEffect;
		public override void OnEnter()
		{
			base.OnEnter();
			manaHandler = GetComponent<ManaHandler>();
			// Below 3 drive, started stays false, and duration 0 returns to main on the first
			// tick, before the 0.2 s explosion.
			if(manaHandler.driveAmount >= 3)
			{
				PlayAnimation("Body", "Drive Explosion", "", 1f);
				AkSoundEngine.PostEvent(2409669269u, base.characterBody.gameObject);
				AkSoundEngine.PostEvent(3361665728u, base.characterBody.gameObject);
				started = true;
				explosionEffect = UnityEngine.Object.Instantiate<GameObject>(Assets.DriveExplosion1, base.transform.position, Util.QuaternionSafeLookRotation(characterDirection.forward));
				UnityEngine.Object.Destroy(explosionEffect, 1f);
				// ArmorBoost and Cloak last exactly as long as the wait before the change.
				base.characterBody.AddTimedBuff(BuffIndex.ArmorBoost, ChangeDelay);
				base.characterBody.AddTimedBuff(BuffIndex.Cloak, ChangeDelay);
				// Fallback end. When started, the change just after 1.25 s ends the state long
				// before this.
				duration = 15f;
			}
		}

		/// <summary>
		/// Same sweep as Reflect's, but damage scales with damageStat, and no on-hit events or
		/// drive gain follow.
		/// </summary>
		public void SphereAttack(float radius, float distance, float DamageCoefficient, float ProcCoefficient)
		{
			List<HurtBoxGroup> alreadyHit = new List<HurtBoxGroup>();
			Vector3 position = this.characterMotor.transform.position + Vector3.up * 0.8f + this.characterDirection.forward * distance;
			foreach (Collider collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
			{
				HurtBox hurtbox = collider.GetComponentInChildren<HurtBox>();
				if (alreadyHit.Where(x => x == hurtbox.hurtBoxGroup).Count() <= 0 && hurtbox.GetComponent<HurtBox>().teamIndex != this.teamComponent.teamIndex)
				{
					alreadyHit.Add(hurtbox.hurtBoxGroup);
					DamageInfo damageInfo = new DamageInfo();
					damageInfo.damage = damageStat * DamageCoefficient;
					damageInfo.attacker = base.gameObject;
					damageInfo.procCoefficient = ProcCoefficient;
					damageInfo.position = hurtbox.transform.position;
					damageInfo.crit = base.RollCrit();
					damageInfo.damageType = DamageType.Silent;
					hurtbox.healthComponent.TakeDamage(damageInfo);
				}
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (explosionEffect)
			{
				explosionEffect.transform.position = this.transform.position;
			}
			if(!hasExploded && fixedAge >= 0.2f)
			{
				// Radius-30 blast at 1× damageStat, fired once.
				SphereAttack(30, 0f, 1f, 1f);
				hasExploded = true;
			}
			if (base.fixedAge > ChangeDelay && started)
			{
				// Reads CharacterModel and Animator from the model object and passes them to the
				// subclass's form switch before returning to main.
				this.ChangeForm(base.characterDirection.modelAnimator.gameObject.GetComponent<CharacterModel>(), base.characterDirection.modelAnimator.gameObject.GetComponent<Animator>());
				outer.SetNextStateToMain();
				return;
			}
			else if (base.fixedAge >= duration)
			{
				outer.SetNextStateToMain();
			}
			else
			{
				// Zero velocity pins the body in place until the change.
				base.characterMotor.velocity = Vector3.zero;
			}
		}
		/// <summary>
		/// The form this state changes to; ValourFormchange and MasterFormchange override it.
		/// </summary>
		protected virtual void ChangeForm(CharacterModel model, Animator animator)
		{
			this.manaHandler.ToWisdom(model, animator);
		}
		public override void OnExit()
		{
			base.OnExit();
		}
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Only states at Death priority or above can interrupt the change.
			return InterruptPriority.Death;
		}
	}

	/// <summary>
	/// Valour form change: the same drive check, explosion, buffs and delay as WisdomFormchange.
	/// </summary>
	public class ValourFormchange : WisdomFormchange
	{
		protected override void ChangeForm(CharacterModel model, Animator animator)
		{
			// Fetched with GetComponent because the base class's manaHandler field is private.
			GetComponent<ManaHandler>().ToValour(model, animator);
		}
	}

	/// <summary>
	/// Master form change: the same drive check, explosion, buffs and delay as WisdomFormchange.
	/// </summary>
	public class MasterFormchange : WisdomFormchange
	{
		protected override void ChangeForm(CharacterModel model, Animator animator)
		{
			// Same lookup as ValourFormchange, calling ToMaster instead.
			GetComponent<ManaHandler>().ToMaster(model, animator);
		}
	}
}
