/*
 * Component holding a font's name, its character cell size, and per-code entries giving each
 * character's texture and UV rectangle.
 */
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class SurfBoardCharData
{
    public int Code;
    public Texture Texture;
    public float U1, V1, U2, V2;
}

public class SurfboardFont : MonoBehaviour
{
    public string FontName = string.Empty;
    public int CharWidth;
    public int CharHeight;
    public List<SurfBoardCharData> Codes = new List<SurfBoardCharData>();

    void Start()
    {
    }

}
