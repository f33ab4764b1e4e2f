/*
 * Picks a sound-effect ID for a dialog button from its visual pattern. The image changer's pattern
 * number doubles as the button type, and Start sorts it into one of three SEID groups. Setting
 * ButtonType rewrites the pattern and reruns that choice. On release of a disabled button, only
 * the two inactive variants play their sound directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using CardMaker.Common.Sound;

namespace CardMaker.Common
{
    public class CommonDialogButton : MU3UIButton
    {
        public enum Type
        {
            OK = 0,
            Yes,
            No,
            Return,
            OK_Inactive,
            OK_Yellow,
            End,
            Continue,
            Yes_Inactive,
            Cancel,
            Close,
        }

        [SerializeField]
        MU3UIImageChanger imageChanger_;

        public Type ButtonType
        {
            get
            {
                // The pattern number is cast straight to Type, so pattern 0 reads as OK, pattern 1
                // as Yes, and so on in enum order.
                return (Type)imageChanger_.patternNumber;
            }
            set
            {
                imageChanger_.patternNumber = (int)value;
                // Start is rerun so SEID matches the new pattern. Without it the button would keep
                // the sound chosen for its previous type.
                Start();
            }
        }

        void Start()
        {
            switch (ButtonType)
            {
                case Type.OK:
                case Type.Yes:
                case Type.OK_Yellow:
                case Type.End:
                case Type.Continue:
                    SEID = 49;
                    break;

                case Type.No:
                case Type.Return:
                case Type.Cancel:
                case Type.Close:
                    SEID = 43;
                    break;

                case Type.OK_Inactive:
                case Type.Yes_Inactive:
                    SEID = 225;
                    break;

                default:
                    // Any pattern number outside the enum ends up here. The 0 <= SEID test in
                    // OnPointerUp treats -1 as no sound.
                    SEID = -1;
                    break;
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // A disabled button of any other type plays nothing here. Base handling still runs in
            // every case.
            if (!Enable && 0 <= SEID)
            {
                if(ButtonType == Type.OK_Inactive || ButtonType == Type.Yes_Inactive)
                {
                    ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, SEID, 1.0f, false, Priority.SE);

                }
            }

            base.OnPointerUp(eventData);
        }
    }
}
