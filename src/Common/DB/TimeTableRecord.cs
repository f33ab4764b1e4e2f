/*
 * Time table keyed by TimeID, holding a seconds value per ID: GameSelect 30 and Error 10 by
 * default. loadFromFile can replace the whole array from a binary file with a count followed by an
 * S32 value, a name and an S32 seconds value for each record. Lookups index the array by the ID's
 * integer.
 */
using System;
using System.IO;
using UnityEngine;
using CardMaker;

namespace CardMaker.Common.DB {
public class TimeTableRecord {
    //　EnumValue:レコード値
    public int EnumValue;
    //　EnumName
    public String EnumName;
    //　秒数
    public int Value;

    public TimeTableRecord() {}
    public TimeTableRecord(int EnumValue, String EnumName, int Value)
    {
        this.EnumValue = EnumValue;
        this.EnumName = EnumName;
        this.Value = Value;
    }
	
}

public static class TimeIDEnum {
    /// <summary>
    /// The position must equal (int)TimeID, because getValue and the other lookups index it
    /// directly.
    /// </summary>
    private static TimeTableRecord[] records = new TimeTableRecord[] {
        new TimeTableRecord(0, "GameSelect", 30),
        new TimeTableRecord(1, "Error", 10),
    };

    //　ファイルから読み込み
    public static bool loadFromFile(string filename)     {
        if (!File.Exists(filename)) { return false; }

        using(
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
            try
            {
                //　件数確認
                int count = DBLoader.readS32(fs);
                // Exactly 2 records are accepted, matching the range that isValid checks.
                if(count != 2)
                {
                    Debug.LogError("count not match : " + filename);
                    return false;
                }
                // Filled completely before it replaces the static table, so a failed read keeps
                // the previous values.
                TimeTableRecord[] records = new TimeTableRecord[count];
                for(int i = 0; i < count; ++i)
                {
                    TimeTableRecord r = new TimeTableRecord();
                    r.EnumValue = DBLoader.readS32(fs);
                    r.EnumName = DBLoader.readString(fs);
                    // Unlike the text table, the third field is an S32 rather than a string.
                    r.Value = DBLoader.readS32(fs);
                    records[i] = r;
                }
                TimeIDEnum.records = records;
            }
            catch
            {
                Debug.LogError("file read error : " + filename);
                return false;
            }
        }
        return true;
    }

    public static TimeID[] List = new TimeID[] {
        TimeID.GameSelect,
        TimeID.Error,
    };

    /// <summary>
    /// Only Error (1) is active; GameSelect (0) and out-of-range values are not.
    /// </summary>
    public static bool isActive(this TimeID self) {
        return 0 <= (int)self && (int)self < 2 && self != TimeID.GameSelect;
    }
    //　有効な値であるか
    public static bool isValid(this TimeID self) {
        return 0 <= (int)self && (int)self < 2;
    }
    /// <summary>
    /// Negative values become GameSelect and values of 2 or more become Error; for example, 5
    /// becomes (TimeID)2 - 1, which is 1.
    /// </summary>
    public static TimeID getClampValue(this TimeID self) {
        if((int)self < 0) {
             self = TimeID.GameSelect;
        }
        else if((int)self >= getEnd()) {
            self = (TimeID)getEnd() - 1;
        }
        return self;
    }
    public static int getEnd(this TimeID self) {
        return TimeIDEnum.getEnd();
    }
    /// <summary>
    /// Matches names from the current records exactly and returns TimeID.Invalid when none matches.
    /// </summary>
    public static TimeID findID(string enumName) {
        for(TimeID id = TimeID.GameSelect; id < (TimeID)2; id = id + 1 ) {
            if(TimeIDEnum.getEnumName(id) == enumName) {
                return id;
            }
        }
        return TimeID.Invalid;
    }

    //　終端
    public static int getEnd() {
        return records.Length;
    }
    public static int getEnumValue(this TimeID self) {
        if(self.isValid()) {
            return records[(int)self].EnumValue;
        }
        return 0;
    }
    public static string getEnumName(this TimeID self) {
        if(self.isValid()) {
            return records[(int)self].EnumName;
        }
        return string.Empty;
    }
    /// <summary>
    /// Returns the seconds for the ID, such as 30 for GameSelect with the built-in table, or 0 for
    /// an invalid ID.
    /// </summary>
    public static int getValue(this TimeID self) {
        if(self.isValid()) {
            return records[(int)self].Value;
        }
        return 0;
    }

}
}
