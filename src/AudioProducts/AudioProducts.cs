/*
 * Models an audio setup as one loudspeaker, one power amplifier and one microphone held together
 * in AudioSystem, and exposes it through two IGetAudioSystem holders. AudioSystem gives value
 * equality by delegating to each component's own Equals, so two systems built from equal parts
 * compare equal even when they are different objects. BuildInAudioSystem only wraps a system,
 * while CustomAudioSystem also keeps a file path beside it.
 */
using System;

using GARDENIA.Misc;

namespace GARDENIA.AudioProducts
{
    public class AudioSystem
    {
        #region constant
        #endregion constant

        #region fields
        /// <summary>
        /// Set once in the constructor. Equals and GetHashCode call members on all three, so none
        /// of them may be null.
        /// </summary>
        public readonly Loudspeaker ls;
        public readonly PowerAmplifier pa;
        public readonly Microphone mic;
        #endregion fields

        #region constructors
        public AudioSystem(Loudspeaker ls_, PowerAmplifier pa_, Microphone mic_)
        {
            ls = ls_;
            pa = pa_;
            mic = mic_;
        }
        #endregion constructors

        #region operator overload
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Requires the exact same runtime type, so a subclass instance never equals a plain
            // AudioSystem. This also guarantees that the cast below is not null.
            if (GetType() != obj.GetType()) return false;

            AudioSystem audioSystem = obj as AudioSystem;
            return ls.Equals(audioSystem.ls) &&
                   pa.Equals(audioSystem.pa) &&
                   mic.Equals(audioSystem.mic);
        }

        public override int GetHashCode()
        {
            // Summing the component hashes gives equal systems equal hashes, as long as each
            // component's hash follows its own Equals.
            return (ls.GetHashCode() + pa.GetHashCode() + mic.GetHashCode());
        }

        #endregion operator overload

        #region property

        #endregion property

        #region public method
        #endregion public method

        #region private method
        #endregion private method
    }

    public class BuildInAudioSystem : IGetAudioSystem
    {
        public AudioSystem audioSystem { get; private set; }

        public BuildInAudioSystem(AudioSystem audioSystem_)
        {
            audioSystem = audioSystem_;
        }

        #region IGetAudioSystem Members

        public AudioSystem GetAudioSystem()
        {
            return audioSystem;
        }

        #endregion
    }

    /// <summary>
    /// Unlike BuildInAudioSystem, this class carries a file path alongside the system.
    /// GetAudioSystem ignores the path.
    /// </summary>
    public class CustomAudioSystem : IGetAudioSystem
    {
        #region constant
        #endregion constant

        #region fields
        #endregion fields

        #region constructors
        public CustomAudioSystem(AudioSystem audioSystem_, string filePath_)
        {
            audioSystem = audioSystem_;
            filePath = filePath_;
        }
        #endregion constructors

        #region operator overload
        #endregion operator overload

        #region property
        #endregion property

        #region public method
        #endregion public method

        #region private method
        #endregion private method

        #region IGetAudioSystem Members

        public AudioSystem audioSystem { get; private set; }


        public string filePath { get; private set; }

        public AudioSystem GetAudioSystem()
        {
            return audioSystem;
        }
        #endregion

    }
}
