/*
 * Contract for records that report an int ID and whether they are invalid.
 */
namespace CardMaker.MU3.DataStudio
{
    public interface IIdentify
    {
        int GetID();

        bool IsInvalid();
    }
}
