/*
 * Reads and builds identifiers in SQL-like text. The static readers advance a caller-supplied
 * index through a string. ReadIdentifier and ReadOrderByItem accept bracketed names in which a
 * backslash escapes the closing bracket, and ReadParenthesizedGroup returns a balanced group.
 * CreateUniqueName is the only instance method: each call overwrites the stored userData, and
 * ConflictDetected handlers may accept, reject or replace each candidate name.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using C1.Data.Express;
namespace C1.Data
{
	/// <summary>
	/// IdentifierHelper class provides various static and instance
	/// methods to work with strings.
	/// </summary>
	internal class IdentifierHelper
	{
        private object _userData;
        private NameConflictEventHandler _conflictDetected;
		/// <summary>
		/// Synchronized accessors lock on the instance, so subscribing and unsubscribing are
		/// serialized.
		/// </summary>
		internal event NameConflictEventHandler ConflictDetected
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _conflictDetected += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _conflictDetected -= value; }
		}
		/// <summary>
		/// Makes unique string value within the array of existing values.
		/// </summary>
		/// <param name="s">String value that are checked for uniqueness.</param>
		/// <param name="fixIdentifier">Specifies whether the resulting string should be
		/// a valid identifier.</param>
		internal string CreateUniqueName(string s, bool fixIdentifier, ArrayList existingValues,
			object userData)
		{
			_userData = userData;
			string baseName = null;
			// baseName stays null until the first invalid character; from then on invalid
			// characters become "_" and valid ones are copied, e.g. "1a b" becomes "_a_b".
			if (fixIdentifier)
				for (int i=0; i<s.Length; i++)
				{
					char c = s[i];
					if ((i==0 && !IsIdentifierStart(c) || !IsIdentifierPart(c)))
					{
						if (baseName == null)
							baseName = (i==0 ? "" : s.Substring(0,i));
						baseName += "_";
					}
					else if (baseName!=null) baseName += c;
				}
			if (baseName==null) baseName = s;
			if (baseName.Length==0) baseName = "Unnamed";
			s = baseName;
			bool makeUnique = true;
			int counter = 0;
			// Each pass checks s against existingValues, ignoring case, and then against the
			// handlers if there is no clash; a clash yields baseName plus an increasing counter,
			// e.g. "Name", "Name1", "Name2".
			while(makeUnique)
			{
				makeUnique = false;
				bool useHandlerName = false;
				if (existingValues!=null)
					foreach(string value in existingValues)
						if (string.Compare(value,s,true,CultureInfo.InvariantCulture)==0)
							makeUnique = true;
				if (!makeUnique && _conflictDetected!=null)
				{
					NameConflictEventArgs e = new NameConflictEventArgs(s,_userData,counter==0);
					_conflictDetected(this,e);
					makeUnique = ! e.Accepted;
					// While counter is still zero, a rejecting handler may substitute a name; if
					// it differs from s, ignoring case, the next pass retests it instead of
					// appending a counter.
					if (makeUnique && counter==0)
					{
						useHandlerName = string.Compare(s,e.Name,true,
							CultureInfo.InvariantCulture)!=0;
						s = e.Name;
					}
				}
				if (makeUnique && !useHandlerName)
					s = baseName + (++counter).ToString(CultureInfo.InvariantCulture);
			}
			return s;
		}

		/// <summary>
		/// Leaves i just past what it consumed. Unbracketed, reading stops at the first
		/// non-identifier character. Bracketed, the opening "[" is dropped, "\]" yields "]" and
		/// reading stops after the closing "]", e.g. "[a\]b] x" gives "a]b" with i on the space.
		/// With no closing bracket it reads to the end.
		/// </summary>
		internal static string ReadIdentifier(string s, ref int i)
		{
			string result = "";
			int start = i;
			bool isBracketed = s[i]=='[';
			if (isBracketed) i++;
			bool finished = false;
			while (!finished && i<s.Length)
			{
				char t = s[i];
				if (isBracketed)
				{
					if (t=='\\' && i<s.Length-1 && s[i+1]==']')
					{
						i++;
						continue;
					}
					else if (t==']' && i>start && s[i-1]!='\\')
					{
						finished = true;
						i++;
						continue;
					}
				}
				if (!isBracketed && !IsIdentifierPart(t))
					break;
				result += t;
				i++;
			}
			return result;
		}

		/// <summary>
		/// Expects s[i] to be "(" and returns the text from it up to, but not including, its
		/// matching ")", leaving i on that ")". Returns "" when there is no match.
		/// </summary>
		internal static string ReadParenthesizedGroup(string s, ref int i)
		{
			if (s==null || s.Length==0) return "";
			// For "f(a(b)c)" with i=1 the result is "(a(b)c" and i ends at 7; when no match is
			// found, i is left unchanged.
			string sub = s.Substring(i);
			int level = 0;
			for (int k=i+1; k<s.Length; k++)
			{
				if (s[k]=='(')
					level++;
				else if (s[k]==')' && level>0)
					level--;
				else if (s[k]==')' && level==0)
				{
					string result = s.Substring(i,k-i);
					i = k;
					return result;
				}
			}
			return "";
		}

		/// <summary>
		/// Unbracketed text may hold spaces and stops at another non-identifier character, such as
		/// a comma. A trailing ASC or DESC is removed and reported, e.g. "Name desc, Id" gives
		/// "Name", isDesc true and k on the comma. A lone word such as "desc" is never taken as a
		/// direction.
		/// </summary>
		internal static string ReadOrderByItem(string s, ref int k, out bool isDesc)
		{
			isDesc = false;
			string result = "";
			int start = k;
			bool isBracketed = s[k]=='[';
			if (isBracketed) k++;
			int lastWordStart = -1;
			bool afterWhitespace = true;
			bool finished = false;
			while (!finished && k<s.Length)
			{
				char t = s[k];
				if (isBracketed)
				{
					if (t=='\\' && k<s.Length-1 && s[k+1]==']')
					{
						k++;
						continue;
					}
					else if (t==']' && k>start && s[k-1]!='\\')
					{
						finished = true;
						k++;
						continue;
					}
				}
				bool isWh = IsWhitespace(t);
				bool isId = IsIdentifierPart(t);
				if (!isBracketed && !isId && !isWh)
					break;
				// The text from the last word's start can then be tested as the direction keyword.
				if (isId)
					if (afterWhitespace)
						lastWordStart = k;
				afterWhitespace = isWh;
				result += t;
				k++;
			}
			string direction = "";
			if (isBracketed)
			{
				// After a closing bracket, whitespace is skipped and the next word is read as the
				// direction, while the bracketed name is returned unchanged.
				if (finished)
				{
					k = SkipWhitespace(s,k);
					while (k<s.Length && IsIdentifierPart(s[k]))
					{
						direction += s[k];
						k++;
					}
				}
			}
			else
			if (lastWordStart>start) direction = s.Substring(lastWordStart,k-lastWordStart).Trim();
			isDesc = String.Compare(direction,"DESC",true)==0;
			bool isAsc = !isDesc && String.Compare(direction,"ASC",true)==0;
			result = result.Trim();
			if (isDesc || isAsc)
				if (!isBracketed)
					result = result.Substring(0,result.Length-direction.Length).Trim();
			return result;
		}

		/// <summary>
		/// Returns the index of the first non-whitespace character at or after k, or s.Length; an
		/// out-of-range k comes back unchanged.
		/// </summary>
		internal static int SkipWhitespace(string s, int k)
		{
			if (k<0 || k>=s.Length) return k;
			int i = k;
			while (i<s.Length && IsWhitespace(s[i]))
				i++;
			return i;
		}

		internal static bool IsIdentifierStart(char c)
		{
			return Char.IsLetter(c) || c=='_';
		}

		internal static bool IsIdentifierPart(char c)
		{
			return Char.IsLetterOrDigit(c) || c=='_';
		}

		internal static bool IsWhitespace(char c)
		{
			return Char.IsWhiteSpace(c);
		}

		/// <summary>
		/// s is left alone if it already contains left or a dot. Otherwise it is wrapped when
		/// forceBrackets is set or it is not a plain identifier, e.g. "Order Date" becomes "[Order
		/// Date]" with "[" and "]".
		/// </summary>
		internal static void QualifyIdentifier(ref string s, string left, string right, bool forceBrackets)
		{
			if (s.IndexOf(left)!=-1 || s.IndexOf('.')!=-1)
				return;
			bool isPlainIdentifier = !forceBrackets;
			for (int i = 0; isPlainIdentifier && i<s.Length; i++)
				if ((i==0 && !IsIdentifierStart(s[0])) || !IsIdentifierPart(s[i]))
					isPlainIdentifier = false;
			if (!isPlainIdentifier)
				s = left+s+right;
		}

		internal static string ToIdentifier(string s)
		{
			string ret = "";
			for (int i=0; i<s.Length; i++)
			{
				bool isPart = IsIdentifierPart(s[i]);
				// Invalid characters become "_", except a leading one, which is dropped. A name
				// left starting with a digit gets a leading "_".
				if (!isPart)
				{
					if (i>0)
						ret += '_';
				}
				else 
					ret += s[i];
			}
			// Only an empty input or a single invalid character leaves ret empty.
			if (ret.Length == 0)
				ret = CommonConst.StrAliasPrefix;
			else if (!IsIdentifierStart(ret[0]))
				ret = "_" + ret;
			return ret;
		}
	}
}
