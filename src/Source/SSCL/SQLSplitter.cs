/*
 * Splits a SQL dump into one text file per table, written into a subdirectory of the working
 * directory named after the input file. The dump is read line by line, and each line containing
 * "create table" closes the current output file and opens a new one. Every later line goes to that
 * open file until the next such line. Lines before the first table, and lines under a skipped
 * table, are not written anywhere.
 */
namespace CydeDor.Tools
{
	using System;
	using System.IO;

	class SQLSplitter
	{
		[STAThread]
		static void Main(string[] args)
		{
			Console.WriteLine("+-------------------------------------------------------------+");
			Console.WriteLine("| SQL Splitter                           CydeDor Studios |");
			Console.WriteLine("| Version 1.1.0.1                        Oct 29, 2008 10:34AM |");
			Console.WriteLine("| Support: http://www.sqlsplitter.example                     |");
			Console.WriteLine("+-------------------------------------------------------------+");

			if (args.Length != 1)
			{
				Console.WriteLine(" ");
				Console.WriteLine(" You must supply an input file to work with. ");
				Console.WriteLine(" Example:  SQLSplitter mydatabase.sql ");
				Console.WriteLine(" ");
				return;
			}

			if (!File.Exists(args[0]))
			{
				Console.WriteLine(" ");
				Console.WriteLine(" Input file \"{0}\" does not exist. Are you sure you spelled it right? ", args[0]);
				Console.WriteLine(" ");
				return;
			}


			try
			{
				FileInfo fi = new FileInfo(args[0]);
				Console.WriteLine(" {0} ... {1} bytes read ", args[0], fi.Length);

				StreamReader sr = fi.OpenText();
				// The subdirectory name stops at the first dot, so "mydb.backup.sql" becomes
				// "mydb". It is created under the working directory, not next to the input file.
				int dotIndex = fi.Name.IndexOf(".");
				string targetSubDir = dotIndex > -1 ? fi.Name.Substring(0, dotIndex) : fi.Name;
				Console.WriteLine(" Checking for directory {0}{1}{2} ", Directory.GetCurrentDirectory(), Path.DirectorySeparatorChar, targetSubDir);
				if (!Directory.Exists(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + targetSubDir))
				{
					Directory.CreateDirectory(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + targetSubDir);
				}


				string readLine = sr.ReadLine();
				StreamWriter currentWriter = null;
				while (readLine != null)
				{					
					// The match is case-insensitive and can occur anywhere in the line.
					if (readLine.ToLower().IndexOf("create table") > -1)
					{
						if (currentWriter != null)
							currentWriter.Close();

						// For "CREATE TABLE `users` (", "table" is at index 7, so the name starts
						// at 13, giving "`users` ("; cutting at "(" and trimming the backticks
						// leaves "users".
						string tableName = readLine.Substring(readLine.ToLower().IndexOf("table") + 6);
						// If the line has no "(", Substring throws, and the catch below reports
						// the error and rethrows it, ending the run.
						tableName = tableName.Substring(0, tableName.IndexOf("("));
						tableName = tableName.Replace('`', ' ').Trim();
						Console.WriteLine(" Found table {0} ", tableName);

						string fileName = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + targetSubDir + Path.DirectorySeparatorChar  + tableName + ".txt";
						// The trailing separator keeps a sibling directory that shares the name as
						// a prefix from passing the check.
						string targetDirFull = Path.GetFullPath(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + targetSubDir) + Path.DirectorySeparatorChar;
						if (!Path.GetFullPath(fileName).StartsWith(targetDirFull, StringComparison.OrdinalIgnoreCase))
						{
							Console.WriteLine(" Table name {0} does not map to a file inside {1}... skipping... ", tableName, targetDirFull);
							// Clearing the writer drops this table's lines until the next table
							// starts.
							currentWriter = null;
							readLine = sr.ReadLine();
							continue;
						}

						if (File.Exists(fileName))
						{
							Console.WriteLine(" {0} already exists... deleting... ", fileName);
							File.Delete(fileName);
						}

						currentWriter = File.CreateText(fileName);
					}

					if (currentWriter != null)
						currentWriter.WriteLine(readLine);
					readLine = sr.ReadLine();
				}

				// The last table's file is still open when the loop ends.
				if (currentWriter != null)
					currentWriter.Close();

				sr.Close();
				Console.WriteLine(" Done! ");
				Console.WriteLine(" ");
			} // try
			catch (Exception e)
			{
				Console.WriteLine(" ");
				Console.WriteLine(" ERROR: {0} ", e.Message);
				if (e.InnerException != null && e.InnerException.Message.Length > 0)
					Console.WriteLine(" INNER EXCEPTION: {0} ", e.InnerException.Message);
				Console.WriteLine(" ");
				throw e;
			} // catch
		} // main
	} // SQLSplitter
}
