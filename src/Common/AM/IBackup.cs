/*
 * Contract for a backup record with a dirty flag, verification and clearing.
 */
namespace CardMaker.Common.AM
{
    public interface IBackup
    {
        object getRecord();

        bool getDirty();

        void resetDirty();

        bool verify();

        void clear();
    }
}
