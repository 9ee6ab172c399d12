using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace JaldeBex.DllImport
{
	/// <summary>
	/// Reads the named exports of a Windows dll (PE32 or PE32+) from its export table, and reports
	/// the licence state.
	/// </summary>
	public static class DllSymbolImporter
	{
		private const ushort DosSignature = 0x5A4D;			// "MZ"
		private const uint PeSignature = 0x00004550;		// "PE\0\0"
		private const ushort Pe32Magic = 0x10B;
		private const ushort Pe32PlusMagic = 0x20B;

		/// <summary>
		/// No licence can be had, so every run is a trial run.
		/// </summary>
		public static bool IsTrialLicense()
		{
			return true;
		}

		/// <summary>
		/// Throws DllImportException when the file cannot be read or is not a PE dll.
		/// </summary>
		public static IList<DllExportedSymbol> ImportSymbols(string dllFileName)
		{
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(dllFileName)))
				{
					List<DllExportedSymbol> symbols = new List<DllExportedSymbol>();
					foreach (string name in ReadExportNames(reader))
					{
						symbols.Add(new DllExportedSymbol(name, FunctionNameUndecorator.UndecorateToName(name)));
					}
					return new ReadOnlyCollection<DllExportedSymbol>(symbols);
				}
			}
			catch (EndOfStreamException e)
			{
				throw new DllImportException("The file is not a valid dll", e);
			}
			catch (IOException e)
			{
				throw new DllImportException(e.Message, e);
			}
			catch (UnauthorizedAccessException e)
			{
				throw new DllImportException(e.Message, e);
			}
		}

		private static List<string> ReadExportNames(BinaryReader reader)
		{
			List<string> names = new List<string>();

			if (reader.BaseStream.Length < 0x40 || reader.ReadUInt16() != DosSignature)
			{
				throw new DllImportException("The file is not a valid dll");
			}
			reader.BaseStream.Position = 0x3C;
			reader.BaseStream.Position = reader.ReadUInt32();
			if (reader.ReadUInt32() != PeSignature)
			{
				throw new DllImportException("The file is not a valid dll");
			}

			// COFF file header
			reader.ReadUInt16();								// Machine
			int sectionCount = reader.ReadUInt16();
			reader.BaseStream.Position += 12;					// TimeDateStamp, symbol table
			int optionalHeaderSize = reader.ReadUInt16();
			reader.ReadUInt16();								// Characteristics
			long optionalHeader = reader.BaseStream.Position;

			// The data directories follow the fixed fields, which are longer in PE32+.
			ushort magic = reader.ReadUInt16();
			long directoryCountOffset;
			if (magic == Pe32Magic)
			{
				directoryCountOffset = 92;
			}
			else if (magic == Pe32PlusMagic)
			{
				directoryCountOffset = 108;
			}
			else
			{
				throw new DllImportException("The file is not a valid dll");
			}
			reader.BaseStream.Position = optionalHeader + directoryCountOffset;
			uint directoryCount = reader.ReadUInt32();
			uint exportRva = reader.ReadUInt32();				// directory 0: the export table
			if (directoryCount == 0 || exportRva == 0)
			{
				return names;
			}

			// Section table, to map virtual addresses to file offsets
			reader.BaseStream.Position = optionalHeader + optionalHeaderSize;
			uint[] sectionAddress = new uint[sectionCount];
			uint[] sectionSize = new uint[sectionCount];
			uint[] sectionOffset = new uint[sectionCount];
			for (int i = 0; i < sectionCount; i++)
			{
				reader.BaseStream.Position += 8;				// Name
				uint virtualSize = reader.ReadUInt32();
				sectionAddress[i] = reader.ReadUInt32();
				uint rawSize = reader.ReadUInt32();
				sectionOffset[i] = reader.ReadUInt32();
				sectionSize[i] = Math.Max(virtualSize, rawSize);
				reader.BaseStream.Position += 16;				// relocations, line numbers, Characteristics
			}

			// Export directory: NumberOfNames at 24, AddressOfNames at 32
			reader.BaseStream.Position = RvaToOffset(exportRva, sectionAddress, sectionSize, sectionOffset) + 24;
			uint nameCount = reader.ReadUInt32();
			reader.ReadUInt32();								// AddressOfFunctions
			long nameTable = RvaToOffset(reader.ReadUInt32(), sectionAddress, sectionSize, sectionOffset);
			for (uint i = 0; i < nameCount; i++)
			{
				reader.BaseStream.Position = nameTable + i * 4;
				reader.BaseStream.Position = RvaToOffset(reader.ReadUInt32(), sectionAddress, sectionSize, sectionOffset);
				names.Add(ReadString(reader));
			}
			return names;
		}

		private static long RvaToOffset(uint rva, uint[] sectionAddress, uint[] sectionSize, uint[] sectionOffset)
		{
			for (int i = 0; i < sectionAddress.Length; i++)
			{
				if (rva >= sectionAddress[i] && rva - sectionAddress[i] < sectionSize[i])
				{
					return rva - sectionAddress[i] + sectionOffset[i];
				}
			}
			throw new DllImportException("The file is not a valid dll: an export lies outside its sections");
		}

		private static string ReadString(BinaryReader reader)
		{
			StringBuilder sb = new StringBuilder();
			for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
			{
				sb.Append((char) b);
			}
			return sb.ToString();
		}
	}
}
