using System.Collections.Generic;
using System.Reflection;
using CardMaker.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace CardMaker.Tests {

	/// <summary>Tests that drive the engine stand-in share its one frame loop, so they run one at a time.</summary>
	[CollectionDefinition("Engine", DisableParallelization = true)]
	public class EngineCollection { }

	[Collection("Engine")]
	public class UnityStandInTests {

		static GameObject root(string sceneName) {
			Scene scene = SceneManager.GetActiveScene();
			Assert.Equal(sceneName, scene.name);
			GameObject[] roots = scene.GetRootGameObjects();
			Assert.Single(roots);
			Assert.Equal(sceneName, roots[0].name);
			return roots[0];
		}

		[Fact]
		public void SceneLoadedByNameRunsStartThenUpdateAndSingleLoadUnloadsIt() {
			FrameDriver.Reset();
			SceneManager.LoadScene("MU3UIInputMask", LoadSceneMode.Single);
			FrameDriver.Step();
			GameObject maskRoot = root("MU3UIInputMask");
			var mask = maskRoot.GetComponent<MU3UIInputMask>();
			// its Start took the RectTransform (100 x 100 around the origin): inside is masked
			Assert.False(mask.IsRaycastLocationValid(new Vector2(10f, 10f), null));
			Assert.True(mask.IsRaycastLocationValid(new Vector2(500f, 500f), null));

			SceneManager.LoadScene("MU3UIContains", LoadSceneMode.Single);
			FrameDriver.Step();
			Assert.True(maskRoot == null);            // unloaded with its scene
			GameObject frame = root("MU3UIContains");
			var contains = frame.GetComponent<MU3UIContains>();
			var rect = (RectTransform)frame.transform;

			// what the scene file would have set: one content child and the margins
			var content = new GameObject("content", typeof(RectTransform)).GetComponent<RectTransform>();
			content.SetParent(rect, false);
			content.sizeDelta = new Vector2(60f, 20f);
			typeof(MU3UIContains).GetField("contents_", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(contains, new[] { content });
			typeof(MU3UIContains).GetField("marginHorizontal_", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(contains, 5f);

			FrameDriver.Step();                       // its Update fits the frame around the content
			Assert.Equal(70f, rect.rect.width, 3);
			Assert.Equal(20f, rect.rect.height, 3);
		}
	
		[Fact]
		public void ExceptionInStartIsLoggedAndCoroutineDestroysAtEndOfFrame() {
			FrameDriver.Reset();
			var logged = new List<string>();
			Application.LogCallback onLog = (condition, stackTrace, type) => { if (type == LogType.Exception) logged.Add(condition); };
			Application.logMessageReceived += onLog;
			try {
				SceneManager.LoadScene("CommonLoading", LoadSceneMode.Single);
				FrameDriver.Step();                   // its Start uses the animator no prefab assigned
				Assert.Single(logged);
				Assert.StartsWith("NullReferenceException", logged[0]);

				GameObject go = root("CommonLoading");
				var loading = go.GetComponent<CommonLoading>();
				var animator = go.AddComponent<Animator>();
				typeof(CommonLoading).GetField("animator_", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(loading, animator);
				animator.Play(Animator.StringToHash("Out"), 0, 1f);   // the out animation at its end
				loading.end();
				FrameDriver.Step();                   // the coroutine waits a frame, then destroys its object
				Assert.True(go == null);
				Assert.Single(logged);
			} finally {
				Application.logMessageReceived -= onLog;
			}
		}

		[Fact]
		public void RequestStructRoundTripsThroughJson() {
			GetGameSettingRequest request = GetGameSettingRequest.create();
			request.placeId = 12;
			request.clientId = "A63E01C2805";
			string json = request.serialize();
			Assert.Contains("\"placeId\":12", json);
			GetGameSettingRequest back = GetGameSettingRequest.deserialize(json);
			Assert.Equal(request.nonce_, back.nonce_);
			Assert.Equal(12, back.placeId);
			Assert.Equal("A63E01C2805", back.clientId);
		}

		[Fact]
		public void ResponseReadsNestedClassAndWritesMissingOneWithDefaults() {
			GetGameSettingResponse response = GetGameSettingResponse.deserialize(
				"{\"gameSetting\":{\"dataVersion\":\"1.35.00\",\"requestInterval\":10,\"isMaintenance\":true,\"unknown\":1},\"isAou\":true}");
			Assert.Equal("1.35.00", response.gameSetting.dataVersion);
			Assert.Equal(10, response.gameSetting.requestInterval);
			Assert.True(response.gameSetting.isMaintenance);
			Assert.True(response.isAou);
			// the engine writes no nulls: an unset class is an object of defaults, an unset string is ""
			Assert.StartsWith("{\"gameSetting\":{\"dataVersion\":\"\",", GetGameSettingResponse.create().serialize());
		}
	}
}
