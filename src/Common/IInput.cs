/*
 * Extends the EventSystems input base with virtual touch hooks whose defaults report zero touches
 * and an empty touch.
 */
using UnityEngine;
using UnityEngine.EventSystems;

//Base class for all Input
namespace CardMaker.Common 
{
	public class IInput : BaseInput
	{
		public IInput()
		{
		}

		public virtual void resetTouch()
		{
		}

		public virtual int getTouchCount()
		{
			return 0;
		}

		public virtual Touch getTouch(int index)
		{
			return default(Touch);
		}
	}
}
