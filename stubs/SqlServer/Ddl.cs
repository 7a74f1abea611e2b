// DDL: CREATE/ALTER/DROP of tables, indexes and views, translated to PostgreSQL statements. Besides the objects
// themselves they record what PostgreSQL would lose: the names as created and the declared T-SQL types (comments,
// see Compat.sql), which the catalog views and the result metadata read back.
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

public sealed partial class Translator
{
    /// <summary>CREATE TABLE, #temp table or table variable: the statements that make it and remember its names.</summary>
    public List<string> CreateTable(string table, string displayName, TableDefinition d, bool temp)
    {
        var parts = new List<string>();
        var after = new List<string> { $"COMMENT ON TABLE {table} IS {Str(displayName)}" };
        foreach (var c in d.ColumnDefinitions) parts.Add(Column(c, table, after));
        foreach (var k in d.TableConstraints)
        {
            if (k is DefaultConstraintDefinition df) after.InsertRange(0, ColumnDefault(table, df));
            else parts.Add(Constraint(k, table, after, false));
        }
        foreach (var ix in d.Indexes)
            after.AddRange(CreateIndex(table, ix.Name.Value, PgName(ix.Name.Value), ix.Unique, ix.Columns, ix.IncludeColumns, ix.FilterPredicate));
        after.Insert(0, $"CREATE {(temp ? "TEMP " : "")}TABLE {table} ({string.Join(", ", parts)})");
        return after;
    }

    public List<string> CreateTable(CreateTableStatement s)
    {
        // FileTables are refused here, though SQL Server can create them.
        if (s.Definition == null || s.AsFileTable || s.SelectStatement != null) throw NotSupported(s);
        string name = s.SchemaObjectName.BaseIdentifier.Value;
        return CreateTable(TableName(s.SchemaObjectName), name, s.Definition, name.StartsWith('#'));
    }

    /// <summary>ALTER TABLE t ADD column(s), constraints, DEFAULT ... FOR column.</summary>
    public List<string> AlterTableAdd(AlterTableAddTableElementStatement s)
    {
        string table = TableName(s.SchemaObjectName);
        var parts = new List<string>();
        var after = new List<string>();
        foreach (var c in s.Definition.ColumnDefinitions) parts.Add("ADD COLUMN " + Column(c, table, after));
        var before = new List<string>();
        foreach (var k in s.Definition.TableConstraints)
        {
            if (k is DefaultConstraintDefinition df) before.AddRange(ColumnDefault(table, df));
            else parts.Add("ADD " + Constraint(k, table, after, false) +
                           (s.ExistingRowsCheckEnforcement == ConstraintEnforcement.NoCheck && k is ForeignKeyConstraintDefinition or CheckConstraintDefinition ? " NOT VALID" : ""));
        }
        foreach (var ix in s.Definition.Indexes)
            after.AddRange(CreateIndex(table, ix.Name.Value, PgName(ix.Name.Value), ix.Unique, ix.Columns, ix.IncludeColumns, ix.FilterPredicate));
        if (parts.Count > 0) before.Add($"ALTER TABLE {table} {string.Join(", ", parts)}");
        before.AddRange(after);
        return before;
    }

    /// <summary>ALTER TABLE t ALTER COLUMN c type [NULL | NOT NULL] (without NOT NULL the column allows NULL).</summary>
    public string AlterColumn(AlterTableAlterColumnStatement s)
    {
        if (s.DataType == null) throw NotSupported(s);
        var type = TypeOf(s.DataType, false);
        return $"SELECT dbo.ss_alter_column({Str(TableName(s.SchemaObjectName))}::regclass, {Str(PgName(s.ColumnIdentifier.Value))}, " +
               $"{Str(type.PgType + Collate(type, s.Collation))}, {Str(type.PgFormat)}, {(s.AlterTableAlterColumnOption == AlterTableAlterColumnOption.NotNull ? "true" : "false")}, {Str(type.ToString())})";
    }

    /// <summary>ALTER TABLE t DROP COLUMN c / CONSTRAINT k / INDEX i (a DEFAULT constraint is the column's default).</summary>
    public List<string> AlterTableDrop(AlterTableDropTableElementStatement s)
    {
        string table = TableName(s.SchemaObjectName);
        return s.AlterTableDropTableElements.Select(e => e.TableElementType == TableElementType.Column
            ? $"ALTER TABLE {table} DROP COLUMN {(e.IsIfExists ? "IF EXISTS " : "")}{Id(e.Name.Value)}"
            : e.TableElementType == TableElementType.Index
                ? $"SELECT dbo.ss_drop_index(to_regclass({Str(table)}), {Str(e.Name.Value)}, {(e.IsIfExists ? "true" : "false")}, {Str(table)})"
                : $"SELECT dbo.ss_drop_constraint({Str(table)}::regclass, {Str(e.Name.Value)}, {(e.IsIfExists ? "true" : "false")})").ToList();
    }

    /// <summary>The statement that picks an index's PostgreSQL name (index names are per table in SQL Server, per schema in PostgreSQL).</summary>
    public string IndexNameQuery(CreateIndexStatement s) =>
        $"SELECT dbo.ss_index_name({Str(TableName(s.OnName))}::regclass, {Str(s.Name.Value)})";

    public List<string> CreateIndex(CreateIndexStatement s, string pgName) =>
        CreateIndex(TableName(s.OnName), s.Name.Value, pgName, s.Unique, s.Columns, s.IncludeColumns, s.FilterPredicate);

    List<string> CreateIndex(string table, string name, string pgName, bool unique, IList<ColumnWithSortOrder> columns,
        IList<ColumnReferenceExpression> include, BooleanExpression filter)
    {
        var sb = new StringBuilder("CREATE ").Append(unique ? "UNIQUE " : "").Append("INDEX ").Append(Id(pgName)).Append(" ON ").Append(table)
            .Append(" (").Append(string.Join(", ", columns.Select(SortedColumn))).Append(')');
        if (include?.Count > 0) sb.Append(" INCLUDE (").Append(string.Join(", ", include.Select(c => Id(c.MultiPartIdentifier.Identifiers.Last().Value)))).Append(')');
        if (unique) sb.Append(" NULLS NOT DISTINCT"); // SQL Server lets one NULL into a unique index
        if (filter != null) sb.Append(" WHERE ").Append(B(filter));
        string schema = table.Contains("\".\"") ? table[..(table.IndexOf("\".\"") + 2)] : "";
        return new List<string> { sb.ToString(), $"COMMENT ON INDEX {schema}{Id(pgName)} IS {Str(name)}" };
    }

    public List<string> DropIndex(DropIndexStatement s) => s.DropIndexClauses.Select(c =>
    {
        var (table, index) = c switch
        {
            DropIndexClause d => (TableName(d.Object), d.Index.Value),
            BackwardsCompatibleDropIndexClause b => (b.Index.SchemaIdentifier != null
                ? Id(b.Index.SchemaIdentifier.Value) + "." + Id(b.Index.BaseIdentifier.Value) : Id(b.Index.BaseIdentifier.Value), b.Index.ChildIdentifier.Value),
            _ => throw NotSupported(c),
        };
        return $"SELECT dbo.ss_drop_index(to_regclass({Str(table)}), {Str(index)}, {(s.IsIfExists ? "true" : "false")}, {Str(table)})";
    }).ToList();

    /// <summary>CREATE VIEW, ALTER VIEW, CREATE OR ALTER VIEW (replaced in place when PostgreSQL can, else dropped and made anew).</summary>
    public List<string> View(ViewStatementBody v)
    {
        string view = TableName(v.SchemaObjectName);
        string cols = v.Columns.Count > 0 ? " (" + string.Join(", ", v.Columns.Select(c => Id(c.Value))) + ")" : "";
        string create = $"CREATE VIEW {view}{cols} AS {With(v.SelectStatement.WithCtesAndXmlNamespaces)}{Query(v.SelectStatement.QueryExpression, false)}";
        var list = new List<string>();
        if (v is CreateViewStatement) list.Add(create);
        else
        {
            string exists = v is AlterViewStatement
                ? $"IF to_regclass({Str(view)}) IS NULL THEN RAISE EXCEPTION USING ERRCODE = 'ZS000', MESSAGE = {Str("208|Invalid object name '" + v.SchemaObjectName.BaseIdentifier.Value + "'.")}; END IF; "
                : "";
            // Where PostgreSQL cannot replace the view in place, the view is dropped, and
            // PostgreSQL refuses that drop while other views depend on it, whereas SQL Server
            // alters such a view without touching its dependents.
            list.Add($"DO $ss$ BEGIN {exists}BEGIN {create.Replace("CREATE VIEW", "CREATE OR REPLACE VIEW")}; " +
                     $"EXCEPTION WHEN invalid_table_definition OR feature_not_supported OR datatype_mismatch THEN DROP VIEW {view}; {create}; END; END $ss$");
        }
        list.Add($"COMMENT ON VIEW {view} IS {Str(v.SchemaObjectName.BaseIdentifier.Value)}");
        // the view's column names as written
        var names = v.Columns.Count > 0 ? v.Columns.Select(c => c.Value).ToList() : OutputNames(v.SelectStatement.QueryExpression);
        foreach (var n in names.Where(n => n != null).Distinct(StringComparer.OrdinalIgnoreCase))
            list.Add($"COMMENT ON COLUMN {view}.{Id(n)} IS {Str(n + "\t")}");
        return list;
    }

    static List<string> OutputNames(QueryExpression q) => q switch
    {
        QuerySpecification s => s.SelectElements.Select(e => e is SelectScalarExpression se
            ? se.ColumnName?.Value ?? (se.Expression is ColumnReferenceExpression c && c.ColumnType == ColumnType.Regular ? c.MultiPartIdentifier.Identifiers.Last().Value : null)
            : null).ToList(),
        QueryParenthesisExpression p => OutputNames(p.QueryExpression),
        BinaryQueryExpression b => OutputNames(b.FirstQueryExpression),
        _ => new List<string>(),
    };

    // ---------------- parts ----------------

    /// <summary>A column definition; its comment (name, declared type, name of its DEFAULT constraint) goes to after.</summary>
    string Column(ColumnDefinition c, string table, List<string> after)
    {
        // Computed columns are refused here, though SQL Server accepts them.
        if (c.ComputedColumnExpression != null) throw NotSupported(c);
        var type = TypeOf(c.DataType, false);
        var sb = new StringBuilder(Id(c.ColumnIdentifier.Value)).Append(' ').Append(type.PgType).Append(Collate(type, c.Collation));
        // Identity columns take an explicit value from any INSERT here, whereas SQL Server refuses
        // one unless IDENTITY_INSERT is ON for the table.
        if (c.IdentityOptions != null)
            sb.Append(" GENERATED BY DEFAULT AS IDENTITY (START WITH ")
              .Append(c.IdentityOptions.IdentitySeed != null ? E(c.IdentityOptions.IdentitySeed) : "1")
              .Append(" INCREMENT BY ").Append(c.IdentityOptions.IdentityIncrement != null ? E(c.IdentityOptions.IdentityIncrement) : "1").Append(')');
        if (c.DefaultConstraint != null) sb.Append(" DEFAULT ").Append(E(c.DefaultConstraint.Expression));
        foreach (var k in c.Constraints) sb.Append(' ').Append(Constraint(k, table, after, true));
        string dfName = c.DefaultConstraint?.ConstraintIdentifier?.Value ?? c.Constraints.OfType<DefaultConstraintDefinition>().FirstOrDefault()?.ConstraintIdentifier?.Value;
        after.Add($"COMMENT ON COLUMN {table}.{Id(c.ColumnIdentifier.Value)} IS {Str(c.ColumnIdentifier.Value + "\t" + type + "\t" + dfName)}");
        return sb.ToString();
    }

    /// <summary>Character columns compare case-insensitively (Turkish_CI_AS) unless declared with a case-sensitive collation.</summary>
    static string Collate(SqlType type, Identifier collation)
    {
        if (!type.IsString || type.Kind == K.Xml) return "";
        string c = collation?.Value ?? "";
        // Every collation name without _CS or _BIN becomes the one case-insensitive collation, so
        // the accent sensitivity and code page of the declared collation are not kept, unlike SQL
        // Server, which compares by the collation named.
        return c.Contains("_CS", StringComparison.OrdinalIgnoreCase) || c.Contains("_BIN", StringComparison.OrdinalIgnoreCase)
            ? " COLLATE \"default\"" : " COLLATE dbo.ss_ci";
    }

    /// <summary>CONSTRAINT DF DEFAULT x FOR column (ALTER TABLE ADD).</summary>
    List<string> ColumnDefault(string table, DefaultConstraintDefinition d)
    {
        var list = new List<string> { $"ALTER TABLE {table} ALTER COLUMN {Id(d.Column.Value)} SET DEFAULT {E(d.Expression)}" };
        if (d.ConstraintIdentifier != null)
            list.Add($"SELECT dbo.ss_comment_part({Str(table)}::regclass, {Str(PgName(d.Column.Value))}, 3, {Str(d.ConstraintIdentifier.Value)})");
        return list;
    }

    string Constraint(ConstraintDefinition k, string table, List<string> after, bool inline)
    {
        string name = "";
        if (k.ConstraintIdentifier != null && k is not (NullableConstraintDefinition or DefaultConstraintDefinition))
        {
            name = "CONSTRAINT " + Id(k.ConstraintIdentifier.Value) + " ";
            after.Add($"COMMENT ON CONSTRAINT {Id(k.ConstraintIdentifier.Value)} ON {table} IS {Str(k.ConstraintIdentifier.Value)}");
        }
        switch (k)
        {
            case NullableConstraintDefinition n: return n.Nullable ? "NULL" : "NOT NULL";
            case DefaultConstraintDefinition d: return "DEFAULT " + E(d.Expression);
            case UniqueConstraintDefinition u:
                return name + (u.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE NULLS NOT DISTINCT") +
                       (inline ? "" : " (" + string.Join(", ", u.Columns.Select(c => Id(c.Column.MultiPartIdentifier.Identifiers.Last().Value))) + ")");
            case ForeignKeyConstraintDefinition f:
                var sb = new StringBuilder(name);
                if (!inline) sb.Append("FOREIGN KEY (").Append(string.Join(", ", f.Columns.Select(c => Id(c.Value)))).Append(") ");
                sb.Append("REFERENCES ").Append(TableName(f.ReferenceTableName));
                if (f.ReferencedTableColumns.Count > 0) sb.Append(" (").Append(string.Join(", ", f.ReferencedTableColumns.Select(c => Id(c.Value)))).Append(')');
                sb.Append(Action("DELETE", f.DeleteAction)).Append(Action("UPDATE", f.UpdateAction));
                return sb.ToString();
            case CheckConstraintDefinition ch: return name + "CHECK (" + B(ch.CheckCondition) + ")";
            default: throw NotSupported(k);
        }
    }

    static string Action(string on, DeleteUpdateAction a) => a switch
    {
        DeleteUpdateAction.Cascade => $" ON {on} CASCADE",
        DeleteUpdateAction.SetNull => $" ON {on} SET NULL",
        DeleteUpdateAction.SetDefault => $" ON {on} SET DEFAULT",
        _ => "",
    };

    string SortedColumn(ColumnWithSortOrder c) =>
        Id(c.Column.MultiPartIdentifier.Identifiers.Last().Value) + (c.SortOrder == SortOrder.Descending ? " DESC" : "");
}
