/*
 * Talks to a Rockey4 ND dongle through a managed Rockey4ND object whose Rockey method takes a
 * command code, by-ref parameters and a byte buffer and returns a ushort error code, where 0 means
 * success. It stores the same 24-byte license block as the Rockey4 variant: Write_Dongle_Data
 * packs five values into it and Dongle_Read_Data unpacks them. Each of these opens the dongle
 * chosen by UseDongle with the passwords from SetOurNo. Number_of_Dongles enumerates attached
 * dongles into an ID table that Dongle_Read_SerNr(int) reads back, and LicDte holds license enums
 * plus a table mapping two-letter language codes to language groups.
 */
using System;
using Telvinia.Diagnostics;

namespace Telvinia.TE.LicenseCheck
{
    /// <summary>
    /// All commands share the instance fields as by-ref parameters, with the handle kept in
    /// m_Handle[0]. State left by one command, such as the open handle, therefore feeds the next
    /// command.
    /// </summary>
    public class DongleRockey4ND : DongleBaseClass
    {
        #region ======================= Enumeration =======================

        /// <summary>
        /// Device kinds returned by RY_OPEN in Lp2. OpenDongle gives TYPE_UNKNOWN only when the
        /// call throws; a nonzero error code yields 0, which has no named member.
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
            TYPE_NN_7 = 7,
            TYPE_NN_8 = 8,
            TYPE_ROCKEY4ND = 9, // Rockey4+ND NGU and PGU
        };


        /// <summary>
        /// Command codes sent as FuncID; find, find-next, open, close, read and write are used
        /// here.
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
        private UInt32 Lp1;			/* 32-bit long parameter 1 */
        private UInt32 Lp2;			/* 32-bit long parameter 2 */
        private ushort p1;			/* 16-bit integer parameter 1 */
        private ushort p2;			/* 16-bit integer parameter 2 */
        private ushort p3, p4;		/* two 16-bit integer parameters */
        /// <summary>
        /// Only element 0 is passed to Rockey, as the handle for every command.
        /// </summary>
        private ushort[] m_Handle = new ushort[32];	/* File HANDLER */
        /// <summary>
        /// Each Rockey call on this object returns 0 on success.
        /// </summary>
        private Rockey4NDClass.Rockey4ND CRockey4 = new Rockey4NDClass.Rockey4ND();

        /// <summary>
        /// Passed as p1 to p4 on open, find and close, and set through SetOurNo.
        /// </summary>
        private ushort _p1;          /* 1. Personal ID */
        private ushort _p2;          /* 2. Personal ID */
        private ushort _p3;          /* 3. Personal ID */
        private ushort _p4;          /* 4. Personal ID */        

        /// <summary>
        /// Dongle IDs found by Number_of_Dongles, in the order found, with room for 32.
        /// </summary>
        private UInt32[] uiarrRy4ID = new UInt32[32];

        /// <summary>
        /// Holds the number of found IDs, or -1 when RY_FIND failed on all six tries.
        /// </summary>
        private int iMaxRockey;
        /// <summary>
        /// ID of the dongle used for reads and writes; only UseDongle sets it.
        /// </summary>
        private UInt32 DngHardwareID;

        /// <summary>
        /// 获取加密锁序列号
        /// </summary>
        /// <param name="DNG_Nummer"></param>
        /// <returns></returns>
        public override long Dongle_Read_SerNr(int DNG_Nummer)
        {
            // Accepts 1-based positions up to GetUpperBound(0), which is 31. Position 1 reads slot
            // 0, and higher positions return 0.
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
        /// 获取加密锁序列号
        /// </summary>
        /// <returns></returns>
        public override long Dongle_Read_SerNr()
        {
            // Returns the ID chosen by UseDongle, converted through Int32.
            return Convert.ToInt32(DngHardwareID);
        }

        /// <summary>
        /// 读取加密锁数据
        /// read lic informations from dongle
        /// </summary>
        /// <param name="Count"></param>
        /// <returns></returns>
        public override uint[] Dongle_Read_Data(int Count)
        {
            uint[] _DngDat;
            // Rockey writes the read data into this array, so the 1000 bytes leave room well
            // beyond the 24 requested.
            byte[] UdzBytes = new byte[1000];
            int i;

            // No more than 15 values are ever returned.
            if (Count > 15)
                Count = 15;

            // Only TYPE_UNKNOWN counts as failure here.
            if (this.OpenDongle(DngHardwareID) == RY4TYPE.TYPE_UNKNOWN)
                return null;

            try
            {
                FuncID = Convert.ToUInt16(Ry4CMD.RY_READ);
                // Reads 24 bytes starting at dongle address 0, the block that Write_Dongle_Data
                // fills.
                p1 = Convert.ToUInt16(0);
                p2 = Convert.ToUInt16(24);

                ushort ErrCode = CRockey4.Rockey(
                            FuncID,
                            ref m_Handle[0],
                            ref Lp1,
                            ref Lp2,
                            ref p1,
                            ref p2,
                            ref p3,
                            ref p4,
                            UdzBytes);

                // A nonzero code is logged, and the method then falls through to return null.
                if (ErrCode != 0)
                {
                    ErrorManager.Write("DongleRockey4ND.Error Dongle_Read_Data", ErrorType.Error);
                }
                else
                {
                    // Indices 0, 1, 8, 9 and 13 are filled, so Count must be at least 14. A
                    // smaller array throws, and the catch logs the exception before null is
                    // returned.
                    _DngDat = new uint[Count];
                    for (i = 0; i < Count; ++i)
                    {
                        _DngDat[i] = Convert.ToUInt32(0);
                    }

                    // The offsets mirror VarToUdz in Write_Dongle_Data: bytes 0–3, 4–7, the single
                    // byte at 8, 12–15 and 20–23.
                    _DngDat[0] = UdzToVar(UdzBytes, 0, 4);
                    _DngDat[1] = UdzToVar(UdzBytes, 4, 4);
                    _DngDat[8] = UdzToVar(UdzBytes, 8, 1);
                    _DngDat[9] = UdzToVar(UdzBytes, 12, 4);
                    _DngDat[13] = UdzToVar(UdzBytes, 20, 4);

                    return _DngDat;
                }

            }
            catch (Exception ex)
            {
                ErrorManager.Write(ex);
            }

            return null;
        }

        /// <summary>
        /// 将许可证数据写入加密狗
        /// </summary>
        /// <param name="Var"></param>
        /// <param name="Count"></param>
        /// <returns></returns>
        public override int Write_Dongle_Data(uint[] Var, int Count)
        {
            // Packs five values from Var into a zeroed 24-byte block and writes it at address 0.
            // Returns Rockey's error code, which is 0 on success, or -1 when the open reports
            // TYPE_UNKNOWN or anything throws. Var needs at least 14 elements.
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
                        // Only one byte is stored: Var[8] = 300 is written as 300 & 255 = 44.
                        VarToUdz(Var[8], ref UdzBytes, 8, 1);
                        VarToUdz(Var[9], ref UdzBytes, 12, 4);
                        VarToUdz(Var[13], ref UdzBytes, 20, 4);

                        FuncID = Convert.ToUInt16(Ry4CMD.RY_WRITE);
                        // p1 and p2 now carry the address and length, while p3 and p4 still hold
                        // the passwords set by OpenDongle.
                        p1 = Convert.ToUInt16(0);
                        p2 = Convert.ToUInt16(24);

                        byte[] Buf = UdzBytes;
                        ushort ErrCode = CRockey4.Rockey(
                            FuncID,
                            ref m_Handle[0],
                            ref Lp1,
                            ref Lp2,
                            ref p1,
                            ref p2,
                            ref p3,
                            ref p4,
                            Buf);

                        // The finally block closes the dongle before this code reaches the caller.
                        return ErrCode;

                    }
                    catch (Exception ex)
                    {
                        ErrorManager.Write(ex);
                        return -1; //unknown error
                    }
                    finally
                    {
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
        /// 静态加密字节快，转换为int类型数据
        /// </summary>
        /// <param name="UdzBytes"></param>
        /// <param name="Start"></param>
        /// <param name="Length"></param>
        /// <returns></returns>
        private uint UdzToVar(byte[] UdzBytes, int Start, int Length)
        {
            // Big-endian decode: bytes 0x00 0x00 0x01 0x02 with Length 4 give 1*256 + 2 = 258, and
            // Length 1 at offset 8 returns that single byte.
            int i;
            long Var = 0;

            for (i = 0; i <= Length - 1; ++i)
            {
                Var += (long)(UdzBytes[i + Start] * Math.Pow(256, (Length - i - 1)));
            }

            return Convert.ToUInt32(Var);
        }

        /// <summary>
        /// int转换为静态加密字节快，
        /// </summary>
        /// <param name="Var"></param>
        /// <param name="udzBytes"></param>
        /// <param name="Start"></param>
        /// <param name="Length"></param>
        private void VarToUdz(uint Var, ref byte[] udzBytes, int Start, int Length)
        {
            // Big-endian encode: byte i is Var / 256^(Length-1-i) with only the low 8 bits kept.
            // So 258 gives 0, 0, 1, 2 with Length 4, and 2 with Length 1.
            for (int i = 0; i < Length; ++i)
            {
                udzBytes[i + Start] = Convert.ToByte(((Convert.ToInt64(Var) / (int)Math.Pow(256, (Length - i - 1))) & 255));
            }
        }

        /// <summary>
        /// Only records the ID for later opens, without any dongle call, and returns it cast to
        /// int.
        /// </summary>
        public int UseDongle(UInt32 HardwareID)
        {
            DngHardwareID = HardwareID;

            return (int)DngHardwareID;
        }

        /// <summary>
        /// 打开加密锁
        /// </summary>
        /// <param name="HardwareID"></param>
        /// <returns></returns>
        private RY4TYPE OpenDongle(UInt32 HardwareID)
        {
            // Sends RY_OPEN with the chosen ID in Lp1 and the passwords in p1 to p4. The handle
            // comes back in m_Handle[0] and the device type in Lp2.
            try
            {
                FuncID = Convert.ToUInt16(Ry4CMD.RY_OPEN);
                Lp1 = HardwareID;	/* 打开指定的加密锁*/
                Lp2 = Convert.ToUInt32(0);
                p1 = _p1;
                p2 = _p2;
                p3 = _p3;
                p4 = _p4;

                byte[] Buf = new byte[1000];
                ushort ErrCode = CRockey4.Rockey(
                       FuncID,
                       ref m_Handle[0],
                       ref Lp1,
                       ref Lp2,
                       ref p1,
                       ref p2,
                       ref p3,
                       ref p4,
                       Buf);

                // Success returns the device type from Lp2, and any nonzero code returns 0.
                if (ErrCode == 0)
                    // returns device type: RY4TYPE.TYPE_ROCKEY4, RY4TYPE.TYPE_ROCKEYUSB,
                    return (RY4TYPE)(int)Lp2;
                else
                    return (RY4TYPE)0;
            }
            catch (Exception)
            {
                // Only an exception produces TYPE_UNKNOWN.
                return RY4TYPE.TYPE_UNKNOWN;
            }
        }

        /// <summary>
        /// 关闭加密锁
        /// close and reset dongle
        /// </summary>
        public override void CloseDongle()
        {
            // close and reset dongle
            try
            {
                // Closes the handle in m_Handle[0]. The returned error code is discarded, and
                // exceptions are logged.
                FuncID = Convert.ToUInt16(Ry4CMD.RY_CLOSE);
                p1 = _p1;
                p2 = _p2;
                p3 = _p3;
                p4 = _p4;

                byte[] Buf = new byte[1000];
                CRockey4.Rockey(
                        FuncID,
                        ref m_Handle[0],
                        ref Lp1,
                        ref Lp2,
                        ref p1,
                        ref p2,
                        ref p3,
                        ref p4,
                        Buf);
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
            // Each value must lie in 0–65535, or Convert.ToUInt16 throws OverflowException.
            _p1 = Convert.ToUInt16(pass1);
            _p2 = Convert.ToUInt16(pass2);
            _p3 = Convert.ToUInt16(pass3);
            _p4 = Convert.ToUInt16(pass4);
        }

        /// <summary>
        /// 获取加密狗数目
        /// </summary>
        /// <returns></returns>
        public int Number_of_Dongles()
        {
            // Finds the first dongle with RY_FIND, retrying up to six times (i from 0 to 5). It
            // then repeats RY_FIND_NEXT until a call fails, storing each ID from Lp1, and returns
            // the count, or -1 if every RY_FIND attempt failed.
            byte[] Arr = new byte[1000];
            ushort i;
            // This starting value is always overwritten, because the retry loop runs at least
            // once.
            ushort ErrCode = 65535;

            iMaxRockey = 0;
            FuncID = Convert.ToUInt16(Ry4CMD.RY_FIND);
            // The passwords are set once, before the retries.
            p1 = _p1;
            p2 = _p2;
            p3 = _p3;
            p4 = _p4;

            for (i = 0; i <= 5; ++i)
            {
                ErrCode = CRockey4.Rockey(
                            FuncID,
                            ref m_Handle[0],
                            ref Lp1,
                            ref Lp2,
                            ref p1,
                            ref p2,
                            ref p3,
                            ref p4,
                            Arr);

                // The first success stops the retries and leaves the first dongle's ID in Lp1.
                if (ErrCode == 0)
                    break;
            }

            if (ErrCode != 0)
            {
                // -1 also keeps the FIND_NEXT loop below from running, because ErrCode is nonzero.
                iMaxRockey = -1;
            }
            else
            {
                uiarrRy4ID[iMaxRockey] = Lp1;
                iMaxRockey++;
            }
            // Each FIND_NEXT that returns 0 adds one ID, and the first nonzero code ends the loop
            // without storing. With two dongles, FIND succeeds, one FIND_NEXT succeeds and the
            // next fails, so 2 is returned.
            while (ErrCode == 0)
            {
                // Clears the first byte of the shared buffer before each next-search.
                Arr[0] = 0;
                FuncID = Convert.ToUInt16(Ry4CMD.RY_FIND_NEXT);

                ErrCode = CRockey4.Rockey(
                            FuncID,
                            ref m_Handle[0],
                            ref Lp1,
                            ref Lp2,
                            ref p1,
                            ref p2,
                            ref p3,
                            ref p4,
                            Arr);

                if (ErrCode == 0)
                {
                    uiarrRy4ID[iMaxRockey] = Lp1;
                    iMaxRockey++;
                }
            }
            // Prints the result as well, including -1 when RY_FIND never succeeded.
            Console.WriteLine("Found {0} ROCKEY4(s)", iMaxRockey);
            return iMaxRockey;
        }
    }

    /// <summary>
    /// Groups license enums and the language table; it declares no instance members.
    /// </summary>
    public class LicDte
    {
        /// <summary>
        /// none is 0, and the other members follow implicitly as 1 through 6 in declaration order.
        /// </summary>
        public enum LicenseModel
        {
            none = 0,
            LicenseFile,
            MatrixDongleUSB,
            MatrixDongleLPT,
            Rockey4DongleUSB,
            NetRockey4NdUSB,
            Rockey4DongleUSBServer
        }
        public enum PrgStyle : long
        {
            Te = 0,
            TeExt = 1,
            TeNet = 2,
            TeNetExt = 3,
            TeEnterprise = 4
        }

        /// <summary>
        /// 授权语言
        /// </summary>
        public enum LicLanguage : ulong
        {
            /// <summary>
            /// Each member is a single bit, so groups can be OR-ed into one mask; ALL_LANG is bit
            /// 31.
            /// </summary>
            UNKNOWN = 0x0000,
            PRChina = 0x0001,
            Taiwan = 0x0002,
            Japan = 0x0004,
            Korea = 0x0008,
            WesternEurope = 0x0010,
            EasternEurope = 0x0020,
            SouthEastEurope = 0x0040,
            Thai = 0x0080,
            Asia = 0x0100,
            MiddleEast = 0x0200,
            Bit10 = 0x0400,
            Bit11 = 0x0800,
            Bit12 = 0x1000,
            Bit13 = 0x2000,
            Bit14 = 0x4000,
            Bit15 = 0x8000,
            Bit16 = 0x00010000,
            Bit17 = 0x00020000,
            Bit18 = 0x00040000,
            Bit19 = 0x00080000,
            Bit20 = 0x00100000,
            Bit21 = 0x00200000,
            Bit22 = 0x00400000,
            Bit23 = 0x00800000,
            Bit24 = 0x01000000,
            Bit25 = 0x02000000,
            Bit26 = 0x04000000,
            Bit27 = 0x08000000,
            Bit28 = 0x10000000,
            Bit29 = 0x20000000,
            Bit30 = 0x40000000,
            ALL_LANG = 0x80000000
        }

        /// <summary>
        /// Each member is a single bit from bit 0 up to ALL at bit 31, so formats combine as a
        /// mask. The members from Bit12 upward are named only by their bit position.
        /// </summary>
        public enum LicImportFormat : ulong
        {
            ProTool = 0x00000001,
            WinCC = 0x00000002,
            InTouch = 0x00000004,
            TELVINIA_TE = 0x00000008,
            Obvabex = 0x00000010,
            TranslationUnit = 0x00000020,
            WinCCFlexible_2005 = 0x00000040,
            TELVINIA_XML = 0x00000080,
            DORRAVEL_XML = 0x00000100,
            SimpleXLS = 0x00000200,
            IxdalinXML = 0x00000400,
            TIAV11 = 0x00000800,
            Bit12 = 0x00001000,
            Bit13 = 0x00002000,
            Bit14 = 0x00004000,
            Bit15 = 0x00008000,
            Bit16 = 0x00010000,
            Bit17 = 0x00020000,
            Bit18 = 0x00040000,
            Bit19 = 0x00080000,
            Bit20 = 0x00100000,
            Bit21 = 0x00200000,
            Bit22 = 0x00400000,
            Bit23 = 0x00800000,
            Bit24 = 0x01000000,
            Bit25 = 0x02000000,
            Bit26 = 0x04000000,
            Bit27 = 0x08000000,
            Bit28 = 0x10000000,
            Bit29 = 0x20000000,
            Bit30 = 0x40000000,
            ALL = 0x80000000
        }

        /// <summary>
        /// 授权产品
        /// </summary>
        public enum LicProduct : ulong
        {
            /// <summary>
            /// 基于文件的授权方式  之前LIC文件和加密锁方式
            /// </summary>
            dte = 0x64746500,
            /// <summary>
            /// 基于服务器的授权方式  teserver的授权方式
            /// </summary>
            te3 = 0x74653300,
            /// <summary>
            /// 基于数据库的授权方式
            /// </summary>
            tee3 = 0x74656533
        }

        /// <summary>
        /// Pairs a language code with the LicLanguage group it counts under.
        /// </summary>
        public struct LanguageToGroup
        {
            public string Language;
            public LicLanguage Group;
            public LanguageToGroup(string _Language, LicLanguage _Group)
            {
                this.Language = _Language;
                this.Group = _Group;
            }
        }

        /// <summary>
        /// Maps two-letter codes to groups. Only WesternEurope, EasternEurope, Asia and MiddleEast
        /// occur as groups here, and each code appears once.
        /// </summary>
        public static LanguageToGroup[] LG = new LanguageToGroup[] { 
            new LanguageToGroup("ca", LicLanguage.WesternEurope),
            new LanguageToGroup("da", LicLanguage.WesternEurope),
            new LanguageToGroup("de", LicLanguage.WesternEurope),
            new LanguageToGroup("el", LicLanguage.WesternEurope),
            new LanguageToGroup("en", LicLanguage.WesternEurope),
            new LanguageToGroup("es", LicLanguage.WesternEurope),
            new LanguageToGroup("fi", LicLanguage.WesternEurope),
            new LanguageToGroup("fr", LicLanguage.WesternEurope),
            new LanguageToGroup("is", LicLanguage.WesternEurope),
            new LanguageToGroup("it", LicLanguage.WesternEurope),
            new LanguageToGroup("nl", LicLanguage.WesternEurope),
            new LanguageToGroup("no", LicLanguage.WesternEurope),
            new LanguageToGroup("pt", LicLanguage.WesternEurope),
            new LanguageToGroup("sv", LicLanguage.WesternEurope),
            new LanguageToGroup("eu", LicLanguage.WesternEurope),
            new LanguageToGroup("fo", LicLanguage.WesternEurope),
            new LanguageToGroup("kn", LicLanguage.WesternEurope),
            new LanguageToGroup("bg", LicLanguage.EasternEurope),
            new LanguageToGroup("cs", LicLanguage.EasternEurope),
            new LanguageToGroup("hu", LicLanguage.EasternEurope),
            new LanguageToGroup("pl", LicLanguage.EasternEurope),
            new LanguageToGroup("ro", LicLanguage.EasternEurope),
            new LanguageToGroup("ru", LicLanguage.EasternEurope),
            new LanguageToGroup("hr", LicLanguage.EasternEurope),
            new LanguageToGroup("sk", LicLanguage.EasternEurope),
            new LanguageToGroup("sq", LicLanguage.EasternEurope),
            new LanguageToGroup("tr", LicLanguage.EasternEurope),
            new LanguageToGroup("uk", LicLanguage.EasternEurope),
            new LanguageToGroup("be", LicLanguage.EasternEurope),
            new LanguageToGroup("sl", LicLanguage.EasternEurope),
            new LanguageToGroup("et", LicLanguage.EasternEurope),
            new LanguageToGroup("lv", LicLanguage.EasternEurope),
            new LanguageToGroup("lt", LicLanguage.EasternEurope),
            new LanguageToGroup("hy", LicLanguage.EasternEurope),
            new LanguageToGroup("mk", LicLanguage.EasternEurope),
            new LanguageToGroup("ka", LicLanguage.EasternEurope),
            new LanguageToGroup("kk", LicLanguage.EasternEurope),
            new LanguageToGroup("ky", LicLanguage.EasternEurope),
            new LanguageToGroup("uz", LicLanguage.EasternEurope),
            new LanguageToGroup("tt", LicLanguage.EasternEurope),
            new LanguageToGroup("sr", LicLanguage.EasternEurope),
            new LanguageToGroup("zh", LicLanguage.Asia),
            new LanguageToGroup("ja", LicLanguage.Asia),
            new LanguageToGroup("ko", LicLanguage.Asia),
            new LanguageToGroup("th", LicLanguage.Asia),
            new LanguageToGroup("id", LicLanguage.Asia),
            new LanguageToGroup("vi", LicLanguage.Asia),
            new LanguageToGroup("ms", LicLanguage.Asia),
            new LanguageToGroup("ar", LicLanguage.MiddleEast),
            new LanguageToGroup("he", LicLanguage.MiddleEast),
            new LanguageToGroup("fa", LicLanguage.MiddleEast),
            new LanguageToGroup("az", LicLanguage.MiddleEast)
        };
    }
}
