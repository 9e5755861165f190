/*
 * Keeps one pool of inactive cannon balls on a persistent object, filled in Awake with
 * m_InitialPool instances. GetCannonBall reuses the most recently returned ball, or creates a new
 * one when the stack is empty. PoolBall resets a ball and pushes it back. Both need Instance to
 * exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
	internal class CannonBallPool : MonoBehaviour
	{
		[SerializeField]
		private CannonBall m_CannonPoolPrefab;
		[SerializeField]
		private int m_InitialPool = 10;
		
		private Stack<CannonBall> m_CannonBalls = new Stack<CannonBall>();

		public static CannonBallPool Instance { get; private set; }

		private void Awake()
		{
			// Any later copy destroys itself, so every static call reaches the first instance.
			if (Instance != null)
			{
				Destroy(gameObject);
				return;
			}

			Instance = this;
			
			DontDestroyOnLoad(gameObject);

			for (int i = 0; i < m_InitialPool; i++)
			{
				CannonBall ball = Instantiate(m_CannonPoolPrefab, Vector3.zero, Quaternion.identity, transform);
				ball.gameObject.SetActive(false);
				m_CannonBalls.Push(ball);
			}
		}

		public static CannonBall GetCannonBall(Vector3 position, Quaternion rotation)
		{
			if (Instance.m_CannonBalls.Count > 0)
			{
				CannonBall ball = Instance.m_CannonBalls.Pop();
				ball.transform.position = position;
				ball.transform.rotation = rotation;
				ball.gameObject.SetActive(true);
				ball.Init();
				return ball;
			}

			CannonBall newBall = Instantiate(Instance.m_CannonPoolPrefab, position, rotation, Instance.transform);
			newBall.gameObject.SetActive(true);
			newBall.Init();
			return newBall;
		}

		public static void PoolBall(CannonBall ball)
		{
			ball.DoReset();
			Instance.m_CannonBalls.Push(ball);
		}
	}
}
