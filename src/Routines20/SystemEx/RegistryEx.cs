using System;
using Microsoft.Win32;

namespace Routines20.SystemEx
{
	/// <summary>
	/// Every Read falls back to its default only when the value is missing; a value of another kind
	/// fails the cast.
	/// </summary>
	public static class RegistryEx
	{
		public static void CopyKey(RegistryKey SourceParent, string SourceName, RegistryKey DestinationParent, string DestinationName)
		{
			// argument validation
			if(SourceParent == null)
				throw new ArgumentNullException("SourceParentKey");
			if(String.IsNullOrEmpty(SourceName))
				throw new ArgumentNullException("SourceKeyName");
			if(DestinationParent == null)
				throw new ArgumentNullException("DestinationParentKey");
			if(String.IsNullOrEmpty(DestinationName))
				throw new ArgumentNullException("DestinationKeyName");

			// open the source key
			using(RegistryKey SourceKey = SourceParent.OpenSubKey(SourceName))
			{
				// make sure we successfully opened the key
				if(SourceKey == null)
					throw new Exception(String.Format("Can not open key \"{0}\\{1}\"", SourceParent.Name, SourceName));

				// create the destination key
				using(RegistryKey DestinationKey = DestinationParent.CreateSubKey(DestinationName))
				{
					// make sure we successfully opened the key
					if(DestinationKey == null)
						throw new Exception(String.Format("Can not create key \"{0}\\{1}\"", DestinationParent.Name, DestinationName));

					// call the recursive function starting from the root keys
					RecurseCopyKey(SourceKey, DestinationKey);
				}
			}
		}

		/// <summary>
		/// Values are copied with their stored kind, so a DWord stays a DWord and ExpandString is
		/// not expanded into String.
		/// </summary>
		private static void RecurseCopyKey(RegistryKey Source, RegistryKey Destination)
		{
			// copy all the values from the source root to the destination
			foreach(string SourceValueName in Source.GetValueNames())
			{
				object data = Source.GetValue(SourceValueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
				RegistryValueKind valueKind = Source.GetValueKind(SourceValueName);
				Destination.SetValue(SourceValueName, data, valueKind);
			}

			// now loop through all the sub keys
			foreach(string SourceSubKeyName in Source.GetSubKeyNames())
			{
				// open the source subkey
				using(RegistryKey SourceSubKey = Source.OpenSubKey(SourceSubKeyName))
				{
					// make sure the subkey is valid
					if(SourceSubKey == null)
						throw new Exception(String.Format("Can not open key \"{0}\\{1}\"", Source.Name, SourceSubKeyName));

					// create the destination subkey
					using(RegistryKey DestinationSubKey = Destination.CreateSubKey(SourceSubKeyName))
					{
						// make sure the subkey is valid
						if(DestinationSubKey == null)
							throw new Exception(String.Format("Can not create key \"{0}\\{1}\"", Destination.Name, SourceSubKeyName));

						// call the RecurseCopyKey function recursively to copy all the subkeys
						//  and their subkeys and values
						RecurseCopyKey(SourceSubKey, DestinationSubKey);
					}
				}
			}
		}

		/// <summary>
		/// The source tree is deleted only after CopyKey returns; if the copy throws, the source
		/// stays and the destination may be partial.
		/// </summary>
		public static void MoveKey(RegistryKey SourceParent, string SourceName, RegistryKey DestinationParent, string DestinationName)
		{
			// first do a copy
			CopyKey(SourceParent, SourceName, DestinationParent, DestinationName);

			// if copy was successful then delete the source
			SourceParent.DeleteSubKeyTree(SourceName);
		}

		// read bool
		public static bool Read(this RegistryKey registryKey, string name, bool defaultValue = false)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			// A stored DWord of any nonzero value reads as true; for example 2 gives true and 0
			// gives false.
			int result = (int) registryKey.GetValue(name, defaultValue ? 1 : 0);

			return result != 0;
		}

		// write bool
		public static void Write(this RegistryKey registryKey, string name, bool value)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			registryKey.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
		}

		// read string
		public static string Read(this RegistryKey registryKey, string name, string defaultValue = null)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			// A missing value returns defaultValue, which can be null.
			return (string)registryKey.GetValue(name, defaultValue);
		}

		// write string
		public static void Write(this RegistryKey registryKey, string name, string value, RegistryValueKind registryValueKind = RegistryValueKind.String)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			// Only the two string kinds are allowed so the stored value reads back through the
			// string Read.
			if (registryValueKind != RegistryValueKind.String && registryValueKind != RegistryValueKind.ExpandString)
				throw new ArgumentException("registryValueKind");

			// Null is stored as an empty string, so it reads back as "" and not as the default.
			registryKey.SetValue(name, value ?? "", registryValueKind);
		}

		// read datetime
		public static DateTime Read(this RegistryKey registryKey, string name, DateTime defaultValue)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			// The QWord holds DateTime.Ticks, so DateTimeKind is lost and every date reads back as
			// Unspecified.
			return new DateTime((long) registryKey.GetValue(name, defaultValue.Ticks));
		}

		// write datetime
		public static void Write(this RegistryKey registryKey, string name, DateTime value)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			registryKey.SetValue(name, value.Ticks, RegistryValueKind.QWord);
		}

		// read byte array
		public static byte[] Read(this RegistryKey registryKey, string name, byte[] defaultValue = null)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			return (byte[]) registryKey.GetValue(name, defaultValue);
		}

		// write byte array
		public static void Write(this RegistryKey registryKey, string name, byte[] value)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			// Null is stored as an empty array, so it reads back as byte[0] and not as the
			// default.
			registryKey.SetValue(name, value ?? new byte[0], RegistryValueKind.Binary);
		}
	}
}
