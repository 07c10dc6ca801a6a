/*
 * Wraps common file operations in Try-style methods that turn any exception into a false result,
 * so callers branch on a bool instead of catching. The methods share no state and can be called in
 * any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TelveLin.Installer.Utilities
{
	public static class FileUtilities
	{
		/// <summary>
		/// Opens the file in append mode, creating it if it is absent, and writes the line plus a
		/// newline as UTF-8 without a byte-order mark, so repeated appends never put a BOM in the
		/// middle of the file.
		/// </summary>
		public static bool TryAppendLineToFile(string filename , string line)
		{
			try
			{
				// This is a reimplementation of File.AppendAllLines() to work around a CLR bug which leaks file handles
				using(var fileWriter   = new FileStream(filename , FileMode.Append , FileAccess.Write))
				using(var streamWriter = new StreamWriter(fileWriter , new UTF8Encoding(encoderShouldEmitUTF8Identifier: false)))
				{
					streamWriter.WriteLine(line);
				}

				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		public static bool TryHideFile(string filename)
		{
			try
			{
				File.SetAttributes(filename , File.GetAttributes(filename) | FileAttributes.Hidden);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		
		public static bool TryDeleteFile(string filename)
		{
			try
			{
				File.Delete(filename);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		public static bool TryGetFileSize(string filename , out long size) // returns -1 on errors
		{
			try
			{
				var fi = new FileInfo(filename);
				size = fi.Length;
				return true;
			}
			catch(Exception)
			{
				size = -1;
				return false;
			}
		}

		/// <summary>
		/// Lines go into the caller's collection as they are read, so a failure partway through
		/// returns false but leaves the lines already read in the collection.
		/// </summary>
		public static bool TryReadLinesFromFile(string filename , ICollection<string> lines)
		{
			try
			{
				// This is a reimplementation of File.ReadLines() to work around a CLR bug which leaks file handles
				using(var fileReader   = new FileStream(filename , FileMode.Open , FileAccess.Read))
				using(var streamReader = new StreamReader(fileReader , Encoding.UTF8))
				{
					while(true)
					{
						var line = streamReader.ReadLine();
						if(line == null) { break; }

						lines.Add(line);
					}
				}

				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}

		public static bool TryRenameFile(string from , string to)
		{
			try
			{
				// File.Move throws if the target already exists, so that case also comes back as
				// false.
				File.Move(from , to);
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
	}
}
