/*
 * Holds one command for the central control link: a command type and the single payload byte to
 * send with it.
 */
namespace GARDENIA.Comm.CentralControl
{
    public class CentralControlCmd
    {
        public readonly CentralControlProtocol.Commmand cmdType;
        public readonly byte cmdPayload;

        public CentralControlCmd(CentralControlProtocol.Commmand cmdType_, byte cmdPayload_)
        {
            this.cmdType = cmdType_;
            this.cmdPayload = cmdPayload_;
        }
    }
}
