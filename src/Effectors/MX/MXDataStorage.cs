using GARDENIA.Common;

namespace GARDENIA.Effectors.MX
{
    /// <summary>
    /// The MX family. This program talks to KX devices only: it has no MX model, so it reads and
    /// writes no MX data and answers as it does for any model it cannot handle.
    /// </summary>
    public abstract class MXEffectorModel : EffectorModelBase
    {
    }

    public static class MXDataStorage
    {
        public static EffectorModelBase Buffer2Effector(byte[] buffer, string type, bool isContainAllSystemData)
        {
            return null;
        }

        public static byte[] Effector2Buffer(MXEffectorModel effector, string type, bool isContainAllSystemData)
        {
            return null;
        }

        public static EffectorModelBase LoadFromFile(string filePath, string type)
        {
            return null;
        }
    }
}
