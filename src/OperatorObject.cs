/*
 * Wraps one Operator as a sequence element that can compute its result from popped values and
 * render itself in infix form. Callers pop operands off a stack into an array, so index 0 is the
 * top (right-hand) operand and index 1 the one beneath it (left-hand); Evaluate and WriteInfix
 * both read that order. Factorial results are memoised in the shared OperatorLookup cache.
 */
using System;
using System.Collections.Generic;

namespace Attempt3
{
		public class OperatorObject : SequenceObject
		{
			public Operator Value { get; set; }

			public OperatorObject(Operator value)
			{
				Value = value;
			}

			public override string ToString()
			{
				return OperatorLookup.GetSymbol(Value);
			}

			/// <summary>
			/// values[1] is the left operand; e.g. pushing 3 then 5 and applying Subtract gives
			/// values {5, 3} and 3 - 5 = -2. Divide by zero yields infinity or NaN rather than
			/// throwing.
			/// </summary>
			public double Evaluate(double[] values)
			{
				switch (Value)
				{
					case Operator.Add:
						{
							return values[1] + values[0];
						}
					case Operator.Subtract:
						{
							return values[1] - values[0];
						}
					case Operator.Multiply:
						{
							return values[1] * values[0];
						}
					case Operator.Divide:
						{
							return values[1] / values[0];
						}
					case Operator.DivideRemainder:
						{
							int remainder = 0;
							// Both values are truncated to int and only the integer quotient is
							// returned, e.g. 7 and 2 give 3; the remainder is discarded.
							return Math.DivRem((int) values[1], (int) values[0], out remainder);

						}
					case Operator.Modulus:
						{
							return values[1]%values[0];
						}
					case Operator.Log:
						{
							// Logarithm of the lower value in the base of the top value, e.g. 8 2
							// Log gives log2 8 = 3.
							return Math.Log(values[1], values[0]);
						}
					case Operator.Concatenate:
					{
						//yeah okay, negative disabled. Prefix negative instead.
						if (values[1] > 0)
						{
							// Joins the decimal text of both values, e.g. 1 and 2 give "12" and
							// then 12; a left value of zero or less throws, and the caller drops
							// that branch.
							string num1 = values[1].ToString();
							string num2 = values[0].ToString();
							string concat = num1 + num2;
							return Double.Parse(concat);
						}
						else
							throw new System.Exception("CANNOT CONCATENATE " + values[1]);
					}
					case Operator.InsertPoint:
					{
						// Both must be whole numbers; e.g. 3 and 14 give "3.14", parsed with the
						// invariant culture so the point is read as the decimal separator.
						if (IsInteger(values[1]) && IsInteger(values[0]))
						{
							string num1 = values[1].ToString();
							string num2 = values[0].ToString();
							string concat = num1 + '.' + num2;
							return Double.Parse(concat, System.Globalization.CultureInfo.InvariantCulture);
						}
						else
							throw new System.Exception("CANNOT CONCATENATE NON-INTEGERS WITH NEW DECIMAL POINT");
					}
					case Operator.Power:
						{
							return Math.Pow(values[1], values[0]);
						}
						// Unary operators read only values[0].
						case Operator.Root:
						{
							return Math.Sqrt(values[0]);
						}
						case Operator.Factorial:
						{
							// The value is truncated first, so 3.7 gives 3! = 6.
							return Factorial((int) values[0]);
						}
						case Operator.Exponent:
						{
							return Math.Exp(values[0]);
						}
						case Operator.Negative:
						{
							return -values[0];
						}
						case Operator.Sin:
						{
							return Math.Sin(values[0]);
						}
						case Operator.Cos:
						{
							return Math.Cos(values[0]);
						}
						case Operator.Tan:
						{
							return Math.Tan(values[0]);
						}
						case Operator.Floor:
						{
							return Math.Floor(values[0]);
						}
						case Operator.Ceiling:
						{
							return Math.Ceiling(values[0]);
						}
				}
				throw new Exception("Operator not found");
			}

			public static bool IsInteger(double n)
			{
				// True when the value equals its truncation to int, e.g. 3.0 but not 3.5.
				return n == (int)n;
			}

			/// <summary>
			/// Iterative product n x (n-1) x ... x 2, so any input of 1 or less gives 1; e.g. 4
			/// gives 24, which is stored in the shared cache for later calls.
			/// </summary>
			public static int Factorial(int i)
			{
				if (OperatorLookup.Factorials.ContainsKey(i))
					return OperatorLookup.Factorials[i];

				int result = 1;

				for (int n = i; n > 1; n--)
					result *= n;

				OperatorLookup.Factorials.TryAdd(i, result);

				return result;
			}

			public string WriteInfix(string[] strings)
			{
				switch (Value)
				{
					case Operator.Add:
					case Operator.Subtract:
					case Operator.Multiply:
					case Operator.Divide:
					case Operator.DivideRemainder:
					case Operator.Modulus:
					case Operator.Power:
						{
							// Binary forms always get outer brackets so nesting stays unambiguous;
							// GetInfix may strip the outermost pair.
							return "(" + strings[1] + " " + OperatorLookup.GetSymbol(Value) + " " + strings[0] + ")";
						}
					case Operator.Log:
						{
							// Written as the base followed by the bracketed argument, e.g.
							// Log2(8).
							return "Log" + strings[0] + "(" + strings[1] + ")";
						}
					case Operator.Concatenate:
						{
							return strings[1] + strings[0];
						}
					case Operator.InsertPoint:
					{
					return strings[1] + "." + strings[0];
					}
					case Operator.Root:
					case Operator.Exponent:
						{
							return OperatorLookup.GetSymbol(Value) + strings[0];
						}
					case Operator.Factorial:
						{
							return strings[0] + "!";
						}
					case Operator.Negative:
						{
							return "-" + strings[0];
						}
					case Operator.Sin:
					case Operator.Cos:
					case Operator.Tan:
						{
							return OperatorLookup.GetSymbol(Value) + "(" + strings[0] + ")";
						}
					case Operator.Floor:
						{
							return "F[" + strings[0] + "]F";
						}
					case Operator.Ceiling:
						{
							return "C[" + strings[0] + "]C";
						}

				}

				throw new System.Exception("Writing infix: operator " + Value.ToString() + " not found.");
			}
		}
	}
