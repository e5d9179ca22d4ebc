/*
 * Holds one field of an identity constraint: the constructor stores its XPath through the
 * inherited setXPath, and paired accessors set and read back a built-in atomic base type, a
 * list-valued flag and an ascending flag. getCardinality simplifies, type-checks and optimizes the
 * inherited select expression, stores the result back, and returns that expression's cardinality.
 */
namespace com.weldelia.ee.schema {
    public class IdentityField : FieldOrSelector {
        private net.sf.saxon.type.BuiltInAtomicType builtInBaseType;
        private bool listValued;
        private bool ascending;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.ThrowsAttribute(new string[] { "net.sf.saxon.trans.XPathException" })]
        [IKVM.Attributes.LineNumberTableAttribute(new byte[] { (byte)11, (byte)110, (byte)103, (byte)106
        })]
        public virtual int getCardinality(net.sf.saxon.expr.parser.ExpressionVisitor visitor, net.sf.saxon.expr.parser.ContextItemStaticInfo contextItemType) {
            // The steps run in this order and the result replaces selectExpression, so later users
            // of the field see the optimized expression rather than the parsed one.
            selectExpression = selectExpression.simplify().typeCheck(visitor, contextItemType).optimize
            (visitor, contextItemType);
            return selectExpression.getCardinality();
        }
        /// <summary>
        /// The base type and list flag are always set in the same call.
        /// </summary>
        public virtual void setBuiltInBaseType(net.sf.saxon.type.BuiltInAtomicType builtInBaseType, bool listValued) {
            this.builtInBaseType = builtInBaseType;
            this.listValued = listValued;
        }
        public virtual net.sf.saxon.type.BuiltInAtomicType getBuiltInBaseType() {
            return builtInBaseType;
        }
        public virtual bool isListValued() {
            return listValued;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.LineNumberTableAttribute(new byte[] { (byte)159, (byte)166, (byte)104, (byte)105
        })]
        public IdentityField(string xpath) {
            setXPath(xpath);
        }
        /// <summary>
        /// Until this is called, the field reads as not ascending.
        /// </summary>
        public virtual void setAscending(bool upwards) {
            ascending = upwards;
        }
        public virtual bool isAscending() {
            return ascending;
        }
        
    }
}
