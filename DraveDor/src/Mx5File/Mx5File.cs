/*
 * File helpers bound to one path; each call opens and closes the file itself, so no handle is held
 * between calls. Reads return a slice clipped to the end of the file. Writes either append, patch
 * bytes in place by rewriting the whole file, or replace the whole contents. Errors are printed to
 * the console and reported as -1 or null rather than thrown, and all sizes are handled as int.
 */
using System;
using System.IO;

namespace DraveDor.Mx5File
{
	public class Mx5File
	{
		string filename;

		public Mx5File(string filename)
		{
			this.filename = filename;
		}

		public int GetSize()
		{
			try
			{
				using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					int size = (int)fs.Length;
					fs.Close();
					return size;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return -1;
			}
		}
		public byte[] GetBytes(int offset, int size)
		{
			try
			{
				using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
				{
					int count;
					// A request past the end is clipped; for example, a 100-byte file with offset
					// 90 and size 20 gives 10 bytes, and an offset at or past the end gives an
					// empty array.
					if ((int)fs.Length < (int)(offset + size))
					{
						count = (int)((int)fs.Length - offset);
					}
					else
					{
						count = (int)size;
					}

					if (count <=  0)
					{
						return (new byte[0]);
					}

					byte[] buffer = new byte[count];
					fs.Seek(offset, SeekOrigin.Begin);
					fs.Read(buffer, 0, count);
					fs.Close();
					return buffer;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return null;
			}
		}
		public int AppendBytes(byte[] bytes)
		{
			try
			{
				using (FileStream fs = File.Open(filename, FileMode.Append, FileAccess.Write, FileShare.None))
				{
					fs.Write(bytes, 0, bytes.Length);
					// Returns the file's new total length, not the number of bytes written.
					int size = (int)fs.Length;
					fs.Close();
					return size;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return -1;
			}
		}

		public int ReplaceBytes(byte[] bytes, int offset)
		{
			try
			{
	
					using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.None))
					{
						byte[] buffer;
						// The whole file is read into a buffer big enough to also hold the patch,
						// patched, then written back from scratch. For example, a 100-byte file
						// with 4 bytes at offset 110 becomes 114 bytes, with bytes 100-109
						// zero-filled.
						if ((int)fs.Length < (int)(offset + bytes.Length))
						{
							buffer = new byte[offset + bytes.Length];
						}
						else
						{
							buffer = new byte[fs.Length];
						}

						fs.Read(buffer, 0, (int)fs.Length);
						Array.Copy(bytes, 0, buffer, offset, bytes.Length);
						fs.Close();

						using (FileStream fso = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
						{
							fso.Write(buffer, 0, buffer.Length);
							int size = (int)fso.Length;
							fso.Close();
							return size;
						}
					}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return -1;
			}
		}

		/// <summary>
		/// Truncates the file, writes bytes as its entire contents and returns the new length.
		/// </summary>
		public int ReplaceBytes(byte[] bytes)
		{
			try
			{
				using (FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					fs.Write(bytes, 0, bytes.Length);
					int size = (int)fs.Length;
					fs.Close();
					return size;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				return -1;
			}
		}

	}
}
