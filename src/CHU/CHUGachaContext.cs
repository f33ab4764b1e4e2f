/*
 * Builds and searches an ordered list of CHUGameGacha wrappers from GameGacha records. It keeps
 * only gachas the data manager has loaded data for and orders them with the latest start date
 * first.
 */
using CardMaker.Common;
using System;
using System.Collections.Generic;
using System.Collections;
using CardMaker.CHU;
namespace CardMaker.CHU
{
  public class CHUGachaContext
  {
    private List<CHUGameGacha> gachaList_;
    static Comparison<CHUGameGacha> fn;
    public const double MaxUpdateHours = 6.0;
    /// <summary>
    /// Pairs a gacha with an iterator whose final value is an int result code; because this is a
    /// struct, it must be advanced through the stored variable, since moveNext on a copy updates
    /// only the copy.
    /// </summary>
    public struct UpdateGachaCard
    {
      public const int None = 0;
      public const int Success = 1;
      public const int Error = -1;
      public IEnumerator proc_;
      public CHUGameGacha gacha_;
      public int result_;
      public bool moveNext()
      {
        if(proc_ == null) return false;
        if(proc_.MoveNext()==true) return true;
        // The last value is unboxed as int, so the iterator has to end on an int such as Success
        // or Error.
        result_ = (int)proc_.Current;
        proc_ = null;
        return false;
      }
    }
    public CHUGachaContext()
    {
      gachaList_ = new List<CHUGameGacha>();
    }
    public List<CHUGameGacha> GachaList
    {
      get
      {
        return gachaList_;
      }
    }
    public CHUGameGacha findGacha(int gachaId)
    {
      for(int index = 0; index < gachaList_.Count; ++index)
      {
        if(gachaList_[index].ID == gachaId)
        {
          return gachaList_[index];
        }
      }
      return null;
    }
    /// <summary>
    /// Matches by reference, not by ID.
    /// </summary>
    public int findGachaIndex(CHUGameGacha gacha)
    {
      for(int index = 0; index < gachaList_.Count; ++index)
      {
        if(gachaList_[index] == gacha)
        {
          return index;
        }
      }
      return -1;
    }
    private static int compareGacha(CHUGameGacha x0, CHUGameGacha x1)
    {
      // Math.Sign keeps the long tick difference within int; a later start in x1 gives 1, so later
      // starts sort first, and equal starts fall back to the higher ID first.
      int ret = Math.Sign(x1.StartDate.Ticks - x0.StartDate.Ticks);
      if(ret != 0) return ret;
      return x1.ID - x0.ID;
    }
    public void set(GameGacha[] gachaes)
    {
      gachaList_.Clear();
      if(gachaes == null) return;
      DateTime minDate = DateTime.MaxValue;
      gachaList_.Capacity = gachaes.Length;
      for(int index = 0; index < gachaes.Length; ++index)
      {
        // Null records and ids with no loaded gacha data are skipped, so the list can be shorter
        // than the array.
        if(gachaes[index] == null) continue;
        var gachaData = CommonContext.Instance.CHUDataManager.getGacha(gachaes[index].gachaId);
        if(gachaData == null) continue;
        var gacha = new CHUGameGacha(gachaes[index]);
        gachaList_.Add(gacha);
        var date = gacha.EndDate;
        if(date < minDate) minDate = date;
      }
      gachaList_.Sort(fn ?? (fn = compareGacha));
    }
  }
}
