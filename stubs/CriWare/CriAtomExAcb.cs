// Stand-in for the CRI cue sheet CriAtomExAcb: one is made for its file names whether or not the files exist.
using System;

public class CriAtomExAcb : IDisposable
{
    public static CriAtomExAcb LoadAcbFile(object binder, string acbPath, string awbPath)
    {
        return new CriAtomExAcb();
    }

    public void Dispose()
    {
    }
}
