/*
 * Builds FAT32Reader objects through the IFileSystemReaderFactory contract, passing each call's
 * reader parameters straight to a new reader.
 */
using TORTEZA.FileSystemReader;
using TORTEZA.FileSystemItems;
using System.Runtime.CompilerServices;


namespace TORTEZA.FAT32Reader {
	public class FAT32ReaderFactory : IFileSystemReaderFactory {
		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public override IFileSystemReader CreateInstance(FileSystemReaderParams p_objFileSystemReaderParams) {
			// Each call returns a fresh reader; nothing is cached or shared between calls.
			return new FAT32Reader(p_objFileSystemReaderParams);
		}

		[MethodImplAttribute(MethodImplOptions.NoInlining)]
		public FAT32ReaderFactory() {
		}
	}
}
