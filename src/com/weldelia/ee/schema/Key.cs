/*
 * Identity constraint whose category string is "key"; it adds no state and takes everything else
 * from IdentityConstraint.
 */
namespace com.weldelia.ee.schema {
    public class Key : IdentityConstraint {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [IKVM.Attributes.LineNumberTableAttribute((ushort)8)]
        public Key() {
        }
        
        public override string getConstraintCategory() {
            return "key";
        }
        
    }
}
