// Stand-in for the CalcEngine formula library (served by no registry): evaluates an Excel-like
// formula ("=a+b*2", "=IF(a>b,1,0)", "=a<>b", "=a^2") over the values in Variables. The parsing and
// arithmetic are NCalc's; this class only maps the Excel spellings NCalc reads otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CalcEngine
{
    public class CalcEngine
    {
        /// <summary>Values of the names a formula uses; names match without regard to case.</summary>
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Evaluates the formula (a leading "=" is optional) and returns its value.</summary>
        public object Evaluate(string expression)
        {
            return Parse(expression).Evaluate();
        }

        public Expression Parse(string expression)
        {
            string text = expression.Trim();
            if (text.StartsWith("=")) text = text.Substring(1);
            return new Expression(this, ToNCalc(text));
        }

        /// <summary>Excel's power operator "^" is NCalc's "**" (outside quoted text).</summary>
        private static string ToNCalc(string formula)
        {
            StringBuilder sb = new StringBuilder();
            char quote = '\0';
            foreach (char ch in formula)
            {
                if (quote != '\0')
                {
                    if (ch == quote) quote = '\0';
                    sb.Append(ch);
                }
                else if (ch == '"' || ch == '\'')
                {
                    quote = ch;
                    sb.Append(ch);
                }
                else if (ch == '^') sb.Append("**");
                else sb.Append(ch);
            }
            return sb.ToString();
        }

        internal object Run(string formula)
        {
            NCalc.Expression e = new NCalc.Expression(formula, NCalc.ExpressionOptions.IgnoreCaseAtBuiltInFunctions);
            e.EvaluateParameter += (name, args) =>
            {
                object v;
                if (Variables.TryGetValue(name, out v)) args.Result = v;
            };
            // Excel's logical functions; IF and the arithmetic ones are NCalc's own.
            e.EvaluateFunction += (name, args) =>
            {
                string upper = name.ToUpperInvariant();
                if (upper != "AND" && upper != "OR" && upper != "NOT") return;
                List<bool> values = new List<bool>();
                for (int i = 0; i < args.Parameters.Count; i++) values.Add(Convert.ToBoolean(args.Parameters.Evaluate(i)));
                if (upper == "AND") args.Result = values.All(v => v);
                else if (upper == "OR") args.Result = values.Any(v => v);
                else args.Result = !values[0];
            };
            return e.Evaluate();
        }
    }

    /// <summary>A parsed formula, evaluated against its engine's current Variables.</summary>
    public class Expression
    {
        private readonly CalcEngine engine;
        private readonly string formula;

        internal Expression(CalcEngine engine, string formula)
        {
            this.engine = engine;
            this.formula = formula;
        }

        public object Evaluate()
        {
            return engine.Run(formula);
        }

        public override string ToString()
        {
            return formula;
        }
    }
}
