/*
 * Component storing an asset path and an integer version, both serialized but hidden in the
 * inspector.
 */
using Dorbetor.Interop.SurfBoard;
using System;
using UnityEngine;

public class SurfboardProject : MonoBehaviour
{
    [SerializeField, HideInInspector]
    public string AssetPath;

    [SerializeField, HideInInspector]
    public int Version;

}
