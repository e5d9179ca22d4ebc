/*
 * Generates bytecode that evaluates an expression by first compiling it to a SequenceIterator and
 * then adapting that iterator to other result forms: its first item, each item pushed to the
 * current outputter, or its effective boolean value. Every method starts with compileToIterator,
 * which leaves the iterator on the operand stack, and then emits code that pulls items with next()
 * until it returns null. The generated methods keep the iterator, and in the boolean case the
 * first item, in allocated locals that they release at the end. compileToBoolean chooses at
 * compile time, from the static item type and cardinality, which runtime tests to emit.
 */
using com.weldelia.ee.bytecode;
using com.weldelia.ee.bytecode.util;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.type;
using net.sf.saxon.value;

namespace com.weldelia.ee.bytecode
{
    /// <summary>
    /// ToIteratorCompiler is the superclass of ExpressionCompilers that evaluate an expression
    /// by returning its value as a SequenceIterator. This includes all ExpressionCompilers that are evaluators for
    /// expressions of sequence type
    /// </summary>
    public abstract class ToIteratorCompiler : ExpressionCompiler
    {
        public ToIteratorCompiler()
        {
        }
        /// <summary>
        /// Compile an expression of arbitrary cardinality, leaving its first item (or null if it is empty) on the stack
        /// </summary>
        public override void compileToItem(CompilerService compiler, net.sf.saxon.expr.Expression expression)
        {
            com.weldelia.ee.bytecode.util.Generator g = compiler.getCurrentGenerator();
            compiler.compileToIterator(expression);
            // next() consumes the iterator on the stack and leaves its first item, or null for an
            // empty sequence; the remaining items are never read.
            g.invokeInstanceMethod(typeof(net.sf.saxon.om.SequenceIterator), "next", new java.lang.Class[0]);
        }
        /// <summary>
        /// Compile an expression of arbitrary cardinality, appending each item of the result to the current outputter
        /// </summary>
        public override void compileToPush(CompilerService compiler, net.sf.saxon.expr.Expression expression)
        {
            var generator = compiler.getCurrentGenerator();
            var currentMethod = compiler.getCurrentMethod();
            visitAnnotation(compiler, "ToIteratorCompilerPush");
            compileToIterator(compiler, expression);
            // The iterator is kept in a local so that each pass of the loop can reload it, since
            // nothing stays on the stack across iterations.
            int iloc = currentMethod.allocateLocal(typeof(net.sf.saxon.om.SequenceIterator));
            generator.storeLocal(iloc);
            var doneToIter = currentMethod.newLabel("doneToItr");
            var loop = currentMethod.placeNewLabel("loop");
            generator.loadLocal(iloc);
            generator.invokeInstanceMethod(typeof(net.sf.saxon.om.SequenceIterator), "next", new java.lang.Class[0]);
            // The item is duplicated so one copy is consumed by the null test and the other
            // remains to be appended.
            generator.dup();
            // At the end of the sequence the jump leaves the duplicated null on the stack, and
            // that null is popped after the done label.
            generator.ifNull(doneToIter.label());
            compiler.generateGetOutputter();
            // The swap puts the outputter below the item, giving the receiver-then-argument order
            // that append expects.
            generator.swap();
            // This pushes the Location argument of append, taken from the expression.
            allocateStatic(compiler, expression.getLocation());
            generator.push(524288);
            generator.invokeInstanceMethod(typeof(net.sf.saxon.@event.Outputter), "append", new java.lang.Class[] { typeof(net.sf.saxon.om.Item), typeof(net.sf.saxon.s9api.Location), java.lang.Integer.TYPE });
            generator.goTo(loop);
            currentMethod.placeLabel(doneToIter);
            // This removes the null left by dup when next() reported the end of the sequence.
            generator.pop();
            currentMethod.releaseLocal(iloc);
        }
        /// <summary>
        /// Compile an expression of arbitrary cardinality, returning the EBV
        /// </summary>
        public override void compileToBoolean(CompilerService compiler, net.sf.saxon.expr.Expression expression)
        {
            var generator = compiler.getCurrentGenerator();
            var currentMethod = compiler.getCurrentMethod();
            var th = compiler.getConfiguration().getTypeHierarchy();

            // labels
            var endToIterB = currentMethod.newLabel("endToIterB");
            var checkNoMoreItems = currentMethod.newLabel("checkNoMoreItems");
            var error = currentMethod.newLabel("error"); var @false = currentMethod.newLabel("false");
            // This flag is set by any branch that jumps to checkNoMoreItems, and only then is that
            // label placed and the trailing-item test generated.
            int checknoMoreItemsNeeded = 0;

            // get the iterator stored in a local
            visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(" + expression + ")");
            compileToIterator(compiler, expression);
            int iteratorLoc = currentMethod.allocateLocal(typeof(net.sf.saxon.om.SequenceIterator));
            // dup leaves one iterator copy for the immediate next() call and stores the other so
            // that checkNoMoreItems can read a second item later.
            generator.dup();
            generator.storeLocal(iteratorLoc);
            generator.invokeInstanceMethod(typeof(net.sf.saxon.om.SequenceIterator), "next", new java.lang.Class[0]);
            int firstItemLoc = currentMethod.allocateLocal(typeof(net.sf.saxon.om.SequenceIterator));
            // The first item is held in a local because each type test below reloads it.
            generator.storeLocal(firstItemLoc);
            // The empty test is emitted only when the static cardinality allows zero items;
            // otherwise the first item is assumed non-null.
            if (Cardinality.allowsZero(expression.getCardinality()))
            {
                visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): test if empty");
                // test if empty
                var notEmptySequence = currentMethod.newLabel("notEmptySequence");
                generator.loadLocal(firstItemLoc);
                generator.ifNonNull(notEmptySequence.label());
                generator.push(false);
                generator.goTo(endToIterB);
                currentMethod.placeLabel(notEmptySequence);
            }
            // See if it's a boolean singleton
            if (th.relationship(expression.getItemType(), BuiltInAtomicType.BOOLEAN) != Affinity.DISJOINT)
            {
                // Each type test is generated only when the static item type overlaps the tested
                // type, and a runtime mismatch jumps to the label placed at the end of the block
                // so that the next test runs.
                visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): test boolean value");
                // test if it's a boolean
                generator.loadLocal(firstItemLoc);
                var notBoolean = currentMethod.newLabel("notBoolean");
                generator.ifNotInstance(typeof(net.sf.saxon.value.BooleanValue), notBoolean);
                generator.loadLocal(firstItemLoc);
                generator.checkClass(typeof(net.sf.saxon.value.BooleanValue));
                generator.invokeInstanceMethod(typeof(net.sf.saxon.value.BooleanValue), "getBooleanValue", new java.lang.Class[0]);
                // With a many-item cardinality the boolean goes to checkNoMoreItems, so (true(),
                // true()) raises FORG0006 instead of yielding true.
                if (Cardinality.allowsMany(expression.getCardinality()))
                {
                    checknoMoreItemsNeeded = 1;
                    generator.goTo(checkNoMoreItems);
                }
                else
                {
                    generator.goTo(endToIterB);
                }
                currentMethod.placeLabel(notBoolean);
            }
            // See if it's a numeric singleton
            if (th.relationship(expression.getItemType(), NumericType.getInstance()) != Affinity.DISJOINT)
            {
                visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): test numeric value");
                // test if it's numeric
                generator.loadLocal(firstItemLoc);
                var notNumeric = currentMethod.newLabel("notNumeric");
                generator.ifNotInstance(typeof(net.sf.saxon.value.NumericValue), notNumeric);
                // The NaN test is emitted only when the static type may include double or float,
                // and a NaN value yields false.
                if (th.relationship(expression.getItemType(), BuiltInAtomicType.DOUBLE) != Affinity.DISJOINT ||
                th.relationship(expression.getItemType(), BuiltInAtomicType.FLOAT) != Affinity.DISJOINT)
                {
                    visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): test for NaN");
                    generator.loadLocal(firstItemLoc);
                    generator.checkClass(typeof(net.sf.saxon.value.AtomicValue));
                    generator.invokeInstanceMethod(typeof(net.sf.saxon.value.AtomicValue), "isNaN", new java.lang.Class[0]);
                    var notNaN = currentMethod.newLabel("notNaN");
                    generator.ifFalse(notNaN);
                    generator.push(false);
                    if (Cardinality.allowsMany(expression.getCardinality()))
                    {
                        checknoMoreItemsNeeded = 1;
                        generator.goTo(checkNoMoreItems);
                    }
                    else
                    {
                        generator.goTo(endToIterB);
                    }
                    currentMethod.placeLabel(notNaN);
                }
                generator.loadLocal(firstItemLoc);
                generator.checkClass(typeof(net.sf.saxon.value.NumericValue));
                // compareTo(0L) returns zero for a numeric zero, so 0.0 yields false and 3 yields
                // true after the comparison below.
                generator.push(0L);
                generator.invokeInstanceMethod(typeof(net.sf.saxon.value.NumericValue), "compareTo", new java.lang.Class[] { java.lang.Long.TYPE });
                var numericZero = currentMethod.newLabel("numericZero");
                // An equal-to-zero comparison result jumps to numericZero, which pushes false; any
                // other result falls through to push true.
                generator.ifZCmp(org.objectweb.asm.commons.GeneratorAdapter.EQ, numericZero.label());
                generator.push(true);
                if (Cardinality.allowsMany(expression.getCardinality()))
                {
                    checknoMoreItemsNeeded = 1;
                    generator.goTo(checkNoMoreItems);
                }
                else
                {
                    generator.goTo(endToIterB);
                }
                currentMethod.placeLabel(numericZero);
                generator.push(false);
                if (Cardinality.allowsMany(expression.getCardinality()))
                {
                    checknoMoreItemsNeeded = 1;
                    generator.goTo(checkNoMoreItems);
                }
                else
                {
                    generator.goTo(endToIterB);
                }
                currentMethod.placeLabel(notNumeric);
            }
            // See if it's a string like singleton
            if (th.relationship(expression.getItemType(), BuiltInAtomicType.STRING) != Affinity.DISJOINT ||
            th.relationship(expression.getItemType(), BuiltInAtomicType.ANY_URI) != Affinity.DISJOINT ||
            th.relationship(expression.getItemType(), BuiltInAtomicType.UNTYPED_ATOMIC) != Affinity.DISJOINT)
            {
                visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): test string value");
                // test if it's a string
                generator.loadLocal(firstItemLoc);
                var notString = currentMethod.newLabel("notString");
                generator.ifNotInstance(typeof(net.sf.saxon.value.StringValue), notString);
                generator.loadLocal(firstItemLoc);
                generator.checkClass(typeof(net.sf.saxon.value.StringValue));
                generator.invokeInstanceMethod(typeof(net.sf.saxon.value.StringValue), "isZeroLength", new java.lang.Class[0]);
                // Inverting isZeroLength makes "" false and "a" true.
                generator.not();
                if (Cardinality.allowsMany(expression.getCardinality()))
                {
                    checknoMoreItemsNeeded = 1;
                    generator.goTo(checkNoMoreItems);
                }
                else
                {
                    generator.goTo(endToIterB);
                }
                currentMethod.placeLabel(notString);
            }
            // See if it's a node singleton
            Affinity aff = th.relationship(expression.getItemType(), net.sf.saxon.pattern.AnyNodeTest.getInstance());
            // When every item is statically a node, the first item (already known to be non-null)
            // decides the result as true, and no check for more items is made.
            if (aff == Affinity.SAME_TYPE || aff == Affinity.SUBSUMED_BY)
            {
                visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): node exists");
                generator.push(true);
                generator.goTo(endToIterB);
            }
            else if (aff != Affinity.DISJOINT)
            {
                visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): test node existence");
                // see if it is a node
                generator.loadLocal(firstItemLoc);
                // When the type only overlaps node types, an item reaching here has failed every
                // atomic test generated above, so a non-node item raises the error.
                generator.ifNotInstance(typeof(net.sf.saxon.om.NodeInfo), error);
                generator.push(true);
                generator.goTo(endToIterB);
            }
            else
            {
                // With a type disjoint from nodes, any item that reaches this point has failed all
                // the atomic tests, so it goes straight to the error.
                generator.goTo(error);
            }
            if (checknoMoreItemsNeeded != 0)
            {
                visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): check no more items");
                // final check to see if there are more items
                currentMethod.placeLabel(checkNoMoreItems);
                // A second call to next() on the stored iterator checks whether a second item
                // exists; null means exactly one item, and the jump keeps the computed boolean on
                // the stack.
                generator.loadLocal(iteratorLoc);
                generator.invokeInstanceMethod(typeof(net.sf.saxon.om.SequenceIterator), "next", new java.lang.Class[0]);
                generator.ifNull(endToIterB.label());
                // A second item was found, so it is popped and control falls into the error code,
                // because an atomic first item with further items has no effective boolean value.
                generator.pop();
            }
            // Control reaches this label when the first item matches no generated test, or,
            // through the fall-through above, when a sequence starting with an atomic value has
            // more than one item; both raise FORG0006.
            currentMethod.placeLabel(error);
            compiler.generateDynamicError("Effective boolean value is not defined", "FORG0006",
            expression.getLocation(), false);
            currentMethod.placeLabel(@false);
            generator.push(false);
            visitAnnotation(compiler, "ToIteratorCompiler.compileToBoolean(): return");
            // Every successful path arrives here with a single boolean on the stack.
            currentMethod.placeLabel(endToIterB);
            // Both locals are released only after all the branches that read them have been
            // generated.
            currentMethod.releaseLocal(iteratorLoc);
            currentMethod.releaseLocal(firstItemLoc);
        }
    }
}
