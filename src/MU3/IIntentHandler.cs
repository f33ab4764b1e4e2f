/*
 * Declares one callback by which an implementer receives an Intent.
 */
using UnityEngine;
using CardMaker.Common;

namespace MU3
{
	public interface IIntentHandler
	{
		void recieve(Intent intent);// 受信した時の処理
	}
}
