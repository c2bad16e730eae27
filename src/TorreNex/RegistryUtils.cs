using Microsoft.Win32;

namespace TorreNex
{
	/// <summary>
	/// The program's settings, kept as strings under the current user's Software\TorreNex key.
	/// </summary>
	class RegistryUtils
	{
		const string keyName = @"Software\TorreNex";

		internal static string Read(string name)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
			{
				object value = key == null ? null : key.GetValue(name);
				return value == null ? string.Empty : value.ToString();
			}
		}

		internal static void Write(string name, string value)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
				key.SetValue(name, value ?? string.Empty);
		}
	}
}
