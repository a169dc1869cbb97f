/*
 * Supplies a user-saved mode whose data is read from a file path through the serializer, and marks
 * it as custom data.
 */
using System.Diagnostics;
using GARDENIA.Common;

namespace GARDENIA.Effectors {
    public class MCustomModeProvider : MEffectorModeDataProvider {
        public MCustomModeProvider(string name_, string path_) : base(name_)
        {
            Debug.Assert(!string.IsNullOrEmpty(path_));

            path = path_;
        }

        public readonly string path;

        /// <summary>
        /// Loads straight from the stored path each time, so the result follows the current file
        /// contents.
        /// </summary>
        public override EffectorModelBase Deserialize(MEffectorSeralizer effectorSerializer) {
            return effectorSerializer.DeserializeToCurrEffectorFromFile(path, false);
        }

        public override bool isCustomData {
            get
            {
                return true;
            }
        }
    }
}
