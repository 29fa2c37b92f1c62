// Stand-in for the licence server's remoting contract (TEServerService, reached by .NET remoting over HTTP)
// and for the server itself. The licence stays in force: TEServerRefusing, the only server here, serves
// no dongle and refuses every licence request, so no licence is ever granted through it.
using System;

namespace TEServerService
{
    public interface TEServerInterface
    {
        void SetOurNo(ushort p1, ushort p2, ushort p3, ushort p4);
        int Number_of_Dongles();
        long Dongle_Read_SerNr(int index);
        void UseDongle(uint serial);
        uint[] Dongle_Read_Data();
    }

    /// <summary>
    /// A licence server that has no dongle and refuses all requests.
    /// </summary>
    public class TEServerRefusing : MarshalByRefObject, TEServerInterface
    {
        public void SetOurNo(ushort p1, ushort p2, ushort p3, ushort p4)
        {
        }

        public int Number_of_Dongles()
        {
            return 0;
        }

        public long Dongle_Read_SerNr(int index)
        {
            return 0;
        }

        public void UseDongle(uint serial)
        {
            throw new UnauthorizedAccessException("No licence dongle on this server");
        }

        public uint[] Dongle_Read_Data()
        {
            throw new UnauthorizedAccessException("No licence dongle on this server");
        }
    }
}
