/*
 * Fills an error screen's text fields from a daemon error record. Every field is optional, and a
 * null reference simply skips that field.
 */
using UnityEngine;

namespace CardMaker.Common.Error
{
	public class ErrorObject : MonoBehaviour
	{
		[SerializeField]
		private MU3Text _errorNoText;
		[SerializeField]
		private MU3Text _errorNameText;
		[SerializeField]
		private MU3Text _errorDateTimeText;
		[SerializeField]
		private MU3Text _errorPointText;
		[SerializeField]
		private MU3Text _errorCauseText;
		[SerializeField]
		private MU3Text _errorSolutionText;

		private const int ErrorNo_CoinReaderNoConnection = 3993;

		public void setError(AMDaemon.ErrorInfo errorInfo)
		{
			// エラーNo.
			if (_errorNoText != null)
			{
				// D4 pads the number to four digits, so error 12 shows as 0012.
				_errorNoText.text = errorInfo.Number.ToString("D4");
			}

			// エラー名
			if (_errorNameText != null)
			{
				// For this one number a fixed name replaces the daemon's own message.
				if (ErrorNo_CoinReaderNoConnection == errorInfo.Number)
				{
					_errorNameText.text = "コインメーターが接続されていません";
				}
				else
				{
					_errorNameText.text = errorInfo.Message;
				}
			}

			// 日時
			if (_errorDateTimeText != null)
			{
				_errorDateTimeText.text = errorInfo.Time.ToString("yyyy/MM/dd HH:mm:ss");
			}

			// 対象ポイント
			if (_errorPointText != null)
			{
				// Point, cause and solution are always blanked rather than filled from the error.
				_errorPointText.text = string.Empty;
			}

			// 原因
			if (_errorCauseText != null)
			{
				_errorCauseText.text = string.Empty;
			}

			// 対応
			if (_errorSolutionText != null)
			{
				_errorSolutionText.text = string.Empty;
			}
		}
	}
}
