/*
 * Abstract base for a named mode source. Subclasses decide how the serializer produces the
 * effector model and whether the mode counts as custom data.
 */
using System;
using System.Diagnostics;
using GARDENIA.Common;

namespace GARDENIA.Effectors {
    public abstract class MEffectorModeDataProvider {
        public MEffectorModeDataProvider(string name_) {
            Debug.Assert(!String.IsNullOrEmpty(name_));

            name = name_;
        }

        public string name { get; private set; }

        public abstract EffectorModelBase Deserialize(MEffectorSeralizer effectorSerializer);

        public abstract bool isCustomData { get; }
    }
}
