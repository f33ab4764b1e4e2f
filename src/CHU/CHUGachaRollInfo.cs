/*
 * Records the outcome of one gacha roll of up to five cards and applies it to the current user as
 * the cards are set. setGachaCard stores the cards and decides, card by card, whether the
 * character is new. It then grants the character or duplicate bonuses and adds medals and boost
 * counts. After all cards it consumes a boost if one was used and grants medal trophies. Before
 * and after values of money, soul, medals and ex-boost sit alongside a per-card log, and the print
 * state list set afterwards supplies each card's print state and order id for the print queries.
 */
using CardMaker;
using CardMaker.CHU;
using CardMaker.Common;
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.Generic;
namespace CardMaker.CHU
{
  public class CHUGachaRollInfo
  {
    /// <summary>
    /// A medal count threshold and the trophy present requested once the user's real medal count
    /// reaches it.
    /// </summary>
    private struct MedalTrophy
    {
      public int medalMin;
      public int trophyPresentId;
      public MedalTrophy(int medalMin_arg, int trophyPresentId_arg)
      {
        medalMin = medalMin_arg;
        trophyPresentId = trophyPresentId_arg;
      }
    }
    private int gachaId_;
    private int numCards_;
    private long prevMoney_;
    private int prevSoul_;
    private int prevMedalReal_;
    private int afterMedalReal_;
    private int prevExBoost_;
    private int afterExBoost_;
    private bool isBoost_;
    /// <summary>
    /// Five slots; setGachaCard writes one per card, so a roll must hold at most five cards.
    /// </summary>
    private CHUGachaRollInfo.RollCardLog[] cardLog_ = new CHUGachaRollInfo.RollCardLog[5];
    private UserCardPrintState[] printStateList_;
    private GameGachaCard[] rawGachaCards_;
    private static readonly CHUGachaRollInfo.MedalTrophy[] MedalTrophyTbl = new CHUGachaRollInfo.MedalTrophy[3]
    {
      new CHUGachaRollInfo.MedalTrophy(10, CHUStatic.TrophyPresentIdMedal_10),
      new CHUGachaRollInfo.MedalTrophy(50, CHUStatic.TrophyPresentIdMedal_50),
      new CHUGachaRollInfo.MedalTrophy(100, CHUStatic.TrophyPresentIdMedal_100)
    };
    static Func<RollCardLog, bool> fo;
    static Func<RollCardLog, bool> fp;
    static Func<RollCardLog, int> fq;
    /// <summary>
    /// Per-card log entry; IsNeedPrint starts false and is set later through setPrintCard.
    /// </summary>
    public struct RollCardLog
    {
      private const int Flag_NeedPrint=1;
      private int cardId_;
      private bool isNewChara_;
      private bool isPrintedCard_;
      private BitVector32 flags_;
      public RollCardLog(int userCardID, bool isNewChara, bool isPrintedCard)
      {
        cardId_ = userCardID;
        isNewChara_ = isNewChara;
        isPrintedCard_ = isPrintedCard;
        flags_ = new BitVector32();
        flags_[Flag_NeedPrint] = false;
      }
      public int CardId{get{return cardId_;}}
      public bool IsNewChara{get{return isNewChara_;}}
      /// <summary>
      /// Always true: every rolled card's character counts as obtained.
      /// </summary>
      public bool IsGetChara{get{return true;}}
      public bool IsPrintedCard{get{return isPrintedCard_;}}
      public bool IsNeedPrint
      {
        get { return flags_[Flag_NeedPrint]; }
        set { flags_[Flag_NeedPrint] = value; }
      }
    }
    public CHUGachaRollInfo()
    {
    }
    public int GachaId
    {
      get
      {
        return gachaId_;
      }
      set
      {
        gachaId_ = value;
      }
    }
    public long PrevMoney
    {
      get
      {
        return prevMoney_;
      }
      set
      {
        prevMoney_ = value;
      }
    }
    public int PrevSoul
    {
      get
      {
        return prevSoul_;
      }
      set
      {
        prevSoul_ = value;
      }
    }
    public int PrevMedalReal
    {
      get
      {
        return prevMedalReal_;
      }
      set
      {
        prevMedalReal_ = value;
      }
    }
    public int AfterMedalReal
    {
      get
      {
        return afterMedalReal_;
      }
      set
      {
        afterMedalReal_ = value;
      }
    }
    public int PrevExBoost
    {
      get
      {
        return prevExBoost_;
      }
      set
      {
        prevExBoost_ = value;
      }
    }
    public int AfterExBoost
    {
      get
      {
        return afterExBoost_;
      }
      set
      {
        afterExBoost_ = value;
      }
    }
    public GameGachaCard[] RawGachaCards
    {
      get
      {
        return rawGachaCards_;
      }
    }
    /// <summary>
    /// Resets the roll to empty; IsBoost, PrevExBoost and AfterExBoost keep their values.
    /// </summary>
    public void clear()
    {
      GachaId = 0;
      NumCards = 0;
      PrevMoney = 0;
      PrevSoul = 0;
      PrevMedalReal = 0;
      AfterMedalReal = 0;
      printStateList_ = null;
      rawGachaCards_ = null;
      cardLog_ = new CHUGachaRollInfo.RollCardLog[5];
    }
    public bool IsBoost
    {
      get
      {
        return isBoost_;
      }
      set
      {
        isBoost_ = value;
      }
    }
    public int NumCards
    {
      get
      {
        return numCards_;
      }
      set
      {
        numCards_ = value;
      }
    }
    /// <summary>
    /// GachaId and IsBoost must be set before this call, because updateByGacha uses both to update
    /// the user; any earlier print state is dropped because it belonged to the previous card list.
    /// </summary>
    public void setGachaCard(GameGachaCard[] rollGachaCardList)
    {
      NumCards = rollGachaCardList.Length;
      rawGachaCards_ = rollGachaCardList;
      printStateList_ = null;
      updateByGacha(rollGachaCardList);
    }
    /// <summary>
    /// A list whose length differs from NumCards is ignored and the earlier state stays.
    /// </summary>
    public void setPrintState(UserCardPrintState[] printStateList)
    {
      if(printStateList.Length != NumCards)
      {
        return;
      }
      printStateList_ = printStateList;
    }
    public CHUGachaRollInfo.RollCardLog getCardLog(int index)
    {
      return cardLog_[index];
    }
    /// <summary>
    /// Out-of-range indices are ignored.
    /// </summary>
    public void setPrintCard(int index)
    {
      if(index < 0 || NumCards <= index)
      {
        return;
      }
      cardLog_[index].IsNeedPrint = true;
    }
    public int getNeedPrintNum()
    {
      return cardLog_.Take(NumCards).Count((RollCardLog log) => { return log.IsNeedPrint; } );
    }
    /// <summary>
    /// Needs setPrintState first, since it reads printStateList_ at each card marked for print;
    /// results keep card order.
    /// </summary>
    public UserCardPrintState[] getPrintPrintStateList()
    {
      var list = new List<UserCardPrintState>();
      for(int index = 0; index < NumCards; ++index)
      {
        if(cardLog_[index].IsNeedPrint)
        {
          list.Add(printStateList_[index]);
        }
      }
      return list.ToArray();
    }
    public int[] getPrintCardIdList()
    {
      return (from log in cardLog_.Take(NumCards)
              where log.IsNeedPrint
              select log.CardId).ToArray();
    }
    /// <summary>
    /// Returns the order ids of cards not marked for print, also read from the print state list, so
    /// setPrintState must come first here as well.
    /// </summary>
    public int[] getNotPrintCardOrderList()
    {
      var list = new List<int>();
      for(int index = 0; index < NumCards; ++index)
      {
        if(cardLog_[index].IsNeedPrint == false)
        {
          list.Add(printStateList_[index].orderId);
        }
      }
      return list.ToArray();
    }
    public bool hasSomeNewChara()
    {
      for(int i = 0; i < NumCards; ++i)
      {
        if(isNewChara(i)) return true;
      }
      return false;
    }
    public bool isNewChara(int index)
    {
      if(index < 0 || NumCards <= index) return false;
      return cardLog_[index].IsNewChara;
    }
    public bool isGetChara(int index)
    {
      if(index < 0 || NumCards <= index) return false;
      return cardLog_[index].IsGetChara;
    }
    public bool isPrintedCard(int index)
    {
      if(index < 0 || NumCards <= index) return false;
      return cardLog_[index].IsPrintedCard;
    }
    public CHUStatic.GachaRollCount getGachaRollCountType()
    {
      return CHUStatic.getRollCountType(NumCards);
    }
    /// <summary>
    /// newCharaTbl records whether each character's first card in this roll was new, and later
    /// cards of that character log the same flag. With two cards of one new character, both log as
    /// new, but only the first creates the character and the second earns duplicate bonuses.
    /// </summary>
    private void updateByGacha(GameGachaCard[] rollGachaCardList)
    {
      CommonContext cctx = CommonContext.Instance;
      var user = CHUContext.Instance.User;
      Dictionary<int, bool> newCharaTbl = new Dictionary<int, bool>();
      user.createUserGacha(GachaId);
      CHUUserGacha userGacha = user.getUserGacha(GachaId);
      for(int i = 0; i < rollGachaCardList.Length; ++i)
      {
        int cardId = rollGachaCardList[i].cardId;
        // Cards of one character share an id rounded down to a multiple of ten, so they share a
        // table entry.
        int charaId = cctx.CHUDataManager.CardIdToCharaId(cardId);
        bool isNewChara = !user.hasUserCharaByCard(cardId);
        if(newCharaTbl.ContainsKey(charaId) == false)
        {
          newCharaTbl.Add(charaId, isNewChara);
        }
        bool isNewCharaByOtherGacha = false;
        isNewCharaByOtherGacha = newCharaTbl[charaId];
        bool isPrinted = user.isPrintedCard(cardId);
        updateUserBy1Card(userGacha, cardId, isNewChara);
        cardLog_[i] = new RollCardLog(cardId, isNewCharaByOtherGacha, isPrinted);
      }
      updateUserAfterAllCard(userGacha);
    }
    private void updateUserBy1Card(CHUUserGacha userGacha, int cardId, bool isNewChara)
    {
      var user = CHUContext.Instance.User;
      if(isNewChara)
      {
        user.createUserCharaByCard(cardId);
      }
      else
      {
        user.addDuplicateBonusReal();
        user.addDuplicateBonusForDisp();
      }
      user.addEcoBonusReal();
      user.addMedalReal();
      // Without a boost, each card adds to the gacha's boost count; a boosted roll instead
      // consumes one boost after all cards.
      if(IsBoost == false)
      {
        userGacha.AddBoost();
      }
    }
    private void updateUserAfterAllCard(CHUUserGacha userGacha)
    {
      CHUContext cctx = CHUContext.Instance;
      var user = cctx.User;
      if(IsBoost != false)
      {
        userGacha.ConsumeBoost();
      }
      userGacha.RollGacha1Set(getGachaRollCountType());
      // Trophies are checked after all medals are added, and AfterMedalReal and AfterExBoost are
      // read last so they reflect the whole roll.
      updateTrophyGet();
      AfterMedalReal = user.getMedalNumReal();
      AfterExBoost = userGacha.BoostCnt;
    }
    private void updateTrophyGet()
    {
      var user = CHUContext.Instance.User;
      MedalTrophy[] medalTrophyTbl = MedalTrophyTbl;
      for(int i = 0; i < medalTrophyTbl.Length; ++i)
      {
        var medalTrophy = medalTrophyTbl[i];
        // Each threshold is tested on its own: with 55 real medals the 10 and 50 entries pass and
        // the 100 entry does not.
        if(medalTrophy.medalMin <= user.getMedalNumReal())
        {
          user.createNewTrophyPresentIfNotHave(medalTrophy.trophyPresentId);
        }
      }
    }
  }
}
