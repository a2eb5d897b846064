/*
 * Two xunit test classes. ProgramTests runs the built executable end to end through the script
 * utility under mono, writing every keystroke to stdin up front and checking the console text and
 * a results file. OperatorRuleTests calls OperatorObject and OperatorLookup directly to check
 * operand order, the joining rules, factorial caching, infix text and token counts.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Attempt3;
using Xunit;

namespace Attempt3.Tests
{
	/// <summary>
	/// Starts the built Program.exe in a pseudo-terminal, since Console.ReadKey needs one, and types
	/// a user's answers ahead; the last key answers "PRESS KEY TO EXIT".
	/// </summary>
	public class ProgramTests
	{
		private static string Run(string typed, out string folder)
		{
			// A fresh GUID folder per run is also the working directory, so a results file written
			// by one test cannot be read by another.
			folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe");
			// script -q runs quietly, -f flushes output, -e returns the child's exit code and -c
			// gives the command. The typescript goes to /dev/null, so only the pseudo-terminal
			// output reaches the redirected stdout.
			var start = new ProcessStartInfo("script", "-qfec \"mono " + exe + "\" /dev/null")
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				WorkingDirectory = folder
			};

			using (Process process = Process.Start(start))
			{
				// All input is written before any output is read. Without the trailing key the
				// program would wait at its exit prompt and ReadToEnd would never return.
				process.StandardInput.Write(typed + "x");
				process.StandardInput.Flush();
				// Output is read to the end before WaitForExit, so a full output pipe cannot stall
				// the child while the test waits for it.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		/// <summary>
		/// This overload drops the folder for tests that only check console text.
		/// </summary>
		private static string Run(string typed)
		{
			string folder;
			return Run(typed, out folder);
		}

		[Fact]
		public void OneTargetPrintsMatchTitleAndResultsFile()
		{
			string folder;
			string output = Run("N7\n123\nnnnyn", out folder);

			Assert.Contains("1 2 3 x + = 7", output);
			Assert.Contains("1 + (2 x 3) = 7", output);
			Assert.Contains("1 MATCHES FOUND", output);
			Assert.Contains("100% : 1 matches for target(s) '7'", output);
			// The file name carries the target and the digits: target 7 with digits 123 gives
			// results_7_123.txt.
			Assert.Contains("1 MATCHES FOUND", File.ReadAllText(Path.Combine(folder, "results_7_123.txt")));
		}

		[Fact]
		public void NoMatchPrintsCandidatesAndClosestMatch()
		{
			string output = Run("N100\n12\nnnnnn");

			Assert.Contains("1: 1 2 + = 3", output);
			// \s+ accepts any line breaks the pseudo-terminal puts between these lines.
			Assert.Matches(@"CLOSEST MATCH WAS:\s+1 2 & = 12\s+12 = 12", output);
			Assert.Contains("NO MATCHES FOR 100", output);
		}

		[Fact]
		public void BatchReportsOnlyTheUnreachedTarget()
		{
			string output = Run("B7,9,1000\n123\nnnyn");

			Assert.Contains("1 + (2 x 3) = 7", output);
			Assert.Contains("(1 + 2) x 3 = 9", output);
			Assert.Contains("NO MATCHES FOR 1000", output);
			Assert.DoesNotContain("NO MATCHES FOR 7", output);
			Assert.DoesNotContain("NO MATCHES FOR 9", output);
		}

		[Fact]
		public void RangeMatchesEveryTarget()
		{
			string output = Run("R6\n8\n123\nnnyn");

			Assert.Contains("(1 + 2) + 3 = 6", output);
			Assert.Contains("1 + (2 x 3) = 7", output);
			Assert.Contains("1 x (2 ^ 3) = 8", output);
			Assert.DoesNotContain("NO MATCHES FOR", output);
		}

		[Fact]
		public void NegativeTargetStopOnFirstAndBeep()
		{
			string output = Run("N4\n123\nyynyy");

			Assert.Contains("(1 - 2) - 3 = -4", output);
			Assert.Contains("1 MATCHES FOUND", output);
		}

		[Fact]
		public void RefusedJoinIsReportedAndSearchGoesOn()
		{
			string output = Run("N6\n105\nnnnyn");

			Assert.Contains("CANNOT CONCATENATE 0", output);
			Assert.Contains("(1 + 0) + 5 = 6", output);
			Assert.Contains("MATCHES FOUND", output);
		}

		[Fact]
		public void FactorialsKeepPlainMatchesAndUseEveryDigit()
		{
			Assert.Contains("1 + (2 x 3) = 7", Run("N7\n123\nnnyyn"));
			// With digits 123, the sum 2! + 3! leaves the 1 unused, so it must not be reported.
			Assert.DoesNotContain("2! + 3! = 8", Run("N8\n123\nnnyyn"));
			Assert.Contains("3! + 2 = 8", Run("N8\n32\nnnyyn"));
		}
	}

	public class OperatorRuleTests
	{
		private static double Evaluate(Operator op, params double[] values)
		{
			return new OperatorObject(op).Evaluate(values);
		}

		private static string Infix(Operator op, params string[] strings)
		{
			return new OperatorObject(op).WriteInfix(strings);
		}

		[Fact]
		public void EvaluatePopsRightOperandFirst()
		{
			// The last value is the left operand. Subtract on 3, 8 computes 8 - 3 = 5, and Power
			// on 1, 2 computes 2 ^ 1 = 2.
			Assert.Equal(5, Evaluate(Operator.Subtract, 3, 8));
			Assert.Equal(2, Evaluate(Operator.Power, 1, 2));
			Assert.Equal(Math.Exp(1), Evaluate(Operator.Exponent, 1));
		}

		[Fact]
		public void JoiningRules()
		{
			// Joining 3 onto 12 gives 123, again with the last value on the left.
			Assert.Equal(123, Evaluate(Operator.Concatenate, 3, 12));
			Assert.Equal("CANNOT CONCATENATE 0", Assert.Throws<Exception>(() => Evaluate(Operator.Concatenate, 5, 0)).Message);
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE writes decimals with a comma, so 1.5 here shows InsertPoint does not depend on
			// the current culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(1.5, Evaluate(Operator.InsertPoint, 5, 1));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
			// A non-whole operand cannot take a decimal point, so this throws.
			Assert.Throws<Exception>(() => Evaluate(Operator.InsertPoint, 5, 1.5));
		}

		[Fact]
		public void FactorialIsComputedAndCached()
		{
			// 5.7 is taken as 5, and 5! = 120 is then stored in the Factorials cache.
			Assert.Equal(120, Evaluate(Operator.Factorial, 5.7));
			Assert.Equal(120, OperatorLookup.Factorials[5]);
			Assert.Equal(1, OperatorObject.Factorial(0));
		}

		[Fact]
		public void WriteInfixForms()
		{
			Assert.Equal("(8 - 3)", Infix(Operator.Subtract, "3", "8"));
			Assert.Equal("12", Infix(Operator.Concatenate, "2", "1"));
			Assert.Equal("1.5", Infix(Operator.InsertPoint, "5", "1"));
			Assert.Equal("3!", Infix(Operator.Factorial, "3"));
			Assert.Equal("√3", Infix(Operator.Root, "3"));
			Assert.Equal("e^3", Infix(Operator.Exponent, "3"));
			Assert.Equal("Log2(8)", Infix(Operator.Log, "2", "8"));
		}

		[Fact]
		public void RequiredTokensRefusesUnknownOperator()
		{
			Assert.Equal(2, OperatorLookup.RequiredTokens(Operator.Power));
			Assert.Equal(1, OperatorLookup.RequiredTokens(Operator.Factorial));
			// 99 is not a member of the enum, so RequiredTokens throws.
			Assert.Throws<Exception>(() => OperatorLookup.RequiredTokens((Operator) 99));
		}
	}
}
