// Stand-in for Microsoft SQL Server, which these machines cannot run: the one in-memory database that it serves.
// It carries out CREATE PROCEDURE, CREATE FUNCTION, CREATE TABLE, the catalog queries that DBReflector sends and calls of the
// procedures created in it. It is not a database engine: anything else is a syntax error.
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// An error that the server sends to the client, with SQL Server's number and class
    /// </summary>
    public sealed class SqlServerError : Exception
    {
        public int Number { get; }

        public int Class { get; }

        public SqlServerError(int number, int errorClass, string message)
            : base(message)
        {
            Number = number;
            Class = errorClass;
        }
    }

    /// <summary>
    /// A result set: its columns' names and types (S nvarchar, I int, D datetime) and its rows
    /// </summary>
    public sealed class ResultSet
    {
        public string Types { get; }

        public string[] Names { get; }

        public List<object[]> Rows { get; } = new List<object[]>();

        public ResultSet(string types, params string[] names)
        {
            Types = types;
            Names = names;
        }
    }

    public sealed class Database
    {
        sealed class DbObject
        {
            public int Id;
            public string Name;
            public string Text;
            public DateTime Created = DateTime.Now;
            public bool Function;
            public List<Column> Columns;
        }

        sealed class Column
        {
            public string Name;
            public string DataType;
            public int? MaxLength;
            public bool Nullable;
            public bool PrimaryKey;
        }

        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string DropProcedure = "DBReflectorDropDBObject";

        Dictionary<string, DbObject> procedures = new Dictionary<string, DbObject>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, DbObject> tables = new Dictionary<string, DbObject>(StringComparer.OrdinalIgnoreCase);
        readonly object gate = new object();
        int lastId;

        /// <summary>
        /// Carries out a batch, or an sp_executesql statement with its parameters' values (names without @)
        /// </summary>
        public ResultSet Execute(string sql, IDictionary<string, string> parameters)
        {
            lock (gate)
            {
                return Run(sql, parameters);
            }
        }

        /// <summary>
        /// Carries out a call of a procedure by name: the statement after its AS, with the call's parameters
        /// </summary>
        public ResultSet Call(string name, IDictionary<string, string> parameters)
        {
            lock (gate)
            {
                if (!procedures.TryGetValue(Plain(name), out DbObject procedure))
                {
                    throw new SqlServerError(2812, 16, "Could not find stored procedure '" + name + "'.");
                }
                // Calls of DBReflectorDropDBObject never run the procedure's own text. The stub
                // removes the procedure named by @Name itself, accepts only PROCEDURE or P as
                // @Type, and raises error 50000 for any other type. SQL Server would run the body
                // the procedure was created with.
                if (procedure.Name.Equals(DropProcedure, StringComparison.OrdinalIgnoreCase))
                {
                    string type = Value(parameters, "Type");
                    if (!Regex.IsMatch(type ?? "", "^(PROCEDURE|P)$", Options))
                    {
                        throw new SqlServerError(50000, 16, "Dropping of database object type [" + type + "] Not supported");
                    }
                    procedures.Remove(Plain(Value(parameters, "Name")));
                    return null;
                }
                // The call's parameters are not checked against the ones the procedure declares.
                // The body's @names are looked up among whatever the call passed, and a missing
                // one fails only where the body uses it. SQL Server instead rejects a call that
                // leaves out a parameter without a default, or that passes one the procedure does
                // not declare.
                string body = Regex.Match(Bare(procedure.Text), @"^CREATE\s+PROC(?:EDURE)?\s+\S+.*?\bAS\b(.*)$", Options).Groups[1].Value;
                return Run(body, parameters);
            }
        }

        /// <summary>
        /// What the database holds now, for Restore to put back when a transaction rolls back
        /// </summary>
        public object Save()
        {
            lock (gate)
            {
                return new[] { new Dictionary<string, DbObject>(procedures, procedures.Comparer), new Dictionary<string, DbObject>(tables, tables.Comparer) };
            }
        }

        public void Restore(object saved)
        {
            lock (gate)
            {
                var copies = (Dictionary<string, DbObject>[])saved;
                procedures = copies[0];
                tables = copies[1];
            }
        }

        ResultSet Run(string sql, IDictionary<string, string> parameters)
        {
            string bare = Bare(sql);
            if (bare.Length == 0)
            {
                return null;
            }
            Match create = Regex.Match(bare, @"^CREATE\s+(PROC(?:EDURE)?|FUNCTION)\s+([^\s(]+)", Options);
            if (create.Success)
            {
                DbObject routine = Add(procedures, create.Groups[2].Value);
                routine.Text = sql.Trim();
                routine.Function = create.Groups[1].Value.Equals("FUNCTION", StringComparison.OrdinalIgnoreCase);
                return null;
            }
            create = Regex.Match(bare, @"^CREATE\s+TABLE\s+([^\s(]+)\s*\(", Options);
            if (!create.Success)
            {
                return Select(bare, parameters);
            }
            int end = create.Length;
            for (int depth = 1; depth > 0; end++)
            {
                if (end == bare.Length)
                {
                    throw Syntax(bare);
                }
                depth += bare[end] == '(' ? 1 : bare[end] == ')' ? -1 : 0;
            }
            List<Column> columns = ParseColumns(bare.Substring(create.Length, end - 1 - create.Length));
            Add(tables, create.Groups[1].Value).Columns = columns;
            return Run(bare.Substring(end).Trim().TrimStart(';'), parameters);
        }

        DbObject Add(Dictionary<string, DbObject> objects, string name)
        {
            name = Plain(name);
            if (procedures.ContainsKey(name) || tables.ContainsKey(name))
            {
                throw new SqlServerError(2714, 16, "There is already an object named '" + name + "' in the database.");
            }
            return objects[name] = new DbObject { Id = ++lastId, Name = name };
        }

        static List<Column> ParseColumns(string body)
        {
            var columns = new List<Column>();
            foreach (string item in SplitTopLevel(body))
            {
                Match key = Regex.Match(item, @"^(?:CONSTRAINT\s+\S+\s+)?PRIMARY\s+KEY\b[^(]*\((.*)\)$", Options);
                if (key.Success)
                {
                    var names = key.Groups[1].Value.Split(',').Select(c => Plain(c.Trim().Split(' ')[0]));
                    foreach (Column column in columns.Where(c => names.Contains(c.Name, StringComparer.OrdinalIgnoreCase)))
                    {
                        column.PrimaryKey = true;
                        column.Nullable = false;
                    }
                    continue;
                }
                Match m = Regex.Match(item, @"^(\[[^\]]+\]|\S+)\s+(\w+)\s*(?:\(\s*(\w+)[^)]*\))?(.*)$", Options);
                if (!m.Success)
                {
                    throw Syntax(item);
                }
                var col = new Column { Name = Plain(m.Groups[1].Value), DataType = m.Groups[2].Value.ToLowerInvariant() };
                if (col.DataType.Contains("char"))
                {
                    string length = m.Groups[3].Value;
                    col.MaxLength = length.Length == 0 ? 1 : length.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(length);
                }
                col.PrimaryKey = Regex.IsMatch(m.Groups[4].Value, @"PRIMARY\s+KEY", Options);
                col.Nullable = !col.PrimaryKey && !Regex.IsMatch(m.Groups[4].Value, @"NOT\s+NULL", Options);
                columns.Add(col);
            }
            return columns;
        }

        static IEnumerable<string> SplitTopLevel(string text)
        {
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0))
                {
                    yield return text.Substring(start, i - start).Trim();
                    start = i + 1;
                }
                else
                {
                    depth += text[i] == '(' ? 1 : text[i] == ')' ? -1 : 0;
                }
            }
        }

        /// <summary>
        /// Answers a catalog query from what the server holds: the view is the last FROM, the object is the
        /// one whose name the query compares with a parameter
        /// </summary>
        ResultSet Select(string bare, IDictionary<string, string> parameters)
        {
            // No SELECT is evaluated here. The row layout is fixed by the view after the last
            // FROM, and the select list, joins and ORDER BY are ignored. Rows come back sorted by
            // name without regard to case. SQL Server computes the query as written.
            MatchCollection froms = Regex.Matches(bare, @"\bFROM\s+([\w.\[\]]+)", Options);
            string from = froms.Count == 0 ? "" : Plain(froms[froms.Count - 1].Groups[1].Value).ToUpperInvariant();
            Match filter = Regex.Match(bare, @"NAME\]?\s*=\s*@(\w+)", Options);
            string name = filter.Success ? Plain(Value(parameters, filter.Groups[1].Value)) : null;
            Func<DbObject, bool> named = o => !filter.Success || o.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
            var procs = procedures.Values.Where(named).OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase);
            var tabs = tables.Values.Where(named).OrderBy(o => o.Name, StringComparer.OrdinalIgnoreCase);
            ResultSet result;
            switch (from)
            {
                case "INFORMATION_SCHEMA.ROUTINES":
                    result = new ResultSet("SSDDI", "Name", "Type", "LastAltered", "Created", "Id");
                    string routineType = Regex.Match(bare, @"ROUTINE_TYPE\s*=\s*'(\w+)'", Options).Groups[1].Value;
                    result.Rows.AddRange(procs.Where(p => routineType.Length == 0 || p.Function == routineType.Equals("FUNCTION", StringComparison.OrdinalIgnoreCase))
                        .Select(p => new object[] { p.Name, p.Function ? "Function" : "Procedure", p.Created, p.Created, p.Id }));
                    return result;
                case "INFORMATION_SCHEMA.TABLES":
                    result = new ResultSet("S", "TableName");
                    result.Rows.AddRange(tabs.Select(t => new object[] { t.Name }));
                    return result;
                case "INFORMATION_SCHEMA.COLUMNS":
                    result = new ResultSet("SSISSSSIS", "TableName", "ColumnName", "OrdinalPosition", "ColumnName",
                        "IsPrimaryKey", "IsNullable", "DataType", "CharacterMaxLen", "");
                    result.Rows.AddRange(tabs.SelectMany(t => t.Columns.Select((c, i) => new object[]
                        { t.Name, c.Name, i + 1, c.Name, c.PrimaryKey ? "True" : "False", c.Nullable ? "True" : "False", c.DataType, c.MaxLength, "end" })));
                    return result;
                case "SYSCOMMENTS":
                    result = new ResultSet("ISS", "ID", "Name", "Definition");
                    foreach (DbObject p in procs)
                    {
                        for (int i = 0; i < p.Text.Length; i += 4000)
                        {
                            result.Rows.Add(new object[] { p.Id, p.Name, p.Text.Substring(i, Math.Min(4000, p.Text.Length - i)) });
                        }
                    }
                    return result;
                case "SYSOBJECTS" when Regex.IsMatch(bare, @"\bxtype\s*=\s*'U'", Options):
                    result = new ResultSet("SDD", "Name", "LastAltered", "Created");
                    result.Rows.AddRange(tabs.Select(t => new object[] { t.Name, t.Created, t.Created }));
                    return result;
                case "SYSOBJECTS":
                    string type = Value(parameters, Regex.Match(bare, @"CASE\s*\(\s*@(\w+)", Options).Groups[1].Value) ?? "";
                    IEnumerable<DbObject> objects = Regex.IsMatch(type, "^(PROCEDURE|P)$", Options) ? procs.Where(p => !p.Function)
                        : Regex.IsMatch(type, "^(FUNCTION|F|FN)$", Options) ? procs.Where(p => p.Function)
                        : Regex.IsMatch(type, "^(TABLE|T|U)$", Options) ? tabs : Enumerable.Empty<DbObject>();
                    result = new ResultSet("I", "id");
                    result.Rows.AddRange(objects.Select(o => new object[] { o.Id }));
                    return result;
                default:
                    throw Syntax(bare);
            }
        }

        static string Value(IDictionary<string, string> parameters, string name)
        {
            if (!parameters.TryGetValue(name, out string value))
            {
                throw new SqlServerError(137, 15, "Must declare the scalar variable \"@" + name + "\".");
            }
            return value;
        }

        static SqlServerError Syntax(string text)
        {
            return new SqlServerError(102, 15, "Incorrect syntax near '" + Regex.Match(text, @"\S+").Value + "'.");
        }

        /// <summary>
        /// The text without its comments
        /// </summary>
        static string Bare(string sql)
        {
            return Regex.Replace(sql, @"--[^\n]*|/\*.*?\*/", " ", Options).Trim();
        }

        /// <summary>
        /// A name as it is kept: Name, [Name], dbo.Name and [dbo].[Name] are all Name
        /// </summary>
        static string Plain(string name)
        {
            return name == null ? null : Regex.Replace(name.Replace("[", "").Replace("]", ""), @"^dbo\.", "", Options);
        }
    }
}
