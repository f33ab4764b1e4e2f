using System.Collections.Generic;
using CardMaker.Common;
using Xunit;

namespace CardMaker.Tests {

	public class CommonModeTests {

		class Owner {
			public enum State { First, Second, Third }
			public readonly List<string> calls = new List<string>();
			public Mode<Owner, State> mode;
			public bool jumpInInit;

			public Owner() { mode = new Mode<Owner, State>(this); }

			void First_Init() { calls.Add("First_Init"); }
			void First_Proc() { calls.Add("First_Proc"); mode.set(State.Second); }
			void First_Term() { calls.Add("First_Term"); }
			/// <summary>
			/// The int overload of set, which the test checks as matching the enum one.
			/// </summary>
			void Second_Init() { calls.Add("Second_Init"); if (jumpInInit) mode.set((int)State.Third); }
			void Second_Proc() { calls.Add("Second_Proc"); }
			void Third_Proc() { calls.Add("Third_Proc"); }
		}

		[Fact]
		public void StartsInStateZeroAndRunsTermThenInitOnTheNextUpdate() {
			var owner = new Owner();
			owner.mode.update();
			// The first update starts in state 0, so its Init runs before its Proc.
			Assert.Equal(new[] { "First_Init", "First_Proc" }, owner.calls);
			// get() shows the set at once, as the enum and as its number.
			Assert.True(Owner.State.Second == owner.mode.get());
			Assert.True((int)Owner.State.Second == owner.mode.get());
			owner.calls.Clear();
			owner.mode.update();
			Assert.Equal(new[] { "First_Term", "Second_Init", "Second_Proc" }, owner.calls);
		}

		[Fact]
		public void ASetInInitWinsBeforeProcAndAbsentHandlersAreSkipped() {
			var owner = new Owner { jumpInInit = true };
			owner.mode.update();
			owner.calls.Clear();
			owner.mode.update();
			// Second_Proc never runs because the set in Init wins. Third has no Init, so none is
			// called.
			Assert.Equal(new[] { "First_Term", "Second_Init", "Third_Proc" }, owner.calls);
			Owner.State state = owner.mode.get();
			Assert.Equal(Owner.State.Third, state);
		}
	}
}
