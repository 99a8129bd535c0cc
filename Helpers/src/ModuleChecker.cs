/*
 * Checks the loaded module's own PE image against a value stored inside it and ends the process on
 * a mismatch. It finds the image base, walks the section table, and picks two sections by a key
 * built from each section's name. It feeds their 32-bit words through a four-word rolling hash and
 * reads the expected value from the tail of one of them.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

internal class ModuleChecker
{
	internal unsafe static void VerifyImage()
	{
		Module module = typeof(ModuleChecker).Module;
		byte* image = (byte*)(void*)Marshal.GetHINSTANCE(module);
		// A base of -1 means the module has no native image, so the check is skipped.
		if ((nint)image == -1)
		{
			return;
		}
		string fullyQualifiedName = module.FullyQualifiedName;
		// A name starting with '<' selects the section's raw file offset (PointerToRawData)
		// instead of its virtual address as the data location.
		bool loadedFromMemory = fullyQualifiedName.Length > 0 && fullyQualifiedName[0] == '<';
		// Offset 60 holds e_lfanew, and the section table follows the 24-byte signature and file
		// header plus the optional header.
		byte* ntHeaders = image + *(uint*)(image + 60);
		ushort sectionCount = *(ushort*)(ntHeaders + 6);
		ushort optionalHeaderSize = *(ushort*)(ntHeaders + 20);
		uint* section = (uint*)(ntHeaders + 24 + optionalHeaderSize);
		uint hash0 = 789086216u;
		uint hash1 = 1952201050u;
		uint hash2 = 2043002565u;
		uint hash3 = 1112002984u;
		uint expected = 0u;
		for (int i = 0; i < sectionCount; i++)
		{
			uint nameLow = *(section++);
			// The two name words are multiplied into a key, which leaves section pointing at
			// VirtualSize.
			uint sectionKey = nameLow * *(section++);
			if (sectionKey == 2381882584u || sectionKey == 1118119882u)
			{
				uint wordCount = *section >> 2;
				uint offset = loadedFromMemory ? section[3] : section[1];
				uint* data = (uint*)(image + offset);
				if (sectionKey == 2381882584u)
				{
					// In the keyed section the first two words and the last 27 words are left out
					// of the hash.
					data += 2;
					wordCount -= 2u;
					wordCount -= 27u;
				}
				for (uint k = 0u; k < wordCount; k++)
				{
					uint next = (hash0 ^ *(data++)) + (hash1 + hash2) + hash3;
					hash0 = hash1;
					hash1 = hash2;
					hash2 = hash3;
					hash3 = next;
				}
				if (sectionKey == 2381882584u)
				{
					for (uint k = 0u; k < 27; k++)
					{
						// Only the last of the 27 trailing words remains in expected.
						expected = *(data++);
					}
				}
			}
			// Two words were already consumed, so adding 8 reaches the next 40-byte header.
			section += 8;
		}
		// If no keyed section is found, expected stays 0 while hash3 keeps its nonzero seed, so
		// the process ends.
		if (expected != hash3)
		{
			TerminateProcess();
		}
	}

	internal unsafe static void TerminateProcess()
	{
		// FailFast ends the process at once, without running finally blocks or finalizers.
		Environment.FailFast(null);
	}
}
