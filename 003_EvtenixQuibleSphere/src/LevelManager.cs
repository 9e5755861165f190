/*
 * Keeps the level editor's placed objects, writes them to JSON save files or zipped exports, and
 * rebuilds them from those files. Objects come from per-ID pools of deactivated GameObjects, which
 * NewLevel and DeleteObject fill, or are instantiated from the prefab when a pool is empty.
 * m_ActiveObjects, the Objects map keyed by instance ID, and GameEntities together track what is
 * currently placed. Every load first calls NewLevel, then raises the instance counter above the
 * saved IDs, creates each saved object, applies each object's variables, and finally raises
 * OnLevelLoaded. Awake must run before any CreateObject call, because it builds the pool lists
 * that CreateObject indexes by ID.
 */
using Evtenix.QuibleSphere.Data;
using Evtenix.QuibleSphere.LevelEditor;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Evtenix.QuibleSphere
{
	internal class LevelManager : MonoBehaviour
	{
		/// <summary>
		/// Awake reads its Objects array to make one pool per ID, and CreateObject(ObjectSaveData)
		/// uses GetObject to turn a saved ID back into prefab data.
		/// </summary>
		[SerializeField] private ObjectList m_ObjectList;

		/// <summary>
		/// SaveLevel and DoesLevelExist append this extension. GetSavedLevels searches for "*.json"
		/// on its own, so a different extension would hide saves from that listing.
		/// </summary>
		[SerializeField] private string m_FileExtension = ".json";
		private static LevelManager instance;
		/// <summary>
		/// Next instance ID to hand out. It starts at 1 and NewLevel resets it to 1.
		/// CreateObject(ObjectSaveData) treats a saved ID of 0 or less as absent, so 0 never names
		/// a placed object.
		/// </summary>
		private int m_CurrentInstanceID = 1;
		/// <summary>
		/// Inactive GameObjects waiting for reuse, one list per ObjectData.ID. Every ID that is
		/// looked up here must come from m_ObjectList, or the indexer throws KeyNotFoundException.
		/// </summary>
		private Dictionary<string, List<GameObject>> m_PooledObjects = new Dictionary<string, List<GameObject>>();
		/// <summary>
		/// Every object that CreateObject or DuplicateObject has activated. NewLevel walks this
		/// list to send all of them back to their pools.
		/// </summary>
		private List<LevelEditorObject> m_ActiveObjects = new List<LevelEditorObject>();

		public ObjectList ObjectList
		{
			get => m_ObjectList;
			set => m_ObjectList = value;
		}

		public List<IGameEntity> GameEntities { get; } = new List<IGameEntity>();

		public static string BaseLevelsDirectory => Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/My Games/Quible Sphere/";
		public static string MyLevelsDirectory => BaseLevelsDirectory + "/My Levels/";
		public static string MyExportsDirectory => BaseLevelsDirectory + "/My Exports/";
		public static string CustomLevelsDirectory => BaseLevelsDirectory + "/Custom Levels";

		/// <summary>
		/// Caches the scene's LevelManager. The Unity bool check also treats a destroyed instance
		/// as missing and searches the scene again. The result is null when the scene has no
		/// LevelManager.
		/// </summary>
		public static LevelManager Instance
		{
			get
			{
				if (!instance)
				{
					instance = FindObjectOfType<LevelManager>();
				}

				return instance;
			}
		}

		public static event LevelEvent OnLevelLoaded;
		public static event LevelEvent OnNewLevel;
		public static event LevelEvent OnLevelSaved;
		public static event ObjectEvent OnObjectCreated;
		public static event ObjectEvent OnObjectDeleted;

		public delegate void LevelEvent(LevelData data);
		public delegate void ObjectEvent(LevelEditorObject obj);

		/// <summary>
		/// Placed objects keyed by InstanceID. Dictionary.Add throws if two objects share an ID, so
		/// loaded objects must carry distinct saved IDs.
		/// </summary>
		public Dictionary<int, LevelEditorObject> Objects { get; set; }

		/// <summary>
		/// Dictionary.Add throws if m_ObjectList lists the same ID twice.
		/// </summary>
		private void Awake()
		{
			// Make sure the directory always exists with custom levels.
			if (!Directory.Exists(CustomLevelsDirectory))
			{
				Directory.CreateDirectory(CustomLevelsDirectory);
			}

			Objects = new Dictionary<int, LevelEditorObject>();

			for (int i = 0; i < m_ObjectList.Objects.Length; i++)
			{
				ObjectData data = m_ObjectList.Objects[i];

				m_PooledObjects.Add(data.ID, new List<GameObject>());
			}
		}

		public void SaveLevel(string levelName, float levelTime, float gravity, int jumpsAmount)
		{
			if (!Directory.Exists(MyLevelsDirectory))
			{
				Directory.CreateDirectory(MyLevelsDirectory);
			}

			// By default FindObjectsOfType returns only active objects, so pooled, deactivated
			// objects are left out of the save.
			LevelEditorObject[] objects = FindObjectsOfType<LevelEditorObject>();

			LevelData data = new LevelData(levelName, levelTime, gravity, jumpsAmount);

			for (int i = 0; i < objects.Length; i++)
			{
				ObjectSaveData saveData = new ObjectSaveData(objects[i], objects[i].GetComponent<ObjectVariables>());

				data.Objects.Add(saveData);
			}

			string json = JsonUtility.ToJson(data);

			// Overwrites any existing save with the same name.
			File.WriteAllText(MyLevelsDirectory + levelName + m_FileExtension, json);

			// Raised only after the write succeeds. If WriteAllText throws, listeners are not
			// told.
			OnLevelSaved?.Invoke(data);
		}

		/// <summary>
		/// Strips invalid file-name characters, then writes to the given location or to
		/// MyExportsDirectory when location is blank. The JSON is compressed and saved with the
		/// .qsl extension that GetCustomLevels searches for. No event is raised.
		/// </summary>
		public void ExportLevel(string levelName, string levelDescription, string levelAuthor, float levelTime, float gravity, int jumpsAmount, string location = "")
		{
			levelName = FileUtil.RemoveInvalidFileCharacters(levelName);
			string directory = !string.IsNullOrWhiteSpace(location) ? location : MyExportsDirectory;
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			LevelEditorObject[] objects = FindObjectsOfType<LevelEditorObject>();

			ExportedLevelData data = new ExportedLevelData(levelName, levelDescription, levelAuthor, levelTime, gravity, jumpsAmount);

			for (int i = 0; i < objects.Length; i++)
			{
				ObjectSaveData saveData = new ObjectSaveData(objects[i], objects[i].GetComponent<ObjectVariables>());

				data.Objects.Add(saveData);
			}

			string json = JsonUtility.ToJson(data);

			byte[] zipped = FileUtil.ZipString(json);

			File.WriteAllBytes(directory + "/" + levelName + ".qsl", zipped);
		}

		/// <summary>
		/// Sends every active object back to its pool, deactivated and with its variables reset. It
		/// then clears the ID map, the active list and GameEntities, and announces an empty
		/// LevelData.
		/// </summary>
		public void NewLevel()
		{
			m_CurrentInstanceID = 1;

			Objects.Clear();

			for (int i = 0; i < m_ActiveObjects.Count; i++)
			{
				m_PooledObjects[m_ActiveObjects[i].ID].Add(m_ActiveObjects[i].gameObject);
				m_ActiveObjects[i].gameObject.SetActive(false);

				ObjectVariables variables = m_ActiveObjects[i].GetComponent<ObjectVariables>();

				if (variables != null)
				{
					variables.ResetValues();
				}
			}

			m_ActiveObjects.Clear();

			GameEntities.Clear();

			OnNewLevel?.Invoke(new LevelData());
		}

		/// <summary>
		/// Throws before anything is cleared if parsing yields null, so the current level stays
		/// intact.
		/// </summary>
		public void LoadLevel(TextAsset textAsset)
		{
			LevelData data = GetLevelData(textAsset);

			if (data == null)
			{
				throw new Exception("Not a valid level file.");
			}

			LoadLevel(data);
		}

		public void LoadLevel(string path)
		{
			LevelData data = GetLevelData(path);

			if (data == null)
			{
				throw new Exception("Not a valid level file.");
			}

			LoadLevel(data);
		}

		public void LoadLevel(LevelData data)
		{
			// Clears the scene and sets the counter back to 1 before the saved IDs are read.
			NewLevel();

			// Keeps the counter above the largest saved ID, e.g. saved IDs 3 and 7 leave it at 8,
			// before any object is created, so objects without a saved ID cannot clash.
			for (int i = 0; i < data.Objects.Count; i++)
			{
				if (data.Objects[i].InstanceID >= m_CurrentInstanceID)
				{
					m_CurrentInstanceID = data.Objects[i].InstanceID + 1;
				}
			}

			for (int i = 0; i < data.Objects.Count; i++)
			{
				CreateObject(data.Objects[i]);
			}

			// Variables are applied in a separate pass, only after every saved object exists and
			// is registered in Objects, rather than one by one during creation.
			for (int i = 0; i < m_ActiveObjects.Count; i++)
			{
				ObjectVariables variable = m_ActiveObjects[i].GetComponent<ObjectVariables>();

				if (variable != null)
				{
					variable.ApplyAll();
				}
			}

			OnLevelLoaded?.Invoke(data);
		}

		public void LoadExportedLevel(string path)
		{
			// Unlike LoadLevel, there is no null check here; a null result reaches
			// LoadExportedLevel(data) directly.
			ExportedLevelData data = GetExportedLevelData(path);

			LoadExportedLevel(data);
		}

		/// <summary>
		/// Same steps as LoadLevel(LevelData). Listeners receive a LevelData built from the
		/// exported data, so they handle a single type.
		/// </summary>
		public void LoadExportedLevel(ExportedLevelData data)
		{
			NewLevel();

			for (int i = 0; i < data.Objects.Count; i++)
			{
				if (data.Objects[i].InstanceID >= m_CurrentInstanceID)
				{
					m_CurrentInstanceID = data.Objects[i].InstanceID + 1;
				}
			}

			for (int i = 0; i < data.Objects.Count; i++)
			{
				CreateObject(data.Objects[i]);
			}

			for (int i = 0; i < m_ActiveObjects.Count; i++)
			{
				ObjectVariables variable = m_ActiveObjects[i].GetComponent<ObjectVariables>();

				if (variable != null)
				{
					variable.ApplyAll();
				}
			}

			OnLevelLoaded?.Invoke(new LevelData(data));
		}

		public LevelData GetLevelData(TextAsset textAsset)
		{
			return JsonUtility.FromJson<LevelData>(textAsset.text);
		}

		public LevelData GetLevelData(string path)
		{
			return JsonUtility.FromJson<LevelData>(File.ReadAllText(path));
		}

		public ExportedLevelData GetExportedLevelData(string path)
		{
			string json = FileUtil.UnZipString(File.ReadAllBytes(path));

			return JsonUtility.FromJson<ExportedLevelData>(json);
		}

		/// <summary>
		/// Returns full paths. It returns an empty array, without creating the folder, when the
		/// folder is missing.
		/// </summary>
		public static string[] GetSavedLevels()
		{
			if (Directory.Exists(MyLevelsDirectory))
			{
				return Directory.GetFiles(MyLevelsDirectory, "*.json");
			}

			return new string[0];
		}

		/// <summary>
		/// Creates the folder first, so a missing folder gives an empty array instead of an
		/// exception.
		/// </summary>
		public static string[] GetCustomLevels()
		{
			if (!Directory.Exists(CustomLevelsDirectory))
			{
				Directory.CreateDirectory(CustomLevelsDirectory);
			}

			return Directory.GetFiles(CustomLevelsDirectory, "*.qsl");
		}

		/// <summary>
		/// The rotation is Euler angles in degrees.
		/// </summary>
		public LevelEditorObject CreateObject(ObjectData data, Vector3 position, Vector3 rotation, bool skipInstanceID = false)
		{
			return CreateObject(data, position, Quaternion.Euler(rotation), skipInstanceID);
		}

		/// <summary>
		/// Reuses the first pooled instance, with its position and rotation set and its scale reset
		/// to one, or instantiates the prefab when the pool is empty. With skipInstanceID false,
		/// the object is registered under the counter and the counter advances. Example: with the
		/// counter at 5, two placed objects get 5 and 6 and leave it at 7. With true, the counter
		/// is only passed to Init and the caller must assign and register the ID.
		/// </summary>
		public LevelEditorObject CreateObject(ObjectData data, Vector3 position, Quaternion rotation, bool skipInstanceID = false)
		{
			GameObject go = null;

			if (m_PooledObjects[data.ID].Count > 0)
			{
				go = m_PooledObjects[data.ID][0];
				m_PooledObjects[data.ID].RemoveAt(0);
				go.transform.position = position;
				go.transform.rotation = rotation;
				go.transform.localScale = Vector3.one;
			}
			else
			{
				go = Instantiate(data.Prefab, position, rotation);
			}

			go.SetActive(true);

			go.name = data.ObjectName;

			LevelEditorObject obj = go.GetComponent<LevelEditorObject>();

			if (obj == null)
			{
				obj = go.AddComponent<LevelEditorObject>();
			}

			obj.Init(data, m_CurrentInstanceID);
			obj.ToggleOutline(false);

			// Gathered after SetActive(true), because GetComponentsInChildren skips inactive
			// children by default.
			IGameEntity[] entities = go.GetComponentsInChildren<IGameEntity>();

			GameEntities.AddRange(entities);

			ObjectVariables variables = go.GetComponent<ObjectVariables>();

			if (variables != null)
			{
				variables.ResetValues();
			}

			m_ActiveObjects.Add(obj);

			if (!skipInstanceID)
			{
				Objects.Add(m_CurrentInstanceID, obj);

				m_CurrentInstanceID++;
			}

			OnObjectCreated?.Invoke(obj);

			return obj;
		}

		/// <summary>
		/// Rebuilds one saved object. A saved InstanceID above 0 is kept. Otherwise the object
		/// takes the counter: with the counter at 8, it gets 8 and the counter becomes 9. An empty
		/// saved name falls back to the prefab's ObjectName.
		/// </summary>
		public LevelEditorObject CreateObject(ObjectSaveData data)
		{
			ObjectData objectData = ObjectList.GetObject(data.ID);

			LevelEditorObject obj = CreateObject(objectData, data.Position, data.Rotation, true);

			obj.transform.localScale = data.Scale;

			obj.ToggleOutline(false);

			obj.gameObject.name = string.IsNullOrEmpty(data.Name) ? objectData.ObjectName : data.Name;

			if (data.InstanceID > 0)
			{
				obj.InstanceID = data.InstanceID;
			}
			else
			{ 
				obj.InstanceID = m_CurrentInstanceID;

				m_CurrentInstanceID++;
			}

			Objects.Add(obj.InstanceID, obj);

			ObjectVariables variables = obj.GetComponent<ObjectVariables>();

			if (variables != null)
			{
				// For a bridge saved without endpoint fields, each point is the position raised by
				// 3, plus or minus half the z scale along the rotated forward axis. Example:
				// position (0,0,0), no rotation, scale z 10 gives (0,3,5) and (0,3,-5). The points
				// are appended to data.Vector3Fields, so the caller's save data is changed too.
				if (data.ID == "bridge")
				{
					if (!data.HasVector3Field("Point 1"))
					{
						Vector3 point1 = data.Position + new Vector3(0, 3f, 0) + Quaternion.Euler(data.Rotation) * (Vector3.forward * (data.Scale.z / 2f));
						// Components within 0.001 of zero are snapped to exactly 0, which removes
						// tiny float residues left by the rotation.
						if (FastApproximately(point1.x, 0f, 0.001f))
						{
							point1.x = 0;
						}

						if (FastApproximately(point1.y, 0, 0.001f))
						{
							point1.y = 0;
						}

						if (FastApproximately(point1.z, 0f, 0.001f))
						{
							point1.z = 0f;
						}

						data.Vector3Fields.Add(new Vector3Data("Point 1", point1));
					}
					if (!data.HasVector3Field("Point 2"))
					{
						Vector3 point2 = data.Position + new Vector3(0, 3f, 0) + Quaternion.Euler(data.Rotation) * (-Vector3.forward * (data.Scale.z / 2f));
						if (FastApproximately(point2.x, 0f, 0.001f))
						{
							point2.x = 0;
						}

						if (FastApproximately(point2.y, 0, 0.001f))
						{
							point2.y = 0;
						}

						if (FastApproximately(point2.z, 0f, 0.001f))
						{
							point2.z = 0f;
						}

						data.Vector3Fields.Add(new Vector3Data("Point 2", point2));
					}

				}
				// Values go in through the Temp setters. The load methods call ApplyAll on every
				// object afterward.
				variables.SetFloatsTemp(data.FloatFields);
				variables.SetVector3Temp(data.Vector3Fields);
				variables.SetColorsTemp(data.ColorFields);
				variables.SetObjectsTemp(data.ObjectFields);
				variables.SetTogglesTemp(data.ToggleFields);
				variables.SetStringsTemp(data.StringFields);
			}

			return obj;
		}

		/// <summary>
		/// Compares the absolute difference with the threshold, inclusive. Example: a = 0.0004 and
		/// b = 0 give 0.0004 ≤ 0.001, which is true.
		/// </summary>
		private bool FastApproximately(float a, float b, float threshold)
		{
			return ((a - b) < 0 ? (((a - b) * -1f)) : (a - b)) <= threshold;
		}

		/// <summary>
		/// Always clones target with Instantiate instead of using a pool. The clone takes and
		/// consumes the next counter ID and is registered at once. It copies the target's float,
		/// color, object, toggle and string fields.
		/// </summary>
		public LevelEditorObject DuplicateObject(LevelEditorObject target, Vector3 position, Quaternion rotation)
		{
			LevelEditorObject obj = Instantiate(target, position, rotation);

			obj.gameObject.name = target.gameObject.name + " (Clone)";

			obj.Init(target.ID, m_CurrentInstanceID);

			m_CurrentInstanceID++;

			obj.ToggleOutline(false);

			Objects.Add(obj.InstanceID, obj);

			m_ActiveObjects.Add(obj);

			IGameEntity[] entities = obj.GetComponentsInChildren<IGameEntity>();

			GameEntities.AddRange(entities);

			ObjectVariables variables = obj.GetComponent<ObjectVariables>();
			ObjectVariables targetVariables = target.GetComponent<ObjectVariables>();

			if (variables != null && targetVariables != null)
			{
				variables.SetFloats(targetVariables.FloatFields);
				variables.SetColors(targetVariables.ColorFields);
				variables.SetObjects(targetVariables.ObjectFields);
				variables.SetToggles(targetVariables.ToggleFields);
				variables.SetStrings(targetVariables.StringFields);
			}

			OnObjectCreated?.Invoke(obj);

			return obj;
		}

		/// <summary>
		/// Walks GameEntities backward so that RemoveAt does not skip the next item, and drops
		/// every reference to each child entity. OnObjectDeleted fires while the object is still
		/// active; it is deactivated afterward.
		/// </summary>
		public void DeleteObject(LevelEditorObject obj)
		{
			IGameEntity[] entities = obj.GetComponentsInChildren<IGameEntity>();

			for (int i = 0; i < entities.Length; i++)
			{
				for (int j = GameEntities.Count - 1; j >= 0; j--)
				{
					if (entities[i] == GameEntities[j])
					{
						GameEntities.RemoveAt(j);
					}
				}
			}

			m_ActiveObjects.Remove(obj);
			Objects.Remove(obj.InstanceID);

			m_PooledObjects[obj.ID].Add(obj.gameObject);

			OnObjectDeleted?.Invoke(obj);

			obj.ToggleOutline(false);
			obj.gameObject.SetActive(false);
		}

		/// <summary>
		/// Reads through Instance, so it throws NullReferenceException when no LevelManager is in
		/// the scene.
		/// </summary>
		public static bool DoesLevelExist(string levelName)
		{
			return File.Exists(MyLevelsDirectory + "/" + levelName + Instance.m_FileExtension);
		}
	}
}
