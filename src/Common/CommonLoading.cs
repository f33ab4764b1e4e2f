/*
 * Plays the in animation of a loading overlay on Start; end() triggers the out animation, and a
 * coroutine destroys the object once the clip on animator layer 0 completes.
 */
namespace CardMaker.Common
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class CommonLoading : MonoBehaviour
    {
        #region SerializedMembarValues

        [SerializeField] private Animator animator_;

        #endregion SerializedMembarValues

        public void end()
        {
            animator_.SetTrigger(CommonStatic.AnimID_Out);
            StartCoroutine ( procEnd() );
        }

        private void Start()
        {
            animator_.SetTrigger(CommonStatic.AnimID_In);
        }

        private IEnumerator procEnd()
        {
            // Checked once per frame after the yield; normalizedTime reaching 1.0 on whatever
            // state layer 0 is in ends the wait.
            while ( true )
            {
                yield return null;
                AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
                if ( 1.0f <= stateInfo.normalizedTime )
                {
                    break;
                }
            }
            Destroy(gameObject);
        }
    }
}
