/*
 * Supplies a factory mode from a byte buffer held in memory, deserialized through the serializer
 * and marked as non-custom data.
 */
using System.Diagnostics;
using GARDENIA.Common;

namespace GARDENIA.Effectors {
    public class MFactoryModeProvider : MEffectorModeDataProvider {
        public MFactoryModeProvider(string name_, byte[] buffer_) : base(name_) {
            Debug.Assert(buffer_ != null);

            buffer = buffer_;
        }

        public override EffectorModelBase Deserialize(MEffectorSeralizer effectorSerializer) {
            return effectorSerializer.DeserializeToCurrEffectorFromBuffer(buffer, false);
        }

        /// <summary>
        /// The buffer reference is kept as given, and each Deserialize call reads the same buffer.
        /// </summary>
        private readonly byte[] buffer;

        public override bool isCustomData {
            get
            {
                return false;
            }
        }
    }
}
