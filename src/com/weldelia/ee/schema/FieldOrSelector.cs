using System.Text.RegularExpressions;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.type;

namespace com.weldelia.ee.schema {
    /// <summary>
    /// The path of a selector or field of an identity constraint, kept as written and compiled
    /// into an expression. The path must follow the restricted XPath that XML Schema allows:
    /// alternatives joined by "|", each optionally starting with ".//", made of steps joined by
    /// "/": ".", a name test (QName, "*" or "prefix:*", optionally after "child::"), and, as the
    /// last step only, "@" or "attribute::" with a name test.
    /// </summary>
    public abstract class FieldOrSelector {
        private static readonly Regex nameTest = new Regex(@"^(\*|[\p{L}_][\p{L}\p{Nd}_.\-]*(:(\*|[\p{L}_][\p{L}\p{Nd}_.\-]*))?)$");
        private string xpath;
        protected Expression selectExpression;

        public virtual void setXPath(string xpath) {
            this.xpath = xpath;
            Expression union = null;
            foreach (string alternative in xpath.Split('|')) {
                Expression path = compilePath(alternative.Trim(), xpath);
                union = union == null ? path : new VennExpression(union, path);
            }
            selectExpression = union;
        }

        public virtual string getXPath() {
            return xpath;
        }

        private static Expression compilePath(string path, string xpath) {
            Expression result = null;
            if (path.StartsWith(".//")) {
                result = new SlashExpression(new ContextItemExpression(), new AxisExpression(AxisInfo.DESCENDANT_OR_SELF, AnyNodeTest.getInstance()));
                path = path.Substring(3);
            }
            string[] steps = path.Split('/');
            for (int i = 0; i < steps.Length; i++) {
                Expression step = compileStep(steps[i].Trim(), i == steps.Length - 1, xpath);
                result = result == null ? step : new SlashExpression(result, step);
            }
            return result;
        }

        private static Expression compileStep(string step, bool last, string xpath) {
            if (step == ".") {
                return new ContextItemExpression();
            }
            int axis = AxisInfo.CHILD;
            NodeKindTest kind = NodeKindTest.ELEMENT;
            if (last && (step.StartsWith("@") || step.StartsWith("attribute::"))) {
                axis = AxisInfo.ATTRIBUTE;
                kind = NodeKindTest.ATTRIBUTE;
                step = step.Substring(step.StartsWith("@") ? 1 : "attribute::".Length).Trim();
            } else if (step.StartsWith("child::")) {
                step = step.Substring("child::".Length).Trim();
            }
            if (!nameTest.IsMatch(step)) {
                throw new SchemaException("Invalid XPath \"" + xpath + "\" in a selector or field of an identity constraint");
            }
            return new AxisExpression(axis, step == "*" ? kind : new NameTest(kind, step));
        }
    }
}
