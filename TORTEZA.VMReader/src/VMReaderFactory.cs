/*
 * Creates the reader that matches a VMware disk folder. CreateInstance probes the folder with
 * getVMDiskType: a single .vmdk is opened, checked against the sparse magic, and its header and
 * embedded descriptor read, while several .vmdk files are handled by reading the smallest as a
 * text descriptor. processDescLines pulls createType and the extent lines into DiskInfoParams, and
 * createType picks TwoGBMaxExtentFlat, MonolithicSparse or MonolithicFlat. A second CreateInstance
 * rebuilds a reader from serialized state.
 */
using System;
using System.IO;
using Logger;
using TORTEZA.DiskReader;
using TORTEZA.VMwareCommon;
using System.Text;
using System.Runtime.CompilerServices;

namespace TORTEZA.VMReader
{
	public class VMReaderFactory : IDiskReaderFactory 
	{
		internal static Logger.ExceptionLogger m_objLogFile;
	
		[MethodImpl(MethodImplOptions.NoInlining)]
		static VMReaderFactory()
		{
			m_objLogFile = new Logger.ExceptionLogger(string.Empty);
		}

		#region "Methods for Reading Operations"

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IDiskReader CreateInstance( object p_instanceParams )
		{
			IDiskReader readeManager = null;
			
			try
			{
				InstanceParams instParam = (InstanceParams)p_instanceParams;

				// No reader is built unless the params are present, the location is non-empty and
				// Message.CheckMessage accepts the key.
				if(null != p_instanceParams && (false == string.IsNullOrEmpty(instParam.m_DiskLocationOrInfo)) && (true == Message.CheckMessage(instParam.m_Key)))
				{
					DiskInfoParams infoParams = new DiskInfoParams(instParam.m_DiskLocationOrInfo);
					
					SparseExtentHeader sparseHeader = infoParams.m_SparseHeader;

					if(true == getVMDiskType(ref infoParams, out sparseHeader))
					{
						// Any other createType, including an empty one, returns null.
						switch(infoParams.createType)
						{
							case "twoGbMaxExtentFlat"://Multi-Part Flat
								readeManager = new TwoGBMaxExtentFlat(infoParams);
								break;
							case "monolithicSparse":
								readeManager = new MonolithicSparse(infoParams);
								break;
							case "monolithicFlat":
								readeManager = new MonolithicFlat(infoParams);
								break;
							//Not Supported as on date 
							default:
								break;
						}
					}
				}
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMReaderFactory","CreateInstance first",x);
			}

            return readeManager;
		}

		/// <summary>
		/// Opens read-only while allowing other readers; on failure both outs stay null and false
		/// is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool getStream(string filePath,out FileStream p_fileStream, out BinaryReader p_binReader)
		{
			bool success = false;
			
			p_fileStream = null;
			p_binReader = null;

			try
			{
				p_fileStream = new FileStream(filePath,FileMode.Open,FileAccess.Read, FileShare.Read);
				p_binReader = new BinaryReader(p_fileStream);

				success = true;
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMReaderFactory","getStream",x);
			}

			return success;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool getVMDiskType(ref DiskInfoParams p_infoParams, out SparseExtentHeader header)
		{
			bool blnSuccess = false;
			FileStream readFileStream = null;
			BinaryReader binReader = null;

			header = new SparseExtentHeader();

			try
			{
				DirectoryInfo dirInfo = new DirectoryInfo(p_infoParams.m_VMFolderPath);
				FileInfo[] vmdkFiles = dirInfo.GetFiles("*.vmdk");
		
				string[] descFilelines = null;
				
				// Exactly one .vmdk is treated as a single-file disk; zero files fall into the
				// else branch, where vmdkFiles[0] throws and the catch returns false.
				if( (null != vmdkFiles) && (vmdkFiles.Length == 1 ) )// (to possibly avoid the redo log file)
				{
					//This is a monoltic type disk.
					FileInfo vmdkSingleExtent = vmdkFiles[0];

					if(true == getStream(vmdkSingleExtent.FullName, out readFileStream, out binReader))
					{
						// The header is the one inside p_infoParams, so the values read here reach
						// MonolithicSparse's constructor through DiskInfoParams.
						header = p_infoParams.m_SparseHeader;
					
						header.magicNumber = binReader.ReadUInt32();

						// Files without this magic value leave blnSuccess false, so no reader is
						// created.
						if( 0x564D444Bu == header.magicNumber )
						{
							header.Version = binReader.ReadUInt32();
							header.flags = binReader.ReadUInt32();
							// 64-bit sector fields are cast to uint, keeping only their low 32
							// bits.
							header.capacity.Sectors = (uint) binReader.ReadInt64();
							header.grainSize.Sectors = (uint) binReader.ReadUInt64();
							header.descriptorOffset.Sectors = (uint) binReader.ReadInt64();
							header.descriptorSize.Sectors =  (uint) binReader.ReadInt64();
							header.numGTEPerGT = binReader.ReadUInt32();
							header.rgdOffset.Sectors = (uint) binReader.ReadInt64();
							header.gdOffset.Sectors = (uint) binReader.ReadInt64();
							header.overHead.Sectors = (uint) binReader.ReadInt64();
							header.uncleanShutdown = binReader.ReadByte();

							header.singleEndLineChar = binReader.ReadChar();
							header.nonEndLineChar = binReader.ReadChar();
							header.doubleEndLineChar1 = binReader.ReadChar();
							header.doubleEndLineChar2 = binReader.ReadChar();

							header.compressAlgorithm = binReader.ReadUInt16();

							ulong descOffset = (ulong)header.descriptorOffset.SectToBytes;
							ulong descSize = (ulong)header.descriptorSize.SectToBytes;
							ulong fileLength = (ulong)readFileStream.Length;

							// The descriptor must lie inside the file and fit an int, e.g. offset
							// 1 sector (512 bytes) and size 20 sectors (10240 bytes) need a file
							// of at least 10752 bytes.
							if( descOffset <= fileLength && descSize <= (fileLength - descOffset) && descSize <= (ulong)int.MaxValue )
							{
								readFileStream.Position = (long)descOffset;

								int descLength = (int)descSize;
								byte[] buffer = binReader.ReadBytes( descLength );
								string strBuffer = System.Text.Encoding.ASCII.GetString(buffer); 
								// Splitting on each newline character leaves empty strings between
								// \r and \n; processDescLines may store them as extent lines, and
								// ParseExtents skips empties.
								descFilelines = strBuffer.Split( Environment.NewLine.ToCharArray() );
								blnSuccess = processDescLines(p_infoParams, descFilelines);
							}
							else
							{
								m_objLogFile.LogError("VMReaderFactory", "getVMDiskType", "Descriptor lies outside the disk file.");
							}
						}	
					}
				}
				else
				{
                    long lSmallestFileSize = 0;
					string descriptorFileName = string.Empty;

					lSmallestFileSize = vmdkFiles[0].Length;
					descriptorFileName = vmdkFiles[0].FullName;

					foreach(FileInfo oExtentInfo in vmdkFiles)	// For each VMDK Files
					{
						// Ties keep the earlier file.
						if(lSmallestFileSize > oExtentInfo.Length)	// Keep the smallest file, the descriptor
						{
							lSmallestFileSize = oExtentInfo.Length;
							descriptorFileName = oExtentInfo.FullName;
						}
					}

					//Read all the lines to find which is Flat Type
					if(descriptorFileName != string.Empty)
					{					
						descFilelines = File.ReadAllLines(descriptorFileName);
						blnSuccess = processDescLines(p_infoParams, descFilelines);
					}
					else
					{
						m_objLogFile.LogError("VMReaderFactory", "getVMDiskType", "Descriptor file not found.");
					}
				}
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMReaderFactory","getVMDiskType",x);
			}
			finally
			{
				// The single disk file is only read here; the reader opens its own streams.
				if(null != readFileStream)
				{
					readFileStream.Close();
				}
			}

			return blnSuccess;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool processDescLines(DiskInfoParams p_infoParams, string[] descFilelines)
		{
			bool blnSuccess = false;
			// blnHeaderID turns on at the extent-section marker; later lines are collected until
			// the disk database marker ends the loop.
			bool blnHeaderID = false;

			try
			{
				for(int i=0; i< descFilelines.Length; i++)
				{
					string eachLine = descFilelines[i];

					if(true == eachLine.StartsWith("createType"))
					{
						// Success is set before the split, so a createType line without '=' throws
						// after it; the catch then returns true with createType unchanged, and an
						// empty createType makes CreateInstance create nothing.
						blnSuccess = true;
						string[] pairs = eachLine.Split("=".ToCharArray());
						// Quotes and spaces are removed, e.g. createType = "monolithicFlat" gives
						// monolithicFlat.
						p_infoParams.createType = pairs[1].Replace("\"","");
						p_infoParams.createType = p_infoParams.createType.Replace(" ","");

					}

					if(true == eachLine.StartsWith("# Extent description"))
					{
						blnHeaderID = true;
					}

					else if(true == eachLine.StartsWith("# The Disk Data Base"))
					{
						break;
					}

					else if(true == blnHeaderID)
					{
						p_infoParams.m_arrExtentInfo.Add(eachLine);
					}
				}
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMReaderFactory", "processDescLines", x);
			}

			return blnSuccess;
		}
		#endregion

		#region "Methods for Deserialize"

		/// <summary>
		/// Readers here use their parameterless constructors and get their state from DeSerialize;
		/// an unknown disk type returns null without deserializing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IDiskReader CreateInstance( DeserializeParams p_deserializeParams )
		{
			IDiskReader readeManager = null;

			try
			{
				switch(p_deserializeParams.m_DiskType)
				{
					case "twoGbMaxExtentFlat":
						readeManager = new TwoGBMaxExtentFlat();
						break;
					case "monolithicSparse":
						readeManager = new MonolithicSparse();
						break;
					case "monolithicFlat":
						readeManager = new MonolithicFlat();
						break;
					//Not Supported as on date 
					default:
						break;
				}

				if(readeManager != null)
				{
					readeManager.DeSerialize(p_deserializeParams);
				}
			}
			catch(Exception ex)
			{
				m_objLogFile.LogError("VMReaderFactory", "CreateInstance with Deserialize",ex);
			}

			return readeManager;
		}
		#endregion DeSerialize
	}
}
