/*
 * Serializable texture descriptions: each names a file, its crops, its filter and wrap modes and a
 * Texture, and SbuTextureList gathers them under a name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorbetor.Interop.SurfBoard
{
    [Serializable]
    public class SbuTexture
    {
        public string Name = string.Empty;

        public string TextureFileName = string.Empty;

        public List<SbuCrop> Crops = new List<SbuCrop>();

        public SbuTextureFilterMode FilterMode;

        public SbuTextureWrapMode WrapMode;

        public Texture Texture;
    }

    [Serializable]
    public class SbuTextureList
    {
        public string Name = string.Empty;

        public List<SbuTexture> Textures = new List<SbuTexture>();

        public override string ToString()
        {
            // Yields, for example, "TextureList ui  Textures=3", with two spaces after the name.
            return string.Format("TextureList {0}  Textures={1}", Name, Textures.Count);
        }
    }
}
