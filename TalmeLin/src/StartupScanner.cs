/*
 * Lists programs set to start at sign-in: one method reads the per-user and all-users startup
 * folders, the other reads registry run keys under the local machine and current user hives. Both
 * lazily yield StartupEntry values tagged with their origin and a key from BuildEntryKey,
 * rewriting paths against the given user profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalmeLin.Core.Hardware;
using Microsoft.Win32;

internal static partial class StartupScanner
{
	public static IEnumerable<StartupEntry> EnumerateStartupEntries(string userProfile)
	{
		(Environment.SpecialFolder Folder, StartupOrigin Origin)[] folders = new (Environment.SpecialFolder Folder, StartupOrigin Origin)[]
		{
			(Environment.SpecialFolder.Startup, StartupOrigin.StartupFolderUser),
			(Environment.SpecialFolder.CommonStartup, StartupOrigin.StartupFolderMachine)
		};
		foreach ((Environment.SpecialFolder Folder, StartupOrigin Origin) specialFolder in folders)
		{
			string folderPath = Environment.GetFolderPath(specialFolder.Folder);
			// An empty path or a missing directory skips that folder instead of throwing.
			if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
			{
				foreach (string file in Directory.EnumerateFiles(folderPath))
				{
					string fileName = Path.GetFileName(file);
					// Files the mapper flags as startup-folder noise are not yielded.
					if (!StartupMapper.IsStartupFolderNoise(fileName))
					{
						yield return new StartupEntry(fileName, StartupMapper.ReplaceProfile(file, userProfile), specialFolder.Origin, BuildEntryKey(StringTable.Get(255347889), fileName), null);
					}
				}
			}
		}
	}
	public static IEnumerable<StartupEntry> EnumerateStartupEntriesWin32(string userProfile)
	{
		(RegistryKey RootKey, string SubKey, StartupOrigin Origin)[] runKeys = new (RegistryKey RootKey, string SubKey, StartupOrigin Origin)[]
		{
			(Registry.LocalMachine, StringTable.Get(255357751), StartupOrigin.RunKeyMachine),
			(Registry.LocalMachine, StringTable.Get(255347963), StartupOrigin.RunKeyMachine),
			(Registry.CurrentUser, StringTable.Get(255357751), StartupOrigin.RunKeyUser)
		};
		foreach ((RegistryKey rootKey, string subKey, StartupOrigin origin) in runKeys)
		{
			// OpenSubKey returns null for an absent key. Because this is an iterator, each key
			// stays open until enumeration moves past it or is disposed.
			using (RegistryKey registryKey = rootKey.OpenSubKey(subKey))
			{
				if (registryKey is not null)
				{
					string label = StringTable.Get(255347899);
					foreach (string valueName in registryKey.GetValueNames())
					{
						// Non-string values reach CleanCommand as null through the as cast.
						yield return new StartupEntry(valueName, StartupMapper.CleanCommand(registryKey.GetValue(valueName) as string, userProfile), origin, BuildEntryKey(label, valueName), null);
					}
				}
			}
		}
	}
}
