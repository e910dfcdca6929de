/*
 * Collects static helpers used across the program: argument guards, formatters that spell numbers
 * and money amounts as Lithuanian words, XML serialization to text and from a database table, zip
 * packing, config-section reading, IPv4 and hashing conversions, random strings and a
 * password-based string cipher. The formatters chain together: SumToTextFormatProvider splits a
 * decimal into whole and cent parts, picks noun forms with
 * IntToTextFormatProvider.GetNumberDeclension, then formats through an IntToTextFormatProvider,
 * whose NumberToText spells each three-digit group with LowerThan1000IntegerToText. Both providers
 * spell only when the format "text" (any case) meets an argument type they accept, and otherwise
 * fall back to ordinary formatting. stringToBase64String, computeStringHash and
 * StringCipher.Encrypt all get string bytes from stringToByteArray's raw UTF-16 copy, and the
 * decoding side reverses it with Encoding.Unicode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using syrevik.database;
using System;
using System.Collections;
using System.Globalization;
using syrevik.utils;

namespace syrevik.utils {
    
	/// <summary>
	/// Every method here is static, so callers reach helpers and nested types as Utils.X without an
	/// instance.
	/// </summary>
	public class Utils
    {
		/// <summary>
		/// Each check throws at once on failure and returns nothing on success, so a call works as
		/// a precondition at the top of a method; the range checks pass the offending value as the
		/// exception's actual value.
		/// </summary>
		public class Guard {
            public static void ArgumentNotNull(object argument) {
                if (argument == null) throw new ArgumentNullException();
            }

            public static void ArgumentNotNull(object argument, string argumentName) {
                if (argument == null) throw new ArgumentNullException(argumentName);
            }

            /// <summary>
            /// Membership uses object.Equals on the boxed items, so types must match exactly: an
            /// int 3 is not found among long 3 values. OfType drops null items, so a null argument
            /// is always rejected, and an empty list rejects everything.
            /// </summary>
            public static void ArgumentIsInRange(object argument, IEnumerable list) {
                bool ret_val = list.OfType<object>().Contains(argument);
                if (!ret_val) {
                    throw new ArgumentOutOfRangeException("", argument, "");
                }
            }

            public static void ArgumentIsInRange(object argument, IEnumerable list, string argumentName) {
                bool ret_val = list.OfType<object>().Contains(argument);
                if (!ret_val) {
                    throw new ArgumentOutOfRangeException(argumentName, argument, "");
                }
            }

            /// <summary>
            /// Both bounds are inclusive: with 1 and 999, the values 1 and 999 pass while 0 and
            /// 1000 throw.
            /// </summary>
            public static void ArgumentIsInRangeInclusive(int argument, int minValue, int maxValue, string argumentName) {
                if ((argument < minValue) || (argument > maxValue)) {
                    throw new ArgumentOutOfRangeException(argumentName, argument, "");
                }
            }

            public static void ArgumentGreaterOrEqualTo(int argument, int minValue, string argumentName) {
                if (argument < minValue) {
                    throw new ArgumentOutOfRangeException(argumentName, argument, "");
                }
            }

            /// <summary>
            /// The decimal overload lets callers check long values by casting them to decimal, as
            /// NumberToText and GetNumberDeclension do.
            /// </summary>
            public static void ArgumentGreaterOrEqualTo(decimal argument, decimal minValue, string argumentName) {
                if (argument < minValue) {
                    throw new ArgumentOutOfRangeException(argumentName, argument, "");
                }
            }

            /// <summary>
            /// The bound is strict: an argument equal to maxValue throws.
            /// </summary>
            public static void ArgumentLowerThan(int argument, int maxValue, string argumentName) {
                if (!(argument < maxValue)) {
                    throw new ArgumentOutOfRangeException(argumentName, argument, "");
                }
            }

            /// <summary>
            /// Uses the same strict bound as the int overload, but only this one puts the limit
            /// into the exception message.
            /// </summary>
            public static void ArgumentLowerThan(decimal argument, decimal maxValue, string argumentName) {
                if (argument >= maxValue) {
                    throw new ArgumentOutOfRangeException(argumentName, argument, string.Format("Argument value must be lower than {0}", maxValue));
                }
            }
        }
		/// <summary>
		/// Noun forms that GetNumberDeclension picks from the last two digits of a count; it never
		/// returns Pronominal, and no map here uses that key.
		/// </summary>
		public enum Declension {
            SingularNominative,
            PluralGenitive,
            PluralNominative,
            Pronominal
        }
		/// <summary>
		/// Custom formatter that spells a non-negative short, int or long below one trillion as
		/// Lithuanian words, as in string.Format(provider, "{0:text}", 21); any other type or
		/// format string gets normal formatting.
		/// </summary>
		public class IntToTextFormatProvider: IFormatProvider, ICustomFormatter {
            /// <summary>
            /// The word tables are indexed by value minus one: DigitsStr[0] is the word for 1 and
            /// DigitsStr[8] the word for 9, TensStr runs from 10 to 90, and _11To19Str from 11 to
            /// 19.
            /// </summary>
            private static readonly string[] DigitsStr;
            private static readonly string[] TensStr;
            private static readonly string[] _11To19Str;
            private static readonly string[] Hundreds;
            private static readonly string SpaceStr;
            private static readonly string ZeroStr;
            /// <summary>
            /// The hundred map holds only the two nominative forms because
            /// LowerThan1000IntegerToText never asks for another. The thousand, million and
            /// milliard maps hold all three forms GetNumberDeclension can return, so their lookups
            /// cannot miss.
            /// </summary>
            private static readonly Dictionary<Declension, string> HundredStr_Declension_Map;
			private static readonly Dictionary<Declension, string> ThousandStr_Declension_Map;
			private static readonly Dictionary<Declension, string> MillionStr_Declension_Map;
			private static readonly Dictionary<Declension, string> MilliardStr_Declension_Map;

			static IntToTextFormatProvider() {
				DigitsStr = new string[] { "vienas", "du", "trys", "keturi", "penki", "šeši", "septyni", "aštuoni", "devyni" };
				TensStr = new string[] { "dešimt", "dvidešimt", "trisdešimt", "keturiasdešimt", "penkiasdešimt", "šešiasdešimt", "septyniasdešimt", "aštuoniasdešimt", "devyniasdešimt" };
				_11To19Str = new string[] { "vienuolika", "dvylika", "trylika", "keturiolika", "penkiolika", "šešiolika", "septyniolika", "aštuoniolika", "devyniolika" };
				Hundreds = new string[] { "šimtas", "šimtai" };
				SpaceStr = " ";
				ZeroStr = "nulis";
				HundredStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, "šimtas"},
					{Declension.PluralNominative, "šimtai"}
				};
				ThousandStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, "tūkstantis"},
					{Declension.PluralNominative, "tūkstančiai"},
					{Declension.PluralGenitive, "tūkstančių"}
				};
				MillionStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, "milijonas"},
					{Declension.PluralNominative, "milijonai"},
					{Declension.PluralGenitive, "milijonų"}
				};
				MilliardStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, "milijardas"},
					{Declension.PluralNominative, "milijardai"},
					{Declension.PluralGenitive, "milijardų"}
				};
			}

			/// <summary>
			/// Returning itself for ICustomFormatter is how string.Format finds Format; any other
			/// request gets null, so the framework uses its defaults.
			/// </summary>
			public object GetFormat(Type formatType) {
				if (formatType == typeof(ICustomFormatter))
                    return this;
                else
                    return null;
			}
			/// <summary>
			/// arg must be non-null because GetType is called on it first. Only a short, int or
			/// long with format "text" is spelled: 21 with "text" goes to NumberToText, while 5
			/// with "00" becomes "05" through HandleOtherFormats.
			/// </summary>
			public string Format(string format, object arg, IFormatProvider formatProvider) {
                if ((arg.GetType() != typeof(short)) && (arg.GetType() != typeof(int)) && (arg.GetType() != typeof(long))) {
                    try {
                        return HandleOtherFormats(format, arg);
                    } catch (FormatException e) {
                        throw new FormatException(string.Format("The format of '{0}' is invalid.", format), e);
                    }
                }
                // Upper-casing with the invariant culture makes "text", "Text" and "TEXT" all
                // match; a null format stays null and falls through to HandleOtherFormats.
                string uppercase_format = null;
                if (format != null) {
                    uppercase_format = format.ToUpper(CultureInfo.InvariantCulture);
                }
                if (uppercase_format != "TEXT") {
                    try {
                        return HandleOtherFormats(format, arg);
                    } catch (FormatException e) {
                        throw new FormatException(string.Format("The format of '{0}' is invalid.", format), e);
                    }
                } else 
				return NumberToText(Convert.ToInt64(arg));
			}
			/// <summary>
			/// Splits the number into groups of three digits and spells each non-zero group
			/// followed by its noun. Example 1234567: millions 1 gives "vienas milijonas",
			/// thousands 234 gives "du šimtai trisdešimt keturi tūkstančiai", and the last group
			/// 567 gives "penki šimtai šešiasdešimt septyni" with no noun.
			/// </summary>
			internal static string NumberToText(long number) {
				Guard.ArgumentGreaterOrEqualTo((decimal)number, 0m, "number");
				Guard.ArgumentLowerThan((decimal)number, 1000000000000m, "number");
				// Zero is handled up front because every group would be 0 and the builder would
				// stay empty.
				if (number == 0) return ZeroStr;
				// Because of the guard above, the top group is at most 999, so the int cast cannot
				// overflow.
				int milliards = (int)(number / 1000000000L);
				int millions = (int)((number % 1000000000L) / 1000000L);
				int thousands = (int)((number % 1000000L) / 1000L);
				// Despite its name, this holds the whole last three-digit group (0 to 999), not
				// only the hundreds digit.
				int hundreds = (int)(number % 1000L);
				StringBuilder text = new StringBuilder();
				if (milliards > 0) {
					text.Append(LowerThan1000IntegerToText(milliards));
					text.Append(SpaceStr);
					// The noun agrees with the group's own value: 21 takes the singular form, 22
					// the plural nominative, and 12 or 20 the plural genitive.
					Declension declension1 = GetNumberDeclension(milliards);
					text.Append(MilliardStr_Declension_Map[declension1]);
				}
				if (millions > 0) {
					// A space is added only between groups, so there is no leading or trailing
					// space and skipped zero groups leave no gap: 1000005 gives "vienas milijonas
					// penki".
					if (text.Length > 0)
						text.Append(SpaceStr);
					text.Append(LowerThan1000IntegerToText(millions));
					text.Append(SpaceStr);
					Declension declension2 = GetNumberDeclension(millions);
					text.Append(MillionStr_Declension_Map[declension2]);
				}
				if (thousands > 0) {
					if (text.Length > 0)
						text.Append(SpaceStr);
					text.Append(LowerThan1000IntegerToText(thousands));
					text.Append(SpaceStr);
					Declension declension3 = GetNumberDeclension(thousands);
					text.Append(ThousandStr_Declension_Map[declension3]);
				}
				if (hundreds > 0) {
					if (text.Length > 0)
						text.Append(SpaceStr);
					text.Append(LowerThan1000IntegerToText(hundreds));
				}
				return text.ToString();
			}
			/// <summary>
			/// Spells 1 to 999; 0 throws through the guard, so callers skip zero groups first.
			/// Example 115: hundreds 1 gives "šimtas", and tens 1 with units 5 gives "penkiolika",
			/// so the result is "šimtas penkiolika".
			/// </summary>
			internal static string LowerThan1000IntegerToText(int number) {
				Guard.ArgumentIsInRangeInclusive(number, 1, 999, "number");
				int hundreds = number / 100;
				int tens = ((number % 100) / 10);
				int units = (number % 10);
				StringBuilder text = new StringBuilder();
				// A single hundred is one word with no digit word before it; 2 to 9 hundreds take
				// the digit word plus the plural form, as in "du šimtai".
				if (hundreds > 1) {
					text.Append(DigitsStr[hundreds-1]);
					text.Append(SpaceStr);
					text.Append(HundredStr_Declension_Map[Declension.PluralNominative]);
				} else if (hundreds == 1) {
					text.Append(HundredStr_Declension_Map[Declension.SingularNominative]);
				}
				// A tens word is written for 20 to 90 and for exactly 10; 11 to 19 skip this
				// branch and get one word in the units branch below.
				if ((tens > 1) || ((tens == 1) && (units == 0))) {
					if (text.Length > 0)
						text.Append(SpaceStr);
					text.Append(TensStr[tens-1]);
				}
				if (units > 0) {
					if (text.Length > 0)
						text.Append(SpaceStr);
					// tens == 1 with units > 0 means 11 to 19, and units - 1 indexes into that
					// table: 13 picks _11To19Str[2].
					if (tens == 1)
						text.Append(_11To19Str[units-1]);
					else
						text.Append(DigitsStr[units-1]);
				}
				return text.ToString();
			}
			/// <summary>
			/// Works from the last two digits. A number ending in 1 but not 11 gives
			/// SingularNominative (1, 21, 101). One ending in 2 to 9 but not 12 to 19 gives
			/// PluralNominative (2, 34, 109). Everything else, such as 0, 10, 11 to 19, 20 and 100,
			/// gives PluralGenitive. Negative values throw.
			/// </summary>
			internal static Declension GetNumberDeclension(long number) {
				Guard.ArgumentGreaterOrEqualTo((decimal)number, 0m, "number");
				long previousTens = ((number % 100) / 10);
				long units = (number % 10);
				if ((units == 1) && (previousTens != 1)) {
					return Declension.SingularNominative;
				} else if ((units >= 2) && (previousTens != 1)) {
					return Declension.PluralNominative;
				} else
					return Declension.PluralGenitive;
			}
			/// <summary>
			/// An IFormattable argument gets the format and the current culture, and a null format
			/// gives its default text; any other object gets ToString, and null gives an empty
			/// string.
			/// </summary>
			private string HandleOtherFormats(string format, object arg) {
				if (arg is IFormattable)
					return ((IFormattable)arg).ToString(format, CultureInfo.CurrentCulture);
				else if (arg != null)
					return arg.ToString();
				else
					return string.Empty;
			}
		}
		/// <summary>
		/// Formatter that spells a decimal amount as "words currency-noun two-digit-cents
		/// cents-noun" using the noun maps held by this instance; the static SumToText overloads do
		/// the same work without an instance.
		/// </summary>
		public class SumToTextFormatProvider: IFormatProvider, ICustomFormatter {
			#region Fields

			/// <summary>
			/// Format passes these maps to SumToText, which checks that each one holds all three
			/// forms with non-null values.
			/// </summary>
			private Dictionary<Declension, string> _currencyStr_Declension_Map = null;
			private Dictionary<Declension, string> _centsStr_Declension_Map = null;

			#endregion

			/// <summary>
			/// The default nouns are three Lithuanian declension forms each for the currency and
			/// for the cent word.
			/// </summary>
			public SumToTextFormatProvider() {
				_currencyStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, "Litas"},
					{Declension.PluralNominative, "Litai"},
					{Declension.PluralGenitive, "Litų"}
				};
				_centsStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, "Centas"},
					{Declension.PluralNominative, "Centai"},
					{Declension.PluralGenitive, "Centų"}
				};
			}

			/// <summary>
			/// Runs the default constructor first, then replaces only the cents map with one string
			/// for every form; the currency keeps its default declined forms.
			/// </summary>
			public SumToTextFormatProvider(string declensionInsensitiveCentsStr) : this() {
				_centsStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, declensionInsensitiveCentsStr},
					{Declension.PluralNominative, declensionInsensitiveCentsStr},
					{Declension.PluralGenitive, declensionInsensitiveCentsStr}
				};
			}

			/// <summary>
			/// Replaces both maps built by this(). The cents string comes first here, while the
			/// static SumToText(decimal, string, string) takes the currency string first.
			/// </summary>
			public SumToTextFormatProvider(string declensionInsensitiveCentsStr, string declensionInsensitiveCurrencyStr) : this() {
				_currencyStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, declensionInsensitiveCurrencyStr},
					{Declension.PluralNominative, declensionInsensitiveCurrencyStr},
					{Declension.PluralGenitive, declensionInsensitiveCurrencyStr}
				};
				_centsStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, declensionInsensitiveCentsStr},
					{Declension.PluralNominative, declensionInsensitiveCentsStr},
					{Declension.PluralGenitive, declensionInsensitiveCentsStr}
				};
			}

			#region IFormatProvider Members

			public object GetFormat(Type formatType) {
				if (formatType == typeof(ICustomFormatter))
					return this;
				else
					return null;
			}

			/// <summary>
			/// Only a decimal with format "text" (any case) is spelled; ints, doubles and other
			/// types go to HandleOtherFormats. arg must be non-null because GetType is called on
			/// it.
			/// </summary>
			public string Format(string format, object arg, IFormatProvider formatProvider) {
				if (arg.GetType() != typeof(decimal)) {
					try {
						return HandleOtherFormats(format, arg);
					}
					catch (FormatException e) {
						throw new FormatException(string.Format("The format of '{0}' is invalid.", format), e);
					}
				}
				string uppercase_format = null;
				if (format != null) {
					uppercase_format = format.ToUpper(CultureInfo.InvariantCulture);
				}
				if (uppercase_format != "TEXT") {
					try {
						return HandleOtherFormats(format, arg);
					}
					catch (FormatException e) {
						throw new FormatException(string.Format("The format of '{0}' is invalid.", format), e);
					}
				}
				else
					return SumToText((decimal)arg, _currencyStr_Declension_Map, _centsStr_Declension_Map);
			}

			#endregion

			#region SumToText Methods

			/// <summary>
			/// Wraps the currency word into a map with the same string for all three forms, then
			/// passes the cent word on to be wrapped the same way.
			/// </summary>
			public static string SumToText(decimal number, string declensionInsensitiveCurrencyStr, string declensionInsensitiveCentStr) {
				Dictionary<Declension, string> currencyStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, declensionInsensitiveCurrencyStr},
					{Declension.PluralNominative, declensionInsensitiveCurrencyStr},
					{Declension.PluralGenitive, declensionInsensitiveCurrencyStr}
				};
				return SumToText(number, currencyStr_Declension_Map, declensionInsensitiveCentStr);
			}

			/// <summary>
			/// Whole-number version with no cents part; the currency word is used unchanged
			/// whatever the count.
			/// </summary>
			public static string SumToText(long number, string declensionInsensitiveCurrencyStr) {
				Dictionary<Declension, string> currencyStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, declensionInsensitiveCurrencyStr},
					{Declension.PluralNominative, declensionInsensitiveCurrencyStr},
					{Declension.PluralGenitive, declensionInsensitiveCurrencyStr}
				};
				return SumToText(number, currencyStr_Declension_Map);
			}

			public static string SumToText(decimal number, Dictionary<Declension, string> currencyStr_Declension_Map, string declensionInsensitiveCentStr) {
				Dictionary<Declension, string> centsStr_Declension_Map = new Dictionary<Declension, string>() {
					{Declension.SingularNominative, declensionInsensitiveCentStr},
					{Declension.PluralNominative, declensionInsensitiveCentStr},
					{Declension.PluralGenitive, declensionInsensitiveCentStr}
				};
				return SumToText(number, currencyStr_Declension_Map, centsStr_Declension_Map);
			}

			/// <summary>
			/// The guards run before any conversion, so bad input throws ArgumentException subtypes
			/// before any text is built. Worked example 21.05 with the default nouns: whole part 21
			/// ends in 1 and takes the singular currency noun, and cents 5 take the plural
			/// nominative, giving "dvidešimt vienas Litas 05 Centai".
			/// </summary>
			public static string SumToText(decimal number, Dictionary<Declension, string> currencyStr_Declension_Map, Dictionary<Declension, string> centsStr_Declension_Map) {
				Guard.ArgumentGreaterOrEqualTo(number, 0, "number");
				// A bound of 2^63 keeps the long cast below from overflowing, but the words come
				// from NumberToText, which throws for whole parts of one trillion and above.
				Guard.ArgumentLowerThan(number, 9223372036854775808m, "number");
				// Rejects more than two decimal places, such as 1.234, so the cents computation
				// below is exact; trailing zeros, as in 1.200, pass.
				Guard_FractionContainsUpTo2Digits(number, "number");
				Guard.ArgumentNotNull(currencyStr_Declension_Map, "currencyStr_Declension_Map");
				Guard_DeclensionMapContainsAllRequiredDeclensions(currencyStr_Declension_Map, "currencyStr_Declension_Map");
				Guard.ArgumentNotNull(centsStr_Declension_Map, "centsStr_Declension_Map");
				Guard_DeclensionMapContainsAllRequiredDeclensions(centsStr_Declension_Map, "centsStr_Declension_Map");
				long integer_number = (long)number;
				// number % 1m is the fraction, and times 100 it lies between 0 and 99: 21.05 gives
				// 0.05, which becomes 5.
				int cents = (int)((number % 1m) * 100m);
				Declension declension1 = IntToTextFormatProvider.GetNumberDeclension(integer_number);
				string currency_str = currencyStr_Declension_Map[declension1];
				Declension declension2 = IntToTextFormatProvider.GetNumberDeclension(cents);
				string cents_str = centsStr_Declension_Map[declension2];
				// {0:text} is spelled by IntToTextFormatProvider; {2:00} is not "text", so the
				// provider falls back to int formatting and pads the cents to two digits. A zero
				// whole part reads "nulis".
				return string.Format(new IntToTextFormatProvider(), "{0:text} {1} {2:00} {3}", integer_number, currency_str, cents, cents_str);
			}

			/// <summary>
			/// Checks only the lower bound itself; NumberToText enforces the upper limit of one
			/// trillion when {0:text} is formatted.
			/// </summary>
			public static string SumToText(long number, Dictionary<Declension, string> currencyStr_Declension_Map) {
				Guard.ArgumentGreaterOrEqualTo((decimal)number, 0m, "number");
				Guard.ArgumentNotNull(currencyStr_Declension_Map, "currencyStr_Declension_Map");
				Guard_DeclensionMapContainsAllRequiredDeclensions(currencyStr_Declension_Map, "currencyStr_Declension_Map");
				Declension declension = IntToTextFormatProvider.GetNumberDeclension(number);
				string currency_str = currencyStr_Declension_Map[declension];
				return string.Format(new IntToTextFormatProvider(), "{0:text} {1}", number, currency_str);
			}

			#endregion
			#region Guard Methods

			/// <summary>
			/// Missing keys and null values both raise ArgumentException (ArgumentNullException
			/// derives from it) naming the map, so the dictionary lookups in SumToText cannot fail.
			/// Empty strings pass.
			/// </summary>
			private static void Guard_DeclensionMapContainsAllRequiredDeclensions(Dictionary<Declension, string> declension_Map, string argumentName) {
				if (!declension_Map.ContainsKey(Declension.SingularNominative)) throw new ArgumentException("", argumentName);
				if (!declension_Map.ContainsKey(Declension.PluralNominative)) throw new ArgumentException("", argumentName);
				if (!declension_Map.ContainsKey(Declension.PluralGenitive)) throw new ArgumentException("", argumentName);
				Guard.ArgumentNotNull(declension_Map[Declension.SingularNominative], argumentName);
				Guard.ArgumentNotNull(declension_Map[Declension.PluralNominative], argumentName);
				Guard.ArgumentNotNull(declension_Map[Declension.PluralGenitive], argumentName);
			}

			/// <summary>
			/// The remainder after dividing by 0.01 is zero for 2.50 or 3 and non-zero for 2.505,
			/// which is rejected.
			/// </summary>
			private static void Guard_FractionContainsUpTo2Digits(decimal number, string argumentName) {
				if ((number % 0.01m) != 0m) throw new ArgumentOutOfRangeException("", argumentName);
			}

			/// <summary>
			/// Same fallback as in IntToTextFormatProvider: IFormattable gets the format and the
			/// current culture, other objects get ToString, and null gives an empty string.
			/// </summary>
			private string HandleOtherFormats(string format, object arg) {
				if (arg is IFormattable)
					return ((IFormattable)arg).ToString(format, CultureInfo.CurrentCulture);
				else if (arg != null)
					return arg.ToString();
				else
					return string.Empty;
			}

			#endregion
		}
		
		/// <summary>
		/// Encodes the raw UTF-16 bytes, which stringFromBase64String reverses with
		/// Encoding.Unicode; on little-endian hardware "A" becomes bytes 41 00, which encode as
		/// "QQA=".
		/// </summary>
		public static string stringToBase64String(string s) {
            byte[] b = stringToByteArray(s);
            return Convert.ToBase64String(b);
        }
        /// <summary>
        /// Input that is not valid Base64 throws FormatException from Convert.
        /// </summary>
        public static string stringFromBase64String(string s) {
            byte[] b = Convert.FromBase64String(s);
            return System.Text.Encoding.Unicode.GetString(b);
        }
		/// <summary>
		/// Serializes with XmlSerializer for the object's runtime type, then reparses the text with
		/// XDocument because its ToString returns an indented form, without the XML declaration.
		/// With encodeAsHtmlBlock the text is HTML-encoded and wrapped in pre tags so it can be
		/// shown on a page.
		/// </summary>
		public static string SerializeObjectToFormattedXml(object o, bool encodeAsHtmlBlock) {
            StringBuilder sb = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(sb);
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(o.GetType());
            xs.Serialize(writer, o);
            System.Xml.Linq.XDocument xIndented = System.Xml.Linq.XDocument.Parse(sb.ToString());
            return (encodeAsHtmlBlock ? "<pre>" : "") + (encodeAsHtmlBlock ? System.Web.HttpUtility.HtmlEncode(xIndented.ToString()) : xIndented.ToString()) + (encodeAsHtmlBlock ? "</pre>" : "");
        }
		/// <summary>
		/// Reads the XML text and a type name for keyName from syrevikData, finds that name among
		/// the nested types of syrevik.types.Types, and deserializes the XML into that type. A null
		/// keyName is queried as an empty string.
		/// </summary>
		public static object DeserializeObjectFromDatabase(Db db, string keyName) {
			string selectSyrevikDataSql = "SELECT value,dotNetType FROM syrevikData WHERE keyName = @keyName";
			SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@keyName", keyName ?? string.Empty) };
			// Passing the key as the @keyName parameter keeps it out of the SQL text.
			List<object[]> data = db.ExecuteSqlWithMultipleResults(selectSyrevikDataSql, parameters);
			// Only data[0] is used: no rows throws ApplicationException, and if several rows share
			// the key, the later ones are ignored.
			if (data.Count() < 1) throw new ApplicationException(string.Format("No object '{0}' in database", keyName));
			if (data[0].Length < 2) throw new ApplicationException("Select does not returned 2 columns");
			object o;
			var serializedObject = new StringReader((string)data[0][0]);
			// GetNestedType matches only public nested types by simple name; an unknown name
			// yields null, and the XmlSerializer constructor then throws.
			Type t = typeof(syrevik.types.Types).GetNestedType((string)data[0][1]);
			System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(t);
			o = xs.Deserialize(serializedObject);
			serializedObject.Close();
			return o;
		}
		/// <summary>
		/// Adds the folder's contents and saves the archive inside that same folder as zipName,
		/// joining the path with a backslash; Save writes its temporary files to the system temp
		/// path.
		/// </summary>
		public static void ZipFolder(string folder, string zipName) {
            Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile();
            zip.TempFileFolder = System.IO.Path.GetTempPath();
            zip.AddDirectory(folder);
            zip.Save(folder + @"\" + zipName);
            zip.Dispose();
        }
		/// <summary>
		/// Extracts every entry under toFolder and overwrites existing files without asking; the
		/// finally block disposes the archive even when extraction throws.
		/// </summary>
		public static void UnZip(string toFolder, string zipName) {
            Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipName);
            try {
                foreach (Ionic.Zip.ZipEntry e in zip) {
                    e.Extract(toFolder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
            } finally {
                zip.Dispose();
            }
        }
		/// <summary>
		/// Opens any .config file, takes a section's raw XML and maps each child element's first
		/// attribute to its second, so &lt;add key="a" value="b"/&gt; gives a -&gt; b. Children
		/// with fewer than two attributes, and text or comment nodes (whose Attributes is null),
		/// are skipped; a repeated key makes Dictionary.Add throw.
		/// </summary>
		public static Dictionary<string, string> GetSectionInAnyConfigFile(string section, string filePath) {
			XmlDocument xdoc = new XmlDocument();
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            var configMap = new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = filePath };
            var configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(configMap, System.Configuration.ConfigurationUserLevel.None);
            string xml_formatted = configuration.GetSection(section).SectionInformation.GetRawXml();
            xdoc.LoadXml(xml_formatted);
            // The first child of the loaded document is taken as the section element whose
            // children are read.
            XmlNode sectionNode = xdoc.ChildNodes[0];
            foreach (XmlNode xNodo in sectionNode.Cast<XmlNode>().Where(xNodo => xNodo.Attributes != null && xNodo.Attributes.Count > 1)) {
                keyValues.Add(xNodo.Attributes[0].Value, xNodo.Attributes[1].Value);
            }
            return keyValues;
        }
        /// <summary>
        /// Returns true unconditionally, so GetConnectionStringKeyForBuild always yields
        /// "connectionString_DEBUG" and GetConnectionStringDecyphered always returns its input
        /// unchanged.
        /// </summary>
        public static bool IsDebugMode() {
            return true;
        }

        public static string GetConnectionStringKeyForBuild() {
            return "connectionString_" + (IsDebugMode() ? "DEBUG" : "RELEASE");
        }
        /// <summary>
        /// When IsDebugMode is false, the input must be in StringCipher.Encrypt's output format, an
        /// 8-character password prefix followed by Base64 ciphertext.
        /// </summary>
        public static string GetConnectionStringDecyphered(string encypheredConnStr) {
            if (Utils.IsDebugMode()) return encypheredConnStr;
            return Utils.StringCipher.Decrypt(encypheredConnStr);
        }
        public static long ipToInt(string addr) {
			return (uint)System.Net.IPAddress.NetworkToHostOrder(System.BitConverter.ToInt32(System.Net.IPAddress.Parse(addr).GetAddressBytes(), 0));
        }
        /// <summary>
        /// Passes the number as decimal text to IPAddress.Parse and returns the parsed address in
        /// its standard text form.
        /// </summary>
        public static string ipToAddr(long address) {
            return System.Net.IPAddress.Parse(address.ToString()).ToString();
        }
        /// <summary>
        /// Returns the RIPEMD-160 digest, 20 bytes, as 40 uppercase hex characters.
        /// FileShare.ReadWrite lets the file be read while other processes hold it open for
        /// writing.
        /// </summary>
        public static string computeFileHash(System.IO.FileInfo fi) {
			RIPEMD160 ripemd160 = RIPEMD160.Create();
			System.IO.FileStream file = fi.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            file.Position = 0;
            byte[] retVal = ripemd160.ComputeHash(file);
            file.Close();
            return System.BitConverter.ToString(retVal).Replace("-", ""); // Hex
        }
        /// <summary>
        /// Chains the digest rounds times over raw bytes, not hex. With 0 or fewer rounds the loop
        /// never runs and the hex of the string's UTF-16 bytes is returned; with 2 rounds it is the
        /// digest of the first digest.
        /// </summary>
        public static string computeStringHash(string value, int rounds) {
            RIPEMD160 ripemd160 = RIPEMD160.Create();
            byte[] retVal = stringToByteArray(value);
            for (int i = 0; i < rounds; i++) retVal = ripemd160.ComputeHash(retVal);
            return System.BitConverter.ToString(retVal).Replace("-", ""); // Hex
        }
        /// <summary>
        /// Copies each char's memory directly, two bytes per char in platform byte order, which on
        /// little-endian hardware matches Encoding.Unicode and adds no byte-order mark; a null
        /// string throws.
        /// </summary>
        private static byte[] stringToByteArray(string str) {
            byte[] data = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, data, 0, data.Length);
            return data;
        }
        
		/// <summary>
		/// Four bytes from the OS random generator are reinterpreted as an int, so any value is
		/// possible, negatives included.
		/// </summary>
		public static int cryptographicallyStrongRandomInteger() {
            var intBytes = new byte[4];
            var rnd = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rnd.GetBytes(intBytes);
            return BitConverter.ToInt32(intBytes, 0);
        }
        /// <summary>
        /// Encrypt returns 8 Base64 characters holding its password followed by the Base64
        /// ciphertext; Decrypt splits its input at that fixed offset, so the two methods must keep
        /// the same password length.
        /// </summary>
        public static class StringCipher {
            // This constant is used to determine the keysize of the encryption algorithm in bits.
            // We divide this by 8 within the code below to get the equivalent number of bytes.
            private const int keysize = 256;
            // Initialization vector for the cipher.
            private const string initVector = "tu89geji340t89u2";

            /// <summary>
            /// A new random password for each call means the same text encrypts differently each
            /// time. Its 3 chars become 6 UTF-16 bytes, which encode to exactly 8 Base64 characters
            /// with no padding; Decrypt depends on that count.
            /// </summary>
            public static string Encrypt(string plainText) {
                // Dynamically and cryptographically randomly generated password
                string password = Utils.GetRandomString(3);

                // The constant's 16 bytes match the default 128-bit Rijndael block; Decrypt reads
                // them with ASCII, which gives the same bytes as long as the constant stays ASCII.
                byte[] initVectorBytes = System.Text.Encoding.UTF8.GetBytes(initVector);

                // Convert our plaintext into a byte array.
                // Let us assume that the original plaintext string was UTF8-encoded.
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

                // First, we must create a password, from which the key will be derived.

                PasswordDeriveBytes symmetricKey = new PasswordDeriveBytes(password, null);

                // Use the password to generate pseudo-random bytes for the encryption
                // key. Specify the size of the key in bytes (instead of bits).
                byte[] keyBytes = symmetricKey.GetBytes(keysize / 8);

                // Create uninitialized Rijndael encryption object.
                RijndaelManaged symmetricKeyEncrypt = new RijndaelManaged();

                // It is reasonable to set encryption mode to Cipher Block Chaining
                // (CBC). Use default options for other symmetric key parameters.
                symmetricKeyEncrypt.Mode = CipherMode.CBC;

                // Generate encryptor from the existing key bytes and initialization 
                // vector. Key size will be defined based on the number of the key 
                // bytes.
                ICryptoTransform encryptor = symmetricKeyEncrypt.CreateEncryptor(keyBytes, initVectorBytes);

                // Define memory stream which will be used to hold encrypted data.
                MemoryStream memoryStream = new MemoryStream();

                // Define cryptographic stream (always use Write mode for encryption).
                CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                // Start encrypting.
                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

                // Finish encrypting.
                cryptoStream.FlushFinalBlock();

                // Convert our encrypted data from a memory stream into a byte array.
                byte[] cipherTextBytes = memoryStream.ToArray();

                // Close both streams.
                memoryStream.Close();
                cryptoStream.Close();

                // Convert password and encrypted data into base64-encoded strings.
                byte[] passwordBytes = stringToByteArray(password);
                // The password bytes come from stringToByteArray, which is why Decrypt decodes the
                // prefix with Encoding.Unicode.
                string passwordBase64 = Convert.ToBase64String(passwordBytes);
                string cipherTextBase64 = Convert.ToBase64String(cipherTextBytes);
                return passwordBase64 + cipherTextBase64;
            }

            /// <summary>
            /// Reverses Encrypt by splitting off the password prefix, deriving the same 32-byte key
            /// from it with the same IV, and decrypting the rest.
            /// </summary>
            public static string Decrypt(string cipherText) {
                // PASSWORD
                string passwordUnicode = System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(cipherText.Substring(0, 8)));
                cipherText = cipherText.Substring(8);

                // Convert our ciphertext into a byte array.
                byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
                // Throws FormatException if the remainder after the prefix is not valid Base64.
                byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

                // First, we must create a password, from which the key will be 
                // derived.
                PasswordDeriveBytes symmetricKey = new PasswordDeriveBytes(passwordUnicode, null);

                // Use the password to generate pseudo-random bytes for the encryption
                // key. Specify the size of the key in bytes (instead of bits).
                byte[] keyBytes = symmetricKey.GetBytes(keysize / 8);

                RijndaelManaged symmetricKeyDecrypt = new RijndaelManaged();

                // It is reasonable to set encryption mode to Cipher Block Chaining
                // (CBC). Use default options for other symmetric key parameters.

                symmetricKeyDecrypt.Mode = CipherMode.CBC;
                // Generate decryptor from the existing key bytes and initialization 
                // vector. Key size will be defined based on the number of the key 
                // bytes.

                ICryptoTransform decryptor = symmetricKeyDecrypt.CreateDecryptor(keyBytes, initVectorBytes);

                // Define memory stream which will be used to hold encrypted data.
                MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

                // Define cryptographic stream (always use Read mode for decryption).

                CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                // Since at this point we don't know what the size of decrypted data
                // will be, allocate the buffer long enough to hold ciphertext;
                // plaintext is never longer than ciphertext.

                byte[] plainTextBytes = new byte[cipherTextBytes.Length];

                // Start decrypting.

                int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                // Close both streams.
                memoryStream.Close();

                cryptoStream.Close();

                // Convert decrypted data into a string.
                // Let us assume that the original plaintext string was UTF8-encoded.
                string plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

                // Return decrypted string.
                return plainText;
            }
        }
		
		/// <summary>
		/// Picks each character independently from the 62 letters and digits. Length 0 gives an
		/// empty string, and a negative length throws ArgumentOutOfRangeException from
		/// Enumerable.Repeat. Seeding Random from the OS generator keeps calls made in quick
		/// succession from sharing a sequence.
		/// </summary>
		public static string GetRandomString(int length) {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            var random = new Random(Utils.cryptographicallyStrongRandomInteger());
            return new string(Enumerable.Repeat(chars, length).Select(s => s[random.Next(s.Length)]).ToArray());
        }
		/// <summary>
		/// Accepts only the ASCII digits 0 to 9; an empty string returns true, and a null string
		/// throws when enumerated.
		/// </summary>
		public static bool IsDigitsOnly(string str) {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
        /// <summary>
        /// IsMatch succeeds on a match anywhere in the text unless the pattern is anchored: \d+
        /// matches "a1", so use ^ and $ to test the whole string. An invalid pattern throws
        /// ArgumentException.
        /// </summary>
        public static bool isExpressionValid(string expression, string regExpValidation) {
            System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(regExpValidation);
            return rx.IsMatch(expression);
        }
	}
}
