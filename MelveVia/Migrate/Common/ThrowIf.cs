/*
 * Guard clauses that throw the standard argument exceptions when a value breaks a rule: null,
 * negative, not positive, blank, empty, before or after the current time, outside a range, or not
 * a valid email address or web URL. Each guard is marked so the debugger steps over it and stops
 * at the caller. Overloads with a caller-expression parameter default the reported name to the
 * source text the caller passed, so IsNull(options) reports "options".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MelveVia.Migrate.Common;

public static class ThrowIf
{
	public static class Argument
	{
		[DebuggerStepThrough]
		public static void IsNull(object argument, [CallerArgumentExpression(nameof(argument))] string argumentName = null)
		{
			if (argument == null)
			{
				throw new ArgumentNullException(argumentName);
			}
		}

		/// <summary>
		/// The four IsNegative overloads let zero through; only values below zero throw.
		/// </summary>
		[DebuggerStepThrough]
		public static void IsNegative(long argument, string argumentName)
		{
			if (argument < 0L)
			{
				throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must not be negative.");
			}
		}

		[DebuggerStepThrough]
		public static void IsNegative(int argument, string argumentName)
		{
			if (argument < 0)
			{
				throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must not be negative.");
			}
		}

		[DebuggerStepThrough]
		public static void IsNegative(float argument, string argumentName)
		{
			if (argument < 0f)
			{
				throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must not be negative.");
			}
		}

		[DebuggerStepThrough]
		public static void IsNegative(decimal argument, string argumentName)
		{
			if (argument < 0m)
			{
				throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must not be negative.");
			}
		}

		/// <summary>
		/// The IsNegativeOrZero overloads reject zero as well, so 0 and -1 both throw and only
		/// positive values pass.
		/// </summary>
		[DebuggerStepThrough]
		public static void IsNegativeOrZero(long argument, string argumentName)
		{
			if (argument <= 0)
			{
				throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must be positive.");
			}
		}

		[DebuggerStepThrough]
		public static void IsNegativeOrZero(int argument, string argumentName)
		{
			if (argument <= 0)
			{
				throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must be positive.");
			}
		}

		[DebuggerStepThrough]
		public static void IsNegativeOrZero(float argument, string argumentName)
		{
			if (argument <= 0f)
			{
				throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must be positive.");
			}
		}

		[DebuggerStepThrough]
		public static void IsNegativeOrZero(decimal argument, string argumentName)
		{
			if (argument <= 0m)
			{
				throw new ArgumentOutOfRangeException(argumentName, "\"" + argumentName + "\" must be positive.");
			}
		}

		[DebuggerStepThrough]
		public static void IsEmpty(Guid argument, [CallerArgumentExpression(nameof(argument))] string argumentName = null)
		{
			if (argument == Guid.Empty)
			{
				throw new ArgumentException("\"" + argumentName + "\" cannot be empty guid.", argumentName);
			}
		}

		/// <summary>
		/// Null, empty and whitespace-only strings all count as blank, because null becomes empty
		/// and the value is trimmed before the check. For example, "  " throws.
		/// </summary>
		[DebuggerStepThrough]
		public static void IsEmpty(string? argument, [CallerArgumentExpression(nameof(argument))] string argumentName = null)
		{
			if (string.IsNullOrEmpty((argument ?? string.Empty).Trim()))
			{
				throw new ArgumentException("\"" + argumentName + "\" cannot be blank.", argumentName);
			}
		}

		/// <summary>
		/// A null collection throws ArgumentNullException from IsNull before Count is read, so null
		/// and empty input produce different exception types.
		/// </summary>
		[DebuggerStepThrough]
		public static void IsEmpty<T>(ICollection<T> argument, [CallerArgumentExpression(nameof(argument))] string argumentName = null)
		{
			IsNull(argument, argumentName);
			if (argument.Count == 0)
			{
				throw new ArgumentException("Collection cannot be empty.", argumentName);
			}
		}

		[DebuggerStepThrough]
		public static void IsEmpty<T>(IEnumerable<T> argument, [CallerArgumentExpression(nameof(argument))] string argumentName = null)
		{
			IsNull(argument, argumentName);
			// Any() reads at most one element, so a lazy sequence is not enumerated in full.
			if (!argument.Any())
			{
				throw new ArgumentException("Collection cannot be empty.", argumentName);
			}
		}

		/// <summary>
		/// The comparison uses the local clock read at call time. A value equal to now passes, and
		/// only strictly earlier values throw. IsInFuture mirrors this for later values.
		/// </summary>
		[DebuggerStepThrough]
		public static void IsInPast(DateTime argument, string argumentName)
		{
			if (argument < DateTime.Now)
			{
				throw new ArgumentOutOfRangeException(argumentName);
			}
		}

		[DebuggerStepThrough]
		public static void IsInFuture(DateTime argument, string argumentName)
		{
			if (argument > DateTime.Now)
			{
				throw new ArgumentOutOfRangeException(argumentName);
			}
		}

		/// <summary>
		/// Both bounds are inclusive. With min 1 and max 10, the values 1 and 10 pass, while 0 and
		/// 11 throw.
		/// </summary>
		[DebuggerStepThrough]
		public static void IsOutOfRange(int argument, int min, int max, string argumentName)
		{
			if (argument < min || argument > max)
			{
				throw new ArgumentOutOfRangeException(argumentName, $"{argumentName} must be between \"{min}\"-\"{max}\".");
			}
		}

		[DebuggerStepThrough]
		public static void IsInvalidEmail(string? argument, string argumentName)
		{
			// Null or blank input fails here with the blank-value message, so the email check only
			// sees non-blank text. IsInvalidWebUrl follows the same order.
			IsEmpty(argument, argumentName);
			if (!StringUtil.IsValidEmail(argument))
			{
				throw new ArgumentException("\"" + argumentName + "\" is not a valid email address.", argumentName);
			}
		}

		[DebuggerStepThrough]
		public static void IsInvalidWebUrl(string? argument, string argumentName)
		{
			IsEmpty(argument, argumentName);
			if (!StringUtil.IsValidWebUrl(argument))
			{
				throw new ArgumentException("\"" + argumentName + "\" is not a valid web url.", argumentName);
			}
		}
	}
}
