/*
 * Reads bytes from a VMware sparse disk by virtual offset, translating each offset through the
 * grain tables stored in the extent files. The constructor opens every extent listed in the disk
 * info and takes the grain directory offset and grain size, in bytes, from the sparse header. read
 * then finds the first grain table on first use, reads the 32-bit entry for the target grain and
 * copies the data with getBuffer. Each extent has its own lock object guarding the seek-then-read
 * sequence on its stream. Only the monoithicSparse type is handled, and read uses extent 0 alone;
 * CloseExtents releases the streams.
 */
using System;
using System.Collections;
using System.IO;
using Logger;

namespace TORTEZA.VMReader
{
    class GrainStream
    {


        /// <summary>
        /// Entry at the start of the first grain table; its EntryFileOffset is the base every grain
        /// entry position is added to. It is filled on the first read, and m_bfirstGEntryInit
        /// records that.
        /// </summary>
        internal GrainTableEntry m_FirstGrainEntry;
        internal bool m_bfirstGEntryInit;
        internal VMDKType m_VMDiskType;

        /// <summary>
        /// One stream, reader and lock per extent, in parsed order; index i of each array refers to
        /// the same extent.
        /// </summary>
        internal FileStream[] m_ExtentStreams;
        internal BinaryReader[] m_ExtentBReaders;

        internal object[] m_objStreamLocks;

        /// <summary>
        /// Both values are converted from sectors to bytes by the constructor.
        /// </summary>
        internal long m_lGDOffset;
        internal int m_iGrainSize;

        /// <summary>
        /// Shared by all instances; errors are logged here and swallowed everywhere except
        /// readGTEntry.
        /// </summary>
        internal static ExceptionLogger m_objLogFile = new ExceptionLogger("");             
             
        internal GrainStream(DiskInfoParams infoParams,VMDKType p_VMDkType)
        {
            m_VMDiskType = p_VMDkType;
            // When OpenExtents fails it only logs, so the constructor still completes and later
            // reads fail through their own catch blocks.
            init(infoParams);
            m_lGDOffset = infoParams.m_SparseHeader.rgdOffset.SectToBytes;
            m_iGrainSize = (int)infoParams.m_SparseHeader.grainSize.SectToBytes;
        }

        /// <summary>
        /// Copies p_iSize bytes from p_lFileOffset in extent 0 into the buffer at StartOffset. It
        /// returns false without reading when the stream is missing or shorter than the end of the
        /// range, and true when Read returns at least one byte, which can be fewer than asked for.
        /// Other disk types fall through the switch and return false.
        /// </summary>
        internal bool getBuffer(long p_lFileOffset, int p_iSize, int StartOffset, ref byte[]p_byteArrBuffer)
        {
            bool bRetVal = false;

            try
            {                
                switch (m_VMDiskType)
                {
                    case VMDKType.monoithicSparse:
                        // Position and Read run under one lock so another thread cannot move the
                        // stream between them.
                        lock (m_objStreamLocks[0])
                        {
                            if (m_ExtentStreams[0] != null && m_ExtentStreams[0].Length >= (p_lFileOffset + p_iSize))
                            {
                                m_ExtentStreams[0].Position = p_lFileOffset;
                                if (m_ExtentStreams[0].Read(p_byteArrBuffer,
                                    StartOffset, p_iSize) > 0)
                                {
                                    bRetVal = true;
                                }
                            }
                        }
                        break;
                }

            }
            catch (Exception e)
            {
                m_objLogFile.LogError("GrainStream","getBuffer",e);                
            }
            return bRetVal;
        }
               
        /// <summary>
        /// Returns the byte position of the grain's 4-byte entry within the grain tables, plus the
        /// offset inside that grain. With a 65536-byte grain, Offset 200000 is grain 3, giving 12
        /// and remainder 3392. A zero grain size makes the division throw, which is logged and
        /// leaves -1 and 0.
        /// </summary>
        internal int virtualOffToGrainPos(long Offset,out int remainder)
        {
            int iGPos = -1;            
            remainder = 0;
            try
            {
                iGPos = (int)((Offset / m_iGrainSize) * 4);
                remainder = (int)(Offset % m_iGrainSize);
            }
            catch (Exception e)
            {
                m_objLogFile.LogError("GrainStream", "virtualOffToGrainPos", e);                
            }
            return iGPos;
        }

           
        /// <summary>
        /// The value read is the grain's start in sectors. A failed read is logged and thrown on,
        /// so read fails instead of taking an entry of zero.
        /// </summary>
        GrainTableEntry readGTEntry(int index,long lGrainEntryOff)
        {
            
            GrainTableEntry GTEntry = new GrainTableEntry();
            try
            {
                lock (m_objStreamLocks[index])
                {
                    // The entry records where it was read, so the following grain's entry can be
                    // found four bytes later.
                    GTEntry.EntryFileOffset = m_ExtentStreams[index].Position = lGrainEntryOff;
                    GTEntry.extentIndex = (short)index;
                    GTEntry.valueAtEntry.Sectors = m_ExtentBReaders[index].ReadUInt32();
                }
            }
            catch (Exception e)
            {
                m_objLogFile.LogError("GrainStream", "readGTEntry", e);                
                throw;
            }

            return GTEntry;
        }

        /// <summary>
        /// Parses the extent descriptions in infoParams into VMExtent objects and opens each as a
        /// file under the VM folder.
        /// </summary>
        internal void init(DiskInfoParams infoParams)
        {
            VMHelper objHelper = new VMHelper();
            System.Collections.ArrayList alExtents;
            objHelper.ParseExtents(ref infoParams.m_arrExtentInfo, out alExtents);
            OpenExtents(infoParams.m_VMFolderPath, alExtents);
        }

        /// <summary>
        /// Closes reader and stream for each index; returns true only when the reader array exists
        /// and is non-empty.
        /// </summary>
        internal bool CloseExtents()
        {
            bool bRetVal = false;

            try
            {
                if (m_ExtentBReaders != null && m_ExtentBReaders.Length > 0)
                {
                    for (int i = 0; i < m_ExtentBReaders.Length; i++)
                    {
                        if (m_ExtentBReaders != null && m_ExtentBReaders[i] != null)
                        {
                            m_ExtentBReaders[i].Close();
                        }
                        if (m_ExtentStreams != null && m_ExtentStreams[i] != null)
                        {
                            m_ExtentStreams[i].Close();
                        }
                    }
                    bRetVal = true;
                }
            }
            catch (Exception e)
            {
                m_objLogFile.LogError("GrainStream", "CloseExtents", e);
            }
            return bRetVal;
        }

        internal bool OpenExtents(string p_strVMFldPath, System.Collections.ArrayList p_arrExtents)
        {
            bool bRetVal = false;
            try
            {
                if (p_arrExtents != null && p_arrExtents.Count > 0)
                {
                    // The arrays are sized by the first extent list and kept if this runs again;
                    // every extent gets a new lock object.
                    if (m_objStreamLocks == null)
                    {
                        m_objStreamLocks = new object[p_arrExtents.Count];
                    }

                    if (m_ExtentStreams == null)
                    {
                        m_ExtentStreams = new FileStream[p_arrExtents.Count];
                    }
                    if (m_ExtentBReaders == null)
                    {
                        m_ExtentBReaders = new BinaryReader[p_arrExtents.Count];
                    }
                    int i = 0;
                    string strExtentPath;
                    foreach (VMExtent extent in p_arrExtents)
                    {
                        m_objStreamLocks[i] = new object();
                        strExtentPath = Path.Combine(p_strVMFldPath,
                            extent.FileName);
                        // Opened read-only with FileShare.Read. An exception on any extent is
                        // logged and returns false, leaving earlier extents open.
                        m_ExtentStreams[i] = new FileStream(strExtentPath,
                            FileMode.Open,FileAccess.Read,FileShare.Read);
                        m_ExtentBReaders[i] = new BinaryReader(m_ExtentStreams[i]);
                        
                        i++;

                    }
                    bRetVal = true;
                }

            }
            catch (Exception e)
            {
                m_objLogFile.LogError("GrainStream", "OpenExtents", e);
            }
            return bRetVal;
        }

        /// <summary>
        /// Fills a new Size-byte buffer from virtual offset Offset and returns 1 on success, or -1
        /// on failure or an unhandled disk type; the buffer is handed back either way. Grain
        /// entries are addressed as one run from the first grain table, and a request crossing into
        /// the next grain is split in two.
        /// </summary>
        public int read(long Offset,int Size,out Byte[] p_byteArrBuf)
        {
            int iRetVal = -1;
            p_byteArrBuf = null;
            try
            {
                p_byteArrBuf = new byte[Size];

                
                int iRemainder=0;
                int iGrainPos = virtualOffToGrainPos(Offset, out iRemainder);
                if (iGrainPos >= 0)
                {
                    int index = 0;////only one extent info                   
                    switch (m_VMDiskType)
                    {
                        case VMDKType.monoithicSparse:
                            // The grain directory's first entry gives the sector of the first
                            // grain table; the entry read at that table's start supplies the base
                            // file offset.
                            if (!m_bfirstGEntryInit)
                            {
                                GrainTableEntry GDEntry = this.readGTEntry(index, m_lGDOffset);
                                m_FirstGrainEntry = readGTEntry(index, GDEntry.valueAtEntry.SectToBytes);
                                m_bfirstGEntryInit = true;
                            }

                            long addlOffEntry = m_FirstGrainEntry.EntryFileOffset + iGrainPos;
                            GrainTableEntry parsedEntry = readGTEntry(index, addlOffEntry);

                            // Converted to bytes, the grain ends at its start plus the grain size.
                            // For an unwritten grain the start is zero, so the later difference
                            // still gives grain size minus iRemainder as the bytes left in it.
                            long grainEndOff = parsedEntry.valueAtEntry.SectToBytes + m_iGrainSize;
                            
                            
                            long fileOffset = parsedEntry.valueAtEntry.SectToBytes + iRemainder;

                            // The request fits inside this grain. A grain never written has entry
                            // zero and is not in the file: its bytes stay zero.
                            if (grainEndOff >= fileOffset + Size)
                            {
                                if (0 == parsedEntry.valueAtEntry.Sectors || getBuffer(fileOffset, Size, 0, ref p_byteArrBuf))
                                {
                                    iRetVal = 1;
                                }
                            }
                            else////spans on two grains
                            {
                                // Bytes left in the current grain. With a 65536-byte grain,
                                // remainder 65000 and Size 1000, 536 bytes come from this grain
                                // and 464 from the next.
                                int fileOffCurGrainRead = (int)(grainEndOff - fileOffset);                                


                                int byteArrOffset = 0;
                                if (0 == parsedEntry.valueAtEntry.Sectors || getBuffer(fileOffset,fileOffCurGrainRead,byteArrOffset,ref p_byteArrBuf))
                                {
                                    // The rest is read from the next grain's data start into the
                                    // buffer right after the first part.
                                    byteArrOffset += fileOffCurGrainRead;

                                    //read Next grain Table entry

                                    GrainTableEntry nextGrainEntry=readGTEntry(index,parsedEntry.EntryFileOffset+4);

                                    ///get size to read from Next Grain
                                    int iReadFromNextGrain = Size - fileOffCurGrainRead;


                                    // An unwritten next grain leaves its part of the buffer zero.
                                    if (0 == nextGrainEntry.valueAtEntry.Sectors || getBuffer(nextGrainEntry.valueAtEntry.SectToBytes, iReadFromNextGrain,
                                        byteArrOffset, ref p_byteArrBuf))
                                    {
                                        iRetVal = 1;
                                    }
                                }
                                
                            }

                            break;

                    }

                }

            }
            catch (Exception e)
            {
                // Every exception, including the rethrow from readGTEntry, ends here and yields
                // -1.
                m_objLogFile.LogError("GrainStream", "read", e);
                iRetVal = -1;
            }
            return iRetVal;
        }
    }
}
