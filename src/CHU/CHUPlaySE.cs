/*
 * Plays CHU sound effects by name. A comma-separated list is split and trimmed, and each name is
 * upper-cased and looked up in a table that is built on first use by reflection over the public
 * static int fields of SoundID.CHU. Each match is handed to the shared SoundManager. Between
 * BeginSavePlayedSE and EndSavePlayedSE, the handle of each sound started is collected in a static
 * list that callers can read. The name table and the handle list are static, so every instance
 * shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using CardMaker.Common;
using CardMaker.Common.Sound;
using Debug = UnityEngine.Debug;

namespace CardMaker.CHU;

public class CHUPlaySE : MonoBehaviour
{
    /// <summary>
    /// Stays null until the first playSE call. Keys are the field names exactly as declared, so a
    /// lookup only hits when a field name is all upper case.
    /// </summary>
    private static Dictionary<string, int> SoundNameList_ = null;
    public bool playSE(string nameList)
    {
        setupSoundNameList();

        // For example, "A, b ,C" becomes ["A", "b", "C"].
        string[] SEs = (from name in nameList.Split(',') select name.Trim()).ToArray();

        bool success = false;
        foreach (var Name in SEs)
        {
            // Using |= keeps the loop going so every name is tried; the result is true if at least
            // one name played.
            success |= playSE_One(Name);
        }
        return success;
    }

    private bool playSE_One(string name)
    {
        // An unknown name, a missing context or a missing SoundManager each return false without
        // throwing.
        if (SoundNameList_.TryGetValue(name.ToUpper(), out var SE) == false) return false;

        var context = ContextBase<CommonContext>.Instance;
        if (null == context) return false;
        if (context.SoundManager == null) return false;

        var handleInfo = context.SoundManager.play(SoundManager.Project.CHU, SE, 1f, false, Priority.SE);

        if (isSavePlaydSE_){
            playeList_.Add(handleInfo);
        }

        return true;
    }
    
    public static void BeginSavePlayedSE(){
        isSavePlaydSE_ = true;
    }
    public static void EndSavePlayedSE(){
        isSavePlaydSE_ = false;
        // Ending clears the list, so handles must be read through GetPlayedSEHandle before this is
        // called.
        ClearPlayedSE();
    }
    /// <summary>
    /// Returns the live list rather than a copy, so later plays or ClearPlayedSE change what the
    /// caller holds.
    /// </summary>
    public static List<HandleInfo> GetPlayedSEHandle(){ return playeList_; }
	public static void ClearPlayedSE(){ playeList_.Clear(); }

    private static void setupSoundNameList()
    {
        if (null != SoundNameList_) return;

        SoundNameList_ = new Dictionary<string, int>();
        var SEGroup = typeof(SoundID.CHU);
        var Fields = SEGroup.GetFields(BindingFlags.Static | BindingFlags.Public);

        foreach (var fieldInfo in Fields)
        {
            if (fieldInfo.FieldType != typeof(int)) continue;
            SoundNameList_.Add(fieldInfo.Name, (int)fieldInfo.GetValue(null));
        }
    }

    private static List<HandleInfo> playeList_ = new();
	private static bool isSavePlaydSE_ = false;

}
