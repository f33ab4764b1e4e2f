/*
 * Holds a data version and a card maker version that are set by the constructor and read through
 * getters; clear() replaces both with a new Version().
 */
using UnityEngine;
using CardMaker;

namespace CardMaker.Common {
    public struct Config {
        private Version dataVersion_;
        private Version cardMakerVersion_;
        public Config(Version dataVersion, Version cardMakerVersion) {
            dataVersion_ = dataVersion;
            cardMakerVersion_ = cardMakerVersion;
        }
        public void clear() {
            dataVersion_ = new Version();
            cardMakerVersion_ = new Version();
        }
        public Version DataVersion { get {return dataVersion_;} }
        public Version CardMakerVersion { get {return cardMakerVersion_;} }
    }
}
