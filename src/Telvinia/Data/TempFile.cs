namespace Telvinia.Data {
	using System;
	using System.IO;

	public static class TempFile {
		private const string PREFIX_FILE = "tmp";
		private const string PREFIX_DIRECTORY = "TMPDIR";
		private const string SUFFIX_FILE = "tmp";


		#region Properties

		public static string TempDirectory {
			get {
				return _tempdir;
			}
		}

		#endregion

		#region Initialization


		private static string _tempdir;
		private static Random _randomizer;

		private static bool IsInitialized() {
			return _tempdir != null;
		}

		/// <summary>
		/// Initializes the TempFile-Subsystem.
		/// </summary>
		/// <param name="tempdir">The path of the temporary directory.</param>
		/// <param name="delete">True if the directory has to be deleted beforehand.</param>
		public static void Initialize(string tempdir,bool delete) {
			if(Directory.Exists(tempdir)) {
				if(delete) {
					Directory.Delete(tempdir,true);
					Directory.CreateDirectory(tempdir);
				}
			} else {
				Directory.CreateDirectory(tempdir);
			}

			DateTime now = DateTime.Now;
			int rndInit =now.Millisecond +now.Second +now.Minute +now.Hour +now.Day +now.Month +now.Year;
			_randomizer=new Random(rndInit);
			_tempdir=tempdir;
		}

		/// <summary>
		/// Deletes the temporary directory.
		/// </summary>
		public static void CleanUp() {
			if(!IsInitialized()) return;

			Directory.Delete(_tempdir,true);
			_tempdir=null;
		}

		public static void Clean() {
			if(!IsInitialized()) return;

			DirectoryInfo di=new DirectoryInfo(_tempdir);
			foreach(DirectoryInfo dir in di.GetDirectories()) {
				try	{
					dir.Delete(true);
				} catch(Exception) {
				}
			}
			foreach(FileInfo fil in di.GetFiles()) {
				try	{
					fil.Delete();
				} catch(Exception) {
				}
			}
		}
		#endregion

		/// <summary>
		/// Gets a random file
		/// </summary>
		/// <returns>The filename of the created file.</returns>
		public static string CreateFile() {
			if(!IsInitialized()) throw new MethodAccessException("class not properly initialized");

			int num=0;string name=null;string path;

			do {
				/*get a new random integer*/
				num=_randomizer.Next();
				/*get a new filename following the scheme: prefix + uniqueId + suffix */
				name=String.Format("{0}{1}.{2}",PREFIX_FILE,num,SUFFIX_FILE) ;
				path=Path.Combine(_tempdir,name);
				/*repeat as long as the file already exists*/
			} while(File.Exists(path));

			/*create the file and close its stream. An unclosed stream would lead to IOExceptions
			 because the file is used perm.*/
			File.Create(path).Close();

			return path;
		}

		/// <summary>
		/// Gets a random directory
		/// </summary>
		/// <returns>The path of the created directory.</returns>
		public static string CreateDirectory() {
			if(!IsInitialized()) throw new MethodAccessException("class not properly initialized");

			int next = 0; string name = null; string abspath;

			do {
				/*get a new random integer*/
				next=_randomizer.Next();
				/*get a new directry name following the scheme: prefix + uniqueId*/
				name=String.Format("{0}{1}",PREFIX_DIRECTORY,next) ;
				abspath=Path.Combine(_tempdir,name);
				/*repeat as long as the directory already exists*/
			} while(Directory.Exists(abspath));

			Directory.CreateDirectory(abspath);

			return abspath;
		}
	}
}
