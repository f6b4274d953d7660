/*
 * Scans a SQL command once, left to right, collecting each ':'-prefixed parameter and replacing
 * each '&'-prefixed name with a value from GetDynamicValue, while comments and quoted text are
 * skipped untouched. Execute drives the scan over the shared StringBuilder and currentPosition,
 * trying each step in a fixed order; a step that matches moves the position past what it consumed.
 * Markers may be rewritten and repeat names suffixed in place, and SqlCommand receives the
 * rewritten text when Execute ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Jaltalia.Data.Internal
{
  public sealed class SqlParameterParser
  {
    private const char defaultParameterMarker = ':';
    private const char dynamicValueMarker   = '&';

    /// <summary>
    /// Maps each opening quote to its closing one; a doubled closing quote inside the text stands
    /// for one literal quote.
    /// </summary>
    private static readonly Dictionary<char, char> quoteChars = new Dictionary<char, char>
      {{'\'', '\''}, {'`', '`'}, {'"', '"'}, {'[', ']'}};

    /// <summary>
    /// Only these characters end an unquoted name; any other character, such as '=' or a tab,
    /// becomes part of it.
    /// </summary>
    private static readonly ICollection<char> SqlNameDelimiters = new[] { ' ', ',', ';', ')', '\n', '\r' };

    private readonly char parameterMarker;
    private readonly bool isMarkerInParameterName;
    private readonly bool forceUniqueParameterNames;
    private readonly bool changeParameterMarker;
    private readonly StringBuilder sql;
    private readonly StringComparer parameterNameComparer;

    private int currentPosition;

    public string SqlCommand { get; private set; }

    public Func<string, string> GetDynamicValue { get; set; }

    public IList<ParsedSqlParameter> SqlParameters { get; } = new List<ParsedSqlParameter>();

    public SqlParameterParser(
      string sqlCommand, char parameterMarker, bool isMarkerInParameterName, bool forceUniqueParameterNames,
      bool areParameterNamesCaseSensitive)
    {
      if (sqlCommand == null)
        throw new ArgumentNullException(nameof(sqlCommand));

      SqlCommand = sqlCommand;
      sql = new StringBuilder(sqlCommand);

      this.parameterMarker = parameterMarker;
      // The marker is only rewritten when it differs from ':'; with '@', ':id' becomes '@id' in
      // place.
      changeParameterMarker = parameterMarker != defaultParameterMarker;
      this.isMarkerInParameterName = isMarkerInParameterName;
      this.forceUniqueParameterNames = forceUniqueParameterNames;
      parameterNameComparer = areParameterNamesCaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
    }

    public void Execute()
    {
      currentPosition = 0;
      while (currentPosition < sql.Length)
      {
        // Comments and quoted text are tried first, so a ':' or '&' inside them is neither
        // collected nor replaced.
        if (TrySkipSingleLineComment() ||
            TrySkipMultiLineComment() ||
            TrySkipQuotedText() ||
            TryGetParameter() ||
            TryReplaceDynamicValue())
          continue;

        currentPosition++;
      }

      SqlCommand = sql.ToString();
    }

    private bool TrySkipSingleLineComment()
    {
      if (currentPosition + 1 >= sql.Length || sql[currentPosition] != '-' || sql[currentPosition + 1] != '-')
        return false;

      currentPosition++;
      // Stops on the line break without consuming it, or at the end of the text.
      while (++currentPosition < sql.Length && (sql[currentPosition] != '\r' && sql[currentPosition] != '\n'))
        ;

      return true;
    }
     
    private bool TrySkipMultiLineComment()
    {
      if (currentPosition + 1 >= sql.Length || sql[currentPosition] != '/' || sql[currentPosition + 1] != '*')
        return false;

      // CDC scripts require a conditional multi-line comment, e.g. /*#SYS*/exec sys.sp_cdc_enable_db
      if (currentPosition + 2 < sql.Length && sql[currentPosition + 2] == '#')
        return false;

      currentPosition++;
      while (++currentPosition + 1 < sql.Length && (sql[currentPosition] != '*' || sql[currentPosition + 1] != '/'))
        ;

      currentPosition = Math.Min(currentPosition + 2, sql.Length);
      return true;
    }

    private bool TrySkipQuotedText() => TryGetQuotedText(out string _);

    /// <summary>
    /// Returns false without moving unless the position is at an opening quote. Otherwise it leaves
    /// the position just past the closing quote and yields the unescaped content, e.g. 'it''s'
    /// gives it's; an unclosed quote consumes the rest.
    /// </summary>
    private bool TryGetQuotedText([MaybeNullWhen(false)] out string text)
    {
      text = null;

      if (!quoteChars.TryGetValue(sql[currentPosition], out char endQuoteChar))
        return false;

      var builder = new StringBuilder();
      while (++currentPosition < sql.Length)
      {
        char c = sql[currentPosition];
        if (c == endQuoteChar)
        {
          currentPosition++;
          if (currentPosition >= sql.Length || sql[currentPosition] != endQuoteChar)
            break;

          builder.Append(endQuoteChar);
        }
        else
          builder.Append(c);
      }

      text = builder.ToString();
      return true;
    }

    private string GetIdentifier()
    {
      var startPosition = currentPosition;
      while (currentPosition < sql.Length && !(SqlNameDelimiters.Contains(sql[currentPosition])))
        currentPosition++;

      return sql.ToString(startPosition, currentPosition - startPosition);
    }

    private bool TryGetParameter()
    {
      if (sql[currentPosition] != defaultParameterMarker)
        return false;

      if (changeParameterMarker)
        sql[currentPosition] = parameterMarker;

      currentPosition++;
      int insertPosition;
      string name;
      // After a quoted name the position is past the closing quote, so the suffix goes just before
      // it: "a b" seen twice becomes "a b2".
      if (TryGetQuotedText(out name))
        insertPosition = currentPosition - 1;
      else
      {
        name = GetIdentifier();
        insertPosition = currentPosition;
      }

      var sqlParameter = AddParameter(name);
      // With unique names forced, a second ':id' becomes ':id2' and a third ':id3', and the
      // position skips the suffix.
      if (forceUniqueParameterNames && sqlParameter.Count > 1)
      {
        var suffix = sqlParameter.Count.ToString(CultureInfo.CurrentCulture);
        sql.Insert(insertPosition, suffix);
        currentPosition += suffix.Length;
      }

      return true;
    }

    private bool TryReplaceDynamicValue()
    {
      if (GetDynamicValue == null || sql[currentPosition] != dynamicValueMarker)
        return false;

      var startPosition = currentPosition++;

      string name;
      if (!TryGetQuotedText(out name))
        name = GetIdentifier();
      if (name.IsNullOrEmpty())
        return false;

      // A null result deletes the reference. The position lands after the inserted text so it is
      // not scanned again, e.g. '&tbl where' with 'Orders' becomes 'Orders where'.
      var replacement = GetDynamicValue(name) ?? string.Empty;
      sql.Remove(startPosition, currentPosition - startPosition);
      sql.Insert(startPosition, replacement);
      currentPosition = startPosition + replacement.Length;

      return true;
    }

    private string GetFullParameterName(string parameterName)
    {
      return (changeParameterMarker && isMarkerInParameterName)
                ? parameterMarker + parameterName
        : parameterName;
    }

    /// <summary>
    /// Counts from the last earlier parameter with an equal name under the chosen comparer, so 'ID'
    /// and 'id' share a count when names are case-insensitive. Every occurrence is added, repeats
    /// included.
    /// </summary>
    private ParsedSqlParameter AddParameter(string parameterName)
    {
      var nameWithPrefix = GetFullParameterName(parameterName);
      var alreadyDefinedParam = SqlParameters.LastOrDefault(item => parameterNameComparer.Equals(item.Name, nameWithPrefix));
      var newParam = new ParsedSqlParameter(nameWithPrefix, (alreadyDefinedParam?.Count ?? 0) + 1);

      SqlParameters.Add(newParam);
      return newParam;
    }
  }
}
