/*
 * Lets a type hand out an AudioSystem through one parameterless method.
 */
namespace GARDENIA.AudioProducts
{
    public interface IGetAudioSystem
    {
        AudioSystem GetAudioSystem();
    }
}
