/*
 * Plays particle bursts at player events: it moves one shared scene ParticleSystem to the event
 * position and emits a fixed count there, 100 for death and 30 for pickups and jumps. Handlers
 * attach to static PlayerStats and PlayerController events in OnEnable and detach in OnDisable, so
 * a disabled manager receives no calls.
 */
using UnityEngine;

namespace Evtenix.QuibleSphere
{
	internal class ParticleManager : MonoBehaviour
	{
		[SerializeField] private ParticleSystem m_DeathParticles = null;
		[SerializeField] private ParticleSystem m_PointPickup = null;
		[SerializeField] private ParticleSystem m_JumpPickup = null;
		[SerializeField] private ParticleSystem m_JumpParticles = null;

		private static ParticleManager instance;

		public ParticleSystem DeathParticles { get => m_DeathParticles; set => m_DeathParticles = value; }
		public ParticleSystem PointPickup { get => m_PointPickup; set => m_PointPickup = value; }

		/// <summary>
		/// Lazily found and cached. It is null when the scene has none.
		/// </summary>
		public static ParticleManager Instance
		{
			get
			{
				if (!instance)
				{
					instance = FindObjectOfType<ParticleManager>();
				}

				return instance;
			}
		}

		private void OnEnable()
		{
			PlayerStats.OnPlayerDie += OnPlayerDie;
			PlayerStats.OnPickupPoint += OnPlayerPickupPoint;

			PlayerController.OnPlayerJumpPosition += OnPlayerJump;
		}

		private void OnDisable()
		{
			PlayerStats.OnPlayerDie -= OnPlayerDie;
			PlayerStats.OnPickupPoint -= OnPlayerPickupPoint;

			PlayerController.OnPlayerJumpPosition -= OnPlayerJump;
		}

		private void OnPlayerDie(Vector3 position)
		{
			PlaySystem(m_DeathParticles, position, 100);
		}

		/// <summary>
		/// Only Point and JumpPowerup pickups play an effect. Other pickup types do nothing.
		/// </summary>
		private void OnPlayerPickupPoint(Vector3 position, PickupType type, Collider other)
		{
			if (type == PickupType.Point)
			{
				PlaySystem(m_PointPickup, position, 30);
			}
			else if (type == PickupType.JumpPowerup)
			{
				PlaySystem(m_JumpPickup, position, 30);
			}
		}

		/// <summary>
		/// The transform is moved before Emit so the new particles start at the position. A null
		/// system throws.
		/// </summary>
		public void PlaySystem(ParticleSystem system, Vector3 position, int emitAmount)
		{
			system.transform.position = position;
			system.Emit(emitAmount);
		}

		private void OnPlayerJump(Vector3 position)
		{
			PlaySystem(m_JumpParticles, position, 30);
		}
	}
}
