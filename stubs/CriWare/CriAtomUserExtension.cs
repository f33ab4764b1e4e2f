// Stand-in for CriAtomUserExtension, the CRI sound library's WASAPI output settings: there is no audio device to set.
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

    public static void SetAudioClientShareMode(AudioClientShareMode mode)
    {
    }

    public static void SetAudioClientFormat(ref WaveFormatExtensible format)
    {
    }
}
