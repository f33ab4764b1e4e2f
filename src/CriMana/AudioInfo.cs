using UnityEngine;

namespace CriMana
{
/// <summary>
/// 多重化データ中に含まれる音声ストリーム情報
/// </summary>
public struct AudioInfo
{
	/// <summary>
	/// 音声ストリームに対するサンプリングレート [Hz]
	/// </summary>
	public uint samplingRate;
	/// <summary>
	/// 音声ストリームに含まれるチャンネル数
	/// </summary>
	public uint numChannels;
	/// <summary>
	/// 音声ストリームに含まれる総サンプル数
	/// </summary>
	public uint totalSamples;
};
}
