/*
 * Tests the splitter by invoking its entry point in a fresh temporary directory with captured
 * console output, then checking the files written under a folder named after the input file
 * without its extension. Run swaps process-wide Console.Out and the working directory and restores
 * both in finally, so overlapping runs would interfere.
 */
namespace CydeDor.Tools.Tests
{
	using System;
	using System.IO;
	using System.Reflection;
	using Xunit;

	public class SQLSplitterTests
	{
		/// <summary>
		/// Two tables are written in different styles, one backquoted and uppercase, one lowercase
		/// with no space before the parenthesis; the first test shows the header line goes to
		/// neither file.
		/// </summary>
		const string Dump = "-- dump header\n"
			+ "CREATE TABLE `customers` (\n  id int\n);\nINSERT INTO customers VALUES (1);\n"
			+ "create table orders(id int);\nINSERT INTO orders VALUES (2);\n";

		static string Run(string dir, params string[] args)
		{
			TextWriter oldOut = Console.Out;
			string oldDir = Directory.GetCurrentDirectory();
			StringWriter output = new StringWriter();
			try
			{
				Console.SetOut(output);
				Directory.SetCurrentDirectory(dir);
				// Passes args as the single string-array parameter of the entry point.
				Assembly.Load("SQLSplitter").EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				Console.SetOut(oldOut);
				Directory.SetCurrentDirectory(oldDir);
			}
			return output.ToString();
		}

		static string NewDir()
		{
			return Directory.CreateTempSubdirectory().FullName;
		}

		[Fact]
		public void SplitsEachTableIntoItsOwnFile()
		{
			string dir = NewDir();
			File.WriteAllText(Path.Combine(dir, "shop.sql"), Dump);
			Run(dir, "shop.sql");
			// Replace normalizes line endings so the comparison also holds where the tool writes
			// CRLF.
			Assert.Equal("CREATE TABLE `customers` (\n  id int\n);\nINSERT INTO customers VALUES (1);\n",
				File.ReadAllText(Path.Combine(dir, "shop", "customers.txt")).Replace("\r\n", "\n"));
			Assert.Equal("create table orders(id int);\nINSERT INTO orders VALUES (2);\n",
				File.ReadAllText(Path.Combine(dir, "shop", "orders.txt")).Replace("\r\n", "\n"));
			Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "shop")).Length);
		}

		[Fact]
		public void ReplacesOldFilesAndSkipsNamesOutsideTheFolder()
		{
			string dir = NewDir();
			File.WriteAllText(Path.Combine(dir, "shop.sql"), Dump + "CREATE TABLE `../evil` (\nINSERT INTO evil VALUES (3);\n");
			Run(dir, "shop.sql");
			string output = Run(dir, "shop.sql");
			Assert.Contains("already exists", output);
			// Four lines after two runs means the file was replaced, not appended.
			Assert.Equal(4, File.ReadAllLines(Path.Combine(dir, "shop", "customers.txt")).Length);
			Assert.Contains("does not map to a file inside", output);
			Assert.False(File.Exists(Path.Combine(dir, "evil.txt")));
			Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "shop")).Length);
			// The `../evil` table's INSERT must not spill into the previous table's file.
			Assert.DoesNotContain("evil", File.ReadAllText(Path.Combine(dir, "shop", "orders.txt")));
		}

		[Fact]
		public void ReportsMissingArgumentAndMissingFile()
		{
			string dir = NewDir();
			Assert.Contains("You must supply an input file", Run(dir));
			Assert.Contains("does not exist", Run(dir, "nothere.sql"));
			// Error paths must create no output folder.
			Assert.Empty(Directory.GetDirectories(dir));
		}
	}
}
