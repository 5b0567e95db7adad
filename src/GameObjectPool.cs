/*
 * Keeps inactive GameObjects in lists keyed by a resource path so they can be reused instead of
 * instantiated again. The getters take the last waiting instance for a key, reparent and
 * reposition it, and instantiate a prefab from AssetManager only when none is waiting. Each new
 * instance gets a GameObjectPoolData that records its key and this pool. ReleaseObject uses that
 * tag to deactivate the object under a hidden root, and the tag's OnDestroy drops destroyed
 * objects from their list. The singleton creates its root on first access, and after Shutdown
 * ReleaseObject destroys objects instead of pooling them.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool
{
	/// <summary>
	/// Key is the path the instance was created from; each list is used as a stack, so the most
	/// recently released instance is handed out first.
	/// </summary>
	private Dictionary<string, List<GameObject>> gameObjectDict = new Dictionary<string, List<GameObject>>();

	private static GameObjectPool instance;
	public static GameObjectPool Instance
	{
		get
		{
			// Initialize runs only here, on first access, so the root GameObject is created lazily
			// in whatever scene is active then.
			if (instance == null)
			{
				instance = new GameObjectPool();
				instance.Initialize();
			}
			return instance;
		}
	}

	private GameObject poolRoot;

	public bool Initialize()
	{
		poolRoot = new GameObject("GameObjectPool");
		return true;
	}

	public void Update()
	{

	}

	public void Shutdown()
	{
		// Unity's bool conversion is false for a destroyed GameObject as well as for null.
		if (poolRoot)
		{
			Clear();
			Object.Destroy(poolRoot.gameObject);
			poolRoot = null;
		}
	}


	public GameObject GetEffectPrefabToGame(string modelName, Vector3 position, Vector3 rotation, Transform parent)
	{
		// For example "Fire" becomes "Prefab/Effects/FireEffect", and that full path is the pool
		// key.
		string path = "Prefab/Effects/" + modelName + "Effect";
		return GetPrefabToGame(path, position, rotation, parent);
	}

	public GameObject GetPrefabToMainland(string modelName, Vector3 position, Vector3 rotation, Transform parent)
	{
		string path = "Model/Mainland/" + modelName;
		return GetPrefabToGame(path, position, rotation, parent);
	}

	/// <summary>
	/// modelName is the full path, used both as the pool key and as the AssetManager.GetPrefab
	/// argument; position and rotation are local to parent.
	/// </summary>
	public GameObject GetPrefabToGame(string modelName, Vector3 position, Vector3 rotation, Transform parent)
	{
		List<GameObject> objs;
		GameObject obj = null;
		if (gameObjectDict.TryGetValue(modelName, out objs))
		{
			if (objs.Count != 0)
			{
				// Taking the last element keeps RemoveAt at the end of the list cheap.
				obj = objs[objs.Count - 1];
				obj.transform.SetParent(parent);
				obj.transform.localPosition = position;
				obj.transform.localEulerAngles = rotation;
				obj.SetActive(true);
				objs.RemoveAt(objs.Count - 1);
			}
		}

		if (obj == null)
		{
			obj = GameObject.Instantiate(AssetManager.GetPrefab(modelName), parent);
			GameObjectPoolData data = obj.AddComponent<GameObjectPoolData>();
			data.resourcePath = modelName;
			data.pool = this;
			obj.transform.localPosition = position;
			obj.transform.localEulerAngles = rotation;
		}
		return obj;
	}

	/// <summary>
	/// The pool key is modelName alone; bundleModel only selects where AssetManager loads from. A
	/// pooled instance is handed to callBack before this method returns; otherwise callBack runs
	/// when AssetManager delivers the prefab, and never if that prefab is null.
	/// </summary>
	public void GetPrefab(string bundleModel, string modelName, Vector3 position, Vector3 rotation, Transform parent, System.Action<GameObject> callBack)
	{
		GameObject obj = null;
		List<GameObject> objs;
		if (gameObjectDict.TryGetValue(modelName, out objs))
		{
			if (objs.Count != 0)
			{
				obj = objs[objs.Count - 1];
				obj.transform.SetParent(parent);
				obj.transform.localPosition = position;
				obj.transform.localEulerAngles = rotation;
				obj.SetActive(true);
				objs.RemoveAt(objs.Count - 1);

				callBack(obj);
			}
		}

		if (obj == null)
		{
			AssetManager.GetPrefab(bundleModel, modelName, (prefab) =>
			{
				if (prefab)
				{
					obj = GameObject.Instantiate(prefab, parent);
					GameObjectPoolData data = obj.AddComponent<GameObjectPoolData>();
					data.resourcePath = modelName;
					data.pool = this;
					obj.transform.localPosition = position;
					obj.transform.localEulerAngles = rotation;

					callBack(obj);
				}
			});
		}
	}

	/// <summary>
	/// Objects without a GameObjectPoolData, or released after Shutdown, are destroyed with a
	/// warning instead.
	/// </summary>
	public void ReleaseObject(GameObject go)
	{
		if (!go)
		{
			return;
		}
		GameObjectPoolData data = go.GetComponent<GameObjectPoolData>();
		if (data && poolRoot)
		{
			List<GameObject> objs;
			if (!gameObjectDict.TryGetValue(data.resourcePath, out objs))
			{
				objs = new List<GameObject>();
				gameObjectDict.Add(data.resourcePath, objs);
			}
			// SetParent keeps the world pose by default, which changes local values under the new
			// parent, so they are saved here and restored after reparenting.
			var postion = data.transform.localPosition;
			var rotation = data.transform.localRotation;
			data.transform.SetParent(poolRoot.transform);

			//发现从mainland联入会改变位置
			data.transform.localPosition = postion;
			data.transform.localRotation = rotation;

			data.gameObject.SetActive(false);
			objs.Add(go);
		}
		else
		{
			Debug.LogWarningFormat("Object is not pooled");
			GameObject.Destroy(go);
		}
	}

	/// <summary>
	/// PoolData调用
	/// </summary>
	/// <param name="data"></param>
	public void RemoveGameObject(GameObjectPoolData data)
	{
		// Reached from GameObjectPoolData.OnDestroy so a destroyed instance is not handed out
		// again.
		List<GameObject> objs;
		if (gameObjectDict.TryGetValue(data.resourcePath, out objs))
		{
			objs.Remove(data.gameObject);
		}
	}

	public void Clear()
	{
		// Object.Destroy takes effect later in the frame, while the dictionary is emptied
		// immediately below.
		foreach (var pair in gameObjectDict)
		{
			foreach (var obj in pair.Value)
			{
				if (obj)
				{
					Object.Destroy(obj);
				}
			}
		}
		gameObjectDict.Clear();
	}
}
