/*
 * Tracks gameplay events by an enum id, where the value 0 means no event. Within a frame, eventReq
 * keeps only the request with the lowest positive id. updateEventFrame then makes that request the
 * current event for the next frame and clears it. Eternal events are requested separately and are
 * moved into a done set on each frame update, where they stay until resetAll. Flags are a separate
 * set that can only be raised, and they are cleared only by resetAll.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CardMaker.MAI
{
	/// <summary>
	/// イベント管理
	/// </summary>
	public class MAIPlayEventMng<TEnumID> where TEnumID : struct, System.IConvertible
	{
		/// <summary>
		/// The enum value whose number is 0, used as the empty id. Enum.ToObject requires TEnumID
		/// to be an enum type, so using a non-enum struct fails in this type's static
		/// initialization.
		/// </summary>
		private static readonly TEnumID	ZeroValue	= (TEnumID)System.Enum.ToObject( typeof(TEnumID), 0 );

		private TEnumID		reqEventId_;		// 起動要求
		private int?		reqEventParam_;		// 起動要求時に指定できるサブパラメータ

		private TEnumID		curEventId_;		// 実行中
		private int?		curEventParam_;		// 実行中イベントサブパラメータ
		//--------

		private Dictionary<TEnumID, int?>		reqEternalEvent_;	// 永続イベント起動要求
		private Dictionary<TEnumID, int?>		doneEternalEvent_;	// 永続イベント実行完了
		private Dictionary<TEnumID, bool>		eternalEventFlag_;	// 永続イベントフラグ

		//--------------------------------------------------------------
		public MAIPlayEventMng()
		{
			resetAll();
		}

		public void resetAll()
		{
			reqEventId_	= ZeroValue;
			reqEventParam_	= null;

			// Both ids start at zero, so isEventNow is false until a request passes through
			// updateEventFrame.
			curEventId_	= reqEventId_;
			curEventParam_	= null;

			
			reqEternalEvent_	= new Dictionary<TEnumID, int?>();
			doneEternalEvent_	= new Dictionary<TEnumID, int?>();

			eternalEventFlag_	= new Dictionary<TEnumID, bool>();
		}

		//--------------------------------------------------------------
		//--------------------------------------------------------------

		public void eventReq( TEnumID eventId )
		{
			eventReq( eventId, null );
		}

		/// <summary>
		/// Ids of 0 or below are ignored. A lower id beats a higher one. With 5 pending, a request
		/// for 3 replaces it (5 &lt;= 3 is false), while a later 7 is dropped (3 &lt;= 7).
		/// Requesting the same id again keeps the first sub parameter.
		/// </summary>
		public void eventReq( TEnumID eventId, int? subParam )
		{
			int	id	= System.Convert.ToInt32( eventId );
			if( id <= 0 )
			{
				return;
			}

			// 他に起動要求されているイベントと比較して、優先されない方は弾く
			int reqId	= System.Convert.ToInt32( reqEventId_ );
			if( reqId != 0 && reqId <= id )
			{
				return;
			}

			reqEventId_		= eventId;
			reqEventParam_	= subParam;
		}

		public void eternalEventReq( TEnumID eventId )
		{
			eternalEventReq( eventId, null );
		}

		/// <summary>
		/// Not ordered or prioritised. Repeating a request before the next frame update just
		/// overwrites its sub parameter.
		/// </summary>
		public void eternalEventReq( TEnumID eventId, int? subParam )
		{
			reqEternalEvent_[ eventId ]	= subParam;
		}
		//--------------------------------------------------------------
		public void updateEventFrame()
		{
			updateEventFrame( true );
		}

		/// <summary>
		/// Current becomes what was requested since the previous call, so an event lasts a single
		/// frame. Passing false discards the pending request and leaves no current event.
		/// </summary>
		public void updateEventFrame( bool enable )
		{
			curEventId_		= ZeroValue;
			curEventParam_	= null;

			if( enable )
			{	//--------
				curEventId_		= reqEventId_;
				curEventParam_	= reqEventParam_;
			} //--------

			reqEventId_		= ZeroValue;
			reqEventParam_	= null;


			foreach( var eventId in reqEternalEvent_ )
			{
				// Done entries persist and are never removed here. A later request for the same id
				// only overwrites the stored sub parameter.
				doneEternalEvent_[ eventId.Key ]	= eventId.Value;
			}

			reqEternalEvent_.Clear();
		}
		//--------------------------------------------------------------

		public bool	isEventNow()
		{
			int	id	= System.Convert.ToInt32( getCurEvent() );
			return (0 != id);
		}

		//--------

		public TEnumID	getCurEvent()
		{
			return curEventId_;
		}

		//--------

		public int getCurEventSubParam()
		{
			// Returns 0 when none was given, so only isSetEventSubParam can tell an explicit 0
			// from no value.
			return ( isSetEventSubParam() ? curEventParam_.Value : 0 );
		}

		public bool	isSetEventSubParam()
		{
			return curEventParam_.HasValue;
		}

		//--------

		public bool	isEternalEventDone( TEnumID eventId )
		{
			return doneEternalEvent_.ContainsKey( eventId );
		}

		//--------

		public bool	isFlagEternalEvent( TEnumID eventId )
		{
			// Ids never set read as false instead of throwing on a missing key.
			return (eternalEventFlag_.ContainsKey( eventId ) ? eternalEventFlag_[ eventId ] : false);
		}

		public void	setFlagEternalEvent( TEnumID eventId )
		{
			eternalEventFlag_[ eventId ]	= true;	// 設定
		}

		//--------------------------------------------------------------
	}
}
