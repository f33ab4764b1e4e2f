using System;
using System.Security.Cryptography;
using QRCoder;
using UnityEngine;

namespace MU3
{
	/// <summary>
	/// QR code printed on a card: a 16 byte payload (game magic, card id, chara id), encrypted in
	/// place with AES-128 (one block) and encoded as a black on white texture, one pixel per module
	/// times the scale.
	/// </summary>
	public static class QRImage
	{
		/// <summary>
		/// Payload size: one AES block.
		/// </summary>
		public const int PayloadBytes = 16;

		/// <summary>
		/// Key of the card QR payload (redacted; same form as MAIStatic.Key).
		/// </summary>
		public static readonly byte[] Key = {
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
		};

		/// <summary>
		/// Little endian: magic (game id) at 0, card id at 4, chara id at 8, 0 at 12.
		/// </summary>
		public static byte[] createBytes(int cardId, int charaId, uint magic)
		{
			byte[] bytes = new byte[PayloadBytes];
			BitConverter.TryWriteBytes(new Span<byte>(bytes, 0, 4), magic);
			BitConverter.TryWriteBytes(new Span<byte>(bytes, 4, 4), cardId);
			BitConverter.TryWriteBytes(new Span<byte>(bytes, 8, 4), charaId);
			if (!BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes, 0, 4);
				Array.Reverse(bytes, 4, 4);
				Array.Reverse(bytes, 8, 4);
			}
			return bytes;
		}

		public static void encrypt(byte[] data)
		{
			encrypt(data, Key);
		}

		/// <summary>
		/// Encrypts every whole 16 byte block of data in place (AES-128, ECB, no padding). A tail
		/// shorter than a block is left as it is.
		/// </summary>
		public static void encrypt(byte[] data, byte[] key)
		{
			int length = data.Length & ~(PayloadBytes - 1);
			if (length <= 0)
			{
				return;
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				aes.EncryptEcb(new ReadOnlySpan<byte>(data, 0, length), new Span<byte>(data, 0, length), PaddingMode.None);
			}
		}

		/// <summary>
		/// Encodes data in byte mode. version 1..40 (0 = smallest that fits), eccLevel 0..3 (L, M, Q,
		/// H), scale = pixels per module, margin = quiet zone in modules. Row 0 of the texture is the
		/// bottom row of the code, as in the engine.
		/// </summary>
		public static Texture2D encode(byte[] data, int version, int eccLevel, int scale, int margin)
		{
			// The bytes go through ISO-8859-1 (one char per byte), so a fixed version can be asked for.
			string text = System.Text.Encoding.Latin1.GetString(data);
			QRCodeData qr;
			using (QRCodeGenerator generator = new QRCodeGenerator())
			{
				qr = generator.CreateQrCode(text, (QRCodeGenerator.ECCLevel)eccLevel, false, false, QRCodeGenerator.EciMode.Default, version <= 0 ? -1 : version);
			}

			// QRCoder's matrix carries a quiet zone of 4 modules on each side; margin replaces it.
			int modules = qr.ModuleMatrix.Count - 8;
			int side = (modules + margin * 2) * scale;
			Color32[] pixels = new Color32[side * side];
			Color32 white = new Color32(255, 255, 255, 255);
			Color32 black = new Color32(0, 0, 0, 255);
			for (int y = 0; y < side; ++y)
			{
				int row = y / scale - margin;
				for (int x = 0; x < side; ++x)
				{
					int column = x / scale - margin;
					bool dark = 0 <= row && row < modules && 0 <= column && column < modules && qr.ModuleMatrix[row + 4][column + 4];
					pixels[(side - 1 - y) * side + x] = dark ? black : white;
				}
			}

			Texture2D texture = new Texture2D(side, side, TextureFormat.ARGB32, false, false);
			texture.filterMode = FilterMode.Point;
			texture.SetPixels32(pixels);
			texture.Apply();
			return texture;
		}
	}
}
