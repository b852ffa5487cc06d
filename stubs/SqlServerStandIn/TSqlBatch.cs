// Part of the stand-in for SQL Server: parses a T-SQL batch with ScriptDom and runs it on SQLite.
// SELECTs are rewritten into SQLite's dialect (table hints dropped, TOP n as LIMIT n, ISNULL as
// IFNULL, + and the date functions as the functions in TSqlFunctions.cs); DECLARE, SET and WHILE
// run here, statement by statement, with the variables kept as parameters; each SELECT adds one
// result table. CREATE, INSERT, UPDATE and DELETE pass through as they are.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class TSqlBatch
    {
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly SqliteConnection mConnection;
        private readonly Dictionary<string, object> mVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private IList<TSqlParserToken> mTokens;
        private readonly Dictionary<int, List<TSqlFragment>> mRewritten = new Dictionary<int, List<TSqlFragment>>();

        public List<DataTable> Results { get; } = new List<DataTable>();
        public int RowsAffected { get; private set; }

        public TSqlBatch(SqliteConnection pConnection, SqliteParameterCollection pParameters)
        {
            mConnection = pConnection;
            foreach (SqliteParameter lParameter in pParameters)
            {
                string lName = lParameter.ParameterName.StartsWith("@") ? lParameter.ParameterName : "@" + lParameter.ParameterName;
                mVariables[lName] = ToSqlite(lParameter.Value);
            }
        }

        private static object ToSqlite(object pValue)
        {
            if (pValue == null) return DBNull.Value;
            if (pValue is DateTime lDate) return lDate.ToString(DateFormat, CultureInfo.InvariantCulture);
            if (pValue is bool lBool) return lBool ? 1 : 0;
            // Decimals are stored as double, so a value such as 0.1 loses the exact decimal that
            // SQL Server keeps.
            if (pValue is decimal lDecimal) return (double)lDecimal;
            return pValue;
        }

        public void Run(string pSql)
        {
            // Text split by GO is parsed into several batches that all run in this one call,
            // whereas SqlCommand sends the text as a single batch and SQL Server rejects GO.
            TSqlFragment lScript = new TSql160Parser(true).Parse(new StringReader(pSql), out IList<ParseError> lErrors);
            if (lErrors.Count > 0)
                throw new InvalidOperationException("Incorrect syntax at line " + lErrors[0].Line + ": " + lErrors[0].Message);
            mTokens = lScript.ScriptTokenStream;
            lScript.Accept(new RewriteFinder(this));
            foreach (var lSqlBatch in ((TSqlScript)lScript).Batches)
                foreach (TSqlStatement lStatement in lSqlBatch.Statements)
                    Execute(lStatement);
        }

        private void Execute(TSqlStatement pStatement)
        {
            switch (pStatement)
            {
                // A SELECT that assigns a variable, such as SELECT @x = 1, is sent to SQLite as it
                // is. It therefore adds a result table and sets nothing, whereas SQL Server sets
                // @x and returns no rows.
                case SelectStatement lSelect:
                    Results.Add(Query(Render(lSelect)));
                    break;
                case DeclareVariableStatement lDeclare:
                    foreach (DeclareVariableElement lElement in lDeclare.Declarations)
                        mVariables[lElement.VariableName.Value] = lElement.Value == null ? DBNull.Value : Evaluate(lElement.Value);
                    break;
                case SetVariableStatement lSet:
                    mVariables[lSet.Variable.Name] = Evaluate(lSet.Expression);
                    break;
                case WhileStatement lWhile:
                    while (Convert.ToInt64(Query("SELECT CASE WHEN " + Render(lWhile.Predicate) + " THEN 1 ELSE 0 END").Rows[0][0]) == 1)
                        Execute(lWhile.Statement);
                    break;
                case BeginEndBlockStatement lBlock:
                    foreach (TSqlStatement lInner in lBlock.StatementList.Statements)
                        Execute(lInner);
                    break;
                case CreateTableStatement _:
                case CreateViewStatement _:
                case InsertStatement _:
                case UpdateStatement _:
                case DeleteStatement _:
                    // These statements are sent without rewriting, so TOP, ISNULL, + or the date
                    // functions inside an UPDATE or INSERT reach SQLite in their T-SQL form, where
                    // SQL Server would run them.
                    using (SqliteCommand lCommand = NewCommand(Text(pStatement.FirstTokenIndex, pStatement.LastTokenIndex)))
                        RowsAffected += lCommand.ExecuteNonQuery();
                    break;
                default:
                    // BREAK, CONTINUE, IF, EXEC and any other statement reach this point and
                    // throw, while SQL Server runs them.
                    throw new NotSupportedException("The SQL Server stand-in does not run " + pStatement.GetType().Name);
            }
        }

        private object Evaluate(ScalarExpression pExpression)
        {
            return Query("SELECT " + Render(pExpression)).Rows[0][0];
        }

        private SqliteCommand NewCommand(string pSql)
        {
            SqliteCommand lCommand = new SqliteCommand(pSql, mConnection);
            foreach (KeyValuePair<string, object> lVariable in mVariables)
                if (pSql.IndexOf(lVariable.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    lCommand.Parameters.Add(new SqliteParameter(lVariable.Key, lVariable.Value));
            return lCommand;
        }

        private DataTable Query(string pSql)
        {
            DataTable lTable = new DataTable();
            using (SqliteCommand lCommand = NewCommand(pSql))
            using (SqliteDataReader lReader = Read(lCommand))
            {
                for (int i = 0; i < lReader.FieldCount; i++)
                {
                    string lName = lReader.GetName(i);
                    if (string.IsNullOrEmpty(lName) || lName.StartsWith("@") || lName.StartsWith("(") || lTable.Columns.Contains(lName))
                        lName = "Column" + (i + 1);
                    lTable.Columns.Add(lName, typeof(object));
                }
                object[] lValues = new object[lReader.FieldCount];
                while (lReader.Read())
                {
                    lReader.GetValues(lValues);
                    lTable.Rows.Add(lValues);
                }
            }
            return lTable;
        }

        private static SqliteDataReader Read(SqliteCommand pCommand)
        {
            try { return pCommand.ExecuteReader(); }
            catch (SqliteException lException) { throw new InvalidOperationException(lException.Message + " in: " + pCommand.CommandText, lException); }
        }

        // The outermost rewritten fragment inside pFragment that starts at token pIndex, if any.
        private TSqlFragment RewrittenAt(int pIndex, TSqlFragment pFragment)
        {
            if (!mRewritten.TryGetValue(pIndex, out List<TSqlFragment> lFragments)) return null;
            return lFragments.Where(f => f != pFragment && f.LastTokenIndex <= pFragment.LastTokenIndex)
                             .OrderByDescending(f => f.LastTokenIndex).FirstOrDefault();
        }

        private string Text(int pFirst, int pLast)
        {
            StringBuilder lText = new StringBuilder();
            for (int i = pFirst; i <= pLast; i++) lText.Append(mTokens[i].Text);
            return lText.ToString();
        }

        private string Tokens(TSqlFragment pFragment, TSqlFragment pSkip = null)
        {
            StringBuilder lText = new StringBuilder();
            for (int i = pFragment.FirstTokenIndex; i <= pFragment.LastTokenIndex; i++)
            {
                if (pSkip != null && i >= pSkip.FirstTokenIndex && i <= pSkip.LastTokenIndex) continue;
                TSqlFragment lInner = RewrittenAt(i, pFragment);
                if (lInner != null)
                {
                    lText.Append(Render(lInner));
                    i = lInner.LastTokenIndex;
                }
                else
                    lText.Append(mTokens[i].Text);
            }
            return lText.ToString();
        }

        private string Arguments(IEnumerable<ScalarExpression> pArguments)
        {
            return string.Join(", ", pArguments.Select(Render));
        }

        private string Render(TSqlFragment pFragment)
        {
            switch (pFragment)
            {
                case NamedTableReference lTable when lTable.TableHints.Count > 0:
                    return Tokens(lTable.SchemaObject) + (lTable.Alias == null ? "" : " " + lTable.Alias.Value);
                case QuerySpecification lQuery when lQuery.TopRowFilter != null:
                    if (lQuery.TopRowFilter.Percent || lQuery.TopRowFilter.WithTies)
                        throw new NotSupportedException("The SQL Server stand-in does not run TOP PERCENT or WITH TIES");
                    return Tokens(lQuery, lQuery.TopRowFilter) + " LIMIT " + Render(lQuery.TopRowFilter.Expression);
                case BinaryExpression lBinary when lBinary.BinaryExpressionType == BinaryExpressionType.Add:
                    return "TSQL_ADD(" + Render(lBinary.FirstExpression) + ", " + Render(lBinary.SecondExpression) + ")";
                case FunctionCall lCall when RewriteFinder.Functions.Contains(lCall.FunctionName.Value.ToUpperInvariant()):
                    string lName = lCall.FunctionName.Value.ToUpperInvariant();
                    if (lName == "ISNULL")
                        return "IFNULL(" + Arguments(lCall.Parameters) + ")";
                    string lPart = Text(lCall.Parameters[0].FirstTokenIndex, lCall.Parameters[0].LastTokenIndex);
                    return lName + "('" + lPart + "', " + Arguments(lCall.Parameters.Skip(1)) + ")";
                default:
                    return Tokens(pFragment);
            }
        }

        private sealed class RewriteFinder : TSqlFragmentVisitor
        {
            internal static readonly string[] Functions = { "ISNULL", "DATEPART", "DATEADD", "DATEDIFF" };
            private readonly TSqlBatch mBatch;

            public RewriteFinder(TSqlBatch pBatch) { mBatch = pBatch; }

            private void Add(TSqlFragment pFragment)
            {
                if (!mBatch.mRewritten.TryGetValue(pFragment.FirstTokenIndex, out List<TSqlFragment> lList))
                    mBatch.mRewritten[pFragment.FirstTokenIndex] = lList = new List<TSqlFragment>();
                lList.Add(pFragment);
            }

            public override void Visit(NamedTableReference node) { if (node.TableHints.Count > 0) Add(node); }
            public override void Visit(QuerySpecification node) { if (node.TopRowFilter != null) Add(node); }
            public override void Visit(BinaryExpression node) { if (node.BinaryExpressionType == BinaryExpressionType.Add) Add(node); }
            public override void Visit(FunctionCall node)
            {
                if (Functions.Contains(node.FunctionName.Value.ToUpperInvariant())) Add(node);
            }
        }
    }
}
