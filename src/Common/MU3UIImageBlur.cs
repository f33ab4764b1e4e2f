/*
 * Builds a 7-tap Gaussian weight table with blurWeight_ as sigma and publishes it as a global
 * shader float array. It also gives the attached Image a material made from shaderBlur_. Start
 * creates that material and then calls reset, and reset runs again whenever animation changes
 * properties.
 */
namespace CardMaker.Common
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(Image))]
    public class MU3UIImageBlur : MonoBehaviour
    {
        [SerializeField]
        private Shader shaderBlur_ = default;

        public const int BlurTapSize = 7;
        /// <summary>
        /// Integer division gives 3, so the taps run from -3 to 3.
        /// </summary>
        public const int BlurHalfTapSize = BlurTapSize / 2;

        private Material material_ = default;

        [SerializeField]
        [Range(0.0f, 8.0f)]
        private float blurWeight_ = 1.0f;
        private float[] blurWeights_ = new float[BlurTapSize];

        public static float gauss(float d, float sigma)
        {
            return 1.0f / (Mathf.Sqrt(2.0f * Mathf.PI) * sigma) * Mathf.Exp(-(d * d) / (2.0f * sigma * sigma));
        }

        public void reset()
        {
            var image = this.transform.GetComponent<Graphic>();
            // A sigma near zero would divide by zero in gauss, so the table becomes an identity
            // kernel with only the center tap at 1.
            if (blurWeight_ < 0.00001f)
            {
                for (int i = 0; i < blurWeights_.Length; ++i)
                {
                    blurWeights_[i] = 0.0f;
                }
                blurWeights_[BlurHalfTapSize] = 1.0f;
            }
            else
            {
                for (int i = -BlurHalfTapSize; i <= BlurHalfTapSize; ++i)
                {
                    // With sigma 1, the center tap is about 0.399 and the taps at ±1 are about
                    // 0.242.
                    blurWeights_[i + BlurHalfTapSize] = gauss((float)i, blurWeight_);
                }
            }

            // Set globally, so every shader that reads this property sees the same table.
            Shader.SetGlobalFloatArray(MU3UIShaderPropertyID.BlurWeights, blurWeights_);
            image.material = material_;
            image.SetMaterialDirty();
        }

        private void Start()
        {
            material_ = new Material(shaderBlur_);
            reset();
        }

        private void OnDidApplyAnimationProperties()
        {
            reset();
        }
    }
}
