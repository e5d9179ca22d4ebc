/*
 * Identity-constraint selector that only stores the XPath passed to its constructor through the
 * inherited setXPath; its constructor is declared as able to throw SchemaException.
 */
namespace com.weldelia.ee.schema {
    public class IdentitySelector : FieldOrSelector {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.ThrowsAttribute(new string[] { "net.sf.saxon.type.SchemaException" })]
        [IKVM.Attributes.LineNumberTableAttribute(new byte[] { (byte)159, (byte)160, (byte)104, (byte)105
        })]
        public IdentitySelector(string xpath) {
            setXPath(xpath);
        }
        
    }
}
