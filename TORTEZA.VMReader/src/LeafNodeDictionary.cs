using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// Spreads entries over an array of Dictionary chunks, each holding up to MAX_LIMIT entries.
	/// Lookups search the chunks in order, under one lock.
	/// </summary>
	[System.Serializable]
	internal class LeafNodeDictionary<TKey, TValue>
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static LeafNodeDictionary()
		{
			Runtime.RuntimeInit.Initialize();
			LeafNodeDictionary<TKey, TValue>.m_objLogFile = log4net.LogManager.GetLogger("LeafNodeDictionary");
			// Add moves to a new chunk once the current one holds 20,000,000 entries.
			LeafNodeDictionary<TKey, TValue>.MAX_LIMIT = 20000000;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public LeafNodeDictionary()
		{
			Runtime.RuntimeInit.Initialize();
			// Entries per chunk written by Serialize; separate from MAX_LIMIT.
			this.m_iBufDictSize = 3000;
			this.m_iTotalCount = 0;
			if (VMReaderManager.g_iDictArrSize > 0)
			{
				// g_iNoOfDicts is static per closed generic type, so each new instance sets it for
				// all instances of the same TKey and TValue. Each array keeps the length it was
				// made with.
				LeafNodeDictionary<TKey, TValue>.g_iNoOfDicts = VMReaderManager.g_iDictArrSize;
			}
			else
			{
				LeafNodeDictionary<TKey, TValue>.g_iNoOfDicts = 5;
			}
			this.m_DictArrList = new System.Collections.Generic.Dictionary<TKey, TValue>[LeafNodeDictionary<TKey, TValue>.g_iNoOfDicts];
			// Only the first chunk exists at first; later ones are made on demand, and TryGetValue
			// stops at the first null slot.
			this.m_DictArrList[0] = new System.Collections.Generic.Dictionary<TKey, TValue>();
			// The enumerator holds the same array, so it sees chunks created later.
			this.m_SysIEnum = new PrinoVexDictEnum<TKey, TValue>(this.m_DictArrList);
			if (this.lockObject == null)
			{
				this.lockObject = new object();
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Add(TKey key, TValue value)
		{
			try
			{
				object obj;
				System.Threading.Monitor.Enter(obj = this.lockObject);
				try
				{
					// A key already in the current chunk makes Add throw; this is logged and the
					// total is unchanged. Earlier chunks are not checked, so a key can sit in two
					// chunks.
					if (this.m_DictArrList[this.m_iCount].Count < LeafNodeDictionary<TKey, TValue>.MAX_LIMIT)
					{
						this.m_DictArrList[this.m_iCount].Add(key, value);
					}
					else
					{
						LeafNodeDictionary<TKey, TValue>.m_objLogFile.Info(this.m_iCount.ToString() + " Dictionary full..!!");
						// When the last chunk is full, the index passes the array's end: this Add
						// and every later one throws, is logged, and stores nothing.
						this.m_iCount++;
						if (this.m_DictArrList[this.m_iCount] == null)
						{
							this.m_DictArrList[this.m_iCount] = new System.Collections.Generic.Dictionary<TKey, TValue>();
						}
						this.m_DictArrList[this.m_iCount].Add(key, value);
					}
					this.m_iTotalCount++;
				}
				finally
				{
					System.Threading.Monitor.Exit(obj);
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Clear()
		{
			try
			{
				this.m_SysIEnum.Clear();
				this.m_iTotalCount = 0;
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool ContainsKey(TKey key)
		{
			TValue arg = default(TValue);
			bool result = false;
			try
			{
				result = this.TryGetValue(key, out arg);
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
				return false;
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void DeSerialize(ref System.IO.FileStream p_fileStream, ref System.Runtime.Serialization.Formatters.Binary.BinaryFormatter p_binForm)
		{
			try
			{
				this.m_iTotalCount = 0;
				// Reads the chunk count that Serialize wrote, then that many Dictionary objects.
				int iChunkCnt = (int)p_binForm.Deserialize(p_fileStream);
				System.Collections.Generic.Dictionary<TKey, TValue> dictionary = new System.Collections.Generic.Dictionary<TKey, TValue>();
				for (int i = 0; i < iChunkCnt; i++)
				{
					dictionary = (System.Collections.Generic.Dictionary<TKey, TValue>)p_binForm.Deserialize(p_fileStream);
					foreach (System.Collections.Generic.KeyValuePair<TKey, TValue> keyValuePair in dictionary)
					{
						// Entries join what the chunks already hold, under the same MAX_LIMIT rule
						// as Add. A duplicate key throws and ends the load, keeping the entries
						// read so far.
						if (this.m_DictArrList[this.m_iCount].Count < LeafNodeDictionary<TKey, TValue>.MAX_LIMIT)
						{
							this.m_DictArrList[this.m_iCount].Add(keyValuePair.Key, keyValuePair.Value);
						}
						else
						{
							this.m_iCount++;
							if (this.m_DictArrList[this.m_iCount] == null)
							{
								this.m_DictArrList[this.m_iCount] = new System.Collections.Generic.Dictionary<TKey, TValue>();
							}
							this.m_DictArrList[this.m_iCount].Add(keyValuePair.Key, keyValuePair.Value);
						}
						this.m_iTotalCount++;
					}
					dictionary.Clear();
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public PrinoVexDictEnum<TKey, TValue> GetEnumerator()
		{
			// All callers share one enumerator, reset here, so two loops at once share its
			// position.
			if (this.m_SysIEnum != null)
			{
				this.m_SysIEnum.Reset();
			}
			return this.m_SysIEnum;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool Remove(TKey key)
		{
			bool result = false;
			try
			{
				result = this.m_SysIEnum.Remove(key);
				// The total drops only when a key was removed, and never below zero.
				if (result && this.m_iTotalCount > 0)
				{
					this.m_iTotalCount--;
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
				return false;
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Serialize(ref System.IO.FileStream p_fileStream, ref System.Runtime.Serialization.Formatters.Binary.BinaryFormatter p_binForm)
		{
			try
			{
				System.Collections.Generic.Dictionary<TKey, TValue> dictionary = new System.Collections.Generic.Dictionary<TKey, TValue>();
				// For 7,500 entries and chunks of 3,000, this writes a count of 3: two full chunks
				// and one of 1,500.
				int iRemainder = this.m_iTotalCount % this.m_iBufDictSize;
				int iChunkCnt = 0;
				if (iRemainder == 0)
				{
					iChunkCnt = this.m_iTotalCount / this.m_iBufDictSize;
				}
				else
				{
					iChunkCnt = this.m_iTotalCount / this.m_iBufDictSize + 1;
				}
				p_binForm.Serialize(p_fileStream, iChunkCnt);
				this.m_SysIEnum.Reset();
				while (this.m_SysIEnum.MoveNext())
				{
					dictionary.Add(this.m_SysIEnum.m_CurrentElement.Key, this.m_SysIEnum.m_CurrentElement.Value);
					if (dictionary.Count == this.m_iBufDictSize)
					{
						p_binForm.Serialize(p_fileStream, dictionary);
						dictionary.Clear();
					}
				}
				if (dictionary.Count > 0)
				{
					p_binForm.Serialize(p_fileStream, dictionary);
					dictionary.Clear();
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool TryGetValue(TKey key, out TValue value)
		{
			bool bFound = false;
			value = default(TValue);
			try
			{
				object obj;
				System.Threading.Monitor.Enter(obj = this.lockObject);
				try
				{
					for (int i = 0; i < LeafNodeDictionary<TKey, TValue>.g_iNoOfDicts; i++)
					{
						if (this.m_DictArrList[i] == null)
						{
							return bFound;
						}
						if (this.m_DictArrList[i].Count > 0)
						{
							bFound = this.m_DictArrList[i].TryGetValue(key, out value);
							if (bFound)
							{
								return bFound;
							}
						}
					}
					return bFound;
				}
				finally
				{
					System.Threading.Monitor.Exit(obj);
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
				return false;
			}
		}

		public int Count
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.m_iTotalCount;
			}
		}

		public TValue this[TKey key]
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				TValue result = default(TValue);
				// A missing key gives default(TValue) instead of throwing.
				this.TryGetValue(key, out result);
				return result;
			}
		}

		internal static int g_iNoOfDicts;

		private object lockObject;

		internal System.Collections.Generic.Dictionary<TKey, TValue>[] m_DictArrList;

		private int m_iBufDictSize;

		private int m_iCount;

		internal int m_iTotalCount;

		private static log4net.ILog m_objLogFile;

		private PrinoVexDictEnum<TKey, TValue> m_SysIEnum;

		private static int MAX_LIMIT;
	}
}
