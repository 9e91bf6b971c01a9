// Stand-in: a small EF6 provider for PostgreSQL over Npgsql, written for Electroid because no EF6 provider for a database that runs here is served.
// It turns EF6 command trees (queries, inserts, updates, deletes) into PostgreSQL text; the schema itself comes from src/schema.sql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Npgsql;

namespace EF6Npgsql
{
    /// <summary>The provider services that Web.config names for the invariant name Npgsql.</summary>
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        /// <summary>
        /// The token is fixed at 15 whatever the connection, whereas the Npgsql provider derives it
        /// from the server's version; GetDbProviderManifest ignores it in any case.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => "15";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => new NpgsqlManifest();

        // The database and its tables come from schema.sql; EF only asks whether it is there.
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection) => true;

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var cmd = new NpgsqlCommand();
            cmd.CommandText = new SqlGen(cmd).Translate(commandTree);
            return CreateCommandDefinition(cmd);
        }
    }

    /// <summary>The store types the SSDL uses, and their mapping to and from EDM types.</summary>
    sealed class NpgsqlManifest : DbXmlEnabledProviderManifest
    {
        internal static readonly Dictionary<PrimitiveTypeKind, string> Names = new Dictionary<PrimitiveTypeKind, string>
        {
            [PrimitiveTypeKind.Int16] = "int2", [PrimitiveTypeKind.Int32] = "int4", [PrimitiveTypeKind.Int64] = "int8",
            [PrimitiveTypeKind.Byte] = "int2", [PrimitiveTypeKind.Single] = "float4", [PrimitiveTypeKind.Double] = "float8",
            [PrimitiveTypeKind.Decimal] = "numeric", [PrimitiveTypeKind.Boolean] = "bool", [PrimitiveTypeKind.String] = "text",
            [PrimitiveTypeKind.DateTime] = "timestamp", [PrimitiveTypeKind.Guid] = "uuid", [PrimitiveTypeKind.Binary] = "bytea",
        };

        const string Xml = "<ProviderManifest Namespace='Npgsql' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'><Types>"
            + "<Type Name='int2' PrimitiveTypeKind='Int16'/><Type Name='int4' PrimitiveTypeKind='Int32'/><Type Name='int8' PrimitiveTypeKind='Int64'/>"
            + "<Type Name='float4' PrimitiveTypeKind='Single'/><Type Name='float8' PrimitiveTypeKind='Double'/><Type Name='bool' PrimitiveTypeKind='Boolean'/>"
            + "<Type Name='text' PrimitiveTypeKind='String'><FacetDescriptions><MaxLength Minimum='1' Maximum='1073741823' DefaultValue='1073741823' Constant='false'/>"
            + "<Unicode DefaultValue='true' Constant='true'/><FixedLength DefaultValue='false' Constant='true'/></FacetDescriptions></Type>"
            + "<Type Name='timestamp' PrimitiveTypeKind='DateTime'><FacetDescriptions><Precision DefaultValue='6' Constant='true'/></FacetDescriptions></Type>"
            + "</Types></ProviderManifest>";

        public NpgsqlManifest() : base(XmlReader.Create(new StringReader(Xml))) { }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var kind = ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
            var edm = PrimitiveType.GetEdmPrimitiveType(kind);
            return kind == PrimitiveTypeKind.String ? TypeUsage.CreateStringTypeUsage(edm, true, false) : TypeUsage.CreateDefaultTypeUsage(edm);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            // Decimal, Guid and Binary have names but no Type entry in the manifest XML, and
            // DateTimeOffset and Time have neither, so all of them throw NotSupportedException
            // here, whereas the Npgsql provider maps each to a PostgreSQL type.
            if (Names.TryGetValue(kind, out var name) && StoreTypeNameToStorePrimitiveType.TryGetValue(name, out var store))
                return TypeUsage.CreateDefaultTypeUsage(store);
            throw new NotSupportedException("No PostgreSQL type for " + kind);
        }

        /// <summary>
        /// Every information request throws, so store schema queries, which the Npgsql provider
        /// answers with its own schema definition and mapping, fail here.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) => throw new NotSupportedException(informationType);
    }

    /// <summary>
    /// Writes one command tree as SQL. Every relational node becomes a SELECT; a node's output row is
    /// described by a Shape (nested names down to column names), so that references such as
    /// Join1.Extent2.Col find their flattened column.
    /// </summary>
    sealed class SqlGen
    {
        sealed class Shape
        {
            public readonly string Leaf;
            public readonly List<string> Names = new List<string>();
            public readonly List<Shape> Kids = new List<Shape>();
            public Shape(string leaf = null) { Leaf = leaf; }
            public Shape Add(string name, Shape kid) { Names.Add(name); Kids.Add(kid); return this; }
            public Shape Get(string name) => Kids[Names.IndexOf(name)];
            public IEnumerable<string> Leaves() => Leaf != null ? new[] { Leaf } : Kids.SelectMany(k => k.Leaves());
            public Shape Map(Func<string, string> f)
            {
                if (Leaf != null) return new Shape(f(Leaf));
                var r = new Shape();
                for (int i = 0; i < Kids.Count; i++) r.Add(Names[i], Kids[i].Map(f));
                return r;
            }
        }

        sealed class Rel { public string Sql, Table; public Shape Shape; }

        static readonly Dictionary<DbExpressionKind, string> Ops = new Dictionary<DbExpressionKind, string>
        {
            [DbExpressionKind.Equals] = "=", [DbExpressionKind.NotEquals] = "<>", [DbExpressionKind.LessThan] = "<",
            [DbExpressionKind.LessThanOrEquals] = "<=", [DbExpressionKind.GreaterThan] = ">", [DbExpressionKind.GreaterThanOrEquals] = ">=",
            [DbExpressionKind.Plus] = "+", [DbExpressionKind.Minus] = "-", [DbExpressionKind.Multiply] = "*",
            [DbExpressionKind.Divide] = "/", [DbExpressionKind.Modulo] = "%",
        };

        readonly NpgsqlCommand cmd;
        readonly Dictionary<string, (string Alias, Shape Shape)> scope = new Dictionary<string, (string, Shape)>();
        bool dml; // insert/update/delete: constants go as parameters
        int n;

        public SqlGen(NpgsqlCommand cmd) { this.cmd = cmd; }

        public string Translate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree q:
                    foreach (var p in q.Parameters) AddParam(p.Key, p.Value, null);
                    var r = ToRel(q.Query);
                    if (q.Query is DbProjectExpression) return r.Sql;
                    var a = "t" + ++n; // keep the result columns in the row's order
                    return "SELECT " + string.Join(", ", r.Shape.Leaves().Select(c => a + "." + Q(c))) + " FROM " + From(r, a);
                case DbInsertCommandTree i:
                {
                    dml = true;
                    var target = Target(i.Target);
                    var sets = i.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + target + (sets.Count == 0 ? " DEFAULT VALUES" :
                        " (" + string.Join(", ", sets.Select(s => Q(((DbPropertyExpression)s.Property).Property.Name))) + ") VALUES ("
                        + string.Join(", ", sets.Select(s => Sql(s.Value))) + ")") + Returning(i.Returning);
                }
                case DbUpdateCommandTree u:
                {
                    dml = true;
                    var target = Target(u.Target);
                    var sets = u.SetClauses.Cast<DbSetClause>().Select(s => Q(((DbPropertyExpression)s.Property).Property.Name) + " = " + Sql(s.Value)).ToList();
                    if (sets.Count == 0) { var c = Q(scope[u.Target.VariableName].Shape.Names[0]); sets.Add(c + " = t." + c); }
                    return "UPDATE " + target + " SET " + string.Join(", ", sets) + " WHERE " + Sql(u.Predicate) + Returning(u.Returning);
                }
                case DbDeleteCommandTree d:
                    dml = true;
                    return "DELETE FROM " + Target(d.Target) + " WHERE " + Sql(d.Predicate);
            }
            throw new NotSupportedException(tree.GetType().Name);
        }

        string Target(DbExpressionBinding b)
        {
            var r = ToRel(b.Expression);
            scope[b.VariableName] = ("t", r.Shape);
            return r.Table + " AS t";
        }

        string Returning(DbExpression e)
        {
            if (e == null) return "";
            var s = Flatten(e);
            return " RETURNING " + string.Join(", ", s.Names.Select((name, i) => s.Kids[i].Leaf + " AS " + Q(name)));
        }

        static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        static string From(Rel r, string alias, bool sub = false) => (r.Table != null && !sub ? r.Table : "(" + r.Sql + ")") + " AS " + alias;
        static string TypeName(TypeUsage t) => NpgsqlManifest.Names[((PrimitiveType)t.EdmType).PrimitiveTypeKind];
        static Rel R(string sql, Shape shape) => new Rel { Sql = sql, Shape = shape };

        (string From, Shape Shape, string Alias) Bind(DbExpressionBinding b, bool sub = false)
        {
            var r = ToRel(b.Expression);
            var alias = "t" + ++n;
            scope[b.VariableName] = (alias, r.Shape);
            return (From(r, alias, sub), r.Shape, alias);
        }

        string Col(List<string> cols, string expr)
        {
            var c = "c" + ++n;
            cols.Add(expr + " AS " + c);
            return c;
        }

        Shape Rename((string From, Shape Shape, string Alias) b, List<string> cols) => b.Shape.Map(c => Col(cols, b.Alias + "." + Q(c)));

        static string Order(IEnumerable<DbSortClause> keys, Func<DbExpression, string> sql) =>
            " ORDER BY " + string.Join(", ", keys.Select(k => sql(k.Expression) + (k.Ascending ? "" : " DESC")));

        Rel ToRel(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression s:
                {
                    var shape = new Shape();
                    foreach (var p in s.Target.ElementType.Members.OfType<EdmProperty>()) shape.Add(p.Name, new Shape(p.Name));
                    var table = Q(s.Target.Schema ?? "public") + "." + Q(s.Target.Table ?? s.Target.Name);
                    return new Rel { Sql = "SELECT * FROM " + table, Table = table, Shape = shape };
                }
                case DbFilterExpression f:
                {
                    var b = Bind(f.Input);
                    return R("SELECT * FROM " + b.From + " WHERE " + Sql(f.Predicate), b.Shape);
                }
                case DbProjectExpression p:
                {
                    var b = Bind(p.Input);
                    var cols = new List<string>();
                    var shape = Flatten(p.Projection).Map(x => Col(cols, x));
                    return R("SELECT " + string.Join(", ", cols) + " FROM " + b.From, shape);
                }
                case DbJoinExpression j:
                {
                    var l = Bind(j.Left);
                    var r = Bind(j.Right);
                    var cols = new List<string>();
                    var shape = new Shape().Add(j.Left.VariableName, Rename(l, cols)).Add(j.Right.VariableName, Rename(r, cols));
                    var kind = j.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT JOIN " : j.ExpressionKind == DbExpressionKind.FullOuterJoin ? " FULL JOIN " : " INNER JOIN ";
                    return R("SELECT " + string.Join(", ", cols) + " FROM " + l.From + kind + r.From + " ON " + Sql(j.JoinCondition), shape);
                }
                case DbCrossJoinExpression x:
                {
                    var bs = x.Inputs.Select(i => Bind(i)).ToList();
                    var cols = new List<string>();
                    var shape = new Shape();
                    for (int i = 0; i < bs.Count; i++) shape.Add(x.Inputs[i].VariableName, Rename(bs[i], cols));
                    return R("SELECT " + string.Join(", ", cols) + " FROM " + string.Join(" CROSS JOIN ", bs.Select(b => b.From)), shape);
                }
                case DbApplyExpression a:
                {
                    var l = Bind(a.Input);
                    var r = Bind(a.Apply, true);
                    var cols = new List<string>();
                    var shape = new Shape().Add(a.Input.VariableName, Rename(l, cols)).Add(a.Apply.VariableName, Rename(r, cols));
                    var join = a.ExpressionKind == DbExpressionKind.OuterApply ? " LEFT JOIN LATERAL " + r.From + " ON TRUE" : " CROSS JOIN LATERAL " + r.From;
                    return R("SELECT " + string.Join(", ", cols) + " FROM " + l.From + join, shape);
                }
                case DbGroupByExpression g:
                {
                    var input = ToRel(g.Input.Expression);
                    var alias = "t" + ++n;
                    scope[g.Input.VariableName] = scope[g.Input.GroupVariableName] = (alias, input.Shape);
                    var names = ((RowType)((CollectionType)g.ResultType.EdmType).TypeUsage.EdmType).Properties;
                    var cols = new List<string>();
                    var keys = g.Keys.Select(Sql).ToList();
                    var shape = new Shape();
                    int k = 0;
                    foreach (var key in keys) shape.Add(names[k++].Name, new Shape(Col(cols, key)));
                    foreach (var agg in g.Aggregates) shape.Add(names[k++].Name, new Shape(Col(cols, Aggregate(agg))));
                    return R("SELECT " + string.Join(", ", cols) + " FROM " + From(input, alias) + (keys.Count > 0 ? " GROUP BY " + string.Join(", ", keys) : ""), shape);
                }
                case DbSortExpression s:
                {
                    var b = Bind(s.Input);
                    return R("SELECT * FROM " + b.From + Order(s.SortOrder, Sql), b.Shape);
                }
                case DbSkipExpression s:
                {
                    var b = Bind(s.Input);
                    return R("SELECT * FROM " + b.From + Order(s.SortOrder, Sql) + " OFFSET " + Sql(s.Count), b.Shape);
                }
                case DbLimitExpression l:
                {
                    var r = ToRel(l.Argument);
                    return R("SELECT * FROM " + From(r, "t" + ++n) + " LIMIT " + Sql(l.Limit), r.Shape);
                }
                case DbNewInstanceExpression ni: // a collection constructor, e.g. the one-row table under Any()
                {
                    Shape shape = null;
                    var rows = ni.Arguments.Select(x => { var cols = new List<string>(); shape = Flatten(x).Map(c => Col(cols, c)); return "SELECT " + string.Join(", ", cols); }).ToList();
                    return R(string.Join(" UNION ALL ", rows), shape);
                }
                case DbDistinctExpression d:
                {
                    var r = ToRel(d.Argument);
                    return R("SELECT DISTINCT * FROM " + From(r, "t" + ++n), r.Shape);
                }
            }
            // Set operations such as UnionAll, Intersect and Except end in this throw, whereas the
            // Npgsql provider translates them.
            throw new NotSupportedException("EF6Npgsql cannot translate " + e.ExpressionKind);
        }

        string Aggregate(DbAggregate a)
        {
            var f = (DbFunctionAggregate)a;
            var name = f.Function.Name == "BigCount" ? "COUNT" : f.Function.Name == "StDev" ? "STDDEV_SAMP" : f.Function.Name.ToUpperInvariant();
            var args = string.Join(", ", a.Arguments.Select(Sql));
            return "CAST(" + name + "(" + (f.Distinct ? "DISTINCT " : "") + args + ") AS " + TypeName(a.ResultType) + ")";
        }

        // A value that may be a row (an entity, a join's row): its shape, leaves holding SQL text.
        Shape Flatten(DbExpression e)
        {
            if (e is DbNewInstanceExpression ni && ni.ResultType.EdmType is StructuralType st)
            {
                var members = st.Members.OfType<EdmProperty>().ToList();
                var shape = new Shape();
                for (int i = 0; i < ni.Arguments.Count; i++) shape.Add(members[i].Name, Flatten(ni.Arguments[i]));
                return shape;
            }
            if (e is DbVariableReferenceExpression || e is DbPropertyExpression) return Resolve(e);
            return new Shape(Sql(e));
        }

        Shape Resolve(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression v:
                    var (alias, shape) = scope[v.VariableName];
                    return shape.Map(c => alias + "." + Q(c));
                case DbPropertyExpression p:
                    return Resolve(p.Instance).Get(p.Property.Name);
            }
            return Flatten(e);
        }

        string Bin(DbExpression l, string op, DbExpression r) => "(" + Sql(l) + " " + op + " " + Sql(r) + ")";

        static bool IsInteger(PrimitiveTypeKind k) => k == PrimitiveTypeKind.Int16 || k == PrimitiveTypeKind.Int32 || k == PrimitiveTypeKind.Int64 || k == PrimitiveTypeKind.Byte;

        string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression c: return Constant(c.Value, c.ResultType);
                case DbNullExpression _: return "NULL";
                case DbParameterReferenceExpression p: return "@" + p.ParameterName;
                case DbVariableReferenceExpression _:
                case DbPropertyExpression _: return Resolve(e).Leaves().First();
                case DbComparisonExpression c: return Bin(c.Left, Ops[c.ExpressionKind], c.Right);
                case DbArithmeticExpression a:
                    return a.ExpressionKind == DbExpressionKind.UnaryMinus ? "(-" + Sql(a.Arguments[0]) + ")" : Bin(a.Arguments[0], Ops[a.ExpressionKind], a.Arguments[1]);
                case DbAndExpression a: return Bin(a.Left, "AND", a.Right);
                case DbOrExpression o: return Bin(o.Left, "OR", o.Right);
                case DbNotExpression x: return "(NOT " + Sql(x.Argument) + ")";
                case DbIsNullExpression i: return "(" + Sql(i.Argument) + " IS NULL)";
                case DbCastExpression c:
                {
                    var arg = Sql(c.Argument);
                    var from = (c.Argument.ResultType.EdmType as PrimitiveType)?.PrimitiveTypeKind;
                    // .NET and SQL Server truncate a fraction cast to an integer; PostgreSQL rounds.
                    if (IsInteger(((PrimitiveType)c.ResultType.EdmType).PrimitiveTypeKind)
                        && (from == PrimitiveTypeKind.Double || from == PrimitiveTypeKind.Single || from == PrimitiveTypeKind.Decimal))
                        arg = "TRUNC(" + arg + ")";
                    return "CAST(" + arg + " AS " + TypeName(c.ResultType) + ")";
                }
                case DbCaseExpression c:
                    return "CASE" + string.Concat(c.When.Select((w, i) => " WHEN " + Sql(w) + " THEN " + Sql(c.Then[i]))) + " ELSE " + Sql(c.Else) + " END";
                case DbLikeExpression l:
                    return "(" + Sql(l.Argument) + " LIKE " + Sql(l.Pattern) + (l.Escape is DbNullExpression ? "" : " ESCAPE " + Sql(l.Escape)) + ")";
                case DbFunctionExpression f: return Function(f);
                case DbElementExpression el:
                {
                    var r = ToRel(el.Argument);
                    return "(SELECT " + Q(r.Shape.Leaves().First()) + " FROM " + From(r, "t" + ++n) + " LIMIT 1)";
                }
                case DbIsEmptyExpression ie: return "(NOT EXISTS (" + ToRel(ie.Argument).Sql + "))";
            }
            throw new NotSupportedException("EF6Npgsql cannot translate " + e.ExpressionKind);
        }

        string Function(DbFunctionExpression f)
        {
            var a = f.Arguments.Select(Sql).ToList();
            var name = f.Function.Name;
            if (f.Function.NamespaceName == "Edm")
                switch (name)
                {
                    case "Year": case "Month": case "Day": case "Hour": case "Minute": case "Second":
                        return "CAST(EXTRACT(" + name.ToUpperInvariant() + " FROM " + a[0] + ") AS int4)";
                    case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                    case "Length": return "CAST(LENGTH(" + a[0] + ") AS int4)";
                    case "ToUpper": return "UPPER(" + a[0] + ")";
                    case "ToLower": return "LOWER(" + a[0] + ")";
                    case "Contains": return "(STRPOS(" + a[0] + ", " + a[1] + ") > 0)";
                    case "StartsWith": return "(STRPOS(" + a[0] + ", " + a[1] + ") = 1)";
                    case "EndsWith": return "(RIGHT(" + a[0] + ", LENGTH(" + a[1] + ")) = " + a[1] + ")";
                    case "IndexOf": return "STRPOS(" + a[1] + ", " + a[0] + ")";
                    case "CurrentDateTime": return "LOCALTIMESTAMP";
                    case "Ceiling": name = "CEIL"; break;
                    case "Truncate": name = "TRUNC"; break;
                }
            // Any other function passes through as its upper-cased name with unchanged arguments,
            // so canonical ones PostgreSQL lacks, such as AddDays, fail at the server, whereas the
            // Npgsql provider rewrites date additions.
            return name.ToUpperInvariant() + "(" + string.Join(", ", a) + ")";
        }

        string Constant(object v, TypeUsage t)
        {
            if (!dml)
                switch (v)
                {
                    case bool b: return b ? "TRUE" : "FALSE";
                    case string s: return "'" + s.Replace("'", "''") + "'";
                    case double d: return "CAST(" + d.ToString("R", CultureInfo.InvariantCulture) + " AS float8)";
                    case float f: return "CAST(" + f.ToString("R", CultureInfo.InvariantCulture) + " AS float4)";
                    case int _: case long _: case short _: case byte _: case decimal _:
                        return "CAST(" + Convert.ToString(v, CultureInfo.InvariantCulture) + " AS " + TypeName(t) + ")";
                }
            return "@" + AddParam("cp" + cmd.Parameters.Count, t, v);
        }

        // Parameter names keep no '@' (EF finds them by the tree's names); the SQL text says @name.
        string AddParam(string name, TypeUsage t, object value)
        {
            var p = new NpgsqlParameter { ParameterName = name, Value = value ?? DBNull.Value };
            if (t.EdmType is PrimitiveType pt && Enum.TryParse(pt.PrimitiveTypeKind.ToString(), out DbType dbType)) p.DbType = dbType;
            cmd.Parameters.Add(p);
            return name;
        }
    }
}
