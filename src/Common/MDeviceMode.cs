/*
 * Pairs an effector model with the mode name it belongs to; neither can be changed after
 * construction.
 */
namespace GARDENIA.Common
{
    public class MDeviceMode
    {
        public readonly EffectorModelBase effector;
        public readonly string modeName;

        public MDeviceMode(EffectorModelBase effector_, string modeName_)
        {
            effector = effector_;
            modeName = modeName_;
        }
    }
}
