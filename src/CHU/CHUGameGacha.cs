/*
 * Wraps a copy of a GameGacha record, exposing its id, name, boost threshold and dates, and holds
 * the gacha's card list, which is re-sorted each time a list is assigned.
 */
using CardMaker.Common;
using System;
using System.Collections.Generic;
namespace CardMaker.CHU
{
  public class CHUGameGacha
  {
    private GameGacha gameGacha_ = new GameGacha();
    private List<CHUGameGachaCard> cards_ = new List<CHUGameGachaCard>();
    static Comparison<CHUGameGachaCard> fv;
    private CHUGameGacha()
    {
    }
    public CHUGameGacha(GameGacha gameGacha)
    {
      // A null record leaves the default empty GameGacha in place.
      if(gameGacha == null) return;
      gameGacha_ = gameGacha.Clone();
    }
    public int ID
    {
      get
      {
        return gameGacha_.gachaId;
      }
    }
    public string Name
    {
      get
      {
        return gameGacha_.gachaName;
      }
    }
    public int BoostNeedCnt
    {
      get
      {
        return gameGacha_.ceilingCnt;
      }
    }
    public DateTime StartDate
    {
      get
      {
        // Parsed from the stored string on every access, so a malformed string throws here.
        return DateTime.Parse(gameGacha_.startDate);
      }
    }
    public DateTime EndDate
    {
      get
      {
        return DateTime.Parse(gameGacha_.endDate);
      }
    }
    public string ToTermString()
    {
      // End dates at or past GachaMaxDate mean no end and are shown with the fixed invalid-date
      // text instead of a date.
      if(EndDate >= CHUStatic.GachaMaxDate)
      {
        return CHUStatic.GachaDateInvalidString;
      }
      return EndDate.ToString("yyyy年MM月dd日 <HH:mm>まで");
    }
    public bool HasCards
    {
      get
      {
        return cards_ != null && 0 < cards_.Count;
      }
    }
    public List<CHUGameGachaCard> Cards
    {
      get
      {
        return cards_;
      }
      set
      {
        cards_ = value;
        // Sorts the assigned list in place, so the caller's list is reordered too.
        cards_.Sort(fv ?? (fv = compareCard));
      }
    }
    /// <summary>
    /// Cards listed in the gacha data's infos sort first, in infos order: for infos [7, 3] and
    /// cards 3 and 9, info 7 matches neither and info 3 matches a, so 3 sorts first. Cards found in
    /// neither fall back to ascending CardId, and only a's GachaId is looked up.
    /// </summary>
    private static int compareCard(CHUGameGachaCard a, CHUGameGachaCard b)
    {
      var gachaData = CommonContext.Instance.CHUDataManager.getGacha(a.GachaId);
      foreach(var info in gachaData.infos)
      {
        if(a.CardId == b.CardId)
        {
          return 0;
        }
        else if(a.CardId == info.cardName.id)
        {
          return -1;
        }
        else if(b.CardId == info.cardName.id)
        {
          return 1;
        }
      }
      return a.CardId - b.CardId;
    }
  }
}
