namespace CardMaker.MAI {
	/// <summary>
	/// Wraps a raw character value. ID keeps only its low 32 bits as int.
	/// </summary>
	public class MAIUserCharacter {
		private long userCharacter_;

		public MAIUserCharacter() {
		}

		public MAIUserCharacter(long userCharacter) {
			userCharacter_ = userCharacter;
		}

		public int ID {
			get { return (int) userCharacter_; }
		}
	}
}
