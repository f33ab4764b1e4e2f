/*
 * In Start, registers PostUpdate as the parent cast's callback, which then copies that cast's
 * global material color and display flag onto this object's Text component.
 */
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// テキストキャストのアニメーション追従用コンポーネント。
/// ここでアニメーションはやらず、サーフボードから渡された
/// マテリアルカラーと表示情報を割り当てる
/// </summary>
[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class TextCastAnimationConnecter : MonoBehaviour
{
    Text text;
    SurfboardCast cast;


    void Start()
    {
        init();
    }


    void init()
    {
        text = gameObject.GetComponent<Text>();
        // Needs a SurfboardCast on the parent object and replaces any callback already assigned to
        // it.
        cast = gameObject.transform.parent.gameObject.GetComponent<SurfboardCast>();
        cast.PostUpdate = PostUpdate;
    }

    public void PostUpdate(SurfboardCast cast)
    {
        text.color = cast.GlobalMaterialColor;
        gameObject.SetActive(cast.GlobalDisplay);
    }
}
