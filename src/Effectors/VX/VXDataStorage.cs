using GARDENIA.Common;

namespace GARDENIA.Effectors.VX
{
    /// <summary>
    /// The VX family. This program talks to KX devices only: it has no VX model, so it reads and
    /// writes no VX data and answers as it does for any model it cannot handle.
    /// </summary>
    public abstract class VXEffectorModel : EffectorModelBase
    {
    }

    public static class VXDataStorage
    {
        public static EffectorModelBase Buffer2Effector(byte[] buffer, string type, bool isContainAllSystemData)
        {
            return null;
        }

        public static byte[] Effector2Buffer(VXEffectorModel effector, string type, bool isContainAllSystemData)
        {
            return null;
        }

        public static EffectorModelBase LoadFromFile(string filePath, string type)
        {
            return null;
        }
    }
}
