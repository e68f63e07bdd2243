/*
 * Stand-in for SQL Server (the engine half): runs the T-SQL that the library and its schema use on
 * SQLite through Mono.Data.Sqlite. Each T-SQL schema is an attached database, stored procedures are
 * kept by name and their bodies run on call, and only what SQLite lacks is translated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlError : Exception
    {
        public int Number { get; private set; }

        public SqlError(int number, string message) : base(message)
        {
            Number = number;
        }
    }

    public class Column
    {
        public string Name;
        public string Type;
    }

    /// <summary>
    /// One statement's outcome: a result set (Columns set) or a count of rows changed.
    /// </summary>
    public class Result
    {
        public List<Column> Columns;
        public List<object[]> Rows = new List<object[]>();
        public int Count;
        public byte CurCmd;
    }

    class ProcParam
    {
        public string Name;
        public string Type;
        public bool HasDefault;
        public object Default;
    }

    class Procedure
    {
        public string Name;
        public List<ProcParam> Params = new List<ProcParam>();
        public string Body;
    }

    [SqliteFunction(Name = "geography_point", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class GeographyPoint : SqliteFunction
    {
        /// <summary>
        /// SQL Server's serialization of a point: SRID, version 1, flags 0x0C, latitude, longitude.
        /// </summary>
        public override object Invoke(object[] args)
        {
            var bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(args[2], CultureInfo.InvariantCulture)));
            bytes.Add(1);
            bytes.Add(0x0C);
            // Latitude and longitude are packed without any range check, whereas SQL Server's
            // geography::Point rejects a latitude outside -90 to 90 degrees.
            bytes.AddRange(BitConverter.GetBytes(Convert.ToDouble(args[0], CultureInfo.InvariantCulture)));
            bytes.AddRange(BitConverter.GetBytes(Convert.ToDouble(args[1], CultureInfo.InvariantCulture)));
            return bytes.ToArray();
        }
    }

    public class Database
    {
        readonly string _directory;
        readonly List<string> _schemas = new List<string>();
        readonly Dictionary<string, Procedure> _procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A fresh database in a folder of its own for the port, emptied at each start.
        /// </summary>
        public Database(int port)
        {
            _directory = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + port);
            if (Directory.Exists(_directory))
            {
                // Every start deletes the previous files, so no data outlives a restart, unlike a
                // SQL Server database.
                Directory.Delete(_directory, true);
            }
            Directory.CreateDirectory(_directory);
            SqliteFunction.RegisterFunction(typeof(GeographyPoint));
        }

        public void LoadSchema(string file)
        {
            using (var session = new Session(this))
            {
                foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    session.ExecuteBatch(batch, new Dictionary<string, object>());
                }
            }
        }

        public SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=" + Path.Combine(_directory, "tracker.db") + ";Version=3;");
            connection.Open();
            // A locked SQLite file is waited on for at most 30 seconds before the statement fails,
            // while SQL Server by default waits on a lock without limit.
            Run(connection, "PRAGMA busy_timeout = 30000");
            lock (_schemas)
            {
                foreach (string schema in _schemas)
                {
                    Attach(connection, schema);
                }
            }
            return connection;
        }

        internal void CreateSchema(SqliteConnection connection, string schema)
        {
            lock (_schemas)
            {
                _schemas.Add(schema);
            }
            Attach(connection, schema);
        }

        void Attach(SqliteConnection connection, string schema)
        {
            Run(connection, string.Format("ATTACH DATABASE '{0}' AS [{1}]", Path.Combine(_directory, schema + ".db"), schema));
        }

        internal static void Run(SqliteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        internal void AddProcedure(Procedure procedure)
        {
            lock (_procedures)
            {
                // A second CREATE PROCEDURE with the same name silently replaces the first one
                // here, where SQL Server reports that the object already exists.
                _procedures[procedure.Name] = procedure;
            }
        }

        internal Procedure FindProcedure(string name)
        {
            lock (_procedures)
            {
                Procedure procedure;
                if (_procedures.TryGetValue(NormalizeName(name), out procedure))
                {
                    return procedure;
                }
            }
            throw new SqlError(2812, string.Format("Could not find stored procedure '{0}'.", name));
        }

        /// <summary>
        /// [schema].[name] and schema.name both become schema.name; a database part is dropped.
        /// </summary>
        internal static string NormalizeName(string name)
        {
            var parts = Regex.Matches(name, @"\[([^\]]*)\]|([^.\[\]\s]+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            if (parts.Count == 1)
            {
                parts.Insert(0, "dbo");
            }
            return string.Join(".", parts.Skip(parts.Count - 2));
        }
    }

    /// <summary>
    /// A SQLite connection for one client connection, with its transaction state.
    /// </summary>
    public class Session : IDisposable
    {
        readonly Database _database;
        readonly SqliteConnection _connection;

        public bool InTransaction { get; private set; }

        public Session(Database database)
        {
            _database = database;
            _connection = database.Open();
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        public void Begin()
        {
            // BEGIN IMMEDIATE takes SQLite's write lock on the whole database file, and a second
            // Begin in the same session fails, while SQL Server locks at a finer grain and nests
            // transactions by counting them.
            Database.Run(_connection, "BEGIN IMMEDIATE");
            InTransaction = true;
        }

        public void End(bool commit)
        {
            // A commit or rollback with no open transaction is silently ignored, whereas SQL
            // Server raises an error for a COMMIT that has no matching BEGIN TRANSACTION.
            if (InTransaction)
            {
                InTransaction = false;
                Database.Run(_connection, commit ? "COMMIT" : "ROLLBACK");
            }
        }

        #region Batches and procedures

        /// <summary>
        /// Runs a batch; results are added to the list as each statement finishes, so a caller
        /// that catches an error still has those of the statements before it.
        /// </summary>
        public void ExecuteBatch(string text, Dictionary<string, object> parameters, List<Result> results = null)
        {
            results = results ?? new List<Result>();
            var tokens = Lexer.Tokenize(text);
            var words = tokens.Where(t => t.Kind != TokenKind.Space).Take(3).ToList();
            if (words.Count >= 2 && words[0].Is("CREATE") && (words[1].Is("PROCEDURE") || words[1].Is("PROC")))
            {
                _database.AddProcedure(ParseProcedure(tokens));
                return;
            }
            if (words.Count == 3 && words[0].Is("CREATE") && words[1].Is("SCHEMA"))
            {
                _database.CreateSchema(_connection, words[2].Name);
                return;
            }
            foreach (var statement in Translator.Statements(tokens))
            {
                Result result = Execute(statement, parameters);
                if (result != null)
                {
                    results.Add(result);
                }
            }
        }

        public void ExecuteProcedure(string name, List<KeyValuePair<string, object>> arguments, List<Result> results)
        {
            Procedure procedure = _database.FindProcedure(name);
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var argument in arguments)
            {
                var declared = procedure.Params.FirstOrDefault(p => string.Equals(p.Name, argument.Key.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                if (declared == null)
                {
                    throw new SqlError(8145, string.Format("{0} is not a parameter for procedure {1}.", argument.Key, procedure.Name));
                }
                // A null argument is dropped here, so the declared default is used or error 201 is
                // raised, whereas SQL Server passes an explicit NULL on to the parameter.
                if (argument.Value != null)
                {
                    values[declared.Name] = Convert(argument.Value, declared.Type);
                }
            }
            foreach (var declared in procedure.Params.Where(p => !values.ContainsKey(p.Name)))
            {
                if (!declared.HasDefault)
                {
                    throw new SqlError(201, string.Format("Procedure or function '{0}' expects parameter '@{1}', which was not supplied.", procedure.Name, declared.Name));
                }
                values[declared.Name] = Convert(declared.Default, declared.Type);
            }
            ExecuteBatch(procedure.Body, values, results);
        }

        Procedure ParseProcedure(List<Token> all)
        {
            var tokens = all.Where(t => t.Kind != TokenKind.Space).ToList();
            var procedure = new Procedure();
            int i = 2;
            var name = new StringBuilder();
            name.Append("[" + tokens[i++].Name + "]");
            while (tokens[i].Text == ".")
            {
                name.Append(".[" + tokens[i + 1].Name + "]");
                i += 2;
            }
            procedure.Name = Database.NormalizeName(name.ToString());
            while (!(tokens[i].Kind == TokenKind.Word && tokens[i].Text.ToUpperInvariant() == "AS"))
            {
                if (tokens[i].Kind == TokenKind.Param)
                {
                    var param = new ProcParam { Name = tokens[i].Text.Substring(1) };
                    var type = new StringBuilder(tokens[++i].Text);
                    if (tokens[i + 1].Text == "(")
                    {
                        while (tokens[++i].Text != ")")
                        {
                            type.Append(tokens[i].Text);
                        }
                        type.Append(")");
                    }
                    param.Type = type.ToString().ToLowerInvariant();
                    if (tokens[i + 1].Text == "=")
                    {
                        i += 2;
                        param.HasDefault = true;
                        param.Default = Literal(tokens[i]);
                    }
                    procedure.Params.Add(param);
                }
                i++;
            }
            int start = all.IndexOf(tokens[i + 1]);
            var body = all.Skip(start).ToList();
            var significant = body.Where(t => t.Kind != TokenKind.Space).ToList();
            if (significant.Count > 1 && significant[0].Text.ToUpperInvariant() == "BEGIN" && significant.Last().Text.ToUpperInvariant() == "END")
            {
                body = body.Skip(body.IndexOf(significant[0]) + 1).Take(body.IndexOf(significant.Last()) - body.IndexOf(significant[0]) - 1).ToList();
            }
            procedure.Body = string.Concat(body.Select(t => t.Text));
            return procedure;
        }

        static object Literal(Token token)
        {
            if (token.Kind == TokenKind.String)
            {
                return Lexer.Unquote(token.Text);
            }
            return token.Is("NULL") ? null : (object)double.Parse(token.Text, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Statements

        Result Execute(Translator.Statement statement, Dictionary<string, object> parameters)
        {
            if (statement.Skip)
            {
                return null;
            }
            using (var command = _connection.CreateCommand())
            {
                command.CommandText = statement.Sql;
                foreach (string name in statement.Parameters)
                {
                    object value;
                    if (!parameters.TryGetValue(name, out value))
                    {
                        throw new SqlError(137, string.Format("Must declare the scalar variable \"@{0}\".", name));
                    }
                    command.Parameters.Add(new SqliteParameter("@" + name.ToLowerInvariant(), value ?? DBNull.Value));
                }
                try
                {
                    if (statement.CurCmd != 0xC1)
                    {
                        int count = command.ExecuteNonQuery();
                        return statement.CurCmd == 0 ? null : new Result { Count = count, CurCmd = statement.CurCmd };
                    }
                    return Read(command);
                }
                catch (SqliteException e)
                {
                    // Every SQLite failure, constraint violations included, is reported as error
                    // 50000, whereas SQL Server gives distinct numbers such as 2627 for a
                    // duplicate key or 547 for a foreign key conflict.
                    throw new SqlError(50000, e.Message.Replace(Environment.NewLine, " "));
                }
            }
        }

        static Result Read(SqliteCommand command)
        {
            var result = new Result { Columns = new List<Column>(), CurCmd = 0xC1 };
            using (var reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    result.Columns.Add(new Column { Name = reader.GetName(i), Type = reader.GetDataTypeName(i).ToLowerInvariant() });
                }
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    result.Rows.Add(row);
                }
            }
            result.Count = result.Rows.Count;
            // An expression has no declared type: it is described by its values.
            for (int i = 0; i < result.Columns.Count; i++)
            {
                if (result.Columns[i].Type == "")
                {
                    var values = result.Rows.Select(r => r[i]).Where(v => v != null).ToList();
                    if (values.Count > 0 && values.All(v => v is long))
                    {
                        result.Columns[i].Type = values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? "int" : "bigint";
                    }
                    else if (values.Count > 0 && values.All(v => v is double || v is long))
                    {
                        result.Columns[i].Type = "float";
                    }
                    else if (values.Count > 0 && values.All(v => v is byte[]))
                    {
                        result.Columns[i].Type = "varbinary";
                    }
                    else
                    {
                        result.Columns[i].Type = "nvarchar";
                    }
                }
            }
            return result;
        }

        #endregion

        #region Conversions

        static readonly CultureInfo UsEnglish = CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Converts a value to a declared T-SQL type as SQL Server does; dates are stored as text
        /// that sorts in time order.
        /// </summary>
        public static object Convert(object value, string type)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            string baseType = Regex.Replace(type, @"\(.*$", "");
            switch (baseType)
            {
                case "int":
                case "smallint":
                case "bigint":
                case "tinyint":
                case "bit":
                    // Integer types are widened to Int64 with no range check, and bit keeps any
                    // value as given, whereas SQL Server raises an overflow for an out-of-range
                    // integer and turns any nonzero bit into 1.
                    return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case "float":
                case "real":
                case "decimal":
                case "numeric":
                case "money":
                    // decimal, numeric and money become double here, so they lose the exact scale
                    // that SQL Server keeps.
                    return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "datetime":
                case "smalldatetime":
                case "datetime2":
                    return ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                case "date":
                    return ToDateTime(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case "nvarchar":
                case "varchar":
                case "nchar":
                case "char":
                    // The length in parentheses is ignored and longer text is kept whole, whereas
                    // SQL Server truncates or rejects text that exceeds the declared length.
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        static DateTime ToDateTime(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            try
            {
                return DateTime.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture), UsEnglish, DateTimeStyles.AllowWhiteSpaces);
            }
            catch (FormatException)
            {
                throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
            }
        }

        #endregion
    }

    public enum TokenKind { Space, Word, Param, String, Number, Symbol }

    public class Token
    {
        public TokenKind Kind;
        public string Text;

        /// <summary>
        /// A word without its brackets or quotes.
        /// </summary>
        public string Name
        {
            get { return Text.StartsWith("[") || Text.StartsWith("\"") ? Text.Substring(1, Text.Length - 2) : Text; }
        }

        public bool Is(string word)
        {
            return Kind == TokenKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class Lexer
    {
        static readonly Regex Pattern = new Regex(
            @"(?<space>\s+|--[^\n]*|/\*.*?\*/)|(?<string>N?'(?:[^']|'')*')|(?<word>\[[^\]]*\]|""[^""]*""|[A-Za-z_#][A-Za-z0-9_#$]*)" +
            @"|(?<param>@[A-Za-z0-9_#$@]+)|(?<number>\d+(?:\.\d+)?(?:[eE][-+]?\d+)?)|(?<symbol>::|<=|>=|<>|!=|\|\||.)",
            RegexOptions.Singleline | RegexOptions.Compiled);

        public static List<Token> Tokenize(string text)
        {
            var tokens = new List<Token>();
            foreach (Match m in Pattern.Matches(text))
            {
                var kind = m.Groups["space"].Success ? TokenKind.Space
                    : m.Groups["string"].Success ? TokenKind.String
                    : m.Groups["word"].Success ? TokenKind.Word
                    : m.Groups["param"].Success ? TokenKind.Param
                    : m.Groups["number"].Success ? TokenKind.Number : TokenKind.Symbol;
                // A comment counts as a space; N'...' is an ordinary string in SQLite.
                string tokenText = kind == TokenKind.Space ? (m.Value.Contains("\n") ? "\n" : " ")
                    : kind == TokenKind.String && m.Value.StartsWith("N") ? m.Value.Substring(1) : m.Value;
                tokens.Add(new Token { Kind = kind, Text = tokenText });
            }
            return tokens;
        }

        public static string Unquote(string text)
        {
            return text.Substring(1, text.Length - 2).Replace("''", "'");
        }
    }

    /// <summary>
    /// Turns a T-SQL batch into SQLite statements, translating only what SQLite lacks.
    /// </summary>
    public static class Translator
    {
        public class Statement
        {
            public string Sql;
            public List<string> Parameters = new List<string>();
            public byte CurCmd;
            public bool Skip;
        }

        static readonly string[] Starters = { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "SET", "WITH" };

        public static IEnumerable<Statement> Statements(List<Token> all)
        {
            var tokens = all.Where(t => t.Kind != TokenKind.Space).ToList();
            var current = new List<Token>();
            int depth = 0;
            for (int i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                if (token.Text == "(") depth++;
                if (token.Text == ")") depth--;
                if (token.Text == ";" && depth == 0)
                {
                    if (current.Count > 0) yield return Translate(current);
                    current = new List<Token>();
                    continue;
                }
                // Statements may follow each other without ';': a new one starts at a statement
                // keyword outside parentheses, unless it continues the one before
                // (INSERT ... SELECT, UPDATE ... SET, UNION SELECT).
                if (depth == 0 && current.Count > 0 && token.Kind == TokenKind.Word && Starters.Contains(token.Text.ToUpperInvariant()) && !Continues(current, token))
                {
                    yield return Translate(current);
                    current = new List<Token>();
                }
                current.Add(token);
            }
            if (current.Count > 0) yield return Translate(current);
        }

        static bool Continues(List<Token> current, Token token)
        {
            string first = current[0].Text.ToUpperInvariant();
            string previous = current.Last().Text.ToUpperInvariant();
            string word = token.Text.ToUpperInvariant();
            if (word == "SELECT")
            {
                return previous == "UNION" || previous == "ALL" || previous == "EXCEPT" || previous == "INTERSECT" || previous == "AS"
                    || (first == "INSERT" && !current.Any(t => t.Is("VALUES") || t.Is("SELECT")))
                    || (first == "WITH" && !current.Any(t => t.Is("SELECT")));
            }
            if (word == "SET")
            {
                return first == "UPDATE" || first == "SET";
            }
            if (word == "INSERT" || word == "UPDATE" || word == "DELETE")
            {
                return first == "WITH" && !current.Any(t => t.Is("SELECT"));
            }
            return false;
        }

        static Statement Translate(List<Token> tokens)
        {
            var statement = new Statement();
            string first = tokens[0].Text.ToUpperInvariant();
            statement.CurCmd = first == "SELECT" || first == "WITH" ? (byte)0xC1 : first == "INSERT" ? (byte)0xC3
                : first == "DELETE" ? (byte)0xC4 : first == "UPDATE" ? (byte)0xC5 : (byte)0;
            // SET NOCOUNT and other session options have nothing to do here.
            statement.Skip = first == "SET";
            var sql = new StringBuilder();
            bool identity = false;
            for (int i = 0; i < tokens.Count; i++)
            {
                var token = tokens[i];
                string text = token.Text;
                if (token.Kind == TokenKind.Symbol && text == "+")
                {
                    // T-SQL joins strings with +; the given SQL adds no numbers.
                    text = "||";
                }
                else if (token.Kind == TokenKind.Param)
                {
                    text = Piece(statement, token);
                }
                else if (token.Is("DELETE") && i == 0 && tokens.Count > 1 && !tokens[1].Is("FROM"))
                {
                    text = "DELETE FROM";
                }
                else if (token.Is("geography") && i + 2 < tokens.Count && tokens[i + 1].Text == "::" && tokens[i + 2].Is("Point"))
                {
                    text = "geography_point";
                    i += 2;
                }
                else if (token.Is("SCOPE_IDENTITY"))
                {
                    text = "last_insert_rowid";
                }
                else if (token.Is("GETDATE") && i + 2 < tokens.Count && tokens[i + 2].Text == ")")
                {
                    // GETDATE() yields local time as text with milliseconds rather than a datetime
                    // value.
                    text = "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')";
                    i += 2;
                }
                else if (token.Is("CONVERT") && i + 3 < tokens.Count && tokens[i + 2].Is("date") && tokens[i + 3].Text == ",")
                {
                    // CONVERT(date, x): the day of a stored date, as the text yyyy-MM-dd.
                    text = "date(";
                    i += 3;
                }
                else if (token.Is("OFFSET") && i + 7 < tokens.Count && tokens[i + 2].Is("ROWS") && tokens[i + 3].Is("FETCH"))
                {
                    // OFFSET a ROWS FETCH NEXT b ROWS ONLY
                    sql.Append(" LIMIT ").Append(Piece(statement, tokens[i + 5])).Append(" OFFSET ").Append(Piece(statement, tokens[i + 1]));
                    i += 7;
                    continue;
                }
                else if (token.Is("IDENTITY") && i + 1 < tokens.Count && tokens[i + 1].Text == "(")
                {
                    // int IDENTITY(1,1) PRIMARY KEY: SQLite's own row id, never reused.
                    sql.Length = sql.ToString().TrimEnd().LastIndexOf(' ') + 1;
                    sql.Append("INTEGER");
                    while (tokens[i].Text != ")") i++;
                    identity = true;
                    continue;
                }
                else if (identity && token.Is("KEY"))
                {
                    text = "KEY AUTOINCREMENT";
                    identity = false;
                }
                sql.Append(' ').Append(text);
            }
            statement.Sql = sql.ToString().Trim();
            return statement;
        }

        /// <summary>
        /// A token as SQLite text: a parameter is recorded once and named in lower case, since
        /// T-SQL matches parameter names without regard to case.
        /// </summary>
        static string Piece(Statement statement, Token token)
        {
            if (token.Kind != TokenKind.Param)
            {
                return token.Text;
            }
            string name = token.Text.Substring(1);
            if (!statement.Parameters.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                statement.Parameters.Add(name);
            }
            return "@" + name.ToLowerInvariant();
        }
    }
}
