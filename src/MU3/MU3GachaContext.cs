/*
 * Builds and holds the client's gacha list and comic volume list from server packet arrays, and
 * schedules when the gacha list should next be refreshed. The gacha overload of set records the
 * earliest close time across all gachas and turns it into NextGachaUpdate through nextUpdateTime.
 * The volume overload keeps only volumes that have pages and are open at local time, and getVolume
 * picks one of them at random.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using CardMaker.MU3.DataStudio;
using CardMaker.Common;

namespace CardMaker.MU3 {

public class MU3GachaContext {

public MU3GachaContext () {
  NextGachaUpdate = DateTime.MinValue;
  gachaList_ = new List <MU3Gacha> ();
  volumeList_ = new List <MU3ComicVolume> ();
}

public List <MU3Gacha> GachaList {
  get { return (gachaList_); }
}

public List <MU3ComicVolume> ComicVolumeList {
  get { return (volumeList_); }
}

public DateTime NextGachaUpdate {
  get; set;
}

/// <summary>
/// Linear scan that returns the first gacha with a matching ID, or null when none matches.
/// </summary>
public MU3Gacha findGacha (int gachaId) {
  for (int i = 0; i < gachaList_.Count; i++) {
    if (gachaList_ [i].ID == gachaId) {
      return (gachaList_ [i]);
    }
  }
  return (null);
}

/// <summary>
/// Sorts by descending ID, because a negative result when x1 has the smaller ID puts x0 first.
/// </summary>
public static int CompareGacha (MU3Gacha x0, MU3Gacha x1) {
  return (x1.ID - x0.ID);
}

public void set (Gacha [] gachaes, int [] registIds) {
  gachaList_.Clear ();
  // A null array leaves the list empty and NextGachaUpdate unchanged.
  if (gachaes == null) {
    return;
  }
  MU3DataManager mgr = CommonContext.Instance.MU3DataManager;
  DateTime u = DateTime.MaxValue;
  gachaList_.Capacity = gachaes.Length;
  for (int i = 0; i < gachaes.Length; i++) {
    if (gachaes [i] == null) {
      continue;
    }
    GachaData gd = mgr.getGacha (gachaes [i].gachaId);
    MU3Gacha g = new MU3Gacha ();
    g.copyFrom (gachaes [i]);
    // registIds is matched by packet index i, so null packet entries still use up their slot.
    if ((registIds != null) && (i < registIds.Length)) {
      g.RegistId = registIds [i];
    }
    if (gd != null) {
      g.GachaDataType = gd.Type;
    }
    gachaList_.Add (g);
    // A gacha closes at the later of its end and notice-end dates, and u keeps the earliest of
    // these. It stays MaxValue when no entry is kept.
    DateTime l = (g.EndDate < g.NoticeEndDate) ? g.NoticeEndDate : g.EndDate;
    if (l < u) {
      u = l;
    }
  }
  NextGachaUpdate = nextUpdateTime (u);
  gachaList_.Sort (CompareGacha);
}

public void removeEmptyGacha () {
  gachaList_.RemoveAll (gacha => { return (!gacha.HasCards); });
}

public static int CompareID (MU3ComicVolume x0, MU3ComicVolume x1) {
  return (x0.ID - x1.ID);
}

public void set (GameTheater [] volumes, int [] registIds) {
  volumeList_.Clear ();
  if (volumes == null) {
    return;
  }
  DateTime now = NetPacketUtil.LocalNow;
  volumeList_.Capacity = volumes.Length;
  for (int i = 0; i < volumes.Length; i++) {
    if (volumes [i] == null) {
      continue;
    }
    MU3ComicVolume cv = new MU3ComicVolume ();
    cv.copyFrom (volumes [i]);
    // The id is assigned by position before the page and date filters can drop the volume.
    if ((registIds != null) && (i < registIds.Length)) {
      cv.RegistId = registIds [i];
    }
    if (cv.NumPages <= 0) {
      continue;
    }
    if ((now < cv.StartDate) || (cv.EndDate < now)) {
      continue;
    }
    volumeList_.Add (cv);
  }
  volumeList_.Sort (CompareID);
}

public MU3ComicVolume getVolume () {
  if (volumeList_.Count <= 0) {
    return (null);
  }
  // Unity's integer Range excludes its upper bound, so the index is always valid.
  int index = UnityEngine.Random.Range (0, volumeList_.Count);
  return (volumeList_ [index]);
}

private static DateTime nextUpdateTime (DateTime desired) {
  // Steps back one hour, except when that would go below DateTime.MinValue and throw.
  if (DateTime.MinValue.AddHours (1.0) <= desired) {
    desired = desired.AddHours (-1.0);
  }
  DateTime now = NetPacketUtil.LocalNow;
  TimeSpan timeSpan = desired - now;
  // Caps the wait and then adds up to a quarter hour of random jitter. For example, a desired time
  // of now+10h becomes 9h after the step back, is capped to 6h, and ends 6 to 6.25h ahead.
  if (MaxUpdateHours < timeSpan.TotalHours) {
    timeSpan = TimeSpan.FromHours (MaxUpdateHours);
  }
  timeSpan = timeSpan.Add (TimeSpan.FromHours (UnityEngine.Random.Range (0f, 0.25f)));
  return (now + timeSpan);
}

public struct UpdateGachaCard {
  public const int None = 0;
  public const int Success = 1;
  public const int Error = -1;

  public System.Collections.IEnumerator proc_;
  public MU3Gacha gacha_;
  public int result_;

  public bool moveNext () {
    if (proc_ == null) {
      return (false);
    }
    // Returns true while the coroutine runs. On completion its last yielded value must be a boxed
    // int, which is stored in result_, and proc_ is cleared so later calls return false.
    if (proc_.MoveNext ()) {
      return (true);
    }
    result_ = (int) proc_.Current;
    proc_ = null;
    return (false);
  }
}

public const double MaxUpdateHours = 6.0;
private List <MU3Gacha> gachaList_;
private List <MU3ComicVolume> volumeList_;
}
}
