// Stand-in for the Feitian ROCKEY4 USB dongle's COM interop assembly (Interop.ROCKEY4, namespace ROCKEY4).
// The dongle is a device that can't be had here: this stand-in behaves as a machine with no dongle
// attached. Every search reports ERR_NO_ROCKEY and every other command fails, as the driver does
// when no dongle is plugged in; errors arrive as COMException with the driver's HRESULT.
using System.Runtime.InteropServices;

namespace ROCKEY4
{
    public interface IRockey4
    {
        void DoCmd(ushort function, ref ushort handle, ref uint lp1, ref uint lp2,
                   ref ushort p1, ref ushort p2, ref ushort p3, ref ushort p4, ref object buffer);
    }

    public interface CRockey4 : IRockey4
    {
    }

    public class CRockey4Class : CRockey4
    {
        private const ushort RY_FIND = 1;
        private const ushort RY_FIND_NEXT = 2;
        private const ushort RY_OPEN = 3;
        private const int ERR_NO_ROCKEY = unchecked((int)0x80100003);
        private const int ERR_NO_OPEN = unchecked((int)0x8010000F);

        public void DoCmd(ushort function, ref ushort handle, ref uint lp1, ref uint lp2,
                          ref ushort p1, ref ushort p2, ref ushort p3, ref ushort p4, ref object buffer)
        {
            switch (function)
            {
                case RY_FIND:
                case RY_FIND_NEXT:
                case RY_OPEN:
                    throw new COMException("No ROCKEY4 dongle found", ERR_NO_ROCKEY);
                default:
                    // nothing can be opened, so no handle is valid
                    throw new COMException("No ROCKEY4 dongle opened", ERR_NO_OPEN);
            }
        }
    }
}
