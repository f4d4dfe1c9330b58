/*
 * Turns the extent lines gathered from a descriptor into VMExtent values: ParseExtents walks the
 * lines, and ParseExtline splits each on spaces into access, size, type, quoted file name and, for
 * flat extents, an offset.
 */
using System;
using System.Collections;
using Logger;
using System.Runtime.CompilerServices;

namespace TORTEZA.VMReader
{
	class VMHelper
	{
		internal static Logger.ExceptionLogger m_objLogFile;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static VMHelper()
		{
			m_objLogFile = new ExceptionLogger(string.Empty);
		}

		#region "Methods to Parse Descriptor File"
		
		/// <summary>
		/// Empty lines and those with fewer than four fields are skipped; nothing here catches
		/// errors, so a non-numeric size makes uint.Parse throw out of this method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void ParseExtents( ref ArrayList p_arrExtentInfo, out ArrayList p_arrExtents )
		{
			p_arrExtents = new ArrayList();

			if ( null != p_arrExtentInfo && p_arrExtentInfo.Count > 0)
			{
				foreach ( string eachExtLine in p_arrExtentInfo)
				{
					if( string.Empty != eachExtLine )
					{
						VMExtent extent;

						//Parse the line into VMExtent Structure
						if(ParseExtline(eachExtLine, out extent))
						{
							p_arrExtents.Add(extent);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the text between the first two double quotes, e.g. RW 100 FLAT "a b.vmdk" 0
		/// gives a b.vmdk; with no quote or no closing quote it returns empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string getDoubleQuottedString(string p_strToParse)
		{
			string filename = string.Empty;

			try
			{
				if(false == string.IsNullOrEmpty(p_strToParse))
				{
					string cQuote = "\"";
					int firstIndex = -1;
					int lastIndex = -1;

					int length = 0;

					firstIndex = p_strToParse.IndexOf(cQuote);

					if( -1 != firstIndex )
					{
						firstIndex++;

						lastIndex = p_strToParse.IndexOf(cQuote, firstIndex);
						
						if(-1 != lastIndex )
						{
							length = lastIndex - firstIndex;
							filename = p_strToParse.Substring( firstIndex, length);
						}
					}
				}
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMHelper", "getDoubleQuottedString", x);
			}

			return filename;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool ParseExtline(string extInfo, out VMExtent extent)
		{
			bool success = false;
			extent = new VMExtent();
			char[] spaceChar = " ".ToCharArray();
			// Splitting on single spaces means repeated spaces produce empty fields and shift the
			// indexes; a quoted name with spaces also adds fields, but the name and the last field
			// are still read correctly.
			string[] splitInfo = extInfo.Split(spaceChar);

			if ( null != splitInfo && splitInfo.Length >= 4 )
			{
				// An unrecognised keyword leaves the access or type at its default value.
				switch(splitInfo[0])
				{
					case "RW":
						extent.extAccess = Access.RW;
						break;
					case "RDONLY":
						extent.extAccess = Access.RDONLY;
						break;
					case "NOACCESS":
						extent.extAccess = Access.NOACCESS;
						break;
				}

				extent.Size.Sectors = uint.Parse(splitInfo[1]);

				switch(splitInfo[2])
				{									
					case "SPARSE":
						extent.extType = ExtentType.SPARSE;
						break;
					case "FLAT":
						extent.extType = ExtentType.FLAT;
						break;
				}

				extent.FileName = getDoubleQuottedString(extInfo);
			
				if(ExtentType.FLAT == extent.extType)
				{
					// Only flat extents take an offset, from the last field; a sparse line ends at its
					// file name.
					long.TryParse(splitInfo[splitInfo.Length - 1], out extent.Offset);
				}
			
				success = true;
			}
			
			return success;
		}
		#endregion
	}
}
