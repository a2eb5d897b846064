/*
 * Console search that takes a set of target numbers and a string of digits, builds postfix (RPN)
 * sequences that use the digits in order with the allowed operators, and reports those whose value
 * hits a target. Main gathers options into static fields, seeds slot 0 with the first digit and
 * calls Permutate. Permutate fills one slot per recursion level, evaluates the stack incrementally
 * through RpnCalculate and prunes choices by placement rules. Matches are copied into Matches and
 * MatchResults; with no match and a single target, the closest result is kept instead. A timer
 * shows progress in the console title from CalculationsDone, Skipped and EstimatedTotal, and Main
 * finally prints and saves a summary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;

namespace Attempt3
{
class Program
{
	private static List<OperatorObject> AllowedOperators = new List<OperatorObject>();
	private static List<TokenObject> Tokens = new List<TokenObject>();

	/// <summary>
	/// Results are looked up here by exact double equality.
	/// </summary>
	private static HashSet<Double> TargetNumbers = new HashSet<double>();

	/// <summary>
	/// CalculationsDone counts finished sequences and Skipped counts the estimated leaves cut off
	/// by pruning; together they measure progress against EstimatedTotal.
	/// </summary>
	private static ulong CalculationsDone = 0;
	private static ulong EstimatedTotal = 0;
	private static ulong Skipped = 0;

	private static DateTime StartedTime;
	private static double avgPerSecond;

	private static Timer UpdateTimer = new Timer(1000);
	/// <summary>
	/// Set when the search ends, either after Permutate returns or on the first match when
	/// StopOnFirst is on; Permutate checks it on entry so the recursion unwinds.
	/// </summary>
	private static Boolean Finished = false;
	private static Boolean StopOnFirst = false;

	private static ConcurrentBag<SequenceObject[]> Matches = new ConcurrentBag<SequenceObject[]>();
	/// <summary>
	/// Keyed by array reference, so each match must be stored as its own copied array.
	/// </summary>
	private static Dictionary<SequenceObject[], Double> MatchResults = new Dictionary<SequenceObject[], double>();

	private static double CloseMatchValue;
	/// <summary>
	/// NaN means no candidate has been compared yet.
	/// </summary>
	private static double CloseMatchDifference = Double.NaN;
	private static SequenceObject[] ClosestMatch;

	private static Boolean AllowNegatives = false;
	private static Boolean Beep = false;
	private static Boolean SilentOutput = false;

	private const string CONSOLE_STARS = "********************************";

	static void Main(string[] args)
	{
		Console.Title = "Dorvitia's Number Tokeniser and Discombobulator";

		Console.WriteLine("Press B for batch processing of specific numbers, R for a range of numbers, or N for one target number:");
		var key = Console.ReadKey();

		switch (key.Key)
		{
			case ConsoleKey.B:
				{
					Console.WriteLine();
					Console.WriteLine("Enter each target wanted, separated by commas, e.g. 1,23,45,100:");
					string targetNumbers = Console.ReadLine();
					// Each comma-separated entry must parse as a double or Parse throws;
					// duplicates collapse in the set.
					var numbers = targetNumbers.Split(',');
					foreach (var n in numbers)
						TargetNumbers.Add(Double.Parse(n));
					break;
				}
			case ConsoleKey.R:
				{
					Console.WriteLine();
					Console.WriteLine("This targets a range of POSITIVE INTEGERS from n1 to n2.");
					Console.WriteLine("Enter lower target bound, e.g. 120 (integer only):");
					int lower = int.Parse(Console.ReadLine());
					Console.WriteLine("Enter upper inclusive bound, e.g. 125 (integer only):");
					int upper = int.Parse(Console.ReadLine());

					// Inclusive range, e.g. 120 and 125 add six targets.
					for (int n = lower; n < upper + 1; n++)
						TargetNumbers.Add(n);
					break;
				}
			default:
				{
					Console.WriteLine();
					Console.WriteLine("Enter target number:");
					TargetNumbers.Add(Double.Parse(Console.ReadLine()));
					break;
				}
		}

		Console.WriteLine("Enter digits to use, e.g. 123456789:");
		string input = Console.ReadLine();

		// Each character becomes one single-digit token in input order; a non-digit character
		// makes int.Parse throw.
		for (int n = 0; n < input.Length; n++)
		{
			Tokens.Add(new TokenObject(int.Parse(input.Substring(n, 1))));
		}

		// Stopping early is offered only when there is a single target.
		if (TargetNumbers.Count == 1)
		{
			Console.WriteLine("Stop after first match on target? (y/n)");

			var readStopKey = Console.ReadKey();
			StopOnFirst = (readStopKey.Key == ConsoleKey.Y);
			Console.WriteLine();
		}

		Console.WriteLine("Allow negative target, i.e. -" + TargetNumbers.First().ToString() + " instead of " + TargetNumbers.First().ToString() + "? (y/n)");
		var readNegativeKey = Console.ReadKey();
		AllowNegatives = (readNegativeKey.Key == ConsoleKey.Y);
		Console.WriteLine();

		// Seven operators are always searched; Factorial is optional, and the other Operator
		// values are not added here.
		AllowedOperators.Add(new OperatorObject(Operator.Add));
		AllowedOperators.Add(new OperatorObject(Operator.Subtract));
		AllowedOperators.Add(new OperatorObject(Operator.Multiply));
		AllowedOperators.Add(new OperatorObject(Operator.Divide));
		AllowedOperators.Add(new OperatorObject(Operator.Concatenate));
		AllowedOperators.Add(new OperatorObject(Operator.InsertPoint));
		AllowedOperators.Add(new OperatorObject(Operator.Power));

		Console.WriteLine("Allow factorials (slower, default is no)? (y/n)");
		var readFactKey = Console.ReadKey();

		if (readFactKey.Key == ConsoleKey.Y)
			AllowedOperators.Add(new OperatorObject(Operator.Factorial));

		Console.WriteLine();

		Console.WriteLine("Hide output (major performance increase)? (y/n)");
		var readSilent = Console.ReadKey();
		SilentOutput = (readSilent.Key == ConsoleKey.Y);
		Console.WriteLine();

		Console.WriteLine("Beep when done? (y/n)");
		var readBeep = Console.ReadKey();
		Beep = (readBeep.Key == ConsoleKey.Y);
		Console.WriteLine();

		StartedTime = DateTime.Now;

		UpdateTimer.Elapsed += UpdateTimer_Elapsed;
		// Called once directly so the title updates before the first timer tick.
		UpdateTimer_Elapsed(null, null);
		UpdateTimer.Start();

		// n digits joined by binary operators fill 2n - 1 slots, e.g. 4 digits give 7; unary
		// operators lengthen the array during the search.
		int total = Tokens.Count*2 - 1;
		SequenceObject[] output = new SequenceObject[total];

		//Add initial number token to output
		output[0] = Tokens[0];
		// A valid postfix sequence must start with an operand, so only the first slot is fixed and
		// the search starts at slot 1, where a unary operator such as a factorial may go.

		// Each remaining slot may hold any operator or the next digit, giving (operators +
		// 1)^(slots - 1) as an upper estimate; 7 operators and 9 slots give 8^8 = 16,777,216.
		EstimatedTotal = (ulong) Math.Pow(AllowedOperators.Count + 1, total - 1);

		Stack<Double> RpnStack = new Stack<double>();


		// The stack already holds slot 0, so Permutate starts at slot 1 with digit index 1.
		RpnStack.Push(Tokens[0].Value);

		Permutate(1, 1, RpnStack, output);

		UpdateTimer.Stop();

		Finished = true;
		// Finished is set first so this last call shows the 100% title.
		UpdateTimer_Elapsed(null, null);

		if (Beep)
		{
			Console.Beep(1200, 200);
			Console.Beep(1200, 200);
			Console.Beep(1200, 200);
		}

		StringBuilder sb = new StringBuilder();

		sb.AppendLine(CONSOLE_STARS);
		sb.AppendLine(Matches.Count + " MATCHES FOUND");
		sb.AppendLine("OF " + CalculationsDone.ToString("N0") + " TOTAL");
		sb.AppendLine("OPERATORS: " + WriteOutput(AllowedOperators.ToArray()));
		sb.AppendLine("STARTED:   " + StartedTime.ToString());
		sb.AppendLine("FINISHED:  " + DateTime.Now);
		sb.AppendLine("DURATION:  " + DateTime.Now.Subtract(StartedTime).ToString());
		sb.AppendLine("AVG SPEED: " + avgPerSecond + "/sec");
		sb.AppendLine(CONSOLE_STARS);

		// Each match is printed twice: postfix with its value, then indented infix.
		foreach (var match in Matches)
		{
			double r = MatchResults[match];
			sb.AppendLine(WriteOutput(match) + "= " + r);
			sb.AppendLine("      " + GetInfix(match, true) + " = " + r);
		}

		// The closest candidate is only recorded for a single target with no matches, so this
		// block reports nothing otherwise.
		if (Matches.Count == 0 && !Double.IsNaN(CloseMatchDifference))
		{
			sb.AppendLine("CLOSEST MATCH WAS:");
			sb.Append(WriteOutput(ClosestMatch));
			sb.AppendLine("= " + CloseMatchValue);
			sb.AppendLine("      " + GetInfix(ClosestMatch, true) + " = " + CloseMatchValue);
		}

		foreach (double d in TargetNumbers)
		{
			// A target counts as found if any result equals it, or equals its negation when
			// negatives are allowed.
			if (!MatchResults.ContainsValue(d) && !(AllowNegatives && MatchResults.ContainsValue(-d)))
				sb.AppendLine("NO MATCHES FOR " + d.ToString());
		}

		sb.AppendLine(CONSOLE_STARS);

		Console.Write(sb.ToString());

		// Named from the first target in the set and the digit string, e.g.
		// results_100_123456.txt.
		var writer = new System.IO.StreamWriter("results_" + TargetNumbers.First().ToString() + "_" + input + ".txt");
		writer.WriteLine("Note: Infix (human-readable) notations are indented. Postfix (RPN) and infix results are on alternating lines.");
		writer.WriteLine();
		writer.WriteLine(sb);
		writer.Close();

		Console.WriteLine("PRESS KEY TO EXIT...");
		Console.ReadKey();

	}

	/// <summary>
	/// Runs every second from the timer and is also called directly at the start and end; sender
	/// and e are not read.
	/// </summary>
	private static void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
	{
		// Average over the whole run, e.g. 50,000 sequences after 10 seconds gives 5,000/sec.
		avgPerSecond = CalculationsDone/DateTime.Now.Subtract(StartedTime).TotalSeconds;

		if (!Finished)
		{
			ulong t = CalculationsDone + Skipped + 1; //+1 fixes early divide by 0
			// Progress counts both evaluated and pruned leaves, e.g. 1,000,000 of 16,777,216 is
			// about 5.96%.
			double d = t/(double) EstimatedTotal;
			d *= 100;

			// Nothing is shown until at least one leaf has been counted.
			if (t > 1)
			{
				string output = Math.Round(d, 2) + "% est. calculated or excluded... (" + Matches.Count + " matches) " +
				                Math.Round(avgPerSecond) + "/sec...";

				if (Matches.Count == 0 && TargetNumbers.Count == 1)
					output += " Closest match: " + Math.Round(CloseMatchValue, 2);

				Console.Title = output;
			}
		}
		else
		{
			Console.Title = "100% : " + Matches.Count + " matches for target(s) '" + TargetNumbers.First() + "'";

			if (TargetNumbers.Count > 1)
				Console.Title += " to '" + TargetNumbers.Last() + "'";
		}
	}

	/// <summary>
	/// Postfix text with a space after every element, e.g. "1 2 + ".
	/// </summary>
	private static string WriteOutput(SequenceObject[] output)
	{
		StringBuilder builder = new StringBuilder();

		foreach (var o in output)
		{
			builder.Append(o.ToString() + " ");
		}

		return builder.ToString();
	}

	/// <summary>
	/// Depth-first search over slot contents: index is the slot to fill and tokenIndex the next
	/// unused digit. Each call tries every allowed operator, then the next digit if one remains,
	/// evaluates just that slot on a copy of the stack and recurses. The output array is shared
	/// between siblings and overwritten in place, so anything kept must be copied.
	/// </summary>
	private static void Permutate(int index, int tokenIndex, Stack<Double> RpnStack, SequenceObject[] output)
	{
		if (Finished)
			return;

		// Reaching the end with a value on the stack ends one candidate; every slot is filled, so all
		// digits are used and one value remains.
		if (index == output.Count() && RpnStack.Count > 0)
		{
			CalculationsDone++;

			Boolean isMatch = (TargetNumbers.Contains(RpnStack.First())) ||
				(TargetNumbers.Contains(-RpnStack.First()) && AllowNegatives);

			// RpnStack.First() is the top of the stack, the value of the whole sequence; with
			// silent output only matches are printed.
			if (!SilentOutput || isMatch)
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(CalculationsDone + ": ");
				builder.Append(WriteOutput(output));
				builder.Append("= " + RpnStack.First());
				Console.WriteLine(builder);
			}

			if (isMatch)
			{
				// Later branches overwrite this array, so the stored match is a copy.
				SequenceObject[] copyOutput = new SequenceObject[output.Count()];

				Array.Copy(output, copyOutput, output.Count());

				Matches.Add(copyOutput);
				MatchResults.Add(copyOutput, RpnStack.First());
				Console.WriteLine("      " + GetInfix(output, true) + " = " + RpnStack.First());
				Console.WriteLine("MATCH FOUND! Adding to list...");

				if (StopOnFirst)
					Finished = true;
			}
			else if (Matches.Count == 0 && TargetNumbers.Count == 1)
			{
				// Closest-match tracking runs only while there are no matches and one target; on a
				// tie the earlier sequence is kept.
				var diff = Math.Abs(TargetNumbers.First() - RpnStack.First());

				if (Double.IsNaN(CloseMatchDifference) || diff < CloseMatchDifference)
				{
					//New closest match!
					CloseMatchValue = RpnStack.First();
					CloseMatchDifference = diff;
					ClosestMatch = new SequenceObject[output.Count()];
					Array.Copy(output, ClosestMatch, output.Count());
					Console.WriteLine("New closest match...");
					Console.WriteLine("      " + GetInfix(output, true) + " = " + CloseMatchValue);
				}
			}
		}
		else
		{
			List<SequenceObject> possibleTokens = new List<SequenceObject>();

			possibleTokens.AddRange(AllowedOperators);

			if (tokenIndex < Tokens.Count)
				possibleTokens.Add(Tokens[tokenIndex]);

			foreach (var possibleToken in possibleTokens)
			{
				SequenceObject[] branchOutput = output;

				if (possibleToken is OperatorObject)
				{
					OperatorObject op = possibleToken as OperatorObject;

					if (RpnStack.Count < OperatorLookup.RequiredTokens(op.Value))
					{
						// A pruned choice removes about (operators + 1) to the power of the
						// remaining slots from the search, e.g. 7 operators with 3 slots left skip
						// 8^3 = 512; adding this keeps the progress percentage advancing.
						Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
						continue;
					}

					//Special operator exclusions (as and'ing and or'ing them above gets messy)
					if ((op.Value == Operator.Concatenate || op.Value == Operator.InsertPoint))
					{
						// Concatenate and InsertPoint may only join the two digits placed directly
						// before them, e.g. 1 2 & is allowed but 1 2 + 3 & is not.
						if (!(output[index - 1] is TokenObject && output[index - 2] is TokenObject))
						{
							//Cannot place concat/decimal point THERE
							Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
							continue;
						}
					}

					if (op.Value == Operator.Floor || op.Value == Operator.Ceiling)
					{
						Double value = RpnStack.Peek();

						// Floor and Ceiling leave a whole number unchanged, so they are skipped
						// there.
						if (value == (int) value)
						{
							Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
							continue;
						}
					}

					if (op.Value == Operator.Factorial)
					{
						// Factorial may only directly follow a digit, e.g. 3 ! is allowed but 1 2
						// + ! is not.
						if (!(output[index - 1] is TokenObject))
						{
							//Cannot place!
							Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
							continue;
						}
					}

					//THESE ARE UNARY OPERATORS
					if (op.Value == Operator.Negative)
					{
						// neg neg would restore the value it started from, so a second Negative in
						// a row is cut.
						if (output[index - 1] is OperatorObject)
							if ((output[index - 1] as OperatorObject).Value == Operator.Negative)
							{
								//Cannot place negative here
								Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
								continue;
							}
					}

					if (op.Value == Operator.Root)
					{
						if (output[index - 1] is OperatorObject)
							if ((output[index - 1] as OperatorObject).Value == Operator.Root)
							{
								//Cannot place root here
								Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
								continue;
							}
					}

					//THESE ARE UNARY BUT LIKE BINARY, SO OTHER CHECKS REQUIRED

					if (op.Value == Operator.Root)
					{
						// Root and Log may also only directly follow a digit.
						if (!(output[index - 1] is TokenObject))
						{
							//Cannot place root here
							Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
							continue;
						}
					}

					if (op.Value == Operator.Log)
					{
						if (!(output[index - 1] is TokenObject))
						{
							Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
							continue;
						}
					}

					//could recursively evaluate here instead, but this should be faster.
					if (Double.IsNaN(RpnStack.Peek()))
					{
						//Cannot place!
						Skipped += (ulong) Math.Pow(AllowedOperators.Count + 1, (output.Count() - index - 1));
						continue;
					}
						

					// A unary operator uses a slot without consuming a digit or popping a value, so
					// the array grows by one, and the estimate is recomputed for the new length.
					if (OperatorLookup.RequiredTokens(op.Value) == 1)
					{
						//grow instead of checking each number
						SequenceObject[] copyOut = new SequenceObject[output.Count() + 1];
						Array.Copy(output, copyOut, output.Count());
						// Only this operator's branch works on the longer array; its siblings keep
						// the old one.
						branchOutput = copyOut;

						// The estimate is replaced, not added to, so it follows the length of the
						// most recently grown branch.
						EstimatedTotal = (ulong) Math.Pow(AllowedOperators.Count + 1, branchOutput.Count() - 1);
					}
				}

				branchOutput[index] = possibleToken;
				// Copying a Stack enumerates from the top and pushes in that order, which reverses
				// it; copying twice restores the original order, so the branch gets its own stack
				// with the same top.
				Stack<Double> newStack = new Stack<double>(new Stack<double>(RpnStack));

				try
				{
					// Only the slot just written is evaluated; the earlier slots are already
					// reflected in the stack.
					newStack = RpnCalculate(newStack, index, branchOutput);
				}
				catch (Exception ex)
				{
					// An evaluation error, e.g. concatenating onto 0 or putting a point between
					// non-integers, prints its message and abandons only this choice.
					Console.WriteLine(ex.Message);
					continue;
				}

				// The digit is the last choice in the list, so advancing tokenIndex here cannot
				// change what an earlier sibling saw.
				if (possibleToken is TokenObject)
					tokenIndex++;

				Permutate(index + 1, tokenIndex, newStack, branchOutput);
			}
		}
	}

	/// <summary>
	/// Replays the postfix sequence with strings instead of numbers, popping in the same order as
	/// RpnCalculate so that WriteInfix sees the same operand positions.
	/// </summary>
	private static string GetInfix(SequenceObject[] output, bool TrimBrackets = false)
	{
		Stack<string> stack = new Stack<string>();

		foreach (var o in output)
		{
			if (o is TokenObject)
				stack.Push(o.ToString());
			else
			{
				OperatorObject op = o as OperatorObject;
				int requiredTokens = OperatorLookup.RequiredTokens(op.Value);

				if (stack.Count < requiredTokens)
					throw new Exception("Not enough tokens!");

				string[] values = new string[requiredTokens];

				for (int n = 0; n < requiredTokens; n++)
					values[n] = stack.Pop();

				string res = op.WriteInfix(values);
				stack.Push(res);
			}
		}

		if (TrimBrackets)
		{
			string value = stack.Pop();
			// Strips one outer bracket pair, e.g. "((1 + 2) x 3)" becomes "(1 + 2) x 3".
			if (value.StartsWith("(") && value.EndsWith(")"))
				value = value.Substring(1, value.Length - 2);
			stack.Push(value);
		}
			
		return stack.First();
	}

	/// <summary>
	/// Applies only the element at outputIndex to the given stack and returns that same stack: a
	/// digit is pushed, or an operator pops its operand count, top first, and pushes the result. It
	/// throws when the stack is too shallow or when Evaluate fails.
	/// </summary>
	private static Stack<Double> RpnCalculate(Stack<Double> RpnStack, int outputIndex, SequenceObject[] output)
	{
		if (output[outputIndex] is TokenObject)
		{
			RpnStack.Push((output[outputIndex] as TokenObject).Value);
		}
		else
		{
			OperatorObject op = output[outputIndex] as OperatorObject;
			int requiredTokens = OperatorLookup.RequiredTokens(op.Value);

			if (RpnStack.Count < requiredTokens)
				throw new Exception("Not enough tokens!");

			double[] values = new double[requiredTokens];

			for (int n = 0; n < requiredTokens; n++)
				values[n] = RpnStack.Pop();

			double res = op.Evaluate(values);
			RpnStack.Push(res);
		}

		return RpnStack;
	}
}
}
