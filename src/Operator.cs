/*
 * Defines the operators a candidate sequence may contain, plus static lookups for each one: its
 * display symbol, how many values it pops from the RPN stack, and a position rule. The search and
 * the infix writer call RequiredTokens to check stack depth and to tell unary operators from
 * binary ones. The static factorial cache here is filled by OperatorObject.Factorial.
 */
using System;

namespace Attempt3
{
		public enum Operator
		{
			Add, Subtract, Multiply, Divide, DivideRemainder, Modulus, Negative, Power, Root, Factorial, Exponent, Log, Sin, Cos, Tan, 
			Floor, Ceiling, Concatenate, InsertPoint
		}

		public static class OperatorLookup
		{
			/// <summary>
			/// Used for both postfix and infix display; a value outside the enum, such as a cast
			/// integer, falls through to "[ERROR]" instead of throwing.
			/// </summary>
			public static string GetSymbol(Operator op)
			{
				switch (op)
				{
					//NUMBER JOINING
					case Operator.Concatenate: return "&";
					case Operator.InsertPoint: return ".";

					//MATHS
					case Operator.Add: return "+";
					case Operator.Subtract: return "-";
					case Operator.Negative: return "neg";
					case Operator.Multiply: return "x";
					case Operator.Divide: return "÷";
					case Operator.DivideRemainder: return "÷/r";
					case Operator.Modulus: return "mod";
					case Operator.Power: return "^";
					case Operator.Root: return "√";
					case Operator.Factorial: return "!";
					case Operator.Exponent: return "e^";
					case Operator.Log: return "Log";
					case Operator.Sin: return "Sin";
					case Operator.Cos: return "Cos";
					case Operator.Tan: return "Tan";
					case Operator.Floor: return "FLOOR";
					case Operator.Ceiling: return "CEIL";
				}
				return "[ERROR]";
			}



			/// <summary>
			/// Number of values the operator pops; Log counts two because it takes an argument and
			/// a base, and Concatenate and InsertPoint each join two numbers. A value not listed
			/// throws.
			/// </summary>
			public static int RequiredTokens(Operator op)
			{
				switch (op)
				{
					case Operator.Add:
					case Operator.Subtract:
					case Operator.Multiply:
					case Operator.Divide:
					case Operator.DivideRemainder:
					case Operator.Modulus:
					case Operator.Power:
					case Operator.Log:
					case Operator.Concatenate:
					case Operator.InsertPoint:
						{
							//All two token ops.
							return 2;
						}
					case Operator.Negative:
					case Operator.Root:
					case Operator.Factorial:
					case Operator.Exponent:
					case Operator.Sin:
					case Operator.Cos:
					case Operator.Tan:
					case Operator.Floor:
					case Operator.Ceiling:

						//All single token ops.
						{
							return 1;
						}
				}
				throw new System.Exception("Required token check - operator not recognised");
			}

			/// <summary>
			/// Binary operators give 2 and Sin, Cos, Tan, Floor and Ceiling give 1; every other
			/// operator, including Negative, Root, Factorial and Exponent, reaches the final return
			/// and also gives 2.
			/// </summary>
			public static int MinimumPosition(Operator op)
			{
				switch (op)
				{
					case Operator.Add:
					case Operator.Subtract:
					case Operator.Multiply:
					case Operator.Divide:
					case Operator.DivideRemainder:
					case Operator.Modulus:
					case Operator.Power:
					case Operator.Log:
					case Operator.Concatenate:
					case Operator.InsertPoint:
					{
					return 2;
						
					}
				case Operator.Sin:
				case Operator.Cos:
				case Operator.Tan:
				case Operator.Floor:
				case Operator.Ceiling:
					{
					return 1;
						
					}
			}

			return 2;
		}

		/// <summary>
		/// Cache from n to n!, which OperatorObject.Factorial checks before computing and adds to
		/// afterwards.
		/// </summary>
		public static System.Collections.Concurrent.ConcurrentDictionary<int, int> Factorials = new System.Collections.Concurrent.ConcurrentDictionary<int, int>();
		}
	}
