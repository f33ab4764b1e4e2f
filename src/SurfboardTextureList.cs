/*
 * Component that attaches one texture list data object to a game object.
 */
using UnityEngine;
using Dorbetor.Interop.SurfBoard;

    public class SurfboardTextureList : MonoBehaviour
    {
        public SbuTextureList TextureList;
    }
