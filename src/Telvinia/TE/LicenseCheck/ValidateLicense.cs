/*
 * Decides which license source the program runs under, records what that source grants, and
 * answers later queries against the result. Init tries the sources in order and stops at the first
 * that succeeds: a signed license file (optionally paired with a dongle reached through an HTTP
 * remoting server), then a local ND-type dongle, then a local Rockey4 dongle. Each source adds
 * LicenseData entries for import/export formats and languages to one shared static
 * LicenseCollection, and can raise the static program style. IsValid, GetLanguageGroup and the
 * properties read that shared state, so Init must run first. CalculateKey derives the check string
 * that file and update entries are compared against.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Net.Sockets;
using System.Data;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using Telvinia.Diagnostics;
using Telvinia.Globalization;
using System.Collections.Generic;

using Telvinia.TE.LicenseFileReader;


namespace Telvinia.TE.LicenseCheck
{
	/// <summary>
	/// All state is static, so there is one license state per process. Init replaces the collection
	/// and the model, but it does not reset _LicenseName, _PrgStyle or _ShowLicense before it
	/// starts.
	/// </summary>
	public class ValidateLicense
	{
		#region Members
		/// <summary>
		/// Set only by InitRockey4DongleUSB. It is later used by CloseLicense, WriteLicenseToDongle
		/// and ReadLicenseUpdateForDongle, and stays null until Init reaches the local Rockey4
		/// step.
		/// </summary>
		private static DongleRockey4 Dongle;
        private static DongleRockey4ND DongleND;
        /// <summary>
        /// Set to true only when the file's license name ends in ";SHOW LICENSE". Nothing in this
        /// class sets it back to false.
        /// </summary>
        private static bool _ShowLicense = false;
        private static string _LicenseName;
        private static LicenseCollection _License;
		/// <summary>
		/// Remains none until one source succeeds. Callers read it through licModel, because Init
		/// returns an empty string even when no license was found.
		/// </summary>
		private static LicDte.LicenseModel _licModel = LicDte.LicenseModel.none;
		/// <summary>
		/// The dongle paths only raise this value, comparing as integers. ReadLicenseData
		/// overwrites it when the file's style key checks out.
		/// </summary>
		private static LicDte.PrgStyle _PrgStyle;
        /// <summary>
        /// Must be set before ReadLicenseData or ReadLicenseUpdateForDongle runs, because every key
        /// comparison derives its expected value from it.
        /// </summary>
        private static string _SecretKey;
        /// <summary>
        /// Written by ConnectCallback and read by CheckConnection after the wait, which is why both
        /// this field and the event are shared statics.
        /// </summary>
        private static bool _connected = false;
        private static AutoResetEvent _connectDone = new AutoResetEvent(false);
        /// <summary>
        /// Holds the serial of the dongle the loops are currently handling. Each loop iteration
        /// overwrites it, so after Init it holds the last serial read.
        /// </summary>
        private static Int64 _dngSerNr;

        #endregion

		#region Class methods
		/// <summary>
		/// Returns localized error text only when a local dongle probe throws. Every other
		/// exception is logged and the method returns an empty string. The dongle parameters come
		/// from OurNo: for example, OurNo 5000 gives p1 = 5000*4 - 75 = 19925 and DongleID = 778,
		/// and p3 and p4 are always zero.
		/// </summary>
		public static string Init(String Filename,String SecretKey, int OurNo, string ProgrammName, string ProgrammVersion)
		{
			UInt16 p1, p3, p4;
			UInt16 DongleID = 0;

			try 
			{
				// The model is reset first so that an early exception leaves it at none instead of
				// at a value from an earlier call.
				_licModel = LicDte.LicenseModel.none;
				_License = null;

				// Create the License collection
				_License = new LicenseCollection();
				
				// The secret key is stored before ReadLicenseData runs, because that method
				// compares every entry against keys derived from it.
				_SecretKey = SecretKey;

				p1=(UInt16)(OurNo*4);
				p3=0;
				p4=0;

				// The file object is built whether or not the file exists. Exists is checked
				// before any data is read.
				LicenseFile licfile = new LicenseFile(Filename);
			
				p1=(UInt16)(p1 - 75);
				// read the license file
				if (_licModel == LicDte.LicenseModel.none)
				{
					try
					{
						DongleID=(ushort)(OurNo - 4222);
						if (licfile.Exists)
						{
							// ReadLicenseData returns true only when the program-style key
							// matches. Language and format entries are added either way, marked
							// valid or invalid, so a false result still leaves file entries in the
							// collection for the dongle steps that follow.
							if (ReadLicenseData(licfile))
							{
								// The model is set to LicenseFile before the server is contacted.
								// If the server is unreachable, finds no matching dongle or
								// throws, the model stays LicenseFile.
								_licModel = LicDte.LicenseModel.LicenseFile;
								// check the network dongle
								if (!string.IsNullOrEmpty(licfile.LicenseServer))
								{
									try
									{
										// The server probe passes the fixed name "tee3" and
										// version "1.1" rather than the caller's program name and
										// version.
										if (InitRockey4DongleUSBServer(licfile.LicenseServer, p1, DongleID, p3, p4,"tee3","1.1"))
										{
											// found a dongle
											if (_PrgStyle == LicDte.PrgStyle.TeEnterprise)
												_licModel = LicDte.LicenseModel.Rockey4DongleUSBServer;
											else
											{
												//wrong license, use with a local dongle
												_licModel = LicDte.LicenseModel.none;
												// Style, name and collection are cleared and the
												// file is read again. This discards the name text
												// and entries the server dongle added, and the style
												// it may have raised, leaving only the file's own
												// data.
												_PrgStyle = LicDte.PrgStyle.Te;
												_LicenseName = "";
												_License.Clear();
												ReadLicenseData(licfile);
											}
										}
									}
									catch (Exception ex)
									{
										ErrorManager.Write(ex);
									}
								}
							}
						}
					}
					catch (Exception ex1)
					{
						ErrorManager.Write(ex1);
					}					
				}


				// check the Dongle lockal
				if (_licModel == LicDte.LicenseModel.none)
				{
					try
					{
                        // The ND dongle is tried before the plain Rockey4 dongle. If it throws,
                        // Init returns at once and the Rockey4 step is skipped.
                        if (InitRockey4NDUSB(p1, DongleID, p3, p4, ProgrammName, ProgrammVersion))
						{
							// found a dongle
							_licModel = LicDte.LicenseModel.NetRockey4NdUSB;
						}
					}
					catch(Exception ex2)
					{
						ErrorManager.Write(ex2);
						return LanguageTexts.DefaultTexts.GetText("error.DongleError");
					}
				}

                if (_licModel == LicDte.LicenseModel.none)
                {
                    try
                    {
                        // Reached only when neither the file nor the ND dongle produced a model.
                        if (InitRockey4DongleUSB(p1, DongleID, p3, p4, ProgrammName, ProgrammVersion))
                        {
                            // found a dongle
                            _licModel = LicDte.LicenseModel.Rockey4DongleUSB;
                        }
                    }
                    catch (Exception ex2)
                    {
                        ErrorManager.Write(ex2);
                        return LanguageTexts.DefaultTexts.GetText("error.DongleError");
                    }
                }
            }
			catch (Exception ex3)
			{
				ErrorManager.Write(ex3);
			}

			return "";
		}

		/// <summary>
		/// Closes only the local Rockey4 object. The ND dongle and the remote proxy are not touched
		/// here.
		/// </summary>
		public static void CloseLicense()
		{
			if(Dongle!=null)
				Dongle.CloseDongle();
		}

        /// <summary>
        /// Runs on a thread-pool thread when the connect attempt ends. EndConnect throws if the
        /// connection failed, so the flag is set before the event is signalled for the waiting
        /// thread.
        /// </summary>
        private static void ConnectCallback(IAsyncResult res)
        {
            TcpClient client = res.AsyncState as TcpClient;

            try
            {
                client.EndConnect(res);
            }
            catch (Exception)
            {
                _connected = false;
                _connectDone.Set(); // signal done.
                return;
            }

            _connected = true;
            _connectDone.Set(); // signal done.
        }

        /// <summary>
        /// Reports whether a TCP connection to the URI's host and port can be opened within about
        /// 3000 ms. A string that is not an absolute URI throws and yields false. If the wait times
        /// out, the method returns whatever _connected holds at that moment.
        /// </summary>
        private static bool CheckConnection(string server)
        {
            _connected = false;

            try
            {
                // Setup the asynchronous connect
                TcpClient client = new TcpClient();
                Uri u = new Uri(server);
                // For a URI without an explicit port, Uri.Port gives the scheme's default, such as
                // 80 for http.
                client.BeginConnect(u.DnsSafeHost, u.Port, new AsyncCallback(ConnectCallback), client);

                _connectDone.WaitOne(3000,false);
                client.Close();
                return (_connected);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Probes dongles through a remoting proxy at the given URL. It registers an HttpChannel
        /// for the call and unregisters it at the end. It returns true if at least one dongle
        /// passes the name and version checks, and each dongle that passes appends to _LicenseName
        /// and adds its entries.
        /// </summary>
        private static bool InitRockey4DongleUSBServer(string server, UInt16 p1, UInt16 p2, UInt16 p3, UInt16 p4, string ProgrammName, string ProgrammVersion)
        {
            Int32 Number_of_Dongles;

            HttpChannel oHttp = null;

            // if the server dosen't react in a few seconds
            // the licece model bust be NetLicenseServerFile
            if (!CheckConnection(server))
            {
                return false;
            }

            bool Found = false;
            // This local proxy variable shadows the static Dongle field, so the remote object
            // never replaces the local Rockey4 reference.
            TEServerService.TEServerInterface Dongle;
            try
            {
                //Create channel
                oHttp = new HttpChannel();

                //Expose this channel
                ChannelServices.RegisterChannel(oHttp, false);

                //get reference to remote object ("Server")
                Dongle = (TEServerService.TEServerInterface)Activator.GetObject(typeof(TEServerService.TEServerInterface), server, "");
                // SetOurNo is the first remote call. If it or the proxy creation fails, the
                // channel is unregistered and the method returns false.
                Dongle.SetOurNo(p1, p2, p3, p4);
            }
            catch(Exception)
            {
                if (oHttp != null)
                    ChannelServices.UnregisterChannel(oHttp);
                return false;
            }

            // From here on, calls run outside the try block, so their exceptions reach Init's
            // handler, which logs them.
            Number_of_Dongles = Dongle.Number_of_Dongles();
            if (Number_of_Dongles > 0)
            {

                // Dongle indices run from 1 to Number_of_Dongles. Serials of zero or less are
                // skipped.
                for (Int32 i = 1; i <= Number_of_Dongles; i++)
                {
                    _dngSerNr = Dongle.Dongle_Read_SerNr(i);
                    if (_dngSerNr > 0)
                    {
                        Dongle.UseDongle(Convert.ToUInt32(_dngSerNr));
                        if (AuthentificationDongle())
                        {
                            UInt32[] Data;
                            // Of the data words, index 0 holds the program name, 1 the version, 8
                            // the style, 9 the format bits and 13 the language bits.
                            Data = Dongle.Dongle_Read_Data();
                            if (CheckProgramName(ProgrammName, Data[0]))
                            {
                                if (CheckProgramVersion(ProgrammVersion, Data[1]))
                                {
                                    Found = true;
                                    if (_LicenseName != null && _LicenseName.Length > 0) _LicenseName += Environment.NewLine;
                                    _LicenseName += "Server USB Dongle-R4;Serial No: " + _dngSerNr.ToString();
                                    if ((int)_PrgStyle < Convert.ToInt16(Data[8]))
                                        _PrgStyle = (LicDte.PrgStyle)Convert.ToInt16(Data[8]);

                                    // Each set bit v of Data[9] becomes the flag value 2^v, which
                                    // LicNameImport turns into a format name. For example, Data[9]
                                    // = 5 sets bits 0 and 2, giving values 1 and 4. Math.Pow is
                                    // exact for these powers of two.
                                    for (Int32 v = 0; v <= 31; v++)
                                    {
                                        Int64 licTiaV11 = (Int64)Math.Pow(2.0, (double)v);
                                        if ((Convert.ToInt64(Data[9]) & licTiaV11) == licTiaV11)
                                            _License.Add(new LicenseData(_dngSerNr.ToString(), LicPart.LicKey_ImExport, ValidateLicense.LicNameImport(licTiaV11), true));

                                    }
                                    for (Int32 v = 0; v <= 31; v++)
                                    {
                                        Int64 licTiaV11 = (Int64)Math.Pow(2.0, (double)v);
                                        if ((Convert.ToInt64(Data[13]) & licTiaV11) == licTiaV11)
                                            _License.Add(new LicenseData(_dngSerNr.ToString(), LicPart.LicKey_Language, ValidateLicense.LicNameLanguage(licTiaV11), true));

                                    }

                                }
                            }

                        }
                    }
                }


            }

            ChannelServices.UnregisterChannel(oHttp);

            if (Found)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Follows the same steps as the server probe, but uses a fresh local ND object, reads 15
        /// words per dongle, and returns false at once when no dongle is present.
        /// </summary>
        private static bool InitRockey4NDUSB(UInt16 p1, UInt16 p2, UInt16 p3, UInt16 p4, string ProgrammName, string ProgrammVersion)
        {
            Int32 Number_of_Dongles;

            bool Found = false;
            DongleND = new DongleRockey4ND();

            DongleND.SetOurNo(p1, p2, p3, p4);

            Number_of_Dongles = DongleND.Number_of_Dongles();
            if (Number_of_Dongles > 0)
            {

                for (Int32 i = 1; i <= Number_of_Dongles; i++)
                {
                    _dngSerNr = DongleND.Dongle_Read_SerNr(i);
                    if (_dngSerNr > 0)
                    {
                        DongleND.UseDongle(Convert.ToUInt32(_dngSerNr));
                        if (AuthentificationDongle())
                        {
                            UInt32[] Data;
                            Data = DongleND.Dongle_Read_Data(15);
                            if (CheckProgramName(ProgrammName, Data[0]))
                            {
                                if (CheckProgramVersion(ProgrammVersion, Data[1]))
                                {
                                    Found = true;
                                    if (_LicenseName != null && _LicenseName.Length > 0) _LicenseName += Environment.NewLine;
                                    _LicenseName += "USB Dongle-Rockey4ND;Serial No: " + _dngSerNr.ToString();
                                    if ((int)_PrgStyle < Convert.ToInt16(Data[8]))
                                        _PrgStyle = (LicDte.PrgStyle)Convert.ToInt16(Data[8]);

                                    for (Int32 v = 0; v <= 31; v++)
                                    {
                                        Int64 licTiaV11 = (Int64)Math.Pow(2.0, (double)v);
                                        if ((Convert.ToInt64(Data[9]) & licTiaV11) == licTiaV11)
                                            _License.Add(new LicenseData(_dngSerNr.ToString(), LicPart.LicKey_ImExport, ValidateLicense.LicNameImport(licTiaV11), true));

                                    }
                                    for (Int32 v = 0; v <= 31; v++)
                                    {
                                        Int64 licTiaV11 = (Int64)Math.Pow(2.0, (double)v);
                                        if ((Convert.ToInt64(Data[13]) & licTiaV11) == licTiaV11)
                                            _License.Add(new LicenseData(_dngSerNr.ToString(), LicPart.LicKey_Language, ValidateLicense.LicNameLanguage(licTiaV11), true));

                                    }

                                }
                            }

                        }
                    }
                }
                if (Found)
                    return true;
                else
                    return false;

            }
            else
                return false;
        }

        private static bool InitRockey4DongleUSB(UInt16 p1, UInt16 p2, UInt16 p3, UInt16 p4, string ProgrammName, string ProgrammVersion)
        {
            Int32 Number_of_Dongles;

            bool Found = false;
            // A fresh object is stored in the static field so that CloseLicense and the update
            // methods later use this same dongle.
            Dongle = new DongleRockey4();

            Dongle.SetOurNo(p1, p2, p3, p4);
            
            Number_of_Dongles = Dongle.Number_of_Dongles();
            if (Number_of_Dongles > 0)
            {

                for (Int32 i = 1; i <= Number_of_Dongles; i++)
                {
                    _dngSerNr = Dongle.Dongle_Read_SerNr(i);
                    if (_dngSerNr > 0)
                    {
                        Dongle.UseDongle(Convert.ToUInt32(_dngSerNr));
                        if (AuthentificationDongle())
                        {
                            UInt32[] Data;
                            Data = Dongle.Dongle_Read_Data(15);
                            if (CheckProgramName(ProgrammName, Data[0]))
                            {
                                if (CheckProgramVersion(ProgrammVersion, Data[1]))
                                {
                                    Found = true;
                                    if (_LicenseName != null && _LicenseName.Length > 0) _LicenseName += Environment.NewLine;
                                    _LicenseName += "USB Dongle-R4;Serial No: " + _dngSerNr.ToString();
                                    if ((int)_PrgStyle < Convert.ToInt16(Data[8]))
                                        _PrgStyle = (LicDte.PrgStyle)Convert.ToInt16(Data[8]);

                                    for (Int32 v = 0; v <= 31; v++)
                                    {
                                        Int64 licTiaV11 = (Int64)Math.Pow(2.0, (double)v);
                                        if ((Convert.ToInt64(Data[9]) & licTiaV11) == licTiaV11)
                                            _License.Add(new LicenseData(_dngSerNr.ToString(), LicPart.LicKey_ImExport, ValidateLicense.LicNameImport(licTiaV11), true));

                                    }
                                    for (Int32 v = 0; v <= 31; v++)
                                    {
                                        Int64 licTiaV11 = (Int64)Math.Pow(2.0, (double)v);
                                        if ((Convert.ToInt64(Data[13]) & licTiaV11) == licTiaV11)
                                            _License.Add(new LicenseData(_dngSerNr.ToString(), LicPart.LicKey_Language, ValidateLicense.LicNameLanguage(licTiaV11), true));

                                    }
                                }
                            }

                        }
                    }
                }
                if (Found)
                    return true;
                else
                   return false; 
                
            }
            else
                return false;
		}

		private static bool AuthentificationDongle()
		{
			return true;
		}
		/// <summary>
		/// Rebuilds up to four characters from the word, most significant byte first, and stops at
		/// the first zero byte. For example, 0x41420000 gives "AB". If the first byte is zero,
		/// ProgName stays null and the comparison fails. The comparison is exact and
		/// case-sensitive.
		/// </summary>
		private static bool CheckProgramName(string ProgramName, UInt32 Var0001)
		{
			string ProgName = null;
			for (Int32 i = 0; i < 4; i++)
			{
				byte tmp = (byte)(Var0001 >> (8 * (3 - i)) & 0xff);
				if (tmp == 0)
					break;
				ProgName = ProgName + Convert.ToChar(tmp);
			}
			if (ProgramName.Equals(ProgName))
				return true;
			else
				return false;
		}
		/// <summary>
		/// Takes the major version from the high 16 bits and the minor from the low 16 bits:
		/// 0x00010003 gives 1.3, which passes against "1.1". The minor part is compared on its own,
		/// so a word of 2.0 returns false against "1.1". ProgrammVersion needs at least two
		/// dot-separated integers, and a word above Int32.MaxValue throws in Convert.ToInt32.
		/// </summary>
		private static bool CheckProgramVersion(string ProgrammVersion, UInt32 Var0002)
		{
			Int64 ProgrammVersionMinor = Convert.ToInt32(Convert.ToInt32(Var0002) & 0xffff);
			Int64 ProgrammVersionMajor = Convert.ToInt32(Convert.ToInt32(Var0002) / (65536));

			string[] ver = ProgrammVersion.Split('.');
			long mjv = Convert.ToInt32(ver[0]);
			long mnv = Convert.ToInt32(ver[1]);

			if (ProgrammVersionMajor >= mjv)
			{
				if (ProgrammVersionMinor >= mnv)
					return true;
				else
					return false;

			}
			else
				return false;


		}
		/// <summary>
		/// Parses 15 hexadecimal groups of 8 characters into words and writes them to the local
		/// Rockey4 dongle. A short string, a non-hex group or a null Dongle throws, and the
		/// exception is logged and false returned.
		/// </summary>
		private static bool WriteLicenseToDongle(string License)
		{
			try
			{
				UInt32[] Data = new UInt32[15];
				for (Int32 l = 1; l <= 15; l++)
					Data[l - 1] = Convert.ToUInt32("0x" + SplitLicense(License, l), 16);

				Int32 Var0001 = Dongle.Write_Dongle_Data(Data, 15);
				if (Var0001 > 0)
					return true;
				else
					return false;
											
			}
			catch (Exception e)
			{
				ErrorManager.Write(e);
				return false;
			}
		}
        private static string SplitLicense(string WholeLicenseString, Int32 Part)
        {
            // Part 1 yields characters 8 to 15 and part 15 yields characters 120 to 127. The first
            // 8 characters are never read, so the string needs at least 128 characters.
            return WholeLicenseString.Substring(Part * 8, 8);
        }
		private static bool InitDongleLPT()
		{

			return false;
		}

		/// <summary>
		/// Maps a single flag value to its LicImportFormat name. If the lookup throws, the
		/// exception is logged and null is returned.
		/// </summary>
		public static string LicNameImport(Int64 Format)
		{
			try
			{
				return Enum.GetName(typeof(LicDte.LicImportFormat), Format);
			}
			catch(Exception ex)
			{
				ErrorManager.Write(ex);
				return null;
			}
		
		}
		
		/// <summary>
		/// The same as LicNameImport, but for LicLanguage values.
		/// </summary>
		public static string LicNameLanguage(Int64 language)
		{
			try
			{
				return Enum.GetName(typeof(LicDte.LicLanguage), language);
			}
			catch(Exception ex)
			{
				ErrorManager.Write(ex);
				return null;
			}
		}
		public static string LicenseName
		{
			get
			{
				return _LicenseName;             
			}
		}
		public static LicDte.LicenseModel licModel
		{
			get
			{
				return _licModel;             
			}
		}
		/// <summary>
		/// Null before the first Init call.
		/// </summary>
		public static LicenseCollection LicenseCollection
		{
			get
			{
				return _License;             
			}
		}
	    
		public static bool ShowLicense
		{
			get
			{
				return _ShowLicense;
			}
		}

		/// <summary>
		/// Has three modes. A null language checks formats only, a null application checks
		/// languages only, and otherwise a format and a language must both match. Only entries
		/// marked Valid count. translateCulture also returns null when the culture has no language
		/// group, which makes the call a format-only check.
		/// </summary>
		public static bool IsValid(string ApplicationType,Cul TargetCulture)
		{
			string licApp;
			string licLang;

			licApp = translateApp(ApplicationType);
			licLang = translateCulture(TargetCulture);

			if (licLang == null)
			{
				for (int i = 0; i <= _License.Count - 1; i++)
				{
					if (!_License[i].Valid)
						continue;
					if (_License[i].LicPart == LicPart.LicKey_ImExport)
					{
						if (_License[i].KeyIdent == licApp)
						{
							return true;
						}
					}
					// This test ignores the entry's part, so any valid entry named ALL satisfies a
					// format-only query.
					if (_License[i].KeyIdent == Enum.GetName(LicDte.LicImportFormat.ALL.GetType(), LicDte.LicImportFormat.ALL))
						return true;
				}

			}	
			else	if (licApp == null)
			{
				for (int i = 0; i <= _License.Count - 1; i++)
				{
					if (!_License[i].Valid)
						continue;
					if (_License[i].LicPart == LicPart.LicKey_Language)
					{
						if (_License[i].KeyIdent == licLang)
						{
							return true;
						}
					}
					if (_License[i].KeyIdent == Enum.GetName(LicDte.LicLanguage.ALL_LANG.GetType(), LicDte.LicLanguage.ALL_LANG))
						return true;
				}
			}
			else
			{
				// An empty DongleID means nothing has matched yet. Entries from the license file
				// carry "LicFile" and dongle entries carry the serial text.
				string DongleID="";
				bool ImportValid=false;
				bool LanguageValid=false;
				for (int i = 0; i <= _License.Count - 1; i++)
				{
					if (!_License[i].Valid)
						continue;
					if (_License[i].LicPart == LicPart.LicKey_ImExport)
					{
						
						if (_License[i].KeyIdent == licApp || _License[i].KeyIdent == Enum.GetName(LicDte.LicImportFormat.ALL.GetType(), LicDte.LicImportFormat.ALL))
						{
							// A match from a different source than the last one sets this flag and
							// clears the other. Both flags can therefore be true only when the
							// format and the language came from the same source.
							if(DongleID=="" || DongleID==_License[i].DongleID)
							{
								DongleID=_License[i].DongleID;
								ImportValid=true;
							}
							else
							{
								DongleID=_License[i].DongleID;
								ImportValid=true;
								LanguageValid=false;	
							}
						}
					}
					if (_License[i].LicPart == LicPart.LicKey_Language)
					{
						if (_License[i].KeyIdent == licLang || _License[i].KeyIdent == Enum.GetName(LicDte.LicLanguage.ALL_LANG.GetType(), LicDte.LicLanguage.ALL_LANG))
						{
							if(DongleID=="" || DongleID==_License[i].DongleID)
							{
								DongleID=_License[i].DongleID;
								LanguageValid=true;
							}
							else
							{
								DongleID=_License[i].DongleID;
								LanguageValid=true;
								ImportValid=false;	
							}
						}
					}
					// Tested after every entry, so the method returns at the first point where
					// both flags hold.
					if(LanguageValid)
					{
						if(ImportValid)
						{
							return true;
						}

					}

					
				}
			}


			return false;

		}

		
		/// <summary>
		/// Matches the name case-insensitively by upper-casing it. Several names map to the same
		/// key, for example all three WinCC variants map to "WinCC", and an unknown name passes
		/// through with its original casing. A null name returns null.
		/// </summary>
		private static string translateApp(string ApplicationType)
		{
			string lic = "";
			if(ApplicationType==null)
				return null;
			
			switch (ApplicationType.ToUpperInvariant())
			{
				case "TIA PORTAL":
					lic = "TIAV11";
					break;
				case "PROTOOL":
					lic = "ProTool";
					break;
				case "INTOUCH":
					lic = "InTouch";
					break;
				case "WINCC_V_TL":
					lic = "WinCC";
					break;
				case "WINCC_V_F":
					lic = "WinCC";
					break;
				case "WINCC 7":
					lic = "WinCC";
					break;
				case "WINCCFLEXIBLE":
					lic = "WinCCFlexible_2005";
					break;
				case "WINCCFLEXIBLE2005":
					lic = "WinCCFlexible_2005";
					break;
				case "DCCTRANSLATIONXML":
					lic = "TELVINIA_XML";
					break;
				case "LANGUAGETEXTS":
					lic = "TELVINIA_TE";
					break;
				case "DORRAVEL":
					lic = "DORRAVEL_XML";
					break;
				case "BOSCHXML":
					lic = "IxdalinXML";
					break;
				default:
					lic = ApplicationType;
					break;

			}

			return lic;

		}

		/// <summary>
		/// Uses the first group found, and GetLanguageGroup lists matches for the full culture name
		/// before matches for its neutral prefix.
		/// </summary>
		private static string translateCulture(Cul TargetCulture)
		{
			if (TargetCulture == null) return null;

			string lic = null;
			//break by language group (eg. de-AT,de-CH---> de)
			List<LicDte.LicLanguage> LanguageGroup = ValidateLicense.GetLanguageGroup(TargetCulture.Name);
			if (LanguageGroup != null && LanguageGroup.Count > 0)
				lic = Enum.GetName(typeof(LicDte.LicLanguage), LanguageGroup[0]);

			return lic;

		}
		/// <summary>
		/// get all license langauges 
		/// </summary>
		public static List<LicDte.LicLanguage> GetLanguageGroup(string Language)
		{
			// Collects groups for an exact match of Language first, then for the part before the
			// first hyphen. For example, "de-AT" checks de-AT entries and then de entries, while
			// "de" checks only de. A hyphen at position 0 does not split the name, and the same
			// group can appear twice.
			List<LicDte.LicLanguage> result=new List<LicDte.LicLanguage>();
			//get the full deffinition (eg. de-AT)
			for(int i=0;i<LicDte.LG.Length;i++)
				if(LicDte.LG[i].Language==Language)
					result.Add(LicDte.LG[i].Group);
			//de-AT ->de
			int newLang= Language.IndexOf("-");
			if(newLang>0)
			{
				string Lang=Language.Substring(0,newLang);
				//get the full deffinition (eg. de)
				for(int i=0;i<LicDte.LG.Length;i++)
					if(LicDte.LG[i].Language==Lang)
						result.Add(LicDte.LG[i].Group);
			}
			return result;
		}

		public static LicDte.PrgStyle ProgramStyle
		{
			get
			{
				return _PrgStyle;             
			}
		}
	
		/// <summary>
		/// Returns an empty string for Te and for any value outside the five listed styles.
		/// </summary>
		public static string CurrentProgramStyleName
		{
			get 
			{
				string StyleName = "";
				switch (ProgramStyle)
				{
					case LicDte.PrgStyle.Te:
						break;
					case LicDte.PrgStyle.TeExt:
						StyleName = StyleName + "Extended";				
						break;
					case LicDte.PrgStyle.TeNet:
						StyleName = StyleName + "Net";				
						break;
					case LicDte.PrgStyle.TeNetExt:
						StyleName = StyleName + "Net Extended";				
						break;
					case LicDte.PrgStyle.TeEnterprise:
						StyleName = StyleName + "Enterprise";				
						break;
				}
				return StyleName;
			}

		}

		/// <summary>
		/// Fills the collection from the file and returns true only if the program-style entry's
		/// key is correct. The ";SHOW LICENSE" suffix is removed only from the display name, while
		/// every key is computed from the full, unstripped name.
		/// </summary>
		private static bool ReadLicenseData(LicenseFile licfile)
		{

			if(licfile.LicenseName.EndsWith(";SHOW LICENSE"))
			{
				_LicenseName=licfile.LicenseName.Substring(0,licfile.LicenseName.Length - ";SHOW LICENSE".Length);
				_ShowLicense = true;
			}
			else
			{
				_LicenseName=licfile.LicenseName;
			}


			for(int l=0;l<=licfile.Languages.Count-1 ;l++)
			{
				string strForCalc=licfile.LicenseName + licfile.Languages[l].Key;
				KeyValuePair<string, string> lang = licfile.Languages[l];
				// The expected value is StringToKey(full license name + entry key, secret key).
				// Entries that fail this check are still added, marked invalid, and IsValid skips
				// them.
				if (lang.Value == CalculateKey.StringToKey(strForCalc, _SecretKey))
				{
					_License.Add(new LicenseData("LicFile", LicPart.LicKey_Language, licfile.Languages[l].Key, true));
				}
				else
				{
					_License.Add(new LicenseData("LicFile", LicPart.LicKey_Language, licfile.Languages[l].Key, false));
				}
			}

		
			
			for(int f=0;f<=licfile.Formats.Count-1 ;f++)
			{
				string strForCalc=licfile.LicenseName + licfile.Formats[f].Key;
				KeyValuePair<string, string> format = licfile.Formats[f];
				if (format.Value == CalculateKey.StringToKey(strForCalc, _SecretKey))
				{
					_License.Add(new LicenseData("LicFile", LicPart.LicKey_ImExport, licfile.Formats[f].Key, true));
				}
				else
				{
					_License.Add(new LicenseData("LicFile", LicPart.LicKey_ImExport, licfile.Formats[f].Key, false));
				}
			}

			String strForCalc1=licfile.LicenseName+licfile.PrgStyle.Key;
			KeyValuePair<string, string> prgStyle = licfile.PrgStyle;
			if(prgStyle.Value == CalculateKey.StringToKey(strForCalc1,_SecretKey))
			{
				LicDte.PrgStyle sty234;
				// Enum.Parse throws when the key is not a style name. The exception propagates to
				// Init's handler.
				sty234 = (LicDte.PrgStyle)Enum.Parse(typeof(LicDte.PrgStyle), licfile.PrgStyle.Key);
				switch (sty234)
				{
					case LicDte.PrgStyle.Te:
						_PrgStyle=LicDte.PrgStyle.Te;
						break;
					case LicDte.PrgStyle.TeExt:
						_PrgStyle = LicDte.PrgStyle.TeExt;				
						break;
					case LicDte.PrgStyle.TeNet:
						_PrgStyle = LicDte.PrgStyle.TeNet;				
						break;
					case LicDte.PrgStyle.TeNetExt:
						_PrgStyle = LicDte.PrgStyle.TeNetExt;				
						break;
					case LicDte.PrgStyle.TeEnterprise:
						_PrgStyle = LicDte.PrgStyle.TeEnterprise;				
						break;
				}
				
				return true;
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// Uses the serial of the dongle currently selected on the local Rockey4 object, so Init
		/// must already have run the Rockey4 step.
		/// </summary>
		public static bool ReadLicenseUpdateForDongle(string Filename)
		{

			long SerialNr;
			SerialNr = Dongle.Dongle_Read_SerNr();
			if (SerialNr <= 0)
				return false;

			return ReadLicenseUpdateForDongle(Filename, SerialNr);
		}

		/// <summary>
		/// Scans for a "[serial]" line followed by a "license=key" line. It writes the license to
		/// the dongle for the first section whose serial matches and whose key equals
		/// StringToKey(license, secret key). It returns false if the file is missing or no section
		/// matches.
		/// </summary>
		private static bool ReadLicenseUpdateForDongle(string Filename, Int64 Serialnumber)
		{
			string Zeile;
			string[] KeySerNrSet = new string[2];
		
			// read the license file
			if (File.Exists(Filename))
			{
				using (TextReader Datei = new StreamReader(Filename))
				{
					Int32 Zeilennummer = 0;
					Zeile = Datei.ReadLine();
					do
					{
						if (Zeile.StartsWith("["))
						{
							string a = Zeile.Substring(1);
							if (a.IndexOf("]") > 0)
							{
								Int64 b = Convert.ToInt64(a.Substring(0, a.IndexOf("]")));
								// Reading the key line here consumes it, so the ReadLine at the
								// bottom of the loop moves on to the line after it.
								Zeile = Datei.ReadLine();
								Zeilennummer++;
								string[] KeySerNr = Zeile.Split('=');
								// KeySerNrSet lives across sections, so a key line without '='
								// keeps the value left from an earlier section in slot 1.
								if (KeySerNr.Length >= 1)
									KeySerNrSet[0] = KeySerNr[0].Trim();
								if (KeySerNr.Length >= 2)
									KeySerNrSet[1] = KeySerNr[1].Trim();
								if(b == Serialnumber && ValidateLicense.CalculateKey.StringToKey(KeySerNrSet[0], _SecretKey) == KeySerNrSet[1])
								{
									return WriteLicenseToDongle(KeySerNrSet[0]);
								}
								
							}
						}
						Zeile = Datei.ReadLine();
					}
					while (Zeile != null);
				}
			}
			return false;
		}
		#endregion
		#region CalculateKey
		/// <summary>
		/// Sums the character codes of src weighted by (i % 7) + 1, so positions 1 to 7 get weights
		/// 2 to 7 and then 1. It then maps that sum against each secret-key character, producing an
		/// output as long as the secret key. For example, "AB" sums to 65*2 + 66*3 = 328.
		/// </summary>
		class CalculateKey
		{
			public static string StringToKey(string src, string SecretKey)
			{
				Int32 Nummer=0;
				char[] usrArray = src.ToCharArray();
				for (Int32 i = 1; i <= usrArray.Length; i++)
				{
					Nummer = Nummer+(Convert.ToInt32(usrArray[i-1])*((i % 7) + 1));
				}
				char[] License;
				License=SecretKey.ToCharArray();
				for(Int32 l=0;l<SecretKey.Length;l++)
				{
					// Gives a value from 1 to 36 for a non-negative sum. Values 1 to 10 become '0'
					// to '9' and 11 to 36 become 'A' to 'Z'. For example, with a sum of 328 and
					// the character 'a' (97): 328 % 1261 = 328, 328 % 36 = 4, plus 1 gives 5,
					// which becomes '4'.
					Int32 Nummer2 = Nummer % (13*License[l]) % 36 + 1;
					if(Nummer2<=10) License[l]=Convert.ToChar(48+Nummer2-1);
					else License[l]=Convert.ToChar(65+Nummer2-11);
				}
				
				string White;
				White=new string(License);					 //string(char[] -> string
				return White;
			}
		}
		#endregion
	}
	/// <summary>
	/// An immutable entry recording the source id, the part (format or language), the name and
	/// whether its key check passed.
	/// </summary>
	public class LicenseData
	{
		#region Members and Properties
		private string _DongleID;
		public string DongleID
		{
			get
			{
				return _DongleID;             
			}
		}
		private LicPart _LicPart;
		
		private string _KeyIdent;


		private bool _LicValid= false;

		public bool Valid
		{
			get
			{
				return _LicValid;             
			}
		}
		public LicPart LicPart
		{
			get
			{
				return _LicPart;             
			}
		}
		public string KeyIdent
		{
			get
			{
				return _KeyIdent;             
			}
		}
		#endregion

		public LicenseData(string DongleID,LicPart LicPart,string KeyIdent, bool Valid)
		{
			_DongleID = DongleID;
			_LicPart = LicPart;
			_KeyIdent = KeyIdent;
			_LicValid = Valid;
		}
	}	
	/// <summary>
	/// Wraps an ArrayList of LicenseData. The indexer returns null instead of throwing, and Remove
	/// and RemoveAt silently ignore errors.
	/// </summary>
	public class LicenseCollection : InternalDataCollectionBase
	{
		private ArrayList arrList;

		public LicenseCollection ()
		{
			arrList = new ArrayList ();
		}

		public override int Count
		{
			get { return arrList.Count; }
		}

		public void Clear()
		{
			this.arrList.Clear();
		}
		public LicenseData this[int index]
		{
			get
			{
				try
				{
					// An index at or past Count returns null. A negative index throws inside the
					// try, and the exception is logged before null is returned.
					if ((this.arrList != null) && (this.arrList.Count > index))
					{
						return (LicenseData)(this.arrList[index]);
					}
					else
					{
						return null;
					}
				}
				catch (Exception ex)
				{
					ErrorManager.Write(ex);
				}
				return null;
			}
		}
		
		public int Add(LicenseData value)
		{
			return this.arrList.Add(value);
		}
		
		public void AddRange (ICollection c)
		{
			this.arrList.AddRange(c);
		}	

		public override IEnumerator GetEnumerator ()
		{
			return this.arrList.GetEnumerator ();
		}

		public void Remove (LicenseData column)
		{
			try
			{
				this.arrList.Remove (column);
			}
			catch (Exception)
			{
			}
		}

		public void RemoveAt (int index)
		{
			try
			{
				this.arrList.RemoveAt (index);
			}
			catch (Exception)
			{
			}
		}
	} 

    /// <summary>
    /// Declares serial reads (by index or for the current dongle), data read and write with a word
    /// count, and a close method whose default does nothing.
    /// </summary>
    public abstract class DongleBaseClass
    {
        public abstract Int64 Dongle_Read_SerNr(Int32 DNG_Nummer);
        public abstract Int64 Dongle_Read_SerNr();
        public abstract Int32 Write_Dongle_Data(UInt32[] Data, Int32 Count);
        public abstract UInt32[] Dongle_Read_Data(int Count);
        public virtual void CloseDongle()
        { }
    }
}
