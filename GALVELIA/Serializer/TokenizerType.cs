/*
 * Splits a text into classified tokens: quoted strings, numbers with optional sign, decimal point
 * and percent, single special characters, names running to the next delimiter, and configured
 * keywords. TokenStrings drives the scan by calling GetAToken repeatedly, which advances the
 * shared offset fields and publishes each token through Current and the other public properties,
 * bracketed by a null start marker and a null end marker. Tokens copies that shared state into
 * TokenType snapshots and delays them through the LookAhead buffer. Setting Text resets all scan
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace GALVELIA.Serializer
{
  public class TokenizerType
  {
    #region Sub-Types

    /// <summary>
    /// Snapshot of the tokenizer's public state for one token, built by Tokens so it survives later
    /// scanning.
    /// </summary>
    public class TokenType
    {
      public TokenClassEnum TokenClass { get; set; }
      public Char? PreviousCharacter { get; set; }
      public Char? NextCharacter { get; set; }
      /// <summary>
      /// Index just past the token's last character; TokenStart is its first index.
      /// </summary>
      public Int32 TokenOffset { get; set; }
      public Int32 TokenStart { get; set; }
      /// <summary>
      /// Running count that includes the end marker but not the start marker.
      /// </summary>
      public Int32 TokenCount { get; set; }
      public String Text { get; set; }

      public override String ToString()
      {
        return Text;
      }
    }

    /// <summary>
    /// Writes through to the owner's private fields and keeps no state of its own; each list getter
    /// returns a copy, so editing it has no effect.
    /// </summary>
    public class TokenizerConfigurationType
    {
      private TokenizerType Owner { get; set; }

      public List<String> SpecialCombinations
      {
        get { return new List<String>(Owner._specialCombinations); }
      }
      public List<Char> WhiteSpace
      {
        get { return new List<Char>(Owner._whiteSpace); }
      }
      public List<Char> Specials
      {
        get { return new List<Char>(Owner._specials); }
      }
      public List<Char> NumericDigits
      {
        get { return new List<Char>(Owner._numericDigits); }
      }
      public List<Char> Delimiters
      {
        get { return new List<Char>(Owner._delimiters); }
      }
      /// <summary>
      /// How many later tokens Tokens buffers in LookAhead before yielding one; defaults to 0.
      /// </summary>
      public Int32 LookAheadDepth
      {
        get { return Owner.LookAheadDepth; }
        set { Owner.LookAheadDepth = value; }
      }
      internal TokenizerConfigurationType(TokenizerType owner)
      {
        Owner = owner;
      }

      public void Configure(String whiteSpace,
                            String specials,
                            String numericDigits,
                            List<String> specialCombinations)
      {
        Owner._whiteSpace = new List<Char>(whiteSpace);
        Owner._specials = new List<Char>(specials);
        Owner._numericDigits = new List<Char>(numericDigits);
        // Delimiters become whitespace plus specials with every '-' removed, so a hyphen no longer
        // ends a name: "well-known" stays one token.
        Owner._delimiters = new List<Char>(whiteSpace + specials);
        while (Owner._delimiters.Remove('-')) ;
        Owner._specialCombinations = new List<String>(specialCombinations);
      }
      public void Configure(List<String> keyWords, Boolean caseSensitive)
      {
        // Keywords match whole token text, exactly or ignoring case under the current culture; a
        // repeated word makes Add throw.
        Owner._keyWords = caseSensitive ? new Dictionary<String, Boolean>() :
          new Dictionary<String, Boolean>(StringComparer.CurrentCultureIgnoreCase);
        foreach (var word in keyWords) Owner._keyWords.Add(word, true);
      }
    }
    #endregion
    #region SpecialCombinations

    /// <summary>
    /// Strings that let a name run across delimiters when the name begins with them; compared
    /// ignoring case.
    /// </summary>
    private List<String> _specialCombinations = new List<String>();
    #endregion
    #region WhiteSpace

    private List<Char> _whiteSpace = new List<Char>(" \n\r\t");
    #endregion
    #region Specials

    private List<Char> _specials = new List<Char>("-/.,'(){}[];:&!@#*_=\\<>?|^~`+\"");
    #endregion

    /// <summary>
    /// These three sets are fixed; Configure never changes them.
    /// </summary>
    private readonly List<Char> _quoteSpecials = new List<Char>("'\"");
    private readonly List<Char> _numericPreSpecials = new List<Char>("-+");
    private readonly List<Char> _numericPostSpecials = new List<Char>("%");
    #region NumericDigits

    private List<Char> _numericDigits = new List<Char>("1234567890");
    #endregion
    #region Delimiters

    private List<Char> _delimiters = new List<Char>();
    #endregion

    /// <summary>
    /// Stays null until keywords are configured, and then no token becomes KeyWordToken.
    /// </summary>
    private Dictionary<String, Boolean> _keyWords;

    public String Current { get; set; }
    public TokenClassEnum TokenClass { get; set; }

    public Char? PreviousCharacter { get; set; }

    public Char? NextCharacter { get; set; }

    public Int32 TokenOffset { get; set; }

    public Int32 TokenStart { get; set; }

    public Int32 TokenCount { get; set; }

    #region Text

    private String _text;

    public String Text
    {
      get { return _text; }
      set
      {
        // Any assignment, even of the same text, clears scan state and drops the LookAhead buffer,
        // so LookAhead throws until Tokens is enumerated again.
        Current = null;
        TokenClass = TokenClassEnum.StartToken;
        PreviousCharacter = null;
        NextCharacter = null;
        TokenOffset = 0;
        TokenStart = 0;
        TokenCount = 0;
        _lookAhead = null;
        _text = value;
      }
    }
    #endregion

    public IEnumerable<String> TokenStrings
    {
      get
      {
        TokenCount = 0;
        TokenStart = 0;
        TokenOffset = 0;
        // Null or empty text yields a single null with EndToken and no start marker.
        if (String.IsNullOrEmpty(Text))
        {
          TokenClass = TokenClassEnum.EndToken;
          yield return null;
          yield break;
        }
        TokenClass = TokenClassEnum.StartToken;
        yield return Current;
        while (GetAToken())
        {
          yield return Current;
          TokenStart = TokenOffset;
          if (TokenOffset >= Text.Length)
            break;
        }
        TokenCount++;
        // The end marker reports the text's last character as its previous one.
        PreviousCharacter = Text[Text.Length - 1];
        Current = null;
        NextCharacter = null;
        TokenClass = TokenClassEnum.EndToken;
        yield return Current;
      }
    }

    /// <summary>
    /// Reads one token from TokenOffset, leaves TokenOffset just past it, and returns false only
    /// when just whitespace remains.
    /// </summary>
    private Boolean GetAToken()
    {
      while (TokenOffset < Text.Length && _whiteSpace.Contains(Text[TokenOffset]))
        TokenOffset++;
      TokenStart = TokenOffset;
      if (TokenOffset == Text.Length)
        return false;
      // A quote opens a string only if that quote character occurs an even number of times from
      // here on; in `"a" and "b` the first quote sees three, so it is not a string.
      if (_quoteSpecials.Contains(Text[TokenOffset]) && StringPatternCount(Text.Substring(TokenOffset), Text[TokenOffset].ToString()) % 2 == 0)
      {
        TokenClass = TokenClassEnum.StringToken;
        var quote = Text[TokenOffset];
        TokenOffset++;
        // Runs to the next same quote not preceded by a backslash; an unclosed string takes the
        // rest of the text.
        while (TokenOffset < Text.Length && (Text[TokenOffset] != quote || Text[TokenOffset - 1] == '\\'))
          TokenOffset++;
        if (TokenOffset < Text.Length)
          TokenOffset++;
      }
      else if (ScanNumber(TokenOffset) == TokenClassEnum.NumberToken)
      {
        if (_numericPreSpecials.Contains(Text[TokenOffset]))
          TokenOffset++;
        // Holds the one dot still accepted; after the first '.' it becomes '\0', so by default
        // "1.2.3" scans as "1.2".
        var decimalDotCount = '.';
        for (; TokenOffset < Text.Length && (_numericDigits.Contains(Text[TokenOffset]) || Text[TokenOffset] == decimalDotCount); TokenOffset++)
          if (Text[TokenOffset] == decimalDotCount)
            decimalDotCount = '\0';
        // One trailing '%' belongs to the number, as in "-12.5%".
        if (TokenOffset < Text.Length && _numericPostSpecials.Contains(Text[TokenOffset]))
          TokenOffset++;
        TokenClass = TokenClassEnum.NumberToken;
        if (TokenOffset < Text.Length && !_delimiters.Contains(Text[TokenOffset]))
        {
          while (TokenOffset < Text.Length && (!_delimiters.Contains(Text[TokenOffset]) || IsASpecialCombination()))
            TokenOffset++;
          //We found something like 3M or 0800-12
          TokenClass = TokenClassEnum.NameToken;
        }
      }
      else if (_specials.Contains(Text[TokenOffset]))
      {
        // A one-character token, so "==" gives two tokens.
        TokenClass = TokenClassEnum.SpecialCharacterToken;
        if (TokenOffset == Text.Length)
          TokenOffset = TokenStart;
        TokenOffset++;
      }
      else
      {
        // With the Google settings, "C# code" gives "C#" then "code": '#' is a delimiter, but
        // IsASpecialCombination keeps the name going for the two characters of "c#".
        while (TokenOffset < Text.Length && (!_delimiters.Contains(Text[TokenOffset]) || IsASpecialCombination()))
          TokenOffset++;
        TokenClass = TokenClassEnum.NameToken;
      }
      TokenCount++;
      if (TokenStart > 0)
        PreviousCharacter = Text[TokenStart - 1];
      // Null when the token ends at, or one before, the end of the text.
      if (TokenOffset < Text.Length - 1)
        NextCharacter = Text[TokenOffset];
      else
        NextCharacter = null;
      Current = Text.Substring(TokenStart, TokenOffset - TokenStart);
      // A keyword overrides any class already chosen, even a number or string.
      if (_keyWords != null && _keyWords.ContainsKey(Current))
        TokenClass = TokenClassEnum.KeyWordToken;
      return true;
    }

    /// <summary>
    /// Reads without moving TokenOffset: NumberToken when the number ends at a delimiter or the
    /// end, NameToken when other characters follow, as in "3M", UnknownTypeToken when no number
    /// starts here.
    /// </summary>
    private TokenClassEnum ScanNumber(Int32 tempTokenOffset)
    {
      // A number starts with a digit, or with '-' or '+' directly followed by a digit.
      if (!_numericDigits.Contains(Text[TokenOffset]) &&
          (!_numericPreSpecials.Contains(Text[TokenOffset]) ||
           TokenOffset >= Text.Length - 1 ||
           !_numericDigits.Contains(Text[TokenOffset + 1])))
        return TokenClassEnum.UnknownTypeToken;
      if (_numericPreSpecials.Contains(Text[tempTokenOffset]))
        tempTokenOffset++;
      var decimalDotCount = '.';
      for (; tempTokenOffset < Text.Length && (_numericDigits.Contains(Text[tempTokenOffset]) || Text[tempTokenOffset] == decimalDotCount); tempTokenOffset++)
        if (Text[tempTokenOffset] == decimalDotCount)
          decimalDotCount = '\0';
      if (tempTokenOffset < Text.Length && _numericPostSpecials.Contains(Text[tempTokenOffset]))
        tempTokenOffset++;
      var result = TokenClassEnum.NumberToken;
      if (tempTokenOffset < Text.Length && !_delimiters.Contains(Text[tempTokenOffset]))
      {
        while (tempTokenOffset < Text.Length && (!_delimiters.Contains(Text[tempTokenOffset]) || IsASpecialCombination()))
          tempTokenOffset++;
        //We found something like 3M or 0800-12
        result = TokenClassEnum.NameToken;
      }
      return result;
    }

    /// <summary>
    /// Checks only the token's start, so "xc++" never matches.
    /// </summary>
    private Boolean IsASpecialCombination()
    {
      //is the current glyph found in the remainder in the special combinations?
      var remainder = Text.Substring(TokenStart);
      return _specialCombinations.Any(s => remainder.StartsWith(s, StringComparison.CurrentCultureIgnoreCase) &&
                                           TokenOffset - TokenStart < s.Length);
    }

    /// <summary>
    /// Counts non-overlapping occurrences, e.g. 2 quotes in `"a" b`.
    /// </summary>
    private static Int32 StringPatternCount(String text, String pattern)
    {
      Int32 result = 0;
      Int32 location = 0;
      while ((location = text.IndexOf(pattern, location)) != -1)
      {
        location += pattern.Length;
        result++;
      }
      return result;
    }

    /// <summary>
    /// While a token is yielded, LookAhead[0] is that token and the rest follow it; with depth 1
    /// and tokens S, a, b, E, S comes with [S, a], a with [a, b], b with [b, E], and E alone while
    /// draining.
    /// </summary>
    public IEnumerable<TokenType> Tokens
    {
      get
      {
        _lookAhead = new List<TokenType>();
        foreach (var tokenString in TokenStrings)
        {
          var token = new TokenType
                        {
                          Text = Current,
                          NextCharacter = NextCharacter,
                          PreviousCharacter = PreviousCharacter,
                          TokenClass = TokenClass,
                          TokenCount = TokenCount,
                          TokenOffset = TokenOffset,
                          TokenStart = TokenStart
                        };
          if (LookAhead.Count < LookAheadDepth + 1)
            LookAhead.Add(token);
          if (LookAhead.Count > LookAheadDepth)
          {
            yield return LookAhead[0];
            LookAhead.RemoveAt(0);
          }
        }

        // Drains the buffer once the end marker has been read.
        while (LookAhead.Count > 0)
        {
          yield return LookAhead[0];
          LookAhead.RemoveAt(0);
        }
      }
    }

    private List<TokenType> _lookAhead;
    public List<TokenType> LookAhead
    {
      get
      {
        if (_lookAhead == null)
          throw new ApplicationException("You must fetch at least the first token (i.e. the token with TokenClass == StartToken) via the Tokens collection before referencing this list");
        return _lookAhead;
      }
    }
    private Int32 LookAheadDepth { get; set; }

    /// <summary>
    /// UnknownTypeToken comes only from ScanNumber; StartToken and EndToken mark the null tokens
    /// around the real ones.
    /// </summary>
    public enum TokenClassEnum
    {
      UnknownTypeToken
      , StartToken
      , NameToken
      , NumberToken
      , SpecialCharacterToken
      , StringToken
      , KeyWordToken
      , EndToken
    }

    public TokenizerConfigurationType Configuration
    {
      get { return new TokenizerConfigurationType(this); }
    }

    public TokenizerType(String text)
    {
      // Default delimiters include '-', unlike those Configure builds.
      _delimiters.AddRange(_whiteSpace);
      _delimiters.AddRange(_specials);
      Text = text;
    }
  }
}
