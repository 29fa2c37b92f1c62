/*
 * Drives a Rockey4 dongle through a COM object whose single DoCmd entry point takes a command code
 * plus a set of by-ref parameters and a data buffer, and maps a 24-byte block of dongle memory to
 * and from a sparse array of license values. Callers set the four passwords with SetOurNo and the
 * target dongle ID with UseDongle before reading or writing. Number_of_Dongles fills the ID table
 * that Dongle_Read_SerNr(int) indexes. Dongle failures arrive as COM exceptions, which most
 * methods catch and turn into null, -1 or a log entry.
 */
using System;
using Telvinia.Diagnostics;

namespace Telvinia.TE.LicenseCheck
{
    /// <summary>
    /// Every command reuses the same instance fields as its in/out parameters, so whatever one
    /// command leaves behind is what the next command sends; for example, the handle from an open
    /// is used by the following read, write and close.
    /// </summary>
    public class DongleRockey4 : DongleBaseClass
    {
        #region ======================= Enumeration =======================
        
        /// <summary>
        /// Device kinds that RY_OPEN reports in Lp2. OpenDongle returns TYPE_UNKNOWN only when the
        /// open call throws, and callers treat only that value as failure.
        /// </summary>
        enum RY4TYPE
        {
            TYPE_UNKNOWN = -1,
            TYPE_ROCKEY4 = 1, // LPT1 Rockey
            TYPE_ROCKEY4Plus = 2, // LPT1 Rockey4+
            TYPE_ROCKEYUSB = 3, // USB Rockey
            TYPE_ROCKEYUSBPlus = 4, // USB Rockey4+
            TYPE_ROCKEYNET = 5, // NetRockey4 Server
            TYPE_ROCKEYUSBNET = 6, // NetRockey4 USBServer
        };

        
        /// <summary>
        /// Command codes passed as FuncID to DoCmd; this class issues only find, find-next, open,
        /// close, read and write.
        /// </summary>
        enum Ry4CMD : short
        {
            RY_FIND = 1,
            RY_FIND_NEXT = 2,
            RY_OPEN = 3,
            RY_CLOSE = 4,
            RY_READ = 5,
            RY_WRITE = 6,
            RY_RANDOM = 7,
            RY_SEED = 8,
            RY_WRITE_USERID = 9,
            RY_READ_USERID = 10,
            RY_SET_MODULE = 11,
            RY_CHECK_MODULE = 12,
            RY_WRITE_ARITHMETIC = 13,
            RY_CALCULATE1 = 14,
            RY_CALCULATE2 = 15,
            RY_CALCULATE3 = 16,
            RY_DECREASE = 17
        };

        /// <summary>
        /// Matched against the COMException error code in Number_of_Dongles, where ERR_NO_ROCKEY
        /// and ERR_NOMORE end the search with a count instead of -1.
        /// </summary>
        public enum Ry4Result : uint
        {
            ERR_SUCCESS = 00000000,
            ERR_NO_PARALLEL_PORT = 0x80100001,
            ERR_NO_DRIVER = 0x80100002,
            ERR_NO_ROCKEY = 0x80100003,
            ERR_INVALID_PASSWORD = 0x80100004,
            ERR_INVALID_PASSWORD_OR_ID = 0x80100005,
            ERR_SETID = 0x80100006,
            ERR_INVALID_ADDR_OR_SIZE = 0x80100007,
            ERR_UNKNOWN_COMMAND = 0x80100008,
            ERR_NOTBELEVEL3 = 0x80100009,
            ERR_READ = 0x8010000A,
            ERR_WRITE = 0x8010000B,
            ERR_RANDOM = 0x8010000C,
            ERR_SEED = 0x8010000D,
            ERR_CALCULATE = 0x8010000E,
            ERR_NO_OPEN = 0x8010000F,
            ERR_OPEN_OVERFLOW = 0x80100010,
            ERR_NOMORE = 0x80100011,
            ERR_NEED_FIND = 0x80100012,
            ERR_DECREASE = 0x80100013,
            ERR_AR_BADCOMMAND = 0x80100014,
            ERR_AR_UNKNOWN_OPCODE = 0x80100015,
            ERR_AR_WRONGBEGIN = 0x80100016,
            ERR_AR_WRONG_END = 0x80100017,
            ERR_AR_VALUEOVERFLOW = 0x80100018,
            ERR_UNKNOWN = 0x8010FFFF,
            ERR_RECEIVE_NULL = 0x80100100,
            ERR_PRNPORT_BUSY = 0x80100101
        };

        #endregion ==================== End: Enumeration =====================
        
        private ushort FuncID;      /* Function ID */
        /// <summary>
        /// Set by RY_OPEN and passed unchanged to the later read, write and close calls.
        /// </summary>
        private ushort handle;      /* File HANDLER */
        /// <summary>
        /// Carries the hardware ID into RY_OPEN and receives a dongle ID from each find call; Lp2
        /// receives the device type from RY_OPEN.
        /// </summary>
        private UInt32 Lp1;			/* 32-bit long parameter 1 */
        private UInt32 Lp2;			/* 32-bit long parameter 2 */
        /// <summary>
        /// For read and write, p1 and p2 hold the start address and byte count; for open, find and
        /// close, p1 to p4 carry the passwords.
        /// </summary>
        private ushort p1;			/* 16-bit integer parameter 1 */
        private ushort p2;			/* 16-bit integer parameter 2 */
        private ushort p3, p4;		/* two 16-bit integer parameters */

        /// <summary>
        /// All commands go through this object's IRockey4 interface.
        /// </summary>
        ROCKEY4.CRockey4 CRockey4 = new ROCKEY4.CRockey4Class();

        /// <summary>
        /// 1. Personal ID
        /// </summary>
        private ushort _p1;
        /// <summary>
        /// 2. Personal ID
        /// </summary>
        private ushort _p2;
        /// <summary>
        /// 3. Personal ID
        /// </summary>
        private ushort _p3;
        /// <summary>
        /// 4. Personal ID
        /// </summary>
        private ushort _p4;

        /// <summary>
        /// In/out buffer for DoCmd: set to 0 before commands that return data, set to the byte
        /// array for a write, and cast back to byte[] after a read.
        /// </summary>
        object Buf;
        
        /// <summary>
        /// Filled by Number_of_Dongles in discovery order, starting at slot 0, with room for 32
        /// IDs.
        /// </summary>
        private UInt32[] uiarrRy4ID = new UInt32[32];   /* Rockeys ID's */
        private int iMaxRockey;
        /// <summary>
        /// ID of the dongle opened for reads and writes; only UseDongle sets it.
        /// </summary>
        private UInt32 DngHardwareID;

        /// <summary>
        /// Returns the ID at 1-based position DNG_Nummer from the last discovery, so 1 reads slot
        /// 0. Positions above 31, the array's upper bound, return 0.
        /// </summary>
        public override long Dongle_Read_SerNr(int DNG_Nummer)
        {
            if (DNG_Nummer <= uiarrRy4ID.GetUpperBound(0))
            {
                return Convert.ToInt64(uiarrRy4ID[DNG_Nummer - 1]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the ID chosen with UseDongle, converted through Int32.
        /// </summary>
        public override long Dongle_Read_SerNr()
        {
            return Convert.ToInt32(DngHardwareID);
        }

        /// <summary>
        /// Opens the chosen dongle, reads 24 bytes from address 0 and unpacks five fields into an
        /// array of Count entries, with Count capped at 15. Indices 0, 1, 8, 9 and 13 are filled,
        /// so Count must be at least 14. A smaller array throws, and the catch logs the exception
        /// and returns null. Null is also returned when the open fails.
        /// </summary>
        public override uint[] Dongle_Read_Data(int Count)
        {
            uint[] _DngDat;
            byte[] UdzBytes;
            int i;

            if (Count > 15)
                Count = 15;

            if (this.OpenDongle(DngHardwareID) == RY4TYPE.TYPE_UNKNOWN)
                return null;

            try
            {
                FuncID = Convert.ToUInt16(Ry4CMD.RY_READ);
                p1 = Convert.ToUInt16(0);
                // Address 0 and length 24 cover the same block that Write_Dongle_Data writes.
                p2 = Convert.ToUInt16(24);
                Buf = 0;
                ((ROCKEY4.IRockey4)CRockey4).DoCmd(FuncID, ref handle, ref Lp1, ref Lp2, ref p1, ref p2, ref p3, ref p4, ref Buf);

                // After the read, DoCmd has replaced the 0 in Buf with the bytes it read.
                UdzBytes = ((byte[])Buf);

                _DngDat = new uint[Count];
                for (i = 0; i < Count; ++i)
                {
                    _DngDat[i] = Convert.ToUInt32(0);
                }

                // The offsets follow the write layout: bytes 0–3, 4–7, the single byte at 8, 12–15
                // and 20–23. Bytes 9–11 and 16–19 are not read.
                _DngDat[0] = UdzToVar(UdzBytes, 0, 4);
                _DngDat[1] = UdzToVar(UdzBytes, 4, 4);
                _DngDat[8] = UdzToVar(UdzBytes, 8, 1);
                _DngDat[9] = UdzToVar(UdzBytes, 12, 4);
                _DngDat[13] = UdzToVar(UdzBytes, 20, 4);

                return _DngDat;
            }
            catch (Exception ex)
            {
                ErrorManager.Write(ex);
            }

            return null;
        }

        /// <summary>
        /// Packs Var[0], Var[1], Var[8], Var[9] and Var[13] into a zeroed 24-byte block and writes
        /// it at address 0. Returns 0 when DoCmd does not throw, and -1 when the open fails or
        /// anything throws. Var must hold at least 14 values.
        /// </summary>
        public override int Write_Dongle_Data(uint[] Var, int Count)
        {
            try
            {
                if (this.OpenDongle(DngHardwareID) != RY4TYPE.TYPE_UNKNOWN)
                {
                    try
                    {
                        byte[] UdzBytes = new byte[24];

                        for (byte i = 0; i <= 23; ++i)
                        {
                            UdzBytes[i] = 0;
                        }

                        VarToUdz(Var[0], ref UdzBytes, 0, 4);
                        VarToUdz(Var[1], ref UdzBytes, 4, 4);
                        // Only the low byte of Var[8] is stored; for example, 300 is written as 44
                        // and reads back as 44.
                        VarToUdz(Var[8], ref UdzBytes, 8, 1);
                        VarToUdz(Var[9], ref UdzBytes, 12, 4);
                        VarToUdz(Var[13], ref UdzBytes, 20, 4);

                        FuncID = Convert.ToUInt16(Ry4CMD.RY_WRITE);
                        p1 = Convert.ToUInt16(0);
                        p2 = Convert.ToUInt16(24);
                        Buf = UdzBytes;
                        ((ROCKEY4.IRockey4)CRockey4).DoCmd(FuncID, ref handle, ref Lp1, ref Lp2, ref p1, ref p2, ref p3, ref p4, ref Buf);
                        
                        return 0;

                    }
                    catch (Exception ex)
                    {
                        ErrorManager.Write(ex);
                        return -1; //unknown error
                    }
                    finally
                    {
                        // Runs after both the return and the catch, so the dongle opened above is
                        // closed on both paths.
                        this.CloseDongle();
                    }

                }
                else
                {
                    return -1;//Kein Rockey vohanden
                }
            }

            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// 将静态加密字节快，转换为int类型数据
        /// </summary>
        /// <param name="UdzBytes"></param>
        /// <param name="Start"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        private uint UdzToVar(byte[] UdzBytes, int Start, int Length)
        {
            // Reads Length bytes starting at Start as a big-endian number. For example, bytes 0x01
            // 0x02 with Length 2 give 1*256 + 2 = 258. Four bytes at most fit a uint, so the final
            // conversion succeeds for the lengths used here.
            int i;
            long Var = 0;

            for (i = 0; i <= Length - 1; ++i)
            {
                Var += (long)(UdzBytes[i + Start] * Math.Pow(256, (Length - i - 1)));
            }

            return Convert.ToUInt32(Var);
        }

        /// <summary>
        /// 将int变量转换为静态字节数组
        /// </summary>
        /// <param name="Var"></param>
        /// <param name="udzBytes"></param>
        /// <param name="Start"></param>
        /// <param name="Length"></param>
        private void VarToUdz(uint Var, ref byte[] udzBytes, int Start, int Length)
        {
            // Writes Var big-endian into Length bytes at Start. Each byte is Var divided by
            // 256^(Length-1-i), keeping the low 8 bits, so 258 with Length 4 gives 0, 0, 1, 2.
            for (int i = 0; i < Length; ++i)
            {
                udzBytes[i + Start] = Convert.ToByte(((Convert.ToInt64(Var) / (int)Math.Pow(256, (Length - i - 1))) & 255));
            }
        }

        /// <summary>
        /// Only records the ID that later opens use and returns it cast to int; no dongle call is
        /// made.
        /// </summary>
        public int UseDongle(UInt32 HardwareID)
        {
            DngHardwareID = HardwareID;

            return (int)DngHardwareID;
        }

        /// <summary>
        /// 打开加密锁，并且加密锁密码是对的
        /// </summary>
        /// <param name="HardwareID"></param>
        /// <returns></returns>
        private RY4TYPE OpenDongle(UInt32 HardwareID)
        {
            // Sends RY_OPEN with the hardware ID in Lp1 and the passwords in p1 to p4. DoCmd
            // returns the handle in handle and the device type in Lp2, which becomes the result.
            // Any exception yields TYPE_UNKNOWN.
            try
            {
                FuncID = Convert.ToUInt16(Ry4CMD.RY_OPEN);
                Lp1 = HardwareID;	/* 打开指定的加密锁*/
                Lp2 = Convert.ToUInt32(0);
                p1 = _p1;
                p2 = _p2;
                p3 = _p3;
                p4 = _p4;

                ((ROCKEY4.IRockey4)CRockey4).DoCmd(FuncID, ref handle, ref Lp1, ref Lp2, ref p1, ref p2, ref p3, ref p4, ref Buf);

                // returns device type: RY4TYPE.TYPE_ROCKEY4, RY4TYPE.TYPE_ROCKEYUSB,
                return (RY4TYPE)(int)Lp2;
            }
            catch (Exception)
            {
                return RY4TYPE.TYPE_UNKNOWN;
            }

        }

        /// <summary>
        /// 关闭加密锁
        /// </summary>
        public override void CloseDongle()
        {
            // close and reset dongle
            try
            {
                // Closes the handle from the last open; errors are logged rather than thrown.
                FuncID = Convert.ToUInt16(Ry4CMD.RY_CLOSE);
                Buf = 0;
                p1 = _p1;
                p2 = _p2;
                p3 = _p3;
                p4 = _p4;
                ((ROCKEY4.IRockey4)CRockey4).DoCmd(FuncID, ref handle, ref Lp1, ref Lp2, ref p1, ref p2, ref p3, ref p4, ref Buf);
            }
            catch (Exception ex)
            {
                ErrorManager.Write(ex);
            }
        }

        /// <summary>
        /// Diese Funktion aenderte die Entschluesselungs-Reihenfolge.
        /// </summary>
        /// <param name="pass1">Der 1. Schluessel</param>
        /// <param name="pass2">Der 2. Schluessel</param>
        /// <param name="pass3">Der 3. Schluessel</param>
        /// <param name="pass4">Der 4. Schluessel</param>
        public void SetOurNo(int pass1, int pass2, int pass3, int pass4)
        {
            // Convert.ToUInt16 throws OverflowException for values outside 0–65535, so each
            // password must fit in 16 bits.
            _p1 = Convert.ToUInt16(pass1);
            _p2 = Convert.ToUInt16(pass2);
            _p3 = Convert.ToUInt16(pass3);
            _p4 = Convert.ToUInt16(pass4);
        }

        /// <summary>
        /// 获取加密的数目
        /// </summary>
        /// <returns></returns>
        public int Number_of_Dongles()
        {
            // Counts attached dongles with RY_FIND followed by repeated RY_FIND_NEXT. Each
            // successful call leaves the found ID in Lp1, which is stored in uiarrRy4ID.
            Ry4Result _hroError;
            try
            {
                iMaxRockey = 0;
                FuncID = Convert.ToUInt16(Ry4CMD.RY_FIND);
                Buf = 0;
                p1 = _p1;
                p2 = _p2;
                p3 = _p3;
                p4 = _p4;

                ((ROCKEY4.IRockey4)CRockey4).DoCmd(FuncID, ref handle, ref Lp1, ref Lp2, ref p1, ref p2, ref p3, ref p4, ref Buf);

                uiarrRy4ID[iMaxRockey] = Lp1;
                iMaxRockey++;

                // The loop has no exit condition of its own and ends only when DoCmd throws.
                while (true)
                {
                    FuncID = Convert.ToUInt16(Ry4CMD.RY_FIND_NEXT);
                    Buf = 0;

                    ((ROCKEY4.IRockey4)CRockey4).DoCmd(FuncID, ref handle, ref Lp1, ref Lp2, ref p1, ref p2, ref p3, ref p4, ref Buf);
                    uiarrRy4ID[iMaxRockey] = Lp1;
                    iMaxRockey++;
                }
            }
            catch (System.Runtime.InteropServices.COMException ce)
            {
                // COMException.ErrorCode is a signed HRESULT; the cast to uint makes it comparable
                // with the 0x8010xxxx values of Ry4Result.
                _hroError = (Ry4Result)(uint)ce.ErrorCode;
                switch (_hroError)
                {
                    // When no dongle is present, the first RY_FIND throws before any ID is stored,
                    // so 0 is returned.
                    case Ry4Result.ERR_NO_ROCKEY:
                        Console.WriteLine("Found {0} ROCKEY4(s)", iMaxRockey);
                        return iMaxRockey;
                    case Ry4Result.ERR_NOMORE:
                        Console.WriteLine("Found {0} ROCKEY4(s)", iMaxRockey);
                        return iMaxRockey;
                    // Any other COM error returns -1. Exceptions of other types are not caught
                    // here and reach the caller.
                    default:
                        Console.WriteLine("Failed, codr " + _hroError + ": " + _hroError.ToString());
                        return -1;
                }
            }
        }
    }    

    #region ======================= enum = LicPart =======================
    /// <summary>
    /// part of license file
    /// </summary>
    public enum LicPart
    {
        None = 0,
        Name = 1,
        LicKey_Language = 2,
        LicKey_ImExport = 3,
        PrgStyle = 4
    }
    #endregion ==================== end: enum = LicPart =====================
}
