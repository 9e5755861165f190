/*
 * Records the player's position and Euler rotation on every frame while a level is being played,
 * and saves them to disk when the level is won. Static events drive it: a player start clears both
 * stacks and turns recording on, a pause suspends recording and an unpause restores it, and a win
 * stops recording. On a win the stacks become a Replay, which is serialized to JSON, zipped and
 * written to a file named after the level index in a Replays folder.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace Evtenix.QuibleSphere
{
	internal class ReplayManager : MonoBehaviour
	{
		[System.Serializable]
		public struct Replay
		{
			[SerializeField]
			private List<Vector3> pos;
			[SerializeField]
			private List<Vector3> rot;

			public List<Vector3> Positions
			{
				get
				{
					return pos;
				}
			}
			public List<Vector3> Rotations
			{
				get
				{
					return rot;
				}
			}

			/// <summary>
			/// Popping empties both stacks and gives the newest frame first, so pushes A, B, C
			/// produce the list C, B, A.
			/// </summary>
			public Replay(Stack<Vector3> positions, Stack<Vector3> rotations)
			{
				pos = new List<Vector3>();
				rot = new List<Vector3>();

				// Count is read once before any pop, so the loop pops exactly the original number
				// of frames even though Count shrinks as it runs.
				for (int i = positions.Count - 1; i >= 0; i--)
				{
					pos.Add(positions.Pop());
				}

				for (int i = rotations.Count - 1; i >= 0; i--)
				{
					rot.Add(rotations.Pop());
				}
			}
		}

		private Stack<Vector3> m_Positions = new Stack<Vector3>();
		private Stack<Vector3> m_Rotations = new Stack<Vector3>();
		private bool m_PreviouslyRecording = false;
		private bool m_Record = false;

		private int m_LevelIndex = 0;

		private Transform m_PlayerTransform;

		private static ReplayManager instance = null;
		public static ReplayManager Instance
		{
			get
			{
				// Unity's bool conversion treats a destroyed object as false, so a destroyed
				// instance also triggers a new scene search.
				if (!instance)
				{
					instance = FindObjectOfType<ReplayManager>();
				}
				return instance;
			}
		}

		private void OnEnable()
		{
			GameController.OnPlayerStarted += OnPlayerStarted;
			PlayerStats.OnPlayerWin += OnLevelFinished;
			PauseManager.OnPaused += OnPaused;
		}
		private void OnDisable()
		{
			GameController.OnPlayerStarted -= OnPlayerStarted;
			PlayerStats.OnPlayerWin -= OnLevelFinished;
			PauseManager.OnPaused -= OnPaused;
		}

		public void OnPlayerStarted(int levelIndex)
		{
			m_PlayerTransform = FindObjectOfType<PlayerController>().transform;
			// Each start of the level records anew, so an abandoned attempt is not kept.
			m_Positions.Clear();
			m_Rotations.Clear();
			m_Record = true;
			m_LevelIndex = levelIndex;
		}

		private void OnLevelFinished(Vector3 position)
		{
			m_Record = false;

			// The Replay constructor empties the stacks.
			byte[] replayData = FileUtil.ZipString(JsonUtility.ToJson(new Replay(m_Positions, m_Rotations)));

			string replayFolder = Application.dataPath + "/Replays";
			if (!Directory.Exists(replayFolder))
			{
				Directory.CreateDirectory(replayFolder);
			}

			// For level index 3 this writes replay3.json, which holds zipped bytes rather than
			// plain JSON and replaces any earlier replay of that level.
			File.WriteAllBytes(replayFolder + "/replay" + m_LevelIndex.ToString() + ".json", replayData);
		}
		/// <summary>
		/// The same handler runs on both pause and unpause and checks IsPaused to tell them apart.
		/// Storing the earlier flag means unpausing resumes recording only if it was on before the
		/// pause, so pausing after a win does not start recording again.
		/// </summary>
		private void OnPaused()
		{
			if (PauseManager.IsPaused)
			{
				m_PreviouslyRecording = m_Record;
				m_Record = false;
			}
			else
			{
				m_Record = m_PreviouslyRecording;
			}
		}

		/// <summary>
		/// One sample is taken per rendered frame, so the number of samples for a run depends on
		/// the frame rate.
		/// </summary>
		private void Update()
		{
			if (m_Record)
			{
				m_Positions.Push(m_PlayerTransform.position);
				m_Rotations.Push(m_PlayerTransform.eulerAngles);
			}
		}
	}
}
