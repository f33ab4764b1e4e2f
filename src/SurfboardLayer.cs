/*
 * After each frame's updates, and in edit mode too, walks every root cast and its Children
 * depth-first, calling UpdateFromLayer on each parent before its children.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Surfboardランタイムでのレイヤー情報
/// 各キャストの親
/// ここでupdateまわしてデータ取り込んでる
/// </summary>
[ExecuteInEditMode]
public class SurfboardLayer : MonoBehaviour
{

    [SerializeField, HideInInspector]
    public bool layer3D = false;

    [HideInInspector]
    public List<GameObject> TextCasts = new List<GameObject>();

    /// <summary>
    /// Only these roots are walked; any other cast is updated only if it can be reached through a
    /// root's Children chain.
    /// </summary>
    [HideInInspector]
    public List<SurfboardCast> RootCasts = new List<SurfboardCast>();


    void Start()
    {
    }


    void LateUpdate()
    {
        foreach (SurfboardCast c in RootCasts)
        {
            RecurseProcCast(c.gameObject, c);
        }

    }


    void RecurseProcCast(GameObject obj, SurfboardCast cast)
    {
        cast.UpdateFromLayer();

        foreach (SurfboardCast c in cast.Children)
        {
            RecurseProcCast(c.gameObject, c);
        }

    }

}
