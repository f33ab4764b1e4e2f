/*
 * Generic singleton base for MonoBehaviours, where T is the derived class itself. Awake makes the
 * newest instance the registered one, destroying the GameObject of any earlier instance and
 * keeping the new one across scene loads. Start sets the arcade flag from the AMDaemon game id, so
 * IsArcade reads false until Start has run.
 */
using UnityEngine;
using System.Collections.Specialized;
using CardMaker;
using AMDaemon;

namespace CardMaker.Common {
    public abstract class ContextBase<T> : MonoBehaviour where T : ContextBase<T> {
        protected static T instance_ = null;
        protected BitVector32 flags_ = new BitVector32();
        public const int Flag_Arcade = (1 << 0);
        protected ContextBase() { }
        public static T Instance {
            get {
                return instance_;
            }
        }
        public static bool Exists {
            get {
                return (null != instance_);
            }
        }
        public bool IsArcade {
            get { return flags_[Flag_Arcade]; }
        }
        /// <summary>
        /// Destroys the registered instance's GameObject and clears the reference; this does
        /// nothing when no instance exists.
        /// </summary>
        public static void destroy() {
            if(null != instance_) {
                Destroy(instance_.gameObject);
                instance_ = null;
            }
        }
        /// <summary>
        /// The newest instance wins: an earlier instance is destroyed rather than the incoming one.
        /// </summary>
        protected void Awake() {
            if(null != instance_) {
                Destroy(instance_.gameObject);
            }
            instance_ = this as T;
            DontDestroyOnLoad(instance_.gameObject);
        }
        protected void Start() {
            flags_[Flag_Arcade] = (AMDaemon.System.GameId != "SXXX");

        }
    }
}
