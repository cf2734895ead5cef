/*
 * Decodes UTF-8 JSON bytes into nested ArrayDict objects, List<object> arrays, strings, longs,
 * doubles and booleans, with null for JSON null and for input that ends early. Json.Deserialize
 * hands the bytes to a fresh Parser, which walks them once with a single cursor. NextToken peeks
 * at the next non-whitespace byte, and ParseByToken sends it to ParseObject, ParseArray,
 * ParseString or ParseNumber; objects and arrays recurse back through the same dispatch. Strings
 * are unescaped inside the input array, so the caller's bytes are changed afterwards. Object keys
 * pass through a small recency cache, so a key that repeats returns the same string object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SmallerJSON
{
	public static class Json
	{
		public static object Deserialize(byte[] json)
		{
			if (json == null)
				return null;
			// Each call builds a new Parser, so the key cache only spans one document.
			return Parser.Parse(json);
		}


		// A render time optimization for strings -
		//  Built on the observation that many of the strings that get passed into the parser class are likely identical
		//  We keep references to all of the strings created by the parser and check if new parses match any of the
		//  existing strings.
		//
		//  If the characters are identical we simply pass back the old string rather than creating a new string object.
		//
		//  This kind of optimization works best on mobile, because the consistent reuse of objects means that we avoid
		//  allocating new objects all the time, which the GC has some issues with.
		
		// We are using an ordered array rather than a dictionary because it's actually faster! How's that for unintuitive...?
		struct StringCacheEntry
		{
			/// <summary>
			/// Points into the buffer being parsed. Unescaping only writes at or after the current
			/// string's start, so slices cached earlier keep their bytes for the rest of the parse.
			/// </summary>
			public StringSlice key;
			public string result;
			public int counter; //<-- this let's us track how recent this string was encountered - later entries are more likely to be retrieved
		}

		// We use a StringSlice to store the original character range to avoid creating unnecessary string objects for
		//  comparisons.
		struct StringSlice : IEquatable<StringSlice>
		{
			public readonly byte[] array;
			public readonly int start;
			public readonly int length;
			/// <summary>
			/// Only picks the decoder in ToString. Equals ignores it and compares raw bytes.
			/// </summary>
			readonly bool ascii;

			public StringSlice(byte[] array, int start, int length, bool ascii)
			{
				this.array = array;
				this.start = start;
				this.length = length;
				this.ascii = ascii;
			}

			// Equals gets called very often, so it's worth optimising
			public bool Equals(StringSlice other)
			{
				// Checking length first also rejects cache slots that were never filled (null
				// array, length 0) without touching their array, because ParseString never builds
				// a zero-length slice.
				if (length != other.length)
				{
					return false;
				}

				for (int i=0;i<length;++i)
				{
					if (array[start+i] != other.array[other.start+i])
					{
						return false;
					}
				}

				return true;
			}		

			public override string ToString()
			{
				var encoding = ascii ? Encoding.ASCII : Encoding.UTF8;
				return encoding.GetString(array,start,length);
			}
		}

		/// <summary>
		/// Holds the cursor _pos into _bytes. Each parse method starts with _pos on its value's
		/// first byte ('{', '[', '"', '-' or a digit) and leaves _pos just past what it consumed.
		/// </summary>
		sealed class Parser : IDisposable
		{
			enum TOKEN
			{
				NONE,
				CURLY_OPEN,
				CURLY_CLOSE,
				SQUARED_OPEN,
				SQUARED_CLOSE,
				COLON,
				COMMA,
				STRING,
				NUMBER,
				TRUE,
				FALSE,
				NULL
			}
			
			// To reduce garbage collection we store a set of common strings
			//  Overwriting older, unused strings if necessary
			const int STRING_CACHE_MAX = 20;

			byte[] _bytes;
			int _pos;
			/// <summary>
			/// The slots start zeroed with counter 0, so the first 20 distinct keys fill empty
			/// slots before any real entry is evicted.
			/// </summary>
			StringCacheEntry[] _stringCache = new StringCacheEntry[STRING_CACHE_MAX];
			/// <summary>
			/// Grows by one on every cache hit or insert, so a higher counter means more recently
			/// used.
			/// </summary>
			int _stringCacheCounter = 0;

			Parser(byte[] jsonBytes)
			{
				_bytes = jsonBytes;
			}

			public static bool IsWhiteSpace(byte c)
			{
				return c == ' ' || c == '\t' || c == '\n' || c == '\r';
			}

			public static object Parse(byte[] jsonBytes)
			{
				// Dispose only drops the buffer reference. Strings in the result were already
				// built from it, so the returned tree stays valid.
				using (var instance = new Parser(jsonBytes))
				{
					return instance.ParseValue();
				}
			}

			public void Dispose()
			{
				_bytes = null;
				_pos = 0;
			}

			IDictionary<string, object> ParseObject()
			{
				// We expect this to contain a small number of elents so we opt for the ArrayDict class that uses less memory,
				// but has slower access times.
				var table = new ArrayDict();

				// ditch opening brace
				++_pos;

				// { }
				while (true)
				{
					// NextToken has already consumed commas and '}', but it leaves '"' and ':' for
					// this method to step past.
					var token = NextToken();

					// The input ended before the closing brace, so the whole object comes back as
					// null rather than partly filled.
					if (token == TOKEN.NONE)
						return null;
					if (token == TOKEN.COMMA)
						continue;

					if (token == TOKEN.CURLY_CLOSE)
					{
						return table;
					}

					// name
					string name = ParseString(true);
					if (name == null)
					{
						return null;
					}

					// :
					if (NextToken() != TOKEN.COLON)
					{
						// A key with no colon after it makes the object null.
						return null;
					}
					// ditch the colon
					++_pos;

					// value
					table.AddUnchecked(name, ParseValue());
				}
			}

			/// <summary>
			/// Least-recently-used lookup over a fixed array of 20. On a hit, the entry's counter
			/// is bumped. On a miss, the slot with the lowest counter is overwritten. Example: with
			/// slots holding counters 1..20, a new key replaces the counter-1 slot and receives
			/// counter 21.
			/// </summary>
			string StringFromCache(StringSlice slice)
			{
				// Notice how we're checking a known small fixed size array.
				int cacheLength = _stringCache.Length;

				// simple linear search - this is pretty quick on memory-contiguous data
				// we track the lowest counter entry as we go, in case we fail to find an existing matching string
				int lowEntryCounter = int.MaxValue;
				int lowEntryIndex = 0;

				for (int i=0;i<cacheLength;++i)
				{
					if (slice.Equals( _stringCache[i].key ))
					{
						// FOUND!	Woo! We no longer need to allocate memory for this string
						_stringCache[i].counter = ++_stringCacheCounter;	// <-- update the counter so it's the most recent cached item again
						return _stringCache[i].result;
					}

					// Not matching? Check the counter for lowest result (for use if we don't get a hit at the end)
					int counter = _stringCache[i].counter;
					// The comparison is strict, so among equal counters (such as several empty
					// slots at 0) the first one found is reused.
					if (counter < lowEntryCounter)
					{
						lowEntryCounter = counter;
						lowEntryIndex = i;
					}
				}

				// no existing entry, create a new string object
				string result = slice.ToString();

				// Save the string off in the cache (overwrite existing cached string)
				_stringCache[lowEntryIndex].key = slice;
				_stringCache[lowEntryIndex].result = result;
				_stringCache[lowEntryIndex].counter = ++_stringCacheCounter;

				// we're done
				return result;
			}

			/// <summary>
			/// Commas are skipped and a stray colon gives null. Any other token is parsed as an element through ParseByToken,
			/// because NextToken has already peeked it; for example, [1,"a"] yields a list holding
			/// 1L and "a". An array cut off before ']' comes back as null.
			/// </summary>
			List<object> ParseArray()
			{
				List<object> array = new List<object>();

				// ditch opening bracket
				++_pos;
				bool parsing = true;
				while (parsing)
				{
					TOKEN token = NextToken();
					switch (token)
					{
						case TOKEN.NONE:
							return null;
						case TOKEN.COMMA:
							break;
						case TOKEN.SQUARED_CLOSE:
							parsing = false;
							break;
						case TOKEN.COLON:
							return null;
						default:
							object value = ParseByToken(token);

							array.Add(value);
							break;
					}
				}

				return array;
			}

			object ParseValue()
			{
				TOKEN token = NextToken();
				return ParseByToken(token);
			}

			object ParseByToken(TOKEN token)
			{
				// Tokens that cannot start a value (NONE, COLON, COMMA and the closers) fall
				// through to null.
				switch (token)
				{
					case TOKEN.STRING:
						return ParseString(false);
					case TOKEN.NUMBER:
						return ParseNumber();
					case TOKEN.CURLY_OPEN:
						return ParseObject();
					case TOKEN.SQUARED_OPEN:
						return ParseArray();
					case TOKEN.TRUE:
						return true;
					case TOKEN.FALSE:
						return false;
					case TOKEN.NULL:
						return null;
				}
				return null;
			}

			/// <summary>
			/// Unescapes in place. Read position _pos and write position write both start after the
			/// opening quote, and write never passes _pos because each escape consumes at least as
			/// many bytes as it writes. For example, the bytes a\"b compact to a"b at start.
			/// </summary>
			string ParseString(bool useCache)
			{
				++_pos;

				int start = _pos;
				int write = _pos;
				bool ascii = true;

				bool parsing = true;
				while (parsing)
				{
					// A string with no closing quote ends at the buffer end and keeps whatever was
					// collected.
					if (_pos >= _bytes.Length)
					{
						parsing = false;
						break;
					}

					byte c = _bytes[_pos++];
					// Any byte with the high bit set is part of a multi-byte UTF-8 sequence, so
					// this string must be decoded as UTF-8.
					if ((c&128) != 0)
					{
						ascii = false;
					}

					switch (c)
					{
						case (byte)'"':
							parsing = false;
							break;
						case (byte)'\\':
						{
							if (_pos >= _bytes.Length)
							{
								parsing = false;
								break;
							}
							byte c2 = _bytes[_pos++];
							
							switch (c2)
							{
								case (byte)'"':
								case (byte)'\\':
								case (byte)'/':
									_bytes[write++] = c2;
									break;
								case (byte)'b':
									_bytes[write++] = (byte)'\b';
									break;
								case (byte)'f':
									_bytes[write++] = (byte)'\f';
									break;
								case (byte)'n':
									_bytes[write++] = (byte)'\n';
									break;
								case (byte)'r':
									_bytes[write++] = (byte)'\r';
									break;
								case (byte)'t':
									_bytes[write++] = (byte)'\t';
									break;
								case (byte)'u':
								{
									ascii = false;
									// turn the next 4 characters into an unsigned integer
									if (_pos+3 >= _bytes.Length)
									{
										// Fewer than four hex digits remain, so parsing stops
										// without writing anything for this escape.
										parsing = false;
										break;
									}

									uint codePoint = 0;
									// Builds the value most significant digit first. For example,
									// 00e9 gives 0x0, 0x0, 0xE, then 0xE9.
									for (int i = 0; i < 4; ++i)
									{
										byte digit = _bytes[_pos++];
										uint digitValue = (uint)ParseHexByte(digit);

										if (i > 0)
										{
											codePoint <<= 4;
										}

										codePoint += digitValue;
									}

									// A high surrogate followed by an escaped low surrogate forms one code point.
									if (codePoint >= 0xD800 && codePoint <= 0xDBFF && _pos + 5 < _bytes.Length
									    && _bytes[_pos] == '\\' && _bytes[_pos + 1] == 'u')
									{
										uint low = 0;
										for (int i = 2; i < 6; ++i)
										{
											low = (low << 4) + (uint)ParseHexByte(_bytes[_pos + i]);
										}
										if (low >= 0xDC00 && low <= 0xDFFF)
										{
											codePoint = 0x10000 + ((codePoint - 0xD800) << 10) + (low - 0xDC00);
											_pos += 6;
										}
									}

									// convert the four digit unicode value to UTF8
									write = WriteUtf8(codePoint, write);
								}
								break;
							}
						}
						break;

						default:
							_bytes[write++] = c;
							break;
					}
				}

				// Zero length entry? It's an empty string, early out.
				if (write == start)
					return string.Empty; 

				// Set up a slice to represent the range of characters for the string
				StringSlice slice = new StringSlice( _bytes, start, write-start, ascii);

				// Object keys can take advantage of the cache,
				// Object values are parsed as CS object, and shouldn't be cached.
				if (useCache)
				{
					// Only keys use the cache; values always get a fresh string.
					return StringFromCache(slice);
				}

				// We need a new string not in the cache
				return slice.ToString();
			}

			int WriteUtf8(uint codePoint, int startIndex)
			{
				int index = startIndex;
				if (codePoint < 0x80)	// codepoint Unicode to 1 byte UTF-8
				{
					_bytes[index++] = (byte)(codePoint);
				}
				else if (codePoint <= 0x07FF) // codepoint Unicode to 2 byte UTF-8
				{
					// upper 5 bit
					_bytes[index++] = (byte)((byte)(codePoint >> 6) + 0xc0);
					// lower 6 bit
					_bytes[index++] = (byte)((codePoint & 0x3f) + 0x80);
				}
				else if (codePoint <= 0xFFFF) // codepoint Unicode to 3 byte UTF-8
				{
					// upper 4 bit
					_bytes[index++] = (byte)((codePoint >> 12) + 0xe0);
					// middle 6 bit
					_bytes[index++] = (byte)(((codePoint >> 6) & 0x3f) + 0x80);
					// lower 6 bit
					_bytes[index++] = (byte)((codePoint & 0x3f) + 0x80);
				}
				else if (codePoint <= 0x10FFFF) // codepoint Unicode to 4 byte UTF-8
				{
					// upper 3 bit
					_bytes[index++] = (byte)((codePoint >> 18) + 0xf0);
					// middle 6 bit
					_bytes[index++] = (byte)(((codePoint >> 12) & 0x3f) + 0x80);
					_bytes[index++] = (byte)(((codePoint >> 6) & 0x3f) + 0x80);
					// lower 6 bit
					_bytes[index++] = (byte)((codePoint & 0x3f) + 0x80);
				}
				return index;
			}

			// deserialize hex to int (range 0 - 15, 0 if byte invalid) 
			static int ParseHexByte(byte hexByte)
			{
				if (hexByte >= '0' && hexByte <= '9')
				{
					return hexByte - '0';
				}
				else if (hexByte >= 'a' && hexByte <= 'f')
				{
					return 10 + hexByte - 'a';
				}
				else if (hexByte >= 'A' && hexByte <= 'F')
				{
					return 10 + hexByte - 'A';
				}
				return 0;
			}

			/// <summary>
			/// Reads an optional leading minus, then a run of digits and . e E + - characters. For
			/// example, -42 comes back as long -42, and 1.5e3 comes back as double 1500.
			/// </summary>
			object ParseNumber()
			{
				bool negative = false;
				bool floatingPoint = false;
				if (PeekByte() == '-')
				{
					++_pos; // ditch '-'
					negative = true;
				}

				int numberStart = _pos;
				if (numberStart >= _bytes.Length)
					return null;

				while (_pos < _bytes.Length)
				{
					byte c = PeekByte();
					if (c >= '0' && c <= '9')
					{
						++_pos; // ditch digit
						continue;
					}
					// Any of these characters, including a sign after the first digit, forces the
					// double path.
					if (c == '.' || c == 'e' || c == 'E' || c == '+' || c == '-')
					{
						floatingPoint = true;
						++_pos; // ditch char
						continue;
					}

					// Not a valid character for a number, bail out of the loop
					break;
				}

				if (floatingPoint)
				{
					// floating point - parse from string - a bit slower, but not a common enough to worry about
					var str = System.Text.Encoding.ASCII.GetString(_bytes, numberStart, _pos - numberStart);
					double d;
					// If the text does not parse, for example 1.2.3, TryParse leaves d at 0.
					double.TryParse(str,
						NumberStyles.Any,
						System.Globalization.CultureInfo.InvariantCulture,
						out d);
					if (negative)
						d = -d;

					return d;
				}
				else
				{
					// handle int parsing ourselves, skipping string creation
					long n = _bytes[numberStart] - '0';
					// Accumulates digit by digit: for 123, n goes 1, 12, 123.
					try
					{
						for (int i=numberStart+1;i<_pos;++i)
						{
							n = checked(n * 10 + (_bytes[i] - '0'));
						}
					}
					catch (OverflowException)
					{
						// Too large for a long: values that fit come back as ulong, anything bigger as double.
						var digits = Encoding.ASCII.GetString(_bytes, numberStart, _pos - numberStart);
						ulong u;
						if (!negative && ulong.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out u))
							return u;
						double big;
						double.TryParse(digits, NumberStyles.Any, CultureInfo.InvariantCulture, out big);
						return negative ? -big : big;
					}
					if (negative)
						n = -n;

					// Integers that fit are returned as a boxed long, never as an int.
					return n;
				}
			}

			/// <summary>
			/// Skips only space, tab, newline and carriage return.
			/// </summary>
			void EatWhitespace()
			{
				while (_pos < _bytes.Length)
				{
					if (!IsWhiteSpace(_bytes[_pos]) )
						break;

					++_pos;
				}
			}

			byte PeekByte()
			{
				return _bytes[_pos];
			}

			byte NextByte()
			{
				return _bytes[_pos++];
			}

			/// <summary>
			/// Matches the literal and consumes it only on success. The length check keeps the
			/// indexing in bounds near the end of the buffer.
			/// </summary>
			bool ReadFalse()
			{
				if (_bytes.Length - _pos < 5)
				{
					return false;
				}
				bool success = (_bytes[_pos] == 'f'
				                && _bytes[_pos + 1] == 'a'
				                && _bytes[_pos + 2] == 'l'
				                && _bytes[_pos + 3] == 's'
				                && _bytes[_pos + 4] == 'e');

				if (success)
				{
					_pos += 5;
				}
				return success;
			}

			bool ReadTrue()
			{
				if (_bytes.Length - _pos < 4)
				{
					return false;
				}

				bool success = (_bytes[_pos] == 't'
				                && _bytes[_pos + 1] == 'r'
				                && _bytes[_pos + 2] == 'u'
				                && _bytes[_pos + 3] == 'e');

				if (success)
				{
					_pos += 4;
				}
				return success;
			}

			bool ReadNull()
			{
				if (_bytes.Length - _pos < 4)
				{
					return false;
				}

				bool success = (_bytes[_pos] == 'n'
				                && _bytes[_pos + 1] == 'u'
				                && _bytes[_pos + 2] == 'l'
				                && _bytes[_pos + 3] == 'l');

				if (success)
				{
					_pos += 4;
				}

				return success;
			}

			TOKEN NextToken()
			{
				EatWhitespace();

				if (_pos >= _bytes.Length)
					return TOKEN.NONE;

				byte c = PeekByte();
				switch (c)
				{
					case  (byte)'{': return TOKEN.CURLY_OPEN;
					// Closers and commas are consumed here. Openers, the quote, the colon and
					// number starts are left in place for the method that handles them.
					case  (byte)'}': ++_pos; return TOKEN.CURLY_CLOSE;
					case  (byte)'[': return TOKEN.SQUARED_OPEN;
					case  (byte)']': ++_pos; return TOKEN.SQUARED_CLOSE;
					case  (byte)',': ++_pos; return TOKEN.COMMA;
					case  (byte)'"': return TOKEN.STRING;
					case  (byte)':': return TOKEN.COLON;
					case (byte)'-': case (byte)'0': case (byte)'1': case (byte)'2': case (byte)'3': case (byte)'4':
					case (byte)'5': case (byte)'6': case (byte)'7': case (byte)'8': case (byte)'9':
						return TOKEN.NUMBER;
				}

				// Literals are tried only after the single-byte switch. Any other byte gives NONE,
				// which callers treat as malformed input.
				if (ReadFalse())
					return TOKEN.FALSE;
				if (ReadTrue())
					return TOKEN.TRUE;
				if (ReadNull())
					return TOKEN.NULL;

				return TOKEN.NONE;
			}
		}
	}
}
