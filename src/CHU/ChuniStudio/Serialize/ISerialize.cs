/*
 * Contract exposing an int ID, a settable int priority and a disabled flag.
 */
namespace CardMaker.CHU.ChuniStudio.Serialize
{
    public interface ISerialize
    {
        int GetID();

        void SetPriority(int pri);

        bool IsDisable();
    }
}
