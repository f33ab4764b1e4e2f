using CardMaker.Common;
using CardMaker.Common.Sound;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class SoundManagerTests {

		static SoundManager start() {
			FrameDriver.Reset();
			var errorHandler = new GameObject("CriWareErrorHandler");
			errorHandler.AddComponent<CriWareErrorHandler>();
			var initializer = new GameObject("CriWareLibraryInitializer");
			initializer.AddComponent<CriWareLibraryInitializer>();
			var soundManager = new SoundManager();
			soundManager.initialize(errorHandler, initializer, false);
			return soundManager;
		}

		[Fact]
		public void ACueKeepsItsPlayerWhilePlayingAndGivesItBackOnceStopped() {
			SoundManager soundManager = start();
			HandleInfo first = soundManager.play(SoundManager.Project.Common, 1);
			Assert.True(first.IsValid);
			// the same cue again before executePost is refused
			Assert.False(soundManager.play(SoundManager.Project.Common, 1).IsValid);
			soundManager.execute();
			soundManager.executePost();

			// still playing after execute, so the next cue takes another player
			HandleInfo second = soundManager.play(SoundManager.Project.Common, 1);
			Assert.True(second.IsValid);
			Assert.NotEqual(first.Index, second.Index);

			soundManager.stop(first);
			soundManager.execute();
			// stopped: its player went back to the pool and is handed out next, a new generation
			HandleInfo third = soundManager.play(SoundManager.Project.Common, 2);
			Assert.Equal(first.Index, third.Index);
			Assert.NotEqual(first.Generation, third.Generation);
			soundManager.terminate();
			FrameDriver.Reset();
		}
	}
}
