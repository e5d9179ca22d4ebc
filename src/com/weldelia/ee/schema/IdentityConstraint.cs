namespace com.weldelia.ee.schema {
    /// <summary>
    /// An identity constraint of XML Schema: a key, a unique constraint or a key reference.
    /// </summary>
    public abstract class IdentityConstraint {
        /// <summary>
        /// The kind of constraint, such as "key".
        /// </summary>
        public abstract string getConstraintCategory();
    }
}
