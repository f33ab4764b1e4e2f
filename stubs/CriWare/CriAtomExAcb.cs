// Stand-in for the CRI cue sheet CriAtomExAcb: one is made for its file names whether or not the files exist.
using System;

public class CriAtomExAcb : IDisposable
{
    CriAtomExAcb(string acbPath, string awbPath)
    {
        AcbPath = acbPath;
        AwbPath = awbPath;
    }

    public string AcbPath { get; private set; }

    public string AwbPath { get; private set; }

    public bool IsDisposed { get; private set; }

    public static CriAtomExAcb LoadAcbFile(object binder, string acbPath, string awbPath)
    {
        return new CriAtomExAcb(acbPath, awbPath);
    }

    public void Dispose()
    {
        IsDisposed = true;
    }
}
