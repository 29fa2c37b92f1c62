// Stand-in for the Feitian Rockey4ND .NET wrapper (Rockey4NDClass.Rockey4ND, which calls the native
// Rockey4ND driver). The dongle is a device that can't be had here: this stand-in behaves as a machine
// with no dongle attached. Every command returns the driver's "no Rockey" error code (3) for a search
// or open, and "not opened" (15) for anything else.
namespace Rockey4NDClass
{
    public class Rockey4ND
    {
        private const ushort RY_FIND = 1;
        private const ushort RY_FIND_NEXT = 2;
        private const ushort RY_OPEN = 3;
        private const ushort ERR_NO_ROCKEY = 3;
        private const ushort ERR_NO_OPEN = 15;

        public Rockey4ND()
        {
        }

        public ushort Rockey(ushort function, ref ushort handle, ref uint lp1, ref uint lp2,
                             ref ushort p1, ref ushort p2, ref ushort p3, ref ushort p4, byte[] buffer)
        {
            switch (function)
            {
                case RY_FIND:
                case RY_FIND_NEXT:
                case RY_OPEN:
                    return ERR_NO_ROCKEY;
                default:
                    return ERR_NO_OPEN;
            }
        }
    }
}
