using System.Reflection;
using CardMaker.CHU;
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
			SceneManager.LoadScene("CHUUIFooter", LoadSceneMode.Single);
			FrameDriver.Step();
			GameObject footer = root("CHUUIFooter");
			Assert.NotNull(footer.GetComponent<CHUUIFooter>());
			Assert.False(footer.activeSelf);          // its Start hides the footer

			SceneManager.LoadScene("MU3UIContains", LoadSceneMode.Single);
			FrameDriver.Step();
			Assert.True(footer == null);              // unloaded with its scene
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
	}
}
