// Translates one T-SQL statement (a ScriptDom syntax tree) to PostgreSQL text: queries, DML and expressions here,
// DDL in Ddl.cs. Names: every identifier is folded to lower case and quoted, so [Name], Name and NAME are the same
// column, as in SQL Server; the top-level select list keeps the names as written (aliases), so the client sees them
// unchanged, and the catalog keeps the names as created (see Compat.sql). Variables and parameters are written into
// the text as typed literals.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed partial class Translator
{
    /// <summary>
    /// Turns one parsed T-SQL statement into a single PostgreSQL statement string by walking the
    /// ScriptDom tree recursively: the statement methods call Query, T (table sources), E (scalar
    /// expressions) and B (predicates), and these call each other. Besides the text, it reports
    /// through ReturnsRows and Assignments whether rows come back and which variables a SELECT or
    /// UPDATE sets. Variable values and session counters are read from the Session and Scope when
    /// the text is built and written into it, so the result fits only the state it was built from.
    /// _topNames collects top-level column names so that ORDER BY can refer to them, and _output is
    /// set only while an OUTPUT clause is translated.
    /// </summary>
    readonly Session _s;
    readonly Scope _scope;
    readonly List<string> _topNames = new();

    /// <summary>Variables assigned by a top-level SELECT @v = ... or UPDATE ... SET @v = ..., in result-column order.</summary>
    public readonly List<string> Assignments = new();
    /// <summary>The statement returns rows to the client (SELECT, or DML with OUTPUT).</summary>
    public bool ReturnsRows;
    bool _output; // translating an OUTPUT clause: INSERTED.x and DELETED.x are the row's columns

    public Translator(Session s, Scope scope) { _s = s; _scope = scope; }

    /// <summary>The PostgreSQL name of a T-SQL identifier: lower case; past PostgreSQL's 63 bytes shortened with a hash
    /// (dbo.ss_pgname in Compat.sql does the same).</summary>
    public static string PgName(string name)
    {
        string n = name.ToLowerInvariant();
        if (Encoding.UTF8.GetByteCount(n) <= 63) return n;
        return n[..Math.Min(40, n.Length)] + "_" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(n)))[..8].ToLowerInvariant();
    }

    public static string Id(string name) => "\"" + PgName(name).Replace("\"", "\"\"") + "\"";
    static string AsWritten(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    /// <summary>
    /// NUL characters are dropped from every string literal in this stub, unlike SQL Server, which
    /// keeps CHAR(0) inside string values.
    /// </summary>
    public static string Str(string s) => "'" + s.Replace("\0", "").Replace("'", "''") + "'";
    static string Text(string expr) => "CAST(" + expr + " AS text)";

    public static TSqlException NotSupported(TSqlFragment f)
    {
        string what = f.GetType().Name;
        string text = f.ScriptTokenStream == null ? "" : string.Concat(Enumerable.Range(f.FirstTokenIndex, Math.Max(0, Math.Min(f.LastTokenIndex - f.FirstTokenIndex + 1, 12))).Select(i => f.ScriptTokenStream[i].Text));
        return new TSqlException(40517, $"Keyword or statement option '{what}' is not supported by the SQL Server stand-in: {text}");
    }

    // ---------------- statements ----------------

    public string Select(SelectStatement s)
    {
        ReturnsRows = true;
        string query = With(s.WithCtesAndXmlNamespaces) + Query(s.QueryExpression, s.Into == null);
        if (s.Into == null) return query;
        ReturnsRows = false;
        return "CREATE " + (s.Into.BaseIdentifier.Value.StartsWith('#') ? "TEMP " : "") + "TABLE " + TableName(s.Into) + " AS " + query;
    }

    /// <summary>SELECT expr, for SET @v = expr, DECLARE @v = expr and IF conditions.</summary>
    public string ScalarSelect(ScalarExpression e) => "SELECT " + E(e);
    public string PredicateSelect(BooleanExpression b) => "SELECT CASE WHEN " + B(b) + " THEN 1 ELSE 0 END";

    public string Insert(InsertStatement st)
    {
        var s = st.InsertSpecification;
        // INSERT TOP (n) and OUTPUT ... INTO raise an error in this stub, unlike SQL Server, which
        // accepts both.
        if (s.OutputIntoClause != null || s.TopRowFilter != null) throw NotSupported(s);
        var sb = new StringBuilder(With(st.WithCtesAndXmlNamespaces));
        sb.Append("INSERT INTO ").Append(Target(s.Target));
        if (s.Columns.Count > 0) sb.Append(" (").Append(string.Join(", ", s.Columns.Select(c => Id(c.MultiPartIdentifier.Identifiers.Last().Value)))).Append(')');
        switch (s.InsertSource)
        {
            case ValuesInsertSource v when v.IsDefaultValues: sb.Append(" DEFAULT VALUES"); break;
            case ValuesInsertSource v: sb.Append(" VALUES ").Append(string.Join(", ", v.RowValues.Select(Row))); break;
            case SelectInsertSource q: sb.Append(' ').Append(Query(q.Select, false)); break;
            default: throw NotSupported(s.InsertSource);
        }
        return sb.Append(Output(s.OutputClause)).ToString();
    }

    public string Update(UpdateStatement st)
    {
        var s = st.UpdateSpecification;
        if (s.OutputIntoClause != null) throw NotSupported(s.OutputIntoClause);
        var sets = new List<string>();
        var returning = new List<string>();
        foreach (var c in s.SetClauses)
        {
            if (c is not AssignmentSetClause a) throw NotSupported(c);
            string value = E(a.NewValue);
            if (a.Column != null)
            {
                string col = Id(a.Column.MultiPartIdentifier.Identifiers.Last().Value);
                sets.Add(col + " = " + Assign(E(a.Column), a.AssignmentKind, value));
                value = col; // SET @v = column = expression: the variable gets the column's new value
            }
            if (a.Variable != null)
            {
                Assignments.Add(a.Variable.Name);
                returning.Add(a.Column != null ? value : Assign(E(a.Variable), a.AssignmentKind, value));
            }
        }
        if (s.OutputClause != null && returning.Count > 0) throw NotSupported(s.OutputClause);
        var (table, fromSql, match) = DmlFrom(s.Target, s.FromClause);
        var sb = new StringBuilder(With(st.WithCtesAndXmlNamespaces)).Append("UPDATE ").Append(table);
        if (match != null) sb.Append(" AS \"__t\"");
        sb.Append(" SET ").Append(string.Join(", ", sets));
        if (fromSql != null) sb.Append(" FROM ").Append(fromSql);
        sb.Append(DmlWhere(match, Where(s.WhereClause), s.TopRowFilter, table));
        if (returning.Count > 0) sb.Append(" RETURNING ").Append(string.Join(", ", returning));
        return sb.Append(Output(s.OutputClause)).ToString();
    }

    public string Delete(DeleteStatement st)
    {
        var s = st.DeleteSpecification;
        if (s.OutputIntoClause != null) throw NotSupported(s.OutputIntoClause);
        var (table, fromSql, match) = DmlFrom(s.Target, s.FromClause);
        var sb = new StringBuilder(With(st.WithCtesAndXmlNamespaces)).Append("DELETE FROM ").Append(table);
        if (match != null) sb.Append(" AS \"__t\"");
        if (fromSql != null) sb.Append(" USING ").Append(fromSql);
        return sb.Append(DmlWhere(match, Where(s.WhereClause), s.TopRowFilter, table)).Append(Output(s.OutputClause)).ToString();
    }

    /// <summary>MERGE (PostgreSQL 15 has it too; WHEN NOT MATCHED BY SOURCE it has not).</summary>
    public string Merge(MergeStatement st)
    {
        var s = st.MergeSpecification;
        // MERGE with OUTPUT, OUTPUT ... INTO or TOP raises an error here, unlike SQL Server, which
        // accepts all three; WHEN NOT MATCHED BY SOURCE clauses likewise fall to the error branch
        // below.
        if (s.OutputClause != null || s.OutputIntoClause != null || s.TopRowFilter != null) throw NotSupported(s);
        var target = s.Target as NamedTableReference ?? throw NotSupported(s.Target);
        string alias = s.TableAlias?.Value ?? target.Alias?.Value;
        var sb = new StringBuilder(With(st.WithCtesAndXmlNamespaces)).Append("MERGE INTO ").Append(TableName(target.SchemaObject));
        if (alias != null) sb.Append(" AS ").Append(Id(alias));
        sb.Append(" USING ").Append(T(s.TableReference)).Append(" ON ").Append(B(s.SearchCondition));
        foreach (var w in s.ActionClauses)
        {
            sb.Append(w.Condition switch
            {
                MergeCondition.Matched => " WHEN MATCHED",
                MergeCondition.NotMatched or MergeCondition.NotMatchedByTarget => " WHEN NOT MATCHED",
                _ => throw NotSupported(w),
            });
            if (w.SearchCondition != null) sb.Append(" AND ").Append(B(w.SearchCondition));
            sb.Append(" THEN ").Append(w.Action switch
            {
                UpdateMergeAction u => "UPDATE SET " + string.Join(", ", u.SetClauses.Select(c => c is AssignmentSetClause a && a.Column != null && a.Variable == null
                    ? Id(a.Column.MultiPartIdentifier.Identifiers.Last().Value) + " = " + Assign(E(a.Column), a.AssignmentKind, E(a.NewValue))
                    : throw NotSupported(c))),
                DeleteMergeAction => "DELETE",
                InsertMergeAction i => "INSERT" + (i.Columns.Count > 0 ? " (" + string.Join(", ", i.Columns.Select(c => Id(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")" : "") +
                                       (i.Source.IsDefaultValues ? " DEFAULT VALUES" : " VALUES " + Row(i.Source.RowValues.Single())),
                _ => throw NotSupported(w.Action),
            });
        }
        return sb.ToString();
    }

    string Where(WhereClause w) => w == null ? null : w.SearchCondition != null ? B(w.SearchCondition) : throw NotSupported(w);

    /// <summary>OUTPUT INSERTED.x / DELETED.x as RETURNING (the new row of an UPDATE, the old one of a DELETE).</summary>
    string Output(OutputClause o)
    {
        if (o == null) return "";
        ReturnsRows = true;
        _output = true;
        try { return " RETURNING " + string.Join(", ", o.SelectColumns.Select(e => SelectElement(e, true))); }
        finally { _output = false; }
    }

    // UPDATE/DELETE ... FROM: when the target names a table (or alias) of the FROM clause, the target row is that row (ctid).
    (string table, string from, string match) DmlFrom(TableReference target, FromClause from)
    {
        if (target is VariableTableReference v) return (Id(v.Variable.Name), from == null ? null : string.Join(", ", from.TableReferences.Select(T)), null);
        if (target is not NamedTableReference t) throw NotSupported(target);
        if (from == null) return (Target(t), null, null);
        string name = t.SchemaObject.BaseIdentifier.Value;
        NamedTableReference found = null;
        void Walk(TableReference r)
        {
            switch (r)
            {
                case NamedTableReference n when found == null && t.SchemaObject.SchemaIdentifier == null &&
                    string.Equals(n.Alias?.Value ?? n.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase): found = n; break;
                case NamedTableReference n when found == null && n.Alias == null &&
                    string.Equals(n.SchemaObject.BaseIdentifier.Value, name, StringComparison.OrdinalIgnoreCase): found = n; break;
                case JoinTableReference j: Walk(j.FirstTableReference); Walk(j.SecondTableReference); break;
                case JoinParenthesisTableReference p: Walk(p.Join); break;
            }
        }
        foreach (var r in from.TableReferences) Walk(r);
        string fromSql = string.Join(", ", from.TableReferences.Select(T));
        if (found == null) return (Target(t), fromSql, null);
        return (TableName(found.SchemaObject), fromSql, Id(found.Alias?.Value ?? found.SchemaObject.BaseIdentifier.Value));
    }

    string DmlWhere(string match, string where, TopRowFilter top, string table)
    {
        var conds = new List<string>();
        if (match != null) conds.Add($"\"__t\".ctid = {match}.ctid");
        if (where != null) conds.Add(match != null ? "(" + where + ")" : where);
        if (top != null) // UPDATE/DELETE TOP (n): any n rows that qualify
        {
            // TOP (n) PERCENT in UPDATE or DELETE raises an error in this stub, unlike SQL Server,
            // which affects that share of the qualifying rows.
            if (top.Percent || match != null) throw NotSupported(top);
            conds = new List<string> { $"ctid = ANY(ARRAY(SELECT ctid FROM {table}{(where != null ? " WHERE " + where : "")} LIMIT ({E(top.Expression)})))" };
        }
        return conds.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conds);
    }

    string Target(TableReference t) => t switch
    {
        NamedTableReference n => TableName(n.SchemaObject),
        VariableTableReference v => Id(v.Variable.Name),
        _ => throw NotSupported(t),
    };

    // ---------------- names and types ----------------

    public string TableName(SchemaObjectName o)
    {
        string name = o.BaseIdentifier.Value, schema = o.SchemaIdentifier?.Value, db = o.DatabaseIdentifier?.Value;
        if (name.StartsWith('#')) return Id(name); // #temp tables (also tempdb..#t) live in this connection's pg_temp
        if (string.Equals(schema, "sys", StringComparison.OrdinalIgnoreCase)) return "\"sys\"." + Id(name); // the same in every database
        // Naming another database raises an error in this stub, unlike SQL Server, where a
        // three-part name reaches any database on the instance.
        if (db != null && !string.Equals(db, _s.Database, StringComparison.OrdinalIgnoreCase))
            throw new TSqlException(40515, $"Reference to database and/or server name in '{db}.{schema}.{name}' is not supported by the stand-in.");
        if (string.Equals(schema, "INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)) return "\"ss_information_schema\"." + Id(name);
        return schema != null ? Id(schema) + "." + Id(name) : Id(name);
    }

    static string Multi(MultiPartIdentifier m) => string.Join(".", m.Identifiers.Select(i => Id(i.Value)));

    public static SqlType TypeOf(DataTypeReference dt, bool cast)
    {
        switch (dt)
        {
            case SqlDataTypeReference s:
            {
                var args = s.Parameters.Select(p => p is MaxLiteral || p.Value == null ? "max" : p.Value).ToArray();
                var name = s.SqlDataTypeOption.ToString();
                if (cast && args.Length == 0 && s.SqlDataTypeOption is SqlDataTypeOption.Char or SqlDataTypeOption.VarChar or SqlDataTypeOption.NChar or SqlDataTypeOption.NVarChar)
                    args = new[] { "30" };
                return SqlType.FromName(name, args);
            }
            case XmlDataTypeReference: return new SqlType(K.Xml, -1);
            case UserDataTypeReference u: return SqlType.FromName(u.Name.BaseIdentifier.Value, u.Parameters.Select(p => p.Value ?? "max").ToArray());
            default: throw NotSupported(dt);
        }
    }

    // ---------------- queries ----------------

    string With(WithCtesAndXmlNamespaces w)
    {
        if (w == null || w.CommonTableExpressions.Count == 0) return "";
        return "WITH RECURSIVE " + string.Join(", ", w.CommonTableExpressions.Select(c =>
            Id(c.ExpressionName.Value) + (c.Columns.Count > 0 ? " (" + string.Join(", ", c.Columns.Select(i => Id(i.Value))) + ")" : "") +
            " AS (" + Query(c.QueryExpression, false) + ")")) + " ";
    }

    string Query(QueryExpression q, bool top)
    {
        switch (q)
        {
            case QuerySpecification s: return Spec(s, top);
            case QueryParenthesisExpression p: return "(" + Query(p.QueryExpression, top) + ")" + Tail(p, top);
            case BinaryQueryExpression b:
                string op = b.BinaryQueryExpressionType switch
                {
                    BinaryQueryExpressionType.Union => " UNION ",
                    BinaryQueryExpressionType.Except => " EXCEPT ",
                    _ => " INTERSECT ",
                } + (b.All ? "ALL " : "");
                return Part(b.FirstQueryExpression, top) + op + Part(b.SecondQueryExpression, false) + Tail(b, top);
            default: throw NotSupported(q);
        }
    }

    string Part(QueryExpression q, bool top)
    {
        string sql = Query(q, top);
        bool wrap = q is QuerySpecification s && (s.TopRowFilter != null || s.OrderByClause != null || s.OffsetClause != null);
        return wrap ? "(" + sql + ")" : sql;
    }

    string Tail(QueryExpression q, bool top)
    {
        var sb = new StringBuilder();
        if (q.OrderByClause != null)
            sb.Append(" ORDER BY ").Append(string.Join(", ", q.OrderByClause.OrderByElements.Select(o => SortItem(o, top))));
        if (q.OffsetClause != null)
        {
            sb.Append(" OFFSET (").Append(E(q.OffsetClause.OffsetExpression)).Append(") ROWS");
            if (q.OffsetClause.FetchExpression != null) sb.Append(" FETCH NEXT (").Append(E(q.OffsetClause.FetchExpression)).Append(") ROWS ONLY");
        }
        return sb.ToString();
    }

    string SortItem(ExpressionWithSortOrder o, bool top)
    {
        string expr = null;
        if (top && o.Expression is ColumnReferenceExpression c && c.MultiPartIdentifier?.Identifiers.Count == 1)
        {
            string alias = _topNames.FirstOrDefault(n => string.Equals(n, c.MultiPartIdentifier.Identifiers[0].Value, StringComparison.OrdinalIgnoreCase));
            if (alias != null) expr = AsWritten(alias);
        }
        expr ??= E(o.Expression);
        // SQL Server sorts NULL as the lowest value
        return expr + (o.SortOrder == SortOrder.Descending ? " DESC NULLS LAST" : " ASC NULLS FIRST");
    }

    string Spec(QuerySpecification s, bool top)
    {
        if (s.ForClause is XmlForClause xml) return ForXmlPath(s, xml);
        if (s.ForClause != null) throw NotSupported(s.ForClause);
        var sb = new StringBuilder("SELECT ");
        if (s.UniqueRowFilter == UniqueRowFilter.Distinct) sb.Append("DISTINCT ");
        sb.Append(string.Join(", ", s.SelectElements.Select(e => SelectElement(e, top))));
        sb.Append(FromWhereGroup(s)).Append(Tail(s, top));
        if (s.TopRowFilter != null)
        {
            // SELECT TOP (n) PERCENT raises an error in this stub, unlike SQL Server, which
            // returns that share of the rows.
            if (s.TopRowFilter.Percent) throw NotSupported(s.TopRowFilter);
            sb.Append(s.TopRowFilter.WithTies ? " FETCH FIRST (" + E(s.TopRowFilter.Expression) + ") ROWS WITH TIES"
                                              : " LIMIT (" + E(s.TopRowFilter.Expression) + ")");
        }
        return sb.ToString();
    }

    string FromWhereGroup(QuerySpecification s)
    {
        var sb = new StringBuilder();
        if (s.FromClause != null) sb.Append(" FROM ").Append(string.Join(", ", s.FromClause.TableReferences.Select(T)));
        if (s.WhereClause != null) sb.Append(" WHERE ").Append(Where(s.WhereClause));
        if (s.GroupByClause != null)
            sb.Append(" GROUP BY ").Append(string.Join(", ", s.GroupByClause.GroupingSpecifications.Select(g =>
                g is ExpressionGroupingSpecification eg ? E(eg.Expression) : throw NotSupported(g))));
        if (s.HavingClause != null) sb.Append(" HAVING ").Append(B(s.HavingClause.SearchCondition));
        return sb.ToString();
    }

    /// <summary>SELECT ... FOR XML PATH('row'): the rows' XML text, joined in the query's order (with TYPE the same
    /// text stands for the XML value; .value('.', type) takes its text back, see Function).</summary>
    string ForXmlPath(QuerySpecification s, XmlForClause xml)
    {
        var path = xml.Options.FirstOrDefault(o => o.OptionKind == XmlForClauseOptions.Path);
        // Only FOR XML PATH, optionally with TYPE and ROOT, is translated; RAW, AUTO, EXPLICIT and
        // the other options raise an error here, unlike SQL Server.
        if (path == null || xml.Options.Any(o => o.OptionKind is not (XmlForClauseOptions.Path or XmlForClauseOptions.Type or XmlForClauseOptions.Root)))
            throw NotSupported(xml);
        string Tag(string name, string content) => name == "" ? content : $"'<{name}>' || {content} || '</{name}>'";
        var parts = s.SelectElements.Select(e =>
        {
            if (e is not SelectScalarExpression se) throw NotSupported(e);
            string name = se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value : "");
            // Column names that start with @ (attributes) or contain / (nested elements) raise an
            // error in this stub, unlike SQL Server's FOR XML PATH, which builds attributes and
            // nested elements from them.
            if (name.StartsWith('@') || name.Contains('/')) throw NotSupported(e);
            return "COALESCE(" + Tag(name, "dbo.xml_escape(" + Text(E(se.Expression)) + ")") + ", '')";
        });
        string row = Tag((path.Value as StringLiteral)?.Value ?? "row", string.Join(" || ", parts));
        string order = s.OrderByClause == null ? "(SELECT NULL)" : string.Join(", ", s.OrderByClause.OrderByElements.Select(o => SortItem(o, false)));
        string inner = "SELECT " + (s.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "") + row + " AS v, row_number() OVER (ORDER BY " + order + ") AS n" +
                       FromWhereGroup(s) + (s.TopRowFilter != null ? " ORDER BY n LIMIT (" + E(s.TopRowFilter.Expression) + ")" : "");
        string all = "(SELECT string_agg(x.v, '' ORDER BY x.n) FROM (" + inner + ") AS x)";
        var root = xml.Options.FirstOrDefault(o => o.OptionKind == XmlForClauseOptions.Root);
        if (root != null) all = Tag((root.Value as StringLiteral)?.Value ?? "root", all);
        return "SELECT " + all;
    }

    string SelectElement(SelectElement e, bool top)
    {
        switch (e)
        {
            case SelectStarExpression star: return star.Qualifier != null ? Multi(star.Qualifier) + ".*" : "*";
            case SelectSetVariable v:
                if (!top) throw NotSupported(v);
                Assignments.Add(v.Variable.Name);
                ReturnsRows = false;
                return Assign(E(v.Variable), v.AssignmentKind, E(v.Expression));
            case SelectScalarExpression se:
                string expr = E(se.Expression);
                string name = se.ColumnName?.Value;
                if (!top) return name == null ? expr : expr + " AS " + Id(name);
                if (name == null && se.Expression is ColumnReferenceExpression c && c.ColumnType == ColumnType.Regular)
                    name = c.MultiPartIdentifier.Identifiers.Last().Value;
                if (name == null) return expr + " AS \"?column?\"";
                _topNames.Add(name);
                return expr + " AS " + AsWritten(name);
            default: throw NotSupported(e);
        }
    }

    string T(TableReference t)
    {
        switch (t)
        {
            case NamedTableReference n:
                return TableName(n.SchemaObject) + (n.Alias != null ? " AS " + Id(n.Alias.Value) : "");
            case VariableTableReference v:
                return Id(v.Variable.Name) + (v.Alias != null ? " AS " + Id(v.Alias.Value) : "");
            case QualifiedJoin j:
                string kind = j.QualifiedJoinType switch
                {
                    QualifiedJoinType.Inner => " JOIN ",
                    QualifiedJoinType.LeftOuter => " LEFT JOIN ",
                    QualifiedJoinType.RightOuter => " RIGHT JOIN ",
                    _ => " FULL JOIN ",
                };
                return T(j.FirstTableReference) + kind + T(j.SecondTableReference) + " ON " + B(j.SearchCondition);
            case UnqualifiedJoin u:
                return u.UnqualifiedJoinType switch
                {
                    UnqualifiedJoinType.CrossJoin => T(u.FirstTableReference) + " CROSS JOIN " + T(u.SecondTableReference),
                    UnqualifiedJoinType.CrossApply => T(u.FirstTableReference) + " CROSS JOIN LATERAL " + T(u.SecondTableReference),
                    _ => T(u.FirstTableReference) + " LEFT JOIN LATERAL " + T(u.SecondTableReference) + " ON true",
                };
            case JoinParenthesisTableReference p: return "(" + T(p.Join) + ")";
            case QueryDerivedTable d:
                return "(" + Query(d.QueryExpression, false) + ") AS " + Id(d.Alias?.Value ?? "__d") + Cols(d.Columns);
            case InlineDerivedTable v:
                return "(VALUES " + string.Join(", ", v.RowValues.Select(Row)) + ") AS " + Id(v.Alias.Value) + Cols(v.Columns);
            default: throw NotSupported(t);
        }
    }

    static string Cols(IList<Identifier> cols) => cols.Count == 0 ? "" : " (" + string.Join(", ", cols.Select(c => Id(c.Value))) + ")";

    string Row(RowValue r) => "(" + string.Join(", ", r.ColumnValues.Select(E)) + ")";

    // ---------------- expressions ----------------

    public string E(ScalarExpression e)
    {
        switch (e)
        {
            case IntegerLiteral l: return l.Value;
            case NumericLiteral l: return l.Value.StartsWith('.') ? "0" + l.Value : l.Value;
            case RealLiteral l: return "CAST(" + Str(l.Value) + " AS double precision)";
            case MoneyLiteral l: return l.Value.TrimStart('$', '£', '€');
            case StringLiteral l: return Str(l.Value);
            case NullLiteral: return "NULL";
            case DefaultLiteral: return "DEFAULT";
            case BinaryLiteral l: return "CAST('\\x" + (l.Value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? l.Value[2..] : l.Value) + "' AS bytea)";
            case VariableReference v:
                if (!_scope.Vars.TryGetValue(v.Name, out var var)) throw new TSqlException(137, $"Must declare the scalar variable \"{v.Name}\".");
                return var.Type.Literal(var.Value);
            case GlobalVariableExpression g: return Global(g.Name);
            case ColumnReferenceExpression c:
                if (_output && c.MultiPartIdentifier?.Identifiers.Count == 2 && c.MultiPartIdentifier.Identifiers[0].Value.ToLowerInvariant() is "inserted" or "deleted")
                    return c.ColumnType == ColumnType.Wildcard ? "*" : Id(c.MultiPartIdentifier.Identifiers[1].Value);
                if (c.ColumnType == ColumnType.Wildcard) return c.MultiPartIdentifier == null ? "*" : Multi(c.MultiPartIdentifier) + ".*";
                if (c.ColumnType != ColumnType.Regular || c.MultiPartIdentifier == null) throw NotSupported(c);
                return Multi(c.MultiPartIdentifier);
            case ParenthesisExpression p: return "(" + E(p.Expression) + ")";
            case UnaryExpression u:
                return u.UnaryExpressionType switch
                {
                    UnaryExpressionType.Negative => "(-" + E(u.Expression) + ")",
                    UnaryExpressionType.Positive => E(u.Expression),
                    _ => "(~" + E(u.Expression) + ")",
                };
            case BinaryExpression b:
                string op = b.BinaryExpressionType switch
                {
                    BinaryExpressionType.Add => " + ", // strings: dbo.+ (text, text) of the compatibility layer
                    BinaryExpressionType.Subtract => " - ",
                    BinaryExpressionType.Multiply => " * ",
                    BinaryExpressionType.Divide => " / ",
                    BinaryExpressionType.Modulo => " % ",
                    BinaryExpressionType.BitwiseAnd => " & ",
                    BinaryExpressionType.BitwiseOr => " | ",
                    _ => " # ",
                };
                return "(" + E(b.FirstExpression) + op + E(b.SecondExpression) + ")";
            case FunctionCall f: return Function(f);
            case LeftFunctionCall l: return "left(" + Text(E(l.Parameters[0])) + ", " + E(l.Parameters[1]) + ")";
            case RightFunctionCall r: return "right(" + Text(E(r.Parameters[0])) + ", " + E(r.Parameters[1]) + ")";
            case CastCall c: return Cast(E(c.Parameter), c.DataType, null);
            // TRY_CAST here, and TRY_CONVERT below, become plain casts, so a value that cannot be
            // converted raises an error instead of giving NULL as it does in SQL Server.
            case TryCastCall c: return Cast(E(c.Parameter), c.DataType, null);
            case ConvertCall c: return Cast(E(c.Parameter), c.DataType, c.Style);
            case TryConvertCall c: return Cast(E(c.Parameter), c.DataType, c.Style);
            case SearchedCaseExpression c:
                return "CASE" + string.Concat(c.WhenClauses.Select(w => " WHEN " + B(w.WhenExpression) + " THEN " + E(w.ThenExpression))) +
                       (c.ElseExpression != null ? " ELSE " + E(c.ElseExpression) : "") + " END";
            case SimpleCaseExpression c:
                return "CASE " + E(c.InputExpression) + string.Concat(c.WhenClauses.Select(w => " WHEN " + E(w.WhenExpression) + " THEN " + E(w.ThenExpression))) +
                       (c.ElseExpression != null ? " ELSE " + E(c.ElseExpression) : "") + " END";
            case CoalesceExpression c: return "COALESCE(" + string.Join(", ", c.Expressions.Select(E)) + ")";
            case NullIfExpression n: return "NULLIF(" + E(n.FirstExpression) + ", " + E(n.SecondExpression) + ")";
            case IIfCall i: return "CASE WHEN " + B(i.Predicate) + " THEN " + E(i.ThenExpression) + " ELSE " + E(i.ElseExpression) + " END";
            case ScalarSubquery q: return "(" + Query(q.QueryExpression, false) + ")";
            case ParameterlessCall p:
                // CURRENT_USER, SESSION_USER, USER and SYSTEM_USER all give the login name in this
                // stub; in SQL Server, CURRENT_USER, SESSION_USER and USER give the database user
                // name, such as dbo, not the login.
                return p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? "dbo.getdate()" : Str(_s.Login);
            default: throw NotSupported(e);
        }
    }

    static string Assign(string current, AssignmentKind kind, string value) => kind switch
    {
        AssignmentKind.Equals => value,
        AssignmentKind.AddEquals => "(" + current + " + " + value + ")",
        AssignmentKind.SubtractEquals => "(" + current + " - " + value + ")",
        AssignmentKind.MultiplyEquals => "(" + current + " * " + value + ")",
        AssignmentKind.DivideEquals => "(" + current + " / " + value + ")",
        AssignmentKind.ModEquals => "(" + current + " % " + value + ")",
        _ => throw new TSqlException(40517, "Compound assignment " + kind + " is not supported by the stand-in."),
    };

    string Global(string name) => name.ToUpperInvariant() switch
    {
        "@@ROWCOUNT" => _s.RowCount.ToString(CultureInfo.InvariantCulture),
        "@@IDENTITY" => "dbo.scope_identity()",
        "@@TRANCOUNT" => _s.TranCount.ToString(CultureInfo.InvariantCulture),
        "@@ERROR" => _s.LastError.ToString(CultureInfo.InvariantCulture),
        "@@SPID" => _s.Spid.ToString(CultureInfo.InvariantCulture),
        "@@VERSION" => Str(Session.VersionText),
        "@@SERVERNAME" or "@@SERVICENAME" => Str(Session.ServerName),
        "@@LANGUAGE" => "'us_english'",
        "@@DATEFIRST" => "CAST(7 AS smallint)",
        _ => throw new TSqlException(137, $"Must declare the scalar variable \"{name}\"."),
    };

    string Cast(string x, DataTypeReference dt, ScalarExpression style)
    {
        var t = TypeOf(dt, true);
        if (style != null)
        {
            string st = E(style);
            if (t.IsString) return "dbo.ss_convert_text(CAST(" + x + " AS timestamp), " + st + ")";
            if (t.Kind is K.DateTime or K.DateTime2 or K.SmallDateTime or K.Date)
                return "CAST(dbo.ss_convert_ts(" + Text(x) + ", " + st + ") AS " + t.PgType + ")";
        }
        return "CAST(" + x + " AS " + t.PgType + ")";
    }

    /// <summary>A string argument for a PostgreSQL function that searches in it (these refuse case-insensitive collations).</summary>
    static string Plain(string expr) => Text(expr) + " COLLATE \"default\"";

    string Function(FunctionCall f)
    {
        string name = f.FunctionName.Value.ToLowerInvariant();
        var p = f.Parameters;
        string A(int i) => E(p[i]);
        string Args() => string.Join(", ", p.Select(E));
        string Part() => p[0] switch
        {
            ColumnReferenceExpression c => Str(c.MultiPartIdentifier.Identifiers.Last().Value.ToLowerInvariant()),
            Literal l => Str(l.Value.ToLowerInvariant()), // IdentifierLiteral (day, month...) or a string
            _ => throw NotSupported(p[0]),
        };
        switch (f.CallTarget)
        {
            case null: break;
            case ExpressionCallTarget x when name == "value" && p.Count == 2 && p[1] is StringLiteral type:
                // xml.value('.', 'NVARCHAR(MAX)') of a FOR XML value: its text
                return "CAST(dbo.xml_value(" + E(x.Expression) + ") AS " + SqlType.Parse(type.Value).PgType + ")";
            case MultiPartIdentifierCallTarget mt when mt.MultiPartIdentifier.Identifiers.Count == 1 &&
                                                     mt.MultiPartIdentifier.Identifiers[0].Value.Equals("dbo", StringComparison.OrdinalIgnoreCase):
                break; // dbo.f(...): the compatibility layer's functions are in schema dbo anyway
            default: throw NotSupported(f);
        }
        string distinct = f.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : "";
        string over = f.OverClause == null ? "" : " " + Over(f.OverClause);
        string Catalog(string fn) => "(SELECT dbo." + fn + "(" + string.Join(", ", p.Select(x => Text(E(x)))) + "))"; // evaluated once per statement
        // Some mappings do less than SQL Server. STR ignores its length and decimals arguments and
        // adds no padding, where SQL Server pads to 10 characters. PATINDEX only trims % from both
        // ends and then searches for the rest literally. ISNUMERIC accepts only plain decimals,
        // not currency signs or exponents. SCHEMA_ID is always 1. XACT_STATE never gives -1. RAND
        // ignores its seed.
        string sql = name switch
        {
            "getdate" or "current_timestamp" => "dbo.getdate()",
            "getutcdate" => "dbo.getutcdate()",
            "sysdatetime" => "dbo.sysdatetime()",
            "sysutcdatetime" => "(clock_timestamp() AT TIME ZONE 'UTC')::timestamp",
            "sysdatetimeoffset" => "clock_timestamp()",
            // ISNULL(x, 0): an integer literal is left for PostgreSQL to type as x (a bit column compares to 0 and 1)
            "isnull" => "COALESCE(" + A(0) + ", " + (p[1] is IntegerLiteral il ? Str(il.Value) : A(1)) + ")",
            "len" => "dbo.len(" + Text(A(0)) + ")",
            "datalength" => "dbo.datalength(" + A(0) + ")",
            "substring" => "substring(" + Text(A(0)) + ", " + A(1) + ", " + A(2) + ")",
            "charindex" => "dbo.charindex(" + Plain(A(0)) + ", " + Plain(A(1)) + (p.Count > 2 ? ", " + A(2) : "") + ")",
            "patindex" => "strpos(dbo.tr_fold(" + Plain(A(1)) + "), dbo.tr_fold(trim(both '%' from " + Plain(A(0)) + ")))",
            "replace" => "replace(" + Plain(A(0)) + ", " + Plain(A(1)) + ", " + Plain(A(2)) + ")",
            "ltrim" => "ltrim(" + Text(A(0)) + ")",
            "rtrim" => "rtrim(" + Text(A(0)) + ")",
            "trim" => "btrim(" + Text(A(0)) + ")",
            "upper" => "upper(" + Text(A(0)) + ")",
            "lower" => "lower(" + Text(A(0)) + ")",
            "reverse" => "reverse(" + Text(A(0)) + ")",
            "replicate" => "repeat(" + Text(A(0)) + ", " + A(1) + ")",
            "space" => "repeat(' ', " + A(0) + ")",
            "stuff" => "overlay(" + Text(A(0)) + " placing " + Text(A(3)) + " from " + A(1) + " for " + A(2) + ")",
            "concat" => "concat(" + Args() + ")",
            "string_agg" => "string_agg(" + Text(A(0)) + ", " + Text(A(1)) + ")",
            "str" => "ltrim(to_char(" + A(0) + ", 'FM9999999990'))",
            "ascii" or "unicode" => "ascii(" + Text(A(0)) + ")",
            "char" or "nchar" => "chr(" + A(0) + ")",
            "format" => "dbo.format(" + A(0) + ", " + Text(A(1)) + (p.Count > 2 ? ", " + Text(A(2)) : "") + ")",
            "round" => p.Count > 2 ? "CASE WHEN " + A(2) + " = 0 THEN round(CAST(" + A(0) + " AS numeric), " + A(1) + ") ELSE trunc(CAST(" + A(0) + " AS numeric), " + A(1) + ") END"
                                   : "round(CAST(" + A(0) + " AS numeric), " + A(1) + ")",
            "ceiling" => "ceil(" + A(0) + ")",
            "log" => p.Count > 1 ? "log(" + A(1) + ", " + A(0) + ")" : "ln(" + A(0) + ")",
            "log10" => "log(" + A(0) + ")",
            "square" => "power(" + A(0) + ", 2)",
            "rand" => "random()",
            "newid" => "gen_random_uuid()",
            "year" or "month" or "day" => "dbo.datepart(" + Str(name) + ", " + A(0) + ")",
            "dateadd" => "dbo.dateadd(" + Part() + ", " + A(1) + ", " + A(2) + ")",
            "datediff" or "datediff_big" => "dbo.datediff(" + Part() + ", " + A(1) + ", " + A(2) + ")",
            "datepart" => "dbo.datepart(" + Part() + ", " + A(1) + ")",
            "datename" => "dbo.datename(" + Part() + ", " + A(1) + ")",
            "eomonth" => "CAST(date_trunc('month', CAST(" + A(0) + " AS timestamp)) + interval '1 month - 1 day' AS date)",
            "datefromparts" => "make_date(" + Args() + ")",
            "scope_identity" => "dbo.scope_identity()",
            "db_name" => p.Count == 0 ? "dbo.db_name()" : "dbo.db_name(CAST(" + A(0) + " AS int))",
            "db_id" => p.Count == 0 ? "dbo.db_id(dbo.db_name())" : "dbo.db_id(" + Text(A(0)) + ")",
            "serverproperty" => ServerProperty(p[0] is StringLiteral s ? s.Value : ""),
            "object_id" or "col_length" or "ident_current" => Catalog(name),
            "object_name" => "(SELECT dbo.object_name(" + A(0) + "))",
            "col_name" => "(SELECT dbo.col_name(" + A(0) + ", " + A(1) + "))",
            "columnproperty" => "(SELECT dbo.columnproperty(" + A(0) + ", " + Text(A(1)) + ", " + Text(A(2)) + "))",
            "objectproperty" => "(SELECT dbo.objectproperty(" + A(0) + ", " + Text(A(1)) + "))",
            "schema_name" => p.Count == 0 || p[0] is IntegerLiteral { Value: "1" } ? "'dbo'" : "(SELECT name FROM sys.schemas WHERE schema_id = " + A(0) + ")",
            "schema_id" => "1",
            "error_message" or "error_number" or "error_severity" or "error_state" or "error_line" or "error_procedure" => ErrorFunction(name),
            "xact_state" => _s.TranCount > 0 ? "1" : "0",
            "isnumeric" => "(CASE WHEN " + Plain(A(0)) + " ~ '^\\s*[-+]?([0-9]+\\.?[0-9]*|\\.[0-9]+)\\s*$' THEN 1 ELSE 0 END)",
            "count" => "CAST(count(" + distinct + Args() + ")" + over + " AS int)",
            "count_big" => "count(" + distinct + Args() + ")",
            "sum" => "dbo.ss_sum(" + distinct + Args() + ")", // an int's sum is an int, as in T-SQL
            "avg" => "dbo.ss_avg(" + distinct + Args() + ")",
            "stdev" => "stddev_samp(" + distinct + Args() + ")",
            "stdevp" => "stddev_pop(" + distinct + Args() + ")",
            "var" => "var_samp(" + distinct + Args() + ")",
            "varp" => "var_pop(" + distinct + Args() + ")",
            _ => Id(name) + "(" + distinct + Args() + ")",
        };
        return name == "count" ? sql : sql + over;
    }

    /// <summary>ERROR_MESSAGE() and its kin: the error being handled by the innermost CATCH block, else NULL.</summary>
    string ErrorFunction(string name)
    {
        var e = _s.CaughtError;
        if (e == null) return name is "error_message" or "error_procedure" ? "CAST(NULL AS text)" : "CAST(NULL AS int)";
        return name switch
        {
            "error_message" => Str(e.Message),
            "error_number" => e.Number.ToString(CultureInfo.InvariantCulture),
            "error_severity" => e.Class.ToString(CultureInfo.InvariantCulture),
            "error_state" => e.State.ToString(CultureInfo.InvariantCulture),
            "error_line" => e.Line.ToString(CultureInfo.InvariantCulture),
            _ => "CAST(NULL AS text)",
        };
    }

    string Over(OverClause o)
    {
        var parts = new List<string>();
        if (o.Partitions.Count > 0) parts.Add("PARTITION BY " + string.Join(", ", o.Partitions.Select(E)));
        if (o.OrderByClause != null) parts.Add("ORDER BY " + string.Join(", ", o.OrderByClause.OrderByElements.Select(x => SortItem(x, false))));
        // Window frames (ROWS or RANGE BETWEEN ...) raise an error in this stub, unlike SQL
        // Server, which accepts them.
        if (o.WindowFrameClause != null) throw NotSupported(o.WindowFrameClause);
        return "OVER (" + string.Join(" ", parts) + ")";
    }

    /// <summary>
    /// Every listed property is a fixed value in this stub, whereas SQL Server reads them from the
    /// running instance; any other name gives NULL, as SQL Server does for a property it does not
    /// know.
    /// </summary>
    static string ServerProperty(string p) => p.ToLowerInvariant() switch
    {
        "engineedition" => "3",
        "productversion" => Str(Session.ProductVersion),
        "productlevel" => "'SP1'",
        "productmajorversion" => "13",
        "edition" => "'Developer Edition (64-bit)'",
        "servername" or "machinename" or "instancename" => Str(Session.ServerName),
        "collation" => "'Turkish_CI_AS'",
        "isfulltextinstalled" or "isintegratedsecurityonly" or "issingleuser" => "0",
        _ => "NULL",
    };

    /// <summary>dbo.tr_fold of Compat.sql: I, İ, ı and i are one letter; lower case.</summary>
    static string Fold(string s) => s.Replace('İ', 'i').Replace('I', 'i').Replace('ı', 'i').ToLowerInvariant();

    /// <summary>A T-SQL LIKE pattern with [character classes] as a regular expression.</summary>
    static string LikeRegex(string p, string escape)
    {
        var sb = new StringBuilder("^");
        for (int i = 0; i < p.Length; i++)
        {
            char c = p[i];
            int close = c == '[' ? p.IndexOf(']', i + 2) : -1;
            if (escape?.Length == 1 && c == escape[0] && i + 1 < p.Length) sb.Append(System.Text.RegularExpressions.Regex.Escape(p[++i].ToString()));
            else if (c == '%') sb.Append(".*");
            else if (c == '_') sb.Append('.');
            else if (close > i)
            {
                string body = p[(i + 1)..close].Replace("\\", "\\\\").Replace("[", "\\[");
                sb.Append('[').Append(body).Append(']');
                i = close;
            }
            else sb.Append(System.Text.RegularExpressions.Regex.Escape(c.ToString()));
        }
        return sb.Append('$').ToString();
    }

    // ---------------- predicates ----------------

    public string B(BooleanExpression b)
    {
        switch (b)
        {
            case BooleanComparisonExpression c:
                string op = c.ComparisonType switch
                {
                    BooleanComparisonType.Equals => " = ",
                    BooleanComparisonType.GreaterThan => " > ",
                    BooleanComparisonType.LessThan => " < ",
                    BooleanComparisonType.GreaterThanOrEqualTo or BooleanComparisonType.NotLessThan => " >= ",
                    BooleanComparisonType.LessThanOrEqualTo or BooleanComparisonType.NotGreaterThan => " <= ",
                    BooleanComparisonType.NotEqualToBrackets or BooleanComparisonType.NotEqualToExclamation => " <> ",
                    _ => throw NotSupported(c),
                };
                return E(c.FirstExpression) + op + E(c.SecondExpression);
            case BooleanBinaryExpression bb:
                return "(" + B(bb.FirstExpression) + (bb.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + B(bb.SecondExpression) + ")";
            case BooleanNotExpression n: return "NOT (" + B(n.Expression) + ")";
            case BooleanParenthesisExpression p: return "(" + B(p.Expression) + ")";
            case BooleanIsNullExpression n: return E(n.Expression) + (n.IsNot ? " IS NOT NULL" : " IS NULL");
            case LikePredicate l:
            {
                // case-insensitive and Turkish-aware, as the program's collation; T-SQL has no default escape character
                string left = "dbo.tr_fold(" + Plain(E(l.FirstExpression)) + ")";
                if (l.SecondExpression is StringLiteral pattern && pattern.Value.Contains('[') && l.EscapeExpression is null or StringLiteral)
                    return (l.NotDefined ? "NOT " : "") + "(" + left + " ~ " + Str(LikeRegex(Fold(pattern.Value), (l.EscapeExpression as StringLiteral)?.Value)) + ")";
                return left + (l.NotDefined ? " NOT LIKE " : " LIKE ") +
                       "dbo.tr_fold(" + Plain(E(l.SecondExpression)) + ") ESCAPE " + (l.EscapeExpression != null ? E(l.EscapeExpression) : "''");
            }
            case InPredicate i:
                return E(i.Expression) + (i.NotDefined ? " NOT IN (" : " IN (") +
                       (i.Subquery != null ? Query(i.Subquery.QueryExpression, false) : string.Join(", ", i.Values.Select(E))) + ")";
            case ExistsPredicate x: return "EXISTS (" + Query(x.Subquery.QueryExpression, false) + ")";
            case BooleanTernaryExpression t:
                return E(t.FirstExpression) + (t.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ") +
                       E(t.SecondExpression) + " AND " + E(t.ThirdExpression);
            case SubqueryComparisonPredicate s:
                string cmp = B(new BooleanComparisonExpression { ComparisonType = s.ComparisonType, FirstExpression = new IntegerLiteral { Value = "0" }, SecondExpression = new IntegerLiteral { Value = "0" } });
                cmp = cmp.Substring(1, cmp.Length - 2); // the operator alone
                string quant = s.SubqueryComparisonPredicateType switch { SubqueryComparisonPredicateType.All => "ALL ", SubqueryComparisonPredicateType.Any => "ANY ", _ => "" };
                return E(s.Expression) + " " + cmp.Trim() + " " + quant + "(" + Query(s.Subquery.QueryExpression, false) + ")";
            default: throw NotSupported(b);
        }
    }
}
