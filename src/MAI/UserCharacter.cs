/*
 * Serializable record of one user character's counters and flags; a default value has every int at
 * 0 and favorite false.
 */
using System;

namespace CardMaker.MAI
{
    [Serializable]
    public struct UserCharacter
    {
        public int characterId;

        public int point;

        public int count;

        public int level;

        public int nextAwake;

        public int nextAwakePercent;

        public bool favorite;

        public int awakening;

        public int useCount;
    }
}
