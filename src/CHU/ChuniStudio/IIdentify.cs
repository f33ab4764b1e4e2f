/*
 * Contract for records that report an int ID and whether they are invalid.
 */
namespace CardMaker.CHU.ChuniStudio
{
    public interface IIdentify
    {
        int GetID();

        bool IsInvalid();
    }
}
