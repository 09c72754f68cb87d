/*
 * Converts JSON text into plain .NET values and back. Deserialize hands the text to a Parser,
 * whose NextToken property peeks at the next significant character so the matching Parse method
 * can read the value; objects and arrays recurse through ParseByToken. Parse errors set the shared
 * failed flag, and Deserialize turns a set flag or leftover text into null. Serialize walks values
 * recursively into one StringBuilder and picks the JSON form by runtime type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TelteLor.MiniJSON
{
	// JSON text to JsonDic / List<object> / string / long / double / bool / null, and back.
	public static class Json
	{
		// Returns null when the text is not well-formed JSON.
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			using (Parser p = new Parser(json))
			{
				object ret = p.ParseValue();
				// Leftover text fails the parse: for "1 2" NextToken sees a NUMBER rather than
				// NONE, so the result is null, while trailing whitespace is eaten and accepted.
				if (p.NextToken != Parser.TOKEN.NONE || p.failed)
					return null;
				return ret;
			}
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			SerializeValue(obj, sb);
			return sb.ToString();
		}

		public class Parser : IDisposable
		{
			/// <summary>
			/// Characters that end a bare word, so in true,false the word stops at the comma.
			/// </summary>
			const string WORD_BREAK = "{}[],:\"";

			public enum TOKEN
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
			};

			protected StringReader json;
			public bool failed;

			public Parser()
			{
			}

			public Parser(string s)
			{
				json = new StringReader(s);
			}

			public void Dispose()
			{
				json.Dispose();
				json = null;
			}

			public virtual JsonDic ParseObject()
			{
				JsonDic table = new JsonDic();
				// NextToken only peeked at the opening character, so it is consumed here;
				// ParseArray and ParseString do the same.
				json.Read();	// '{'
				while (true)
				{
					switch (NextToken)
					{
						case TOKEN.NONE:
							failed = true;
							return null;
						case TOKEN.COMMA:
							// Commas are skipped without checking where they stand, so they only
							// split the members.
							continue;
						case TOKEN.CURLY_CLOSE:
							return table;
					}
					string name = ParseString();
					if (name == null || NextToken != TOKEN.COLON)
					{
						failed = true;
						return null;
					}
					json.Read();	// ':'
					// A repeated key overwrites the earlier value; a failing nested value stores
					// null and leaves failed set for Deserialize to see.
					table[name] = ParseValue();
				}
			}

			public virtual List<object> ParseArray()
			{
				List<object> array = new List<object>();
				json.Read();	// '['
				while (true)
				{
					TOKEN token = NextToken;
					switch (token)
					{
						case TOKEN.NONE:
							failed = true;
							return null;
						case TOKEN.COMMA:
							continue;
						case TOKEN.SQUARED_CLOSE:
							return array;
					}
					// Passes on the token already read, because true, false and null were consumed
					// by NextWord inside NextToken, and a second NextToken call would skip past
					// them.
					array.Add(ParseByToken(token));
				}
			}

			public object ParseValue()
			{
				return ParseByToken(NextToken);
			}

			public object ParseByToken(TOKEN token)
			{
				switch (token)
				{
					case TOKEN.STRING:
						return ParseString();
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
				failed = true;
				return null;
			}

			public string ParseString()
			{
				StringBuilder s = new StringBuilder();
				json.Read();	// '"'
				while (true)
				{
					if (json.Peek() == -1)
					{
						failed = true;
						return null;
					}
					char c = NextChar;
					if (c == '"')
						return s.ToString();
					if (c != '\\')
					{
						s.Append(c);
						continue;
					}
					if (json.Peek() == -1)
					{
						failed = true;
						return null;
					}
					c = NextChar;
					switch (c)
					{
						case 'b': s.Append('\b'); break;
						case 'f': s.Append('\f'); break;
						case 'n': s.Append('\n'); break;
						case 'r': s.Append('\r'); break;
						case 't': s.Append('\t'); break;
						case 'u':
							char[] hex = new char[4];
							if (json.Read(hex, 0, 4) != 4)
							{
								failed = true;
								return null;
							}
							s.Append((char)Convert.ToInt32(new string(hex), 16));
							break;
						// Any other escaped character, such as \" \\ or \/, stands for itself.
						default: s.Append(c); break;
					}
				}
			}

			protected object ParseNumber()
			{
				string number = NextWord;
				// Numbers without '.', 'e' or 'E' try long first: "12" gives long 12, "1.5" gives
				// double 1.5, and "99999999999999999999" overflows long and falls through to
				// double.
				if (number.IndexOfAny(new char[] { '.', 'e', 'E' }) == -1)
				{
					long l;
					if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
						return l;
				}
				double d;
				if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d;
				// Text that starts like a number but parses as neither type, such as "-", fails.
				failed = true;
				return null;
			}

			protected void EatWhitespace()
			{
				while (json.Peek() != -1 && char.IsWhiteSpace(PeekChar))
					json.Read();
			}

			protected char PeekChar { get { return Convert.ToChar(json.Peek()); } }

			protected char NextChar { get { return Convert.ToChar(json.Read()); } }

			protected string NextWord
			{
				get
				{
					StringBuilder word = new StringBuilder();
					while (json.Peek() != -1 && !char.IsWhiteSpace(PeekChar) && WORD_BREAK.IndexOf(PeekChar) == -1)
						word.Append(NextChar);
					return word.ToString();
				}
			}

			// '}', ']' and ',' are consumed here; the other tokens are left for their parser.
			public TOKEN NextToken
			{
				get
				{
					EatWhitespace();
					if (json.Peek() == -1)
						return TOKEN.NONE;
					switch (PeekChar)
					{
						case '{': return TOKEN.CURLY_OPEN;
						// Closing brackets and commas are consumed here, so callers must not read
						// them again.
						case '}': json.Read(); return TOKEN.CURLY_CLOSE;
						case '[': return TOKEN.SQUARED_OPEN;
						case ']': json.Read(); return TOKEN.SQUARED_CLOSE;
						case ',': json.Read(); return TOKEN.COMMA;
						case '"': return TOKEN.STRING;
						case ':': return TOKEN.COLON;
						case '-':
						case '0': case '1': case '2': case '3': case '4':
						case '5': case '6': case '7': case '8': case '9':
							return TOKEN.NUMBER;
					}
					// Anything else is read as a bare word, which consumes it; only the three
					// literals are accepted.
					switch (NextWord)
					{
						case "false": return TOKEN.FALSE;
						case "true": return TOKEN.TRUE;
						case "null": return TOKEN.NULL;
					}
					failed = true;
					return TOKEN.NONE;
				}
			}
		}

		/// <summary>
		/// The order of the checks matters: dictionaries are tested before lists. Floats go through
		/// double with "R", so 0.1f is written 0.10000000149011612. Types that match nothing, such
		/// as enums, are written as their ToString text in quotes.
		/// </summary>
		static void SerializeValue(object value, StringBuilder sb)
		{
			if (value == null)
				sb.Append("null");
			else if (value is string || value is char)
				SerializeString(value.ToString(), sb);
			else if (value is bool)
				sb.Append((bool)value ? "true" : "false");
			else if (value is IDictionary)
			{
				// Keys are written through ToString, so non-string keys become JSON strings.
				bool first = true;
				sb.Append('{');
				foreach (DictionaryEntry e in (IDictionary)value)
				{
					if (!first)
						sb.Append(',');
					SerializeString(e.Key.ToString(), sb);
					sb.Append(':');
					SerializeValue(e.Value, sb);
					first = false;
				}
				sb.Append('}');
			}
			else if (value is IList)
			{
				bool first = true;
				sb.Append('[');
				foreach (object o in (IList)value)
				{
					if (!first)
						sb.Append(',');
					SerializeValue(o, sb);
					first = false;
				}
				sb.Append(']');
			}
			else if (value is float || value is double || value is decimal)
				sb.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			else if (value.GetType().IsPrimitive)
				sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			else
				SerializeString(value.ToString(), sb);
		}

		static void SerializeString(string str, StringBuilder sb)
		{
			sb.Append('"');
			foreach (char c in str)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
	}
}
