/*
 * Runs the built CodeGen.dll through dotnet in a temp folder and checks its exit code, standard
 * output and target file. Each test gets its own folder through _folder, because xUnit builds a
 * new class instance per test. Run writes the model and the stylesheet there before starting the
 * process. The stylesheet writes the config section's root name, the cls parameter and the item
 * names, so a good run gives "codeGen:Foo:AB".
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WelmeTra.CodeGen.Tests
{
	/// <summary>
	/// Runs the built program as a user does, in a temp folder, and checks its exit code, output and target.
	/// </summary>
	public class ProgramTests
	{
		private const string Model = "<model><item name='A'/><item name='B'/></model>";
		/// <summary>
		/// {0} is filled by string.Format in Run, so any literal brace added here must be doubled.
		/// </summary>
		private const string Transform = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:w='urn:WelmeTra'>"
			+ "<xsl:output method='text'/><xsl:param name='cls'/><xsl:template match='/'>"
			+ "<xsl:value-of select='name(w:GetSection(\"{0}\"))'/>:<xsl:value-of select='$cls'/>:<xsl:for-each select='model/item'><xsl:value-of select='@name'/></xsl:for-each>"
			+ "</xsl:template></xsl:stylesheet>";

		private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

		private string Target => Path.Combine(_folder, "out.cs");

		private int Run(string section, out string output, params string[] pairs)
		{
			File.WriteAllText(Path.Combine(_folder, "model.xml"), Model);
			File.WriteAllText(Path.Combine(_folder, "t.xslt"), string.Format(Transform, section));
			ProcessStartInfo start = new ProcessStartInfo("dotnet") { WorkingDirectory = _folder, RedirectStandardOutput = true };
			// Program arguments are, in order, the dll, model, transform and target, then the
			// name/value pairs; the relative model paths resolve against WorkingDirectory.
			foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "CodeGen.dll"), "model.xml", "t.xslt", Target }) start.ArgumentList.Add(argument);
			foreach (string argument in pairs) start.ArgumentList.Add(argument);
			Process process = Process.Start(start);
			// Output is read to the end before WaitForExit, so a full output pipe cannot block the
			// child.
			output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return process.ExitCode;
		}

		[Fact]
		public void WritesTheResultWithParametersAndConfigSection()
		{
			Assert.Equal(0, Run("codeGen", out _, "cls", "Foo"));
			Assert.Equal("codeGen:Foo:AB", File.ReadAllText(Target));
		}

		[Fact]
		public void ReplacesALongerReadOnlyTargetWhole()
		{
			// 100 characters against the 14-character result show whether the old tail stays
			// behind.
			File.WriteAllText(Target, new string('x', 100));
			File.SetAttributes(Target, FileAttributes.ReadOnly);
			Assert.Equal(0, Run("codeGen", out _, "cls", "Foo"));
			Assert.Equal("codeGen:Foo:AB", File.ReadAllText(Target));
		}

		[Fact]
		public void RejectsAnOddCountOfExtraArguments()
		{
			// "cls" alone is an odd count, so the run expects exit code 1, the usage line, and no
			// target.
			Assert.Equal(1, Run("codeGen", out string output, "cls"));
			Assert.StartsWith("CodeGen model transform target [name value]*", output);
			Assert.False(File.Exists(Target));
		}

		[Fact]
		public void AFailingTransformLeavesTheTargetAsItWas()
		{
			File.WriteAllText(Target, "old");
			// The config has no "missing" section, so w:GetSection fails; exit code 2 must leave
			// "old" in place.
			Assert.Equal(2, Run("missing", out string output, "cls", "Foo"));
			Assert.StartsWith("xslt failed", output);
			Assert.Equal("old", File.ReadAllText(Target));
		}
	}
}
