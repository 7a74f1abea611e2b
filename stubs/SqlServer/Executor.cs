// The batch executor: runs T-SQL statement by statement, so that a statement under a false IF is never translated,
// with SQL Server's control flow (IF, WHILE, BEGIN/END, TRY/CATCH, RETURN, BREAK/CONTINUE), variables and table
// variables, dynamic SQL (EXEC of strings, sp_executesql), the system procedures the program calls, and SQL Server's
// error semantics: an error ends its statement (constraint violations and the like) or the batch, or goes to CATCH.
using System.Globalization;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServerStandIn;

/// <summary>An argument of a procedure call (RPC or EXEC): its name (null = by position), value and type.</summary>
public sealed class ProcArg
{
    public string Name;
    public bool Output;
    public SqlType Type;
    public object Value;
    public Action<object> SetOutput; // EXEC ... @v OUTPUT: writes the value back to the caller's variable
}

public sealed partial class Session
{
    sealed class ReturnSignal : Exception { }
    sealed class LoopSignal : Exception { public readonly bool Break; public LoopSignal(bool brk) => Break = brk; }

    int _tryDepth;
    readonly Stack<TSqlException> _caught = new();
    /// <summary>The error the innermost running CATCH block handles (ERROR_MESSAGE() and so on).</summary>
    public TSqlException CaughtError => _caught.Count > 0 ? _caught.Peek() : null;

    /// <summary>Runs a batch (a request's text, EXEC's string, sp_executesql's statement). Its errors go to the client,
    /// or, inside TRY, to the CATCH block.</summary>
    void RunBatch(string sql, Scope scope)
    {
        var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(InsertBulkText(sql)), out var errors);
        try
        {
            if (errors.Count > 0) throw new TSqlException(102, errors[0].Message) { Line = errors[0].Line };
            // Declaring every variable before the first statement runs lets a batch read a
            // variable above its DECLARE, which SQL Server rejects with error 137.
            foreach (var b in script.Batches) Hoist(b.Statements, scope);
            foreach (var b in script.Batches) ExecList(b.Statements, scope);
        }
        catch (ReturnSignal) { }
        catch (LoopSignal) { }
        catch (TSqlException e) when (_tryDepth == 0) { Report(e); }
        finally
        {
            if (scope.TableVariables.Count > 0)
                Savepointed(() => Pg(string.Join(";", scope.TableVariables.Select(t => "DROP TABLE IF EXISTS " + Translator.Id(t)))));
        }
    }

    /// <summary>Variables are declared for the whole batch, wherever their DECLARE stands.</summary>
    static void Hoist(IEnumerable<TSqlStatement> list, Scope scope)
    {
        foreach (var st in list)
            switch (st)
            {
                case DeclareVariableStatement d:
                    foreach (var x in d.Declarations)
                        if (!scope.Vars.ContainsKey(x.VariableName.Value))
                            scope.Vars[x.VariableName.Value] = new Variable { Type = Translator.TypeOf(x.DataType, false) };
                    break;
                case BeginEndBlockStatement b: Hoist(b.StatementList.Statements, scope); break;
                case IfStatement i: Hoist(new[] { i.ThenStatement, i.ElseStatement }.Where(x => x != null), scope); break;
                case WhileStatement w: Hoist(new[] { w.Statement }, scope); break;
                case TryCatchStatement t: Hoist(t.TryStatements.Statements, scope); Hoist(t.CatchStatements.Statements, scope); break;
            }
    }

    void ExecList(IEnumerable<TSqlStatement> list, Scope scope)
    {
        foreach (var st in list)
        {
            try
            {
                Exec(st, scope);
                if (st is not (IfStatement or WhileStatement or BeginEndBlockStatement or TryCatchStatement)) LastError = 0;
            }
            catch (Exception ex) when (ex is not (ReturnSignal or LoopSignal or AttentionSignal or IOException or SocketException) && (ex is PostgresException || ex is not NpgsqlException))
            {
                var e = ToTSql(ex, st);
                if (_tryDepth > 0 || e.AbortsBatch) throw e;
                Report(e);
            }
        }
    }

    TSqlException ToTSql(Exception ex, TSqlStatement st)
    {
        var e = ex switch
        {
            TSqlException t => t,
            PostgresException p => Backend.Map(p, Database),
            OverflowException => new TSqlException(8115, "Arithmetic overflow error converting expression to data type numeric."),
            InvalidCastException or FormatException => new TSqlException(245, "Conversion failed: " + ex.Message),
            _ => new TSqlException(50000, "SqlServerStandIn: " + ex.Message),
        };
        if (e.Statement == null)
        {
            e.Line = e.Line == 0 ? st.StartLine : e.Line;
            var tokens = st.ScriptTokenStream?.Skip(st.FirstTokenIndex).Take(st.LastTokenIndex - st.FirstTokenIndex + 1).ToList() ?? new();
            e.Statement = tokens.Count == 0 ? st.GetType().Name : string.Concat(tokens.Take(80).Select(t => t.Text));
            if (ex is PostgresException p) e = Written(e, p, tokens);
            if (e.Number == 50000 && ex is not TSqlException) Console.Error.WriteLine($"[spid {Spid}] {ex}");
        }
        return e;
    }

    /// <summary>An error's names as the client wrote or created them (PostgreSQL reports its lower-case names).</summary>
    TSqlException Written(TSqlException e, PostgresException p, List<TSqlParserToken> tokens)
    {
        string message = e.Message;
        if (e.Number is 207 or 208 && Regex.Match(message, "'([^']*)'") is { Success: true } m)
        {
            string last = m.Groups[1].Value.Split('.').Last();
            string written = tokens.Select(t => t.Text.Trim('[', ']', '"')).FirstOrDefault(t => t.Equals(last, StringComparison.OrdinalIgnoreCase));
            if (written != null) message = message.Replace(last + "'", written + "'");
        }
        else if (p.ConstraintName != null)
        {
            try
            {
                var names = Query($"SELECT (SELECT obj_description(oid, 'pg_constraint') FROM pg_constraint WHERE conname = {Translator.Str(p.ConstraintName)} LIMIT 1), " +
                                  $"(SELECT obj_description(oid, 'pg_class') FROM pg_class WHERE relname = {Translator.Str(p.ConstraintName)} AND relkind = 'i' LIMIT 1), " +
                                  $"(SELECT obj_description(oid, 'pg_class') FROM pg_class WHERE relname = {Translator.Str(p.TableName ?? "")} AND relkind IN ('r', 'p') LIMIT 1)").rows[0];
                if ((names[0] ?? names[1]) is string k) message = message.Replace("'" + p.ConstraintName + "'", "'" + k + "'").Replace("\"" + p.ConstraintName + "\"", "\"" + k + "\"");
                if (names[2] is string t) message = message.Replace("dbo." + p.TableName, "dbo." + t);
            }
            catch (NpgsqlException) { }
        }
        return message == e.Message ? e : new TSqlException(e.Number, message, e.Class, e.AbortsBatch) { State = e.State, Line = e.Line, Statement = e.Statement };
    }

    /// <summary>Sends an error to the client (and to the log, with the statement that failed).</summary>
    void Report(TSqlException e)
    {
        Log(e, "");
        Error(e, e.Line);
    }

    void Log(TSqlException e, string how) =>
        Console.Error.WriteLine($"[spid {Spid}] error {e.Number}{how}: {e.Message} | {Regex.Replace(e.Statement ?? "", @"\s+", " ").Trim()}");

    void Exec(TSqlStatement st, Scope scope)
    {
        var tr = new Translator(this, scope);
        switch (st)
        {
            case SelectStatement s when _fmtOnly && s.Into == null: FmtOnly(s, tr, scope); break;
            case SelectStatement s:
                Rows(tr.Select(s), tr, scope, Tds.CmdSelect);
                if (s.Into != null) Backend.Invalidate(_pgDb);
                break;
            case InsertStatement s: Rows(tr.Insert(s), tr, scope, Tds.CmdInsert); break;
            case InsertBulkStatement s: InsertBulk(s, tr, scope); break;
            case UpdateStatement s: Rows(tr.Update(s), tr, scope, Tds.CmdUpdate); break;
            case DeleteStatement s: Rows(tr.Delete(s), tr, scope, Tds.CmdDelete); break;
            case MergeStatement s: Rows(MergeWith(tr.Merge(s)), tr, scope, Tds.CmdMerge); break;

            case CreateTableStatement s: Ddl(scope, tr.CreateTable(s)); break;
            case AlterTableAddTableElementStatement s: Ddl(scope, tr.AlterTableAdd(s)); break;
            case AlterTableAlterColumnStatement s: Ddl(scope, tr.AlterColumn(s)); break;
            case AlterTableDropTableElementStatement s: Ddl(scope, tr.AlterTableDrop(s)); break;
            case AlterTableConstraintModificationStatement: Done(scope, 0, -1); break; // [NO]CHECK CONSTRAINT: constraints stay checked
            case CreateIndexStatement s: Ddl(scope, tr.CreateIndex(s, Convert.ToString(Eval(tr.IndexNameQuery(s)), CultureInfo.InvariantCulture))); break;
            case DropIndexStatement s: Ddl(scope, tr.DropIndex(s)); break;
            case ViewStatementBody s: Ddl(scope, tr.View(s)); break;
            case DropViewStatement s: Ddl(scope, "DROP VIEW " + (s.IsIfExists ? "IF EXISTS " : "") + string.Join(", ", s.Objects.Select(tr.TableName))); break;
            case DropTableStatement s: Ddl(scope, "DROP TABLE " + (s.IsIfExists ? "IF EXISTS " : "") + string.Join(", ", s.Objects.Select(tr.TableName))); break;
            case TruncateTableStatement s: Ddl(scope, "TRUNCATE TABLE " + tr.TableName(s.TableName) + " RESTART IDENTITY"); break;
            case SetIdentityInsertStatement s: // explicit values are always accepted; afterwards new ones continue above them
                if (!s.IsOn) Savepointed(() => Pg($"SELECT dbo.ss_identity_sync({Translator.Str(tr.TableName(s.Table))}::regclass)"));
                break;
            case DeclareTableVariableStatement s:
            {
                string name = s.Body.VariableName.Value;
                // Table variables are PostgreSQL temp tables here, so ROLLBACK undoes changes to
                // their rows, unlike SQL Server, where a table variable keeps its rows through a
                // rollback.
                Ddl(scope, new[] { "DROP TABLE IF EXISTS " + Translator.Id(name) }.Concat(tr.CreateTable(Translator.Id(name), name, s.Body.Definition, true)).ToArray());
                scope.TableVariables.Add(name);
                break;
            }

            case DeclareVariableStatement s:
                foreach (var d in s.Declarations)
                {
                    var v = scope.Vars[d.VariableName.Value];
                    if (d.Value != null) v.Value = v.Type.Coerce(Eval(tr.ScalarSelect(d.Value)));
                }
                break;
            case SetVariableStatement s:
            {
                if (s.Expression == null || s.CursorDefinition != null) throw Translator.NotSupported(s);
                var v = Var(scope, s.Variable.Name);
                ScalarExpression e = s.AssignmentKind == AssignmentKind.Equals ? s.Expression
                    : new BinaryExpression { FirstExpression = s.Variable, SecondExpression = s.Expression, BinaryExpressionType = s.AssignmentKind switch
                    {
                        AssignmentKind.AddEquals => BinaryExpressionType.Add, AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
                        AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply, AssignmentKind.DivideEquals => BinaryExpressionType.Divide,
                        _ => BinaryExpressionType.Modulo,
                    } };
                v.Value = v.Type.Coerce(Eval(tr.ScalarSelect(e)));
                RowCount = 1;
                break;
            }

            case IfStatement s:
                if (Convert.ToInt32(Eval(tr.PredicateSelect(s.Predicate))) == 1) Exec(s.ThenStatement, scope);
                else if (s.ElseStatement != null) Exec(s.ElseStatement, scope);
                break;
            case WhileStatement s:
                while (Convert.ToInt32(Eval(new Translator(this, scope).PredicateSelect(s.Predicate))) == 1)
                {
                    try { Exec(s.Statement, scope); }
                    catch (LoopSignal l) { if (l.Break) break; }
                }
                break;
            case BeginEndBlockStatement s: ExecList(s.StatementList.Statements, scope); break;
            case TryCatchStatement s:
            {
                TSqlException caught = null;
                _tryDepth++;
                try { ExecList(s.TryStatements.Statements, scope); }
                catch (TSqlException e) { caught = e; }
                finally { _tryDepth--; }
                if (caught == null) break;
                Log(caught, " (caught)");
                LastError = caught.Number;
                _caught.Push(caught);
                try { ExecList(s.CatchStatements.Statements, scope); }
                finally { _caught.Pop(); }
                break;
            }
            case ReturnStatement: throw new ReturnSignal();
            case BreakStatement: throw new LoopSignal(true);
            case ContinueStatement: throw new LoopSignal(false);
            case PrintStatement s:
                Flush();
                _w.Message(false, 0, 1, 0, Convert.ToString(Eval(tr.ScalarSelect(s.Expression)), CultureInfo.InvariantCulture) ?? "", ServerName, st.StartLine);
                break;
            case RaiseErrorStatement s: RaiseError(s, tr); break;
            case ThrowStatement s:
                if (s.ErrorNumber == null)
                    throw CaughtError ?? new TSqlException(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                throw new TSqlException(Convert.ToInt32(Eval(tr.ScalarSelect(s.ErrorNumber))), Convert.ToString(Eval(tr.ScalarSelect(s.Message))), 16)
                    { State = Convert.ToByte(Eval(tr.ScalarSelect(s.State))) };
            case ExecuteStatement s: Execute(s, scope, tr); break;

            case CreateDatabaseStatement s:
                if (TranCount > 0) throw new TSqlException(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
                Backend.Create(_pg, s.DatabaseName.Value);
                Done(scope, 0, -1);
                break;
            case DropDatabaseStatement s:
                if (TranCount > 0) throw new TSqlException(226, "DROP DATABASE statement not allowed within multi-statement transaction.");
                foreach (var db in s.Databases)
                {
                    if (s.IsIfExists && Backend.Find(_pg, db.Value) == null) continue;
                    if (string.Equals(db.Value, Database, StringComparison.OrdinalIgnoreCase))
                        throw new TSqlException(3702, $"Cannot drop database \"{db.Value}\" because it is currently in use.");
                    Backend.Drop(_pg, db.Value);
                }
                Done(scope, 0, -1);
                break;
            case BackupDatabaseStatement s: BackupDatabase(s, tr); Done(scope, 0, -1); break;
            case RestoreStatement s: RestoreDatabase(s, tr); Done(scope, 0, -1); break;
            case AlterDatabaseSetStatement s: AlterDatabaseSet(s); Done(scope, 0, -1); break;
            case UseStatement s:
            {
                if (TranCount > 0) throw new TSqlException(40517, "USE inside a transaction is not supported by the SQL Server stand-in.");
                string pgDb = Backend.Find(_pg, s.DatabaseName.Value)
                    ?? throw new TSqlException(911, $"Database '{s.DatabaseName.Value}' does not exist. Make sure that the name is entered correctly.");
                string old = Database;
                SwitchTo(pgDb);
                Flush();
                _w.EnvChange(1, Database, old);
                _w.Message(false, 5701, 1, 0, $"Changed database context to '{Database}'.", ServerName, st.StartLine);
                break;
            }
            case BeginTransactionStatement: Begin(_isolation); break;
            case CommitTransactionStatement: Commit(); break;
            case RollbackTransactionStatement s:
                // A name that is not a known savepoint rolls back the whole transaction here,
                // whatever the name; SQL Server accepts only the outermost transaction's name
                // there and raises an error for any other.
                if (s.Name != null && TranCount > 0 && _savepoints.Contains(s.Name.Value)) Pg("ROLLBACK TO SAVEPOINT " + Translator.Id(s.Name.Value));
                else Rollback();
                break;
            case SaveTransactionStatement s:
                if (TranCount == 0) throw new TSqlException(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
                Pg("SAVEPOINT " + Translator.Id(s.Name.Value));
                _savepoints.Add(s.Name.Value);
                break;
            // Only NOCOUNT and FMTONLY take effect; other options such as XACT_ABORT are accepted
            // and ignored, so SET XACT_ABORT ON does not make every error end the batch and roll
            // back the transaction as it does in SQL Server.
            case PredicateSetStatement s:
                if ((s.Options & SetOptions.NoCount) != 0) _noCount = s.IsOn;
                if ((s.Options & SetOptions.FmtOnly) != 0) _fmtOnly = s.IsOn;
                break;
            case SetTransactionIsolationLevelStatement s:
                // READ UNCOMMITTED behaves as READ COMMITTED in PostgreSQL, so no dirty reads
                // happen here as they can in SQL Server; SNAPSHOT maps to PostgreSQL REPEATABLE
                // READ, which reads from one snapshot.
                _isolation = s.Level switch
                {
                    IsolationLevel.ReadUncommitted => "READ UNCOMMITTED",
                    IsolationLevel.RepeatableRead or IsolationLevel.Snapshot => "REPEATABLE READ",
                    IsolationLevel.Serializable => "SERIALIZABLE",
                    _ => "READ COMMITTED",
                };
                break;
            // WAITFOR TIME, which SQL Server supports, falls through to the default case and is
            // refused.
            case WaitForStatement s when s.WaitForOption == WaitForOption.Delay: // WAITFOR DELAY 'hh:mm:ss'
                Pg($"SELECT pg_sleep(extract(epoch FROM CAST({tr.E(s.Parameter)} AS interval)))");
                break;
            // SET ROWCOUNT n is among these, so it caps no statement here, while SQL Server stops
            // a statement after n rows.
            case SetCommandStatement or SetRowCountStatement or SetTextSizeStatement or SetStatisticsStatement: break; // session options without effect here
            default:
                throw Translator.NotSupported(st);
        }
    }

    static Variable Var(Scope scope, string name) =>
        scope.Vars.TryGetValue(name, out var v) ? v : throw new TSqlException(137, $"Must declare the scalar variable \"{name}\".");

    /// <summary>A query or DML statement: rows to the client, or into variables (SELECT @v = ..., UPDATE ... SET @v = ...).</summary>
    void Rows(string sql, Translator tr, Scope scope, ushort cmd)
    {
        var res = Query(sql);
        RowCount = res.cols == null ? res.affected : res.rows.Count;
        if (res.cols != null && tr.Assignments.Count > 0)
        {
            if (res.rows.Count > 0)
                for (int i = 0; i < tr.Assignments.Count; i++)
                {
                    var v = Var(scope, tr.Assignments[i]);
                    v.Value = v.Type.Coerce(res.rows[^1][i]);
                }
        }
        else if (res.cols != null && tr.ReturnsRows)
        {
            Flush();
            _w.ColMetadata(res.cols);
            foreach (var row in res.rows) _w.Row(res.cols, row);
        }
        Done(scope, cmd, RowCount);
    }

    void Ddl(Scope scope, params string[] statements) => Ddl(scope, (IEnumerable<string>)statements);

    void Ddl(Scope scope, IEnumerable<string> statements)
    {
        try { Savepointed(() => Pg(string.Join(";\n", statements))); }
        finally { Backend.Invalidate(_pgDb); DdlInTransaction |= TranCount > 0; }
        Done(scope, 0, -1);
    }

    void RaiseError(RaiseErrorStatement s, Translator tr)
    {
        object Value(ScalarExpression e) => e is StringLiteral l ? l.Value : Eval(tr.ScalarSelect(e));
        object first = Value(s.FirstParameter);
        int severity = Convert.ToInt32(Value(s.SecondParameter), CultureInfo.InvariantCulture);
        var args = new Queue<object>(s.OptionalParameters.Select(Value));
        string text = first is string f
            ? Regex.Replace(f, @"%[-+ 0#]*\d*(\.\d+)?[hl]?([sdiuxXoc%])", m => m.Groups[2].Value == "%" ? "%"
                : Convert.ToString(args.Count > 0 ? args.Dequeue() : "(null)", CultureInfo.InvariantCulture))
            : $"Error {first}, severity {severity}.";
        var e = new TSqlException(first is string ? 50000 : Convert.ToInt32(first), text, (byte)Math.Clamp(severity, 0, 25), false)
            { State = Convert.ToByte(Value(s.ThirdParameter), CultureInfo.InvariantCulture) };
        if (severity > 10) throw e;
        Flush();
        _w.Message(false, e.Number, e.State, (byte)severity, text, ServerName, s.StartLine);
    }

    // ---------------- EXEC ----------------

    void Execute(ExecuteStatement s, Scope scope, Translator tr)
    {
        var spec = s.ExecuteSpecification;
        // Linked servers and EXECUTE AS are refused here, though SQL Server supports both.
        if (spec.LinkedServer != null || spec.ExecuteContext != null) throw Translator.NotSupported(s);
        switch (spec.ExecutableEntity)
        {
            case ExecutableStringList l: // EXEC('...' + @v): dynamic SQL with its own variables
                RunBatch(string.Concat(l.Strings.Select(x => Convert.ToString(Arg(x, scope, tr).value, CultureInfo.InvariantCulture))), new Scope { InProc = scope.InProc });
                break;
            case ExecutableProcedureReference p:
            {
                string name = p.ProcedureReference.ProcedureVariable != null
                    ? Convert.ToString(Var(scope, p.ProcedureReference.ProcedureVariable.Name).Value, CultureInfo.InvariantCulture)
                    : string.Join(".", p.ProcedureReference.ProcedureReference.Name.Identifiers.Select(i => i.Value));
                var args = p.Parameters.Select(a =>
                {
                    var (value, type) = Arg(a.ParameterValue, scope, tr);
                    var arg = new ProcArg { Name = a.Variable?.Name, Output = a.IsOutput, Type = type, Value = value };
                    if (a.IsOutput && a.ParameterValue is VariableReference vr) arg.SetOutput = x => { var v = Var(scope, vr.Name); v.Value = v.Type.Coerce(x); };
                    return arg;
                }).ToList();
                CallProc(name, args);
                break;
            }
            default: throw Translator.NotSupported(s);
        }
    }

    (object value, SqlType type) Arg(ScalarExpression x, Scope scope, Translator tr) => x switch
    {
        StringLiteral l => (l.Value, new SqlType(K.NVarChar, -1)),
        IntegerLiteral i => (int.Parse(i.Value, CultureInfo.InvariantCulture), new SqlType(K.Int)),
        NullLiteral => (null, new SqlType(K.NVarChar, 4000)),
        VariableReference v => (Var(scope, v.Name).Value, Var(scope, v.Name).Type),
        DefaultLiteral => (null, null),
        _ => (Eval(tr.ScalarSelect(x)), new SqlType(K.NVarChar, -1)),
    };

    /// <summary>A system procedure, called by RPC or by EXEC.</summary>
    void CallProc(string proc, List<ProcArg> args)
    {
        string name = proc.Split('.').Last().Trim('[', ']').ToLowerInvariant();
        string Text(int i) => args.Count > i ? Convert.ToString(args[i].Value, CultureInfo.InvariantCulture) : null;
        // Only the system procedures below are known here; any other name, user procedures
        // included, gives error 2812, which SQL Server raises only for a procedure that does not
        // exist.
        switch (name)
        {
            case "sp_executesql":
            {
                var scope = new Scope { InProc = true };
                var declared = ParseParameters(Text(1));
                foreach (var d in declared) scope.Vars[d.name] = new Variable { Type = d.type };
                for (int i = 2; i < args.Count; i++)
                {
                    string pname = args[i].Name ?? (i - 2 < declared.Count ? declared[i - 2].name
                        : throw new TSqlException(8178, $"The parameterized query expects a parameter which was not supplied."));
                    var v = scope.Vars.TryGetValue(pname, out var dv) ? dv : scope.Vars[pname] = new Variable { Type = args[i].Type };
                    v.Value = v.Type.Coerce(args[i].Value);
                }
                RunBatch(Text(0) ?? "", scope);
                foreach (var a in args.Skip(2).Where(a => a.Output))
                {
                    var v = scope.Vars[a.Name ?? declared[args.IndexOf(a) - 2].name];
                    a.Value = v.Value;
                    a.Type = v.Type;
                    a.SetOutput?.Invoke(v.Value);
                }
                break;
            }
            case "sp_rename":
                Savepointed(() => Pg($"SELECT dbo.sp_rename({Translator.Str(Text(0) ?? "")}, {Translator.Str(Text(1) ?? "")}, {(Text(2) == null ? "NULL" : Translator.Str(Text(2)))})"));
                Backend.Invalidate(_pgDb);
                Flush();
                _w.Message(false, 15477, 1, 10, "Caution: Changing any part of an object name could break scripts and stored procedures.", ServerName, 1);
                break;
            case "sp_tablecollations_100": case "sp_tablecollations_90": case "sp_tablecollations": // SqlBulkCopy (BulkCopy.cs)
                TableCollations(Text(0), name);
                break;
            case "sp_reset_connection":
                Reset(false);
                break;
            case "sp_describe_first_result_set":
                DescribeFirstResultSet(Text(0) ?? "", Text(1));
                break;
            default:
                throw new TSqlException(2812, $"Could not find stored procedure '{proc}'.");
        }
    }

    /// <summary>sp_describe_first_result_set @tsql, @params: a row per column of the batch's first SELECT (name and T-SQL
    /// type as a query's result gets them here), found by running it without rows, its parameters NULL.</summary>
    void DescribeFirstResultSet(string tsql, string parameters)
    {
        var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(tsql), out var errors);
        if (errors.Count > 0) throw new TSqlException(102, errors[0].Message) { Line = errors[0].Line };
        var scope = new Scope { InProc = true };
        foreach (var d in ParseParameters(parameters)) scope.Vars[d.name] = new Variable { Type = d.type };
        var statements = script.Batches.SelectMany(b => b.Statements).ToList();
        Hoist(statements, scope);
        var select = statements.OfType<SelectStatement>().FirstOrDefault(s => s.Into == null);
        var cols = new List<Column>();
        try { if (select != null) cols = ColumnsOf(select, new Translator(this, scope)); }
        catch (PostgresException e) { throw ToTSql(e, select); }
        // The result has four columns here, where SQL Server's sp_describe_first_result_set
        // returns many more per row (nullability, type id, length and others).
        var shape = new List<Column>
        {
            new("is_hidden", new SqlType(K.Bit)),
            new("column_ordinal", new SqlType(K.Int)),
            new("name", new SqlType(K.NVarChar, 128)),
            new("system_type_name", new SqlType(K.NVarChar, 256)),
        };
        Flush();
        _w.ColMetadata(shape);
        for (int i = 0; i < cols.Count; i++) _w.Row(shape, new object[] { false, i + 1, cols[i].Name, cols[i].Type.ToString() });
        Done(scope, Tds.CmdSelect, cols.Count);
    }

    /// <summary>sp_executesql's parameter list: N'@a int, @b nvarchar(10) OUTPUT'.</summary>
    static List<(string name, SqlType type)> ParseParameters(string decl)
    {
        var list = new List<(string, SqlType)>();
        if (string.IsNullOrWhiteSpace(decl)) return list;
        string text = Regex.Replace(decl, @"(@\w+)([^@]*?)\s+(OUTPUT|OUT)\b", "$1$2", RegexOptions.IgnoreCase);
        var script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader("DECLARE " + text), out var errors);
        if (errors.Count > 0) throw new TSqlException(102, "Incorrect parameter declaration: " + errors[0].Message);
        foreach (var d in script.Batches.SelectMany(b => b.Statements).OfType<DeclareVariableStatement>().SelectMany(x => x.Declarations))
            list.Add((d.VariableName.Value, Translator.TypeOf(d.DataType, false)));
        return list;
    }
}
