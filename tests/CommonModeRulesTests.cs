using System.Collections.Generic;
using CardMaker.Common;
using Xunit;

namespace CardMaker.Tests {

	public class CommonModeRulesTests {

		class Base {
			public readonly List<string> calls = new List<string>();
			/// <summary>
			/// A private handler on the base class is still found for the derived owner.
			/// </summary>
			void Idle_Proc() { calls.Add("Base.Idle_Proc"); }
		}

		class Owner : Base {
			public enum State { Idle, Busy }
			public Mode<Owner, State> mode;
			public int restarts;

			public Owner() { mode = new Mode<Owner, State>(this); }

			void Busy_Init() { calls.Add("Busy_Init"); }
			/// <summary>
			/// restarts = 1: the first Proc sees 0 &lt; 1 and sets Busy again. The next sees 0 &lt;
			/// 0 and stays.
			/// </summary>
			void Busy_Proc() { calls.Add("Busy_Proc"); if (0 < restarts--) mode.set(State.Busy); }
			void Busy_Term() { calls.Add("Busy_Term"); }
		}

		[Fact]
		public void ASetOfTheCurrentStateRunsItsTermAndInitAgainAndABaseClassHandlerIsFound() {
			var owner = new Owner { restarts = 1 };
			owner.mode.update();
			Assert.Equal(new[] { "Base.Idle_Proc" }, owner.calls);
			owner.mode.set(Owner.State.Busy);
			owner.calls.Clear();
			owner.mode.update();
			owner.mode.update();
			owner.mode.update();
			// Setting the current state runs its Term and Init again before the next Proc.
			Assert.Equal(new[] { "Busy_Init", "Busy_Proc", "Busy_Term", "Busy_Init", "Busy_Proc", "Busy_Proc" }, owner.calls);
		}
	}
}
