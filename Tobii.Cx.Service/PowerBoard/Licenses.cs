/*
 * Keeps the license codes that are valid for one serial number, plus a count of trial days.
 * Constructing an instance first works out the trial days from two binary files and a registry
 * value. It then reads every .tlc file in the license folder and keeps the codes that validate
 * against SerialNo and have not passed their end time. AddLicense stores a new code as a file and
 * re-runs that whole setup; StartTrial sets up the trial state once and then reads it back. While
 * a trial is running, the licensing properties grant every flag; otherwise they combine the flags
 * of the kept licenses.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tobii.Cx.Common;
using Tobii.Cx.Common.Licenses;

namespace Tobii.Cx.Service.PowerBoard
{
	public class Licenses
	{
		private const string _registryRoot = "HKEY_CURRENT_USER";
		private const string _registrySubkey = "Software\\UnitSys";
		private const string _registryKeyName = "HKEY_CURRENT_USER\\Software\\UnitSys";
		/// <summary>
		/// int.MinValue means no key file was found; 0 means the trial is used up or its stored
		/// value did not decode; a positive value is the number of days left.
		/// </summary>
		private int _trailDaysLeft = int.MinValue;
		private IList<GeneralLicense> _licensList = new List<GeneralLicense>();
		/// <summary>
		/// This field is static, so the two-argument constructor changes the folder for every
		/// instance and for LicenseFileFolder from then on.
		/// </summary>
		internal static string _licenseFileFolder;

		static Licenses()
		{
			_licenseFileFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Tobii\\C-Series System Service\\";
		}

		public Licenses(string serialNo)
		{
			SerialNo = serialNo;
			Init();
		}

		public Licenses(string serialNo, string licenseFileFolder)
		{
			SerialNo = serialNo;
			_licenseFileFolder = licenseFileFolder;
			Init();
		}

		/// <summary>
		/// Runs from both constructors and again after AddLicense writes a file, so the kept list
		/// matches the folder's current files.
		/// </summary>
		private void Init()
		{
			// Try for trial timestamp
			InitTryDays();

			// Read licenses
			Init(LicenseFileFolder);
		}

		private void Init(string licenseFolder)
		{
			// Read licenses
			var licenseCodes = ReadLicenseCodes(licenseFolder);
			_licensList = LoadLicenseCodes(licenseCodes);
		}

		/// <summary>
		/// Extensions are compared case-insensitively and each distinct line is kept once, blank
		/// lines included. An unreadable file is logged and skipped, and the codes gathered so far
		/// are kept. A missing folder makes Directory.GetFiles throw, and this method does not
		/// catch that.
		/// </summary>
		internal static IList<string> ReadLicenseCodes(string licenseFolder)
		{
			IList<string> licenseCodes = new List<string>();
			string[] files = Directory.GetFiles(licenseFolder);
			foreach (var file in files)
			{
				if (Path.GetExtension(file).ToLower() == ".tlc")
				{
					try
					{
						using (var sr = new StreamReader(file))
						{
							var line = sr.ReadLine();

							while (line != null)
							{
								if (!licenseCodes.Contains(line))
								{
									licenseCodes.Add(line);
								}
								line = sr.ReadLine();
							};
						}
					}
					catch (Exception ex)
					{
						Log.Debug("ReadLicenses:Exception:", ex);
					}
				}
			}
			return licenseCodes;
		}

		/// <summary>
		/// Keeps a code only if it validates for this instance's SerialNo and its TrialTimeEnd is
		/// not earlier than now.
		/// </summary>
		internal IList<GeneralLicense> LoadLicenseCodes(IList<string> licenseCodes)
		{
			IList<GeneralLicense> licensList = new List<GeneralLicense>();
			foreach (var licenseCode in licenseCodes)
			{
				GeneralLicense license = new GeneralLicense(licenseCode);
				if (license.Validate(SerialNo) && license.TrialTimeEnd >= DateTime.Now)
				{
					licensList.Add(license);
				}
			}
			return licensList;
		}

		/// <summary>
		/// Creates the folder when it is missing. The file at this path holds the key number that
		/// is XORed into the days file.
		/// </summary>
		internal string GetKaxiPath()
		{
			string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Windows Genuine Advantage";
			if (!Directory.Exists(windowsPath))
			{
				Directory.CreateDirectory(windowsPath);
			}
			string fullPath = windowsPath + "\\kaxigen.dat";
			return fullPath;
		}

		/// <summary>
		/// Only whether this file exists is ever checked; it marks a trial that has counted down to
		/// zero.
		/// </summary>
		internal string GetTrialEndPath()
		{
			string fullPath = Path.GetTempPath() + "\\Kraxi.dat";
			return fullPath;
		}

		internal string GetTrialPath()
		{
			string windowsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Tobii\\C-Series System Service";
			if (!Directory.Exists(windowsPath))
			{
				Directory.CreateDirectory(windowsPath);
			}
			string fullPath = windowsPath + "\\gensys.dat";
			return fullPath;
		}

		/// <summary>
		/// The trial is read only if the key file exists, the registry value is absent
		/// (long.MaxValue) or equal to the key, the key is above 5000000, and the days file exists.
		/// The stored value is XORed with the key and split. The remainder mod 900 is the days
		/// left. The quotient q gives year 1999 + q/399 and day-of-year q%399. For example,
		/// 900*(25*399+10)+30 decodes to 30 days, year 1999+25, day 10. Any exception is logged and
		/// leaves the count at 0.
		/// </summary>
		private int InitTryDays()
		{
			_trailDaysLeft = 0;

			try
			{
				string kaxipath = GetKaxiPath();
				string gensys = GetTrialPath();
				if (File.Exists(kaxipath))
				{
					ulong number;
					using (BinaryReader reader = new BinaryReader(File.Open(kaxipath, FileMode.Open)))
					{
						number = reader.ReadUInt64();
					}

					ulong stored = (ulong)ReadReg();
					if ((stored == (ulong)long.MaxValue || stored == number) && (number > 5000000uL && File.Exists(gensys)))
					{
						ulong firstCount;
						using (BinaryReader reader2 = new BinaryReader(File.Open(gensys, FileMode.Open)))
						{
							firstCount = reader2.ReadUInt64();
						}
						firstCount ^= number;

						int trDays = (int)(firstCount % 900uL);
						ulong manyDays = firstCount / 900uL;

						ulong twoHundred = 1999uL + manyDays / 399uL;
						ulong pastDays = manyDays % 399uL;

						// These range checks reject values that do not decode, for example when
						// the wrong key was used; the count then stays 0.
						if ((pastDays <= 366uL) && (twoHundred < 2099uL) && (trDays >= 0) && (trDays <= 370))
						{
							DateTime stDay = new DateTime((int)twoHundred, 1, 1).AddDays(pastDays - 1uL);
							// Math.Abs makes a stored day in the future use up days as well.
							int passDays = (DateTime.Today - stDay).Days;
							int hereDay;
							if (passDays != 0)
							{
								hereDay = trDays;
								trDays = trDays - Math.Abs(passDays);
								if (trDays < 0)
								{
									trDays = 0;
								}

								// The rewrite stamps today's date, so later calls subtract only
								// days after today. When the count is unchanged, the old date
								// stays in the file.
								if (hereDay != trDays)
								{
									WriteDaysFile(number, trDays);
									if (trDays == 0)
									{
										File.Create(GetTrialEndPath());
									}
								}
							}
							_trailDaysLeft = trDays;
						}
					}
				}
				else
				{
					// With no key file the trial counts as never started, which HasTried reports
					// as false unless the end marker exists.
					_trailDaysLeft = int.MinValue;
				}
			}
			catch (Exception ex)
			{
				Log.Debug("InitTryDays: Exception: ", ex);
			}

			return _trailDaysLeft;
		}

		/// <summary>
		/// Stores days + 900 * ((year − 1999) * 399 + dayOfYear), XORed with the key, which
		/// InitTryDays reverses. OpenOrCreate overwrites the first eight bytes of any existing
		/// file.
		/// </summary>
		private void WriteDaysFile(ulong diff, int days)
		{
			DateTime now = DateTime.Now;
			ulong total = (ulong)days + 900uL * (ulong)((now.Year - 1999) * 399 + now.DayOfYear);
			total ^= diff;
			string gensys3 = GetTrialPath();
			using (BinaryWriter writer = new BinaryWriter(File.Open(gensys3, FileMode.OpenOrCreate)))
			{
				writer.Write(total);
			}
		}

		/// <summary>
		/// Sets up a trial only when the registry value, the key file and the end marker are all
		/// absent, so a trial can start once. The key is the current ticks times pi, converted to
		/// an integer and written to both the key file and the registry. The days file starts at
		/// 30, and InitTryDays then returns the days left.
		/// </summary>
		private int InitDaysFile()
		{
			DateTime now = DateTime.Now;
			ulong numToWriteKaxi = Convert.ToUInt64(now.Ticks * 3.141592653589793);
			string kaxipath = GetKaxiPath();
			long tryVal = ReadReg();
			bool exists = File.Exists(kaxipath);
			if ((tryVal == long.MaxValue) && (!exists && !File.Exists(GetTrialEndPath())))
			{
				using (BinaryWriter writer = new BinaryWriter(File.Open(kaxipath, FileMode.OpenOrCreate)))
				{
					writer.Write(numToWriteKaxi);
				}
				WriteReg(numToWriteKaxi);
				WriteDaysFile(numToWriteKaxi, 30);
			}
			return InitTryDays();
		}

		private void WriteReg(ulong value)
		{
			Registry.SetValue(_registryKeyName, "DisplayOption", value, RegistryValueKind.QWord);
		}

		/// <summary>
		/// Does nothing when the subkey is missing; DeleteValue is told not to throw when the value
		/// is absent.
		/// </summary>
		internal void RemoveReg()
		{
			RegistryKey kk = Registry.CurrentUser.OpenSubKey(_registrySubkey, true);
			if (kk != null)
			{
				kk.DeleteValue("DisplayOption", false);
				kk.Close();
			}
		}

		/// <summary>
		/// Returns long.MaxValue when the value or the key is absent. The cast assumes a QWord,
		/// which is what WriteReg stores.
		/// </summary>
		private long ReadReg()
		{
			long result = long.MaxValue;
			object o = Registry.GetValue(_registryKeyName, "DisplayOption", long.MaxValue);
			if (o != null)
			{
				result = (long)o;
			}
			return result;
		}

		/// <summary>
		/// Returns true when every kept license passes, including when none are kept.
		/// </summary>
		public bool Validate()
		{
			bool result = true;
			foreach (GeneralLicense license in _licensList)
			{
				if (!license.Validate())
				{
					result = false;
					break;
				}
			}
			return result;
		}

		public bool Validate(string serialNo)
		{
			bool result = true;
			foreach (GeneralLicense license in _licensList)
			{
				if (!license.Validate(serialNo))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Lists only the licenses whose parameterless Validate passes.
		/// </summary>
		public List<LicenseListData> GetLicenseData()
		{
			var licenseData = new List<LicenseListData>();
			foreach (GeneralLicense license in _licensList)
			{
				if (license.Validate())
				{
					var data = new LicenseListData();
					data.licenseCode = license.Key;
					data.licensedApplications = license.LicensedApplications;
					data.licensedHardware = license.LicensedHardware;
					licenseData.Add(data);
				}
			}
			return licenseData;
		}

		public bool HasLicense(string licenceCode)
		{
			foreach (GeneralLicense license in _licensList)
			{
				if (license.Key == licenceCode)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true if the code is already present or was stored now, and false if it fails
		/// validation. An ArgumentException is logged and gives false; any other exception is
		/// logged and rethrown.
		/// </summary>
		public bool AddLicense(string license)
		{
			bool result = HasLicense(license);

			try
			{
				if (!result)
				{
					var gl = new GeneralLicense(license);
					var serialNo = this.SerialNo;

					if (gl.Validate(serialNo))
					{
						Log.InfoFormat("AddLicense: lic:{0} for {1} and {2}", license, gl.LicensedHardware, gl.LicensedApplications);

						DateTime now = DateTime.Now;
						// Name is tbi + two-digit year + unpadded day of year, e.g. year 07 day 5
						// gives tbi075. Taken names get suffixes a to z; if z is also taken, the z
						// file is overwritten.
						string name = "tbi" + (now.Year % 100).ToString("00") + now.DayOfYear;
						string fileName = LicenseFileFolder + @"\" + name + ".tlc";
						for (char i = 'a'; i <= 'z' && File.Exists(fileName); i++)
						{
							fileName = LicenseFileFolder + @"\" + name + i + ".tlc";
						}
						using (TextWriter writer = new StreamWriter(fileName))
						{
							writer.WriteLine(license);
						}

						Init();
						result = true;
					}
					else
					{
						Log.WarnFormat("AddLicense: lic:{0} FAILED", license);
						Log.InfoFormat("AddLicense: lic:{0} validate: {1}", license, gl.GetErrorMessage());
					}
				}
			}
			catch (ArgumentException aex)
			{
				Log.Warn("AddLicense: ArgumentException.", aex);
			}
			catch (Exception ex)
			{
				Log.Error("AddLicense: Exception.", ex);
				throw;
			}

			return result;
		}

		/// <summary>
		/// Returns true only when days remain after setup.
		/// </summary>
		public bool StartTrial()
		{
			return InitDaysFile() > 0;
		}

		/// <summary>
		/// These trial properties reflect the last Init or StartTrial call; they are not recomputed
		/// when read.
		/// </summary>
		public bool HasTried
		{
			get
			{
				return (_trailDaysLeft != int.MinValue) || File.Exists(GetTrialEndPath());
			}
		}

		public bool IsTrying
		{
			get
			{
				return (_trailDaysLeft > 0);
			}
		}

		public int TrialTimeLeft
		{
			get
			{
				return _trailDaysLeft;
			}
		}

		/// <summary>
		/// A trial grants every enum flag. Otherwise the licenses' flags are combined, and
		/// FloatingLicence is always added.
		/// </summary>
		public LicHardwareFlags LicensedHardware
		{
			get
			{
				LicHardwareFlags licensedHardware = 0;
				if (IsTrying)
				{
					LicHardwareFlags[] licensedHardwares = (LicHardwareFlags[])Enum.GetValues(typeof(LicHardwareFlags));
					foreach (var lh in licensedHardwares)
					{
						licensedHardware |= lh;
					}
				}
				else
				{
					foreach (GeneralLicense license in _licensList)
					{
						licensedHardware |= license.LicensedHardware;
					}
					// Add ability to have a single floating license
					licensedHardware |= LicHardwareFlags.FloatingLicence;
				}
				return licensedHardware;
			}
		}

		public LicApplicationFlags LicensedApplications
		{
			get
			{
				LicApplicationFlags licensedApplications = 0;
				if (IsTrying)
				{
					// All apps in trial
					LicApplicationFlags[] licensedApps = (LicApplicationFlags[])Enum.GetValues(typeof(LicApplicationFlags));
					foreach (var app in licensedApps)
					{
						licensedApplications |= app;
					}
				}
				else
				{
					foreach (GeneralLicense license in _licensList)
					{
						licensedApplications |= license.LicensedApplications;
					}
				}
				return licensedApplications;
			}
		}

		/// <summary>
		/// Returns the earliest end time among kept licenses, or DateTime.MaxValue when none are
		/// kept.
		/// </summary>
		public DateTime TrialTimeEnd
		{
			get
			{
				var result = DateTime.MaxValue;
				foreach (GeneralLicense license in _licensList)
				{
					if (result > license.TrialTimeEnd)
					{
						result = license.TrialTimeEnd;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Returns the latest issue date, or DateTime.MinValue when none are kept.
		/// </summary>
		public DateTime IssuedDate
		{
			get
			{
				var result = DateTime.MinValue;
				foreach (GeneralLicense license in _licensList)
				{
					if (result < license.IssuedDate)
					{
						result = license.IssuedDate;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Each message is prefixed with the license's ToString text.
		/// </summary>
		public string[] ErrorMsg
		{
			get
			{
				var list = new List<string>();
				foreach (GeneralLicense license in _licensList)
				{
					var msg = license.ErrorMsg;
					if (msg != "")
					{
						list.Add(license + ": " + msg);
					}
				}
				return list.ToArray();
			}
		}

		public int Count
		{
			get
			{
				return _licensList.Count;
			}
		}

		public string SerialNo { get; set; }

		public static string LicenseFileFolder
		{
			get
			{
				return _licenseFileFolder;
			}
		}

		public override string ToString()
		{
			var list = new List<string>();
			foreach (GeneralLicense license in _licensList)
			{
				list.Add(license.ToString());
			}
			return string.Join(",", list.ToArray());
		}
	}
}
