

/*
 * Maps each Scene enum value to its Unity scene name by position in Names, with None mapped to an
 * empty string.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CardMaker.Common {
	public static class Scenes {
		
		/// <summary>
		/// Order must match the Scene enum exactly, since get indexes by the enum's integer value;
		/// an enum member added without a matching string shifts every later name. Example:
		/// Scene.TestMode is 5 and Names[5] is "Scene_TestMode".
		/// </summary>
		public static readonly string[] Names = new string[] {
			"",
			"Scene_PowerOnTest",
			"Scene_Initialize",
			"Scene_Advertise",
			"Scene_GameSelect",
			"Scene_TestMode",
			"Scene_Error",
			"Scene_MU3Initialize",
			"Scene_MU3Aime",
			"Scene_MU3Home",
			"Scene_MU3CardList",
			"Scene_MU3Gacha",
			"Scene_MU3PrintCustomize",
			"Scene_MU3End",
			"Scene_MU3DebugPrint",
			"Scene_CHUInitialize",
			"Scene_CHUAime",
			"Scene_CHUHome",
			"Scene_CHUGacha",
			"Scene_CHUGachaSelectPrint",
			"Scene_CHURecovery",
			"Scene_CHUEnd",
			"Scene_MAIInitialize",
			"Scene_MAIAime",
			"Scene_MAIHome",
			"Scene_MAIRecovery",
			"Scene_MAIEnd",
		};
		
		public static string get(Scene scene) {
			return Names[(int)scene];
		}
		public enum Scene {
			None,
			
			PowerOnTest,
			Initialize,
			Advertise,
			GameSelect,
			TestMode,
			Error,
			
			MU3Initialize,
			MU3Aime,
			MU3Home,
			MU3CardList,
			MU3Gacha,
			MU3PrintCustomize,
			MU3End,
			
			MU3DebugPrint,
			
			CHUInitialize,
			CHUAime,
			CHUHome,
			CHUGacha,
			CHUGachaSelectPrint,
			CHURecovery,
			CHUEnd,
			
			MAIInitialize,
			MAIAime,
			MAIHome,
			MAIRecovery,
			MAIEnd,
		}
	}
}
