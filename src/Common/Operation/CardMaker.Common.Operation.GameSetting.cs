/*
 * Converts the network-form game setting into typed values for use at run time. Version strings
 * become Version, reboot times go through NetPacketUtil.toDateTime, the other fields are copied as
 * they are, and the two flags the caller passes are stored alongside.
 */
using System;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
public struct GameSetting
{
    public Version dataVersion;
    public Version ongekiCmVersion;
    public Version chuniCmVersion;
    public Version maimaiCmVersion;

    public bool isMaintenance;
    public int requestInterval;
    public DateTime rebootStartTime;
    public DateTime rebootEndTime;
    public bool isBackgroundDistribute;

    public int maxCountCharacter;
    public int maxCountItem;
    public int maxCountCard;

    public bool watermark;

    public bool isDumpUpload;
    public bool isAou;

    public void copyFrom(CardMaker.Common.GameSetting gameSetting, bool isDumpUpload, bool isAou)
    {
        gameSetting.correctInvalid();

        // correctInvalid runs on the source first. A version string that fails to parse leaves its
        // field null, so readers of these versions must handle null.
        Version.TryParse(gameSetting.dataVersion, out this.dataVersion);
        Version.TryParse(gameSetting.ongekiCmVersion, out this.ongekiCmVersion);
        Version.TryParse(gameSetting.chuniCmVersion, out this.chuniCmVersion);
        Version.TryParse(gameSetting.maimaiCmVersion, out this.maimaiCmVersion);
        this.isMaintenance = gameSetting.isMaintenance;
        this.requestInterval = gameSetting.requestInterval;
        this.rebootStartTime = NetPacketUtil.toDateTime(gameSetting.rebootStartTime);
        this.rebootEndTime = NetPacketUtil.toDateTime(gameSetting.rebootEndTime);
        this.isBackgroundDistribute = gameSetting.isBackgroundDistribute;
        this.maxCountCharacter = gameSetting.maxCountCharacter;
        this.maxCountItem = gameSetting.maxCountItem;
        this.maxCountCard = gameSetting.maxCountCard;
        this.watermark = gameSetting.watermark;

        // These two come from the caller, not from the server setting.
        this.isDumpUpload = isDumpUpload;
        this.isAou = isAou;
    }

}
}
