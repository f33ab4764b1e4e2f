// Stand-in for CriAtomUserExtension, the CRI sound library's WASAPI output settings: it keeps the share mode and format it is given.
using System;

public static class CriAtomUserExtension
{
    public enum AudioClientShareMode
    {
        Shared,
        Exclusive,
    }

    public struct WaveFormatEx
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;
    }

    public struct WaveFormatSamples
    {
        public ushort wValidBitsPerSample;
    }

    public struct WaveFormatExtensible
    {
        public WaveFormatEx Format;
        public WaveFormatSamples Samples;
        public uint dwChannelMask;
        public Guid SubFormat;
    }

    public static AudioClientShareMode ShareMode { get; private set; }

    public static WaveFormatExtensible Format { get; private set; }

    public static void SetAudioClientShareMode(AudioClientShareMode mode)
    {
        ShareMode = mode;
    }

    public static void SetAudioClientFormat(ref WaveFormatExtensible format)
    {
        Format = format;
    }
}
