// Stands in for the Unity engine: scenes. A scene is loaded by name as a root GameObject carrying the MonoBehaviour of that name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal Action run_;
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			isDone = true;
			progress = 1f;
			completed?.Invoke(this);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene : IEquatable<Scene>
	{
		internal int handle_;

		internal Scene(int handle) { handle_ = handle; }

		internal SceneManager.Data data { get { return SceneManager.Get(handle_); } }

		public string name { get { return data?.name; } }
		public bool isLoaded { get { return data != null && data.loaded; } }

		internal List<GameObject> Roots()
		{
			var list = new List<GameObject>();
			foreach (GameObject go in GameObject.All)
				if (go.scene_.handle_ == handle_ && go.transform.parent == null && !go.destroyed_) list.Add(go);
			return list;
		}

		/// <summary>
		/// For a scene that is not loaded this gives an empty array; Unity throws an
		/// ArgumentException.
		/// </summary>
		public GameObject[] GetRootGameObjects() { return Roots().ToArray(); }
		public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(Roots()); }

		public bool Equals(Scene other) { return handle_ == other.handle_; }
		public override bool Equals(object other) { return other is Scene s && Equals(s); }
		public override int GetHashCode() { return handle_; }
	}

	public static class SceneManager
	{
		internal class Data
		{
			public string name;
			public bool loaded;
		}

		static readonly Dictionary<int, Data> scenes_ = new Dictionary<int, Data>();
		static readonly List<int> order_ = new List<int>();      // loaded scenes, in load order
		static readonly List<Action> pending_ = new List<Action>();
		static int nextHandle_ = 1;
		static int active_;
		static int loading_;
		internal static readonly Scene DontDestroyScene = new Scene(-1);

		static SceneManager() { ResetScenes(); }

		internal static Data Get(int handle) { Data d; return scenes_.TryGetValue(handle, out d) ? d : null; }

		/// <summary>The scene new GameObjects go into: the one being loaded, else the active one.</summary>
		internal static Scene SceneForNewObjects { get { return new Scene(loading_ != 0 ? loading_ : active_); } }

		internal static void ResetScenes()
		{
			scenes_.Clear();
			order_.Clear();
			pending_.Clear();
			scenes_[-1] = new Data { name = "DontDestroyOnLoad", loaded = true };
			active_ = NewScene("");
			loading_ = 0;
		}

		static int NewScene(string name)
		{
			int h = nextHandle_++;
			scenes_[h] = new Data { name = name, loaded = true };
			order_.Add(h);
			return h;
		}

		public static int sceneCount { get { return order_.Count; } }
		public static Scene GetActiveScene() { return new Scene(active_); }
		public static Scene GetSceneAt(int index) { return new Scene(order_[index]); }

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Type type = FindSceneType(sceneName);
			if (type == null) return;
			pending_.Add(() => Load(sceneName, type, mode));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Type type = FindSceneType(sceneName);
			if (type == null) return null;
			var op = new AsyncOperation();
			op.run_ = () => { Load(sceneName, type, mode); op.Complete(); };
			pending_.Add(() => Run(op));
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			foreach (int h in order_) if (scenes_[h].name == sceneName) return UnloadSceneAsync(new Scene(h));
			Debug.LogError("Scene to unload is invalid");
			return null;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			// Unloading the last loaded scene goes ahead here; Unity refuses it.
			if (!scene.isLoaded) { Debug.LogError("Scene to unload is invalid"); return null; }
			var op = new AsyncOperation();
			op.run_ = () => { Unload(scene.handle_); op.Complete(); };
			pending_.Add(() => Run(op));
			return op;
		}

		// an operation held back by allowSceneActivation stays at 0.9 and is tried again next frame
		static void Run(AsyncOperation op)
		{
			if (!op.allowSceneActivation) { op.progress = 0.9f; pending_.Add(() => Run(op)); return; }
			op.run_();
		}

		/// <summary>Runs the loads and unloads asked for since the last frame (called by the frame driver).</summary>
		internal static void ProcessPending()
		{
			if (pending_.Count == 0) return;
			Action[] work = pending_.ToArray();
			pending_.Clear();
			foreach (Action a in work) a();
		}

		static Type FindSceneType(string sceneName)
		{
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (System.Reflection.ReflectionTypeLoadException ex) { types = ex.Types; }
				foreach (Type t in types)
					if (t != null && t.Name == sceneName && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract) return t;
			}
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
			return null;
		}

		static void Load(string sceneName, Type type, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
				foreach (int h in order_.ToArray()) Unload(h);
			Debug.Log("Scene loaded: " + sceneName);
			int handle = NewScene(sceneName);
			if (mode == LoadSceneMode.Single || !scenes_.ContainsKey(active_)) active_ = handle;
			int outer = loading_;
			loading_ = handle;
			try { new GameObject(sceneName, type); }
			finally { loading_ = outer; }
		}

		static void Unload(int handle)
		{
			foreach (GameObject go in new Scene(handle).Roots()) FrameDriver.DestroyNow(go);
			scenes_.Remove(handle);
			order_.Remove(handle);
			if (active_ == handle) active_ = order_.Count > 0 ? order_[0] : 0;
		}
	}
}
