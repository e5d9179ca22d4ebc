/*
 * Compiles Saxon Copy and FixedElement instructions with ListingCompilerService and checks the
 * text of the generated listing for the calls, casts and branches each case should emit. The copy
 * helper wraps the shared content expression in a Copy that varies only in context item type,
 * namespace copying, schema type, validation mode and host language, and it compiles just the
 * process method. Each test matches expected fragments in sequence with Listing.inOrder. It then
 * uses Assert.DoesNotContain to show that a branch was left out, such as the validator lookup when
 * types are preserved or the runtime kind switch when the item kind is known statically.
 */
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using net.sf.saxon.value;
using Xunit;

public class CopyTests
{
	/// <summary>
	/// Every Copy in this class shares this content: a variable reference typed as zero or more
	/// nodes, so each listing shows it as an Expression.process call.
	/// </summary>
	private static readonly Expression content = new VariableReference(1, AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE);

	/// <summary>
	/// The defaults give the common case: namespaces copied, no schema type, STRIP validation and
	/// XSLT. The same language goes to both PackageData and compile so that the two agree, and the
	/// fourth Copy argument is always true here.
	/// </summary>
	private static string copy(ItemType contextItemType, bool copyNamespaces = true, SchemaType schemaType = null, int validation = Validation.STRIP, HostLanguage language = HostLanguage.XSLT)
	{
		Copy copy = new Copy(contextItemType, content, copyNamespaces, true, schemaType, validation, new PackageData(language));
		return ListingCompilerService.compile(copy, Expression.PROCESS_METHOD, language);
	}

	[Fact]
	public void DocumentIsCopiedThroughTheDocumentValidatorUnlessTypesArePreserved()
	{
		// Under STRIP the document is wrapped for validation: ParseOptions with a space-stripping
		// rule feed the document validator, and a ComplexContentOutputter receives the events. The
		// IFNONNULL test sets the system id from the node's base URI only when the outputter has
		// none. Unparsed entities are copied after startDocument and before the content is
		// processed.
		string listing = copy(NodeKindTest.DOCUMENT);
		Listing.inOrder(listing, "XPathContext.getContextItem", "NEW net/sf/saxon/lib/ParseOptions", "ParseOptions.setSpaceStrippingRule",
			"Configuration.prepareValidationReporting", "Configuration.getDocumentValidator", "NEW net/sf/saxon/event/ComplexContentOutputter",
			"Outputter.getSystemId", "IFNONNULL", "NodeInfo.getBaseURI", "Outputter.setSystemId", "Outputter.startDocument (I)V",
			"INVOKESTATIC net/sf/saxon/expr/instruct/Copy.copyUnparsedEntities", "Expression.process", "Outputter.endDocument ()V");
		// PRESERVE keeps the existing annotations, so no document validator is looked up at all.
		Assert.DoesNotContain("getDocumentValidator", copy(NodeKindTest.DOCUMENT, validation: Validation.PRESERVE));
	}

	[Fact]
	public void ElementCopiesAllNamespacesOrOnlyItsNamesBinding()
	{
		// When namespaces are copied, the name comes from NameOfNode.makeName. The element
		// validator is used only when it is not the same object as the current receiver
		// (IF_ACMPEQ). STRIP gives the Untyped annotation, and every namespace of the source node
		// is written after startElement.
		Listing.inOrder(copy(NodeKindTest.ELEMENT), "INVOKESTATIC net/sf/saxon/om/NameOfNode.makeName", "ParseOptions.setTopLevelElement",
			"Configuration.getElementValidator", "IF_ACMPEQ", "NEW net/sf/saxon/event/ComplexContentOutputter", "Outputter.setSystemId",
			"CHECKCAST net/sf/saxon/type/Untyped", "LDC 524288", "Outputter.startElement", "NodeInfo.getAllNamespaces", "Outputter.namespaces",
			"Expression.process", "Outputter.endElement");
		// With no namespace copying and PRESERVE, the annotation becomes AnyType and only the
		// binding of the element's own name is written. That write is skipped when the binding is
		// a default undeclaration, and the skip path discards what it left on the stack.
		string withoutNamespaces = copy(NodeKindTest.ELEMENT, copyNamespaces: false, validation: Validation.PRESERVE);
		Listing.inOrder(withoutNamespaces, "CHECKCAST net/sf/saxon/type/AnyType", "Outputter.startElement", "NodeName.getNamespaceBinding", "DUP",
			"NamespaceBinding.isDefaultUndeclaration ()Z", "IFNE L", "Outputter.namespaces", "GOTO", "POP2", "Expression.process");
		// Neither the validator lookup nor the full namespace list belongs in this form.
		Assert.DoesNotContain("getElementValidator", withoutNamespaces);
		Assert.DoesNotContain("getAllNamespaces", withoutNamespaces);
	}

	/// <summary>
	/// Each row gives a schema type, a validation mode, a host language and the fragments expected.
	/// A simple type validates the string content and throws, with the message, when
	/// validateContent returns a failure. A complex type or a namespace-sensitive type only
	/// produces a throw of XTTE1535 or XTTE1545. Under PRESERVE, an annotation that is not
	/// untypedAtomic and is namespace-sensitive leads to XTTE0950 in XSLT, while XQuery emits
	/// XQTY0086 instead.
	/// </summary>
	[Theory]
	[InlineData("string", Validation.STRIP, HostLanguage.XSLT, new[] { "INVOKEINTERFACE net/sf/saxon/type/SimpleType.validateContent", "IFNULL",
		"LDC \"Attribute being copied does not match the required type. \"", "SWAP", "java/lang/String.concat", "ValidationFailure.setMessage",
		"ValidationFailure.makeException", "ATHROW", "POP", "Outputter.attribute" })]
	[InlineData("anyType", Validation.STRIP, HostLanguage.XSLT, new[] { "Cannot validate an attribute against a complex type", "XTTE1535", "ATHROW" })]
	[InlineData("QName", Validation.STRIP, HostLanguage.XSLT, new[] { "namespace-sensitive (such as xs:QName)", "XTTE1545", "ATHROW" })]
	[InlineData(null, Validation.PRESERVE, HostLanguage.XSLT, new[] { "NodeInfo.getSchemaType", "GETSTATIC net/sf/saxon/type/BuiltInAtomicType.UNTYPED_ATOMIC",
		"java/lang/Object.equals (Ljava/lang/Object;)Z", "IFNE", "SimpleType.isNamespaceSensitive", "IFEQ", "XTTE0950", "ATHROW", "Outputter.attribute" })]
	[InlineData(null, Validation.PRESERVE, HostLanguage.XQUERY, new[] { "NodeInfo.getSchemaType", "XQTY0086" })]
	[InlineData(null, Validation.STRICT, HostLanguage.XSLT, new[] { "GETSTATIC net/sf/saxon/type/BuiltInAtomicType.UNTYPED_ATOMIC", "Item.getStringValueCS",
		"ASTORE", "POP", "NodeName.getStructuredQName", "ICONST_1", "Configuration.validateAttribute", "Outputter.attribute" })]
	public void AttributeIsValidatedAgainstItsTypeOrKeepsItsAnnotation(string type, int validation, HostLanguage language, string[] expected)
	{
		// Maps the row's name to a type. Null leaves the type empty, so the validation mode alone
		// decides the path.
		SchemaType schemaType = type == "string" ? BuiltInAtomicType.STRING : type == "QName" ? BuiltInAtomicType.QNAME : type == "anyType" ? AnyType.getInstance() : null;
		string listing = copy(NodeKindTest.ATTRIBUTE, schemaType: schemaType, validation: validation, language: language);
		Listing.inOrder(listing, expected);
		// Only the typeless STRICT row may call Configuration.validateAttribute. The "string" row,
		// for example, validates against its type directly and must not contain that call.
		Assert.Equal(type == null && validation == Validation.STRICT, listing.Contains("validateAttribute"));
	}

	[Theory]
	[InlineData("text", "NodeInfo", "Outputter.characters (Ljava/lang/CharSequence;Lnet/sf/saxon/s9api/Location;I)V")]
	[InlineData("comment", "NodeInfo", "Outputter.comment (Ljava/lang/CharSequence;Lnet/sf/saxon/s9api/Location;I)V")]
	[InlineData("pi", "NodeInfo.getDisplayName", "Outputter.processingInstruction (Ljava/lang/String;Ljava/lang/CharSequence;Lnet/sf/saxon/s9api/Location;I)V")]
	[InlineData("namespace", "NodeInfo.getLocalPart", "Outputter.namespace (Ljava/lang/String;Ljava/lang/String;I)V")]
	[InlineData("atomic", "ALOAD", "Outputter.append (Lnet/sf/saxon/om/Item;Lnet/sf/saxon/s9api/Location;I)V")]
	[InlineData("function", "ALOAD", "Outputter.append (Lnet/sf/saxon/om/Item;Lnet/sf/saxon/s9api/Location;I)V")]
	public void EachOtherKindOfItemIsWrittenAsItsEvent(string kind, string read, string write)
	{
		// Each kind maps to a static item type, with atomic standing for xs:string and function
		// for any function type.
		ItemType type = kind == "text" ? NodeKindTest.TEXT : kind == "comment" ? NodeKindTest.COMMENT : kind == "pi" ? NodeKindTest.PROCESSING_INSTRUCTION :
			kind == "namespace" ? NodeKindTest.NAMESPACE : kind == "atomic" ? BuiltInAtomicType.STRING : (ItemType)AnyFunctionType.getInstance();
		string listing = copy(type);
		// The context item is read and the needed value fetched from it: the display name for a
		// processing instruction, the local part for a namespace, or the item itself for atomic
		// and function items. That value is then written with the matching outputter event.
		Listing.inOrder(listing, "XPathContext.getContextItem", read, write);
		// Because the kind is known statically, neither an instanceof test nor a switch on node
		// kind is emitted.
		Assert.DoesNotContain("INSTANCEOF", listing);
		Assert.DoesNotContain("TABLESWITCH", listing);
	}

	[Fact]
	public void AnyItemIsTestedForANodeThenSwitchedOnItsKind()
	{
		// For any item, a non-node goes straight to Outputter.append. A node is switched on
		// getNodeKind, with one case per listed value plus a default. The case bodies emit
		// element, attribute, text, processing-instruction, comment, document and namespace events
		// in that order.
		string listing = copy(AnyItemType.getInstance());
		Listing.inOrder(listing, "INSTANCEOF net/sf/saxon/om/NodeInfo", "IFNE", "Outputter.append", "GOTO", "NodeInfo.getNodeKind ()I", "TABLESWITCH",
			"1: L", "2: L", "3: L", "4: L", "7: L", "8: L", "9: L", "13: L", "default: L",
			"Outputter.startElement", "Outputter.attribute", "Outputter.characters", "Outputter.processingInstruction", "Outputter.comment",
			"Outputter.startDocument", "Outputter.namespace (");
		// An item typed as any node is already known to be a node, so the instanceof test
		// disappears.
		Assert.DoesNotContain("INSTANCEOF", copy(AnyNodeTest.getInstance()));
	}

	/// <summary>
	/// Builds an element named p:e in urn:p that declares the p binding. The validation value
	/// chooses the annotation path, and baseURI may be null.
	/// </summary>
	private static FixedElement element(Expression elementContent, int validation, string baseURI)
	{
		NamespaceMap namespaces = new NamespaceMap(new NamespaceBinding("p", "urn:p"));
		return new FixedElement(new FingerprintedQName("p", "urn:p", "e"), namespaces, elementContent, false, false, null, validation, baseURI);
	}

	[Fact]
	public void FixedElementIsStartedWithItsNameTypeAndNamespacesAroundItsContent()
	{
		// With STRIP and a base URI, the element validator is used only when it differs from the
		// receiver. The literal base URI is set only when the receiver has no system id, and the
		// declared prefix and URI are written as literals after startElement.
		string listing = ListingCompilerService.compile(element(content, Validation.STRIP, "http://base/"), Expression.PROCESS_METHOD);
		Listing.inOrder(listing, "CHECKCAST net/sf/saxon/om/FingerprintedQName", "NodeName.getStructuredQName", "Configuration.getElementValidator",
			"IF_ACMPEQ", "Receiver.getSystemId", "IFNONNULL", "LDC \"http://base/\"", "Receiver.setSystemId", "CHECKCAST net/sf/saxon/type/Untyped",
			"LDC 65664", "Outputter.startElement", "LDC \"p\"", "LDC \"urn:p\"", "Outputter.namespace", "Expression.process", "Outputter.endElement");
		// Empty-sequence content with PRESERVE and a null base URI keeps start, namespace and end,
		// but drops the validator, all system id handling and the content's process call.
		string preserved = ListingCompilerService.compile(element(new Literal(EmptySequence.getInstance()), Validation.PRESERVE, null), Expression.PROCESS_METHOD);
		Listing.inOrder(preserved, "CHECKCAST net/sf/saxon/type/AnyType", "Outputter.startElement", "Outputter.namespace", "Outputter.endElement");
		Assert.DoesNotContain("getElementValidator", preserved);
		Assert.DoesNotContain("SystemId", preserved);
		Assert.DoesNotContain("Expression.process", preserved);
	}

	[Fact]
	public void FixedElementIsCollectedForAnIteratorOrAnItem()
	{
		// In both the evaluate and iterate forms, the element is pushed into a sequence outputter
		// allocated from the controller. The host language is set on its pipeline, a
		// ComplexContentOutputter wraps it, and the collector is closed at the end.
		string listing = ListingCompilerService.compile(element(content, Validation.PRESERVE, null), Expression.EVALUATE_METHOD | Expression.ITERATE_METHOD);
		string[] collect = { "XPathContext.getController", "Controller.allocateSequenceOutputter", "SequenceCollector.getPipelineConfiguration",
			"CHECKCAST net/sf/saxon/s9api/HostLanguage", "PipelineConfiguration.setHostLanguage", "NEW net/sf/saxon/event/ComplexContentOutputter",
			"ComplexContentOutputter.<init> (Lnet/sf/saxon/event/Receiver;)V", "Outputter.startElement", "Outputter.endElement", "SequenceCollector.close ()V" };
		Listing.inOrder(Listing.method(listing, "evaluateItem"), collect);
		// evaluateItem returns the collector's first item, which is the single element built.
		Listing.inOrder(Listing.method(listing, "evaluateItem"), "SequenceCollector.getFirstItem ()Lnet/sf/saxon/om/Item;", "ARETURN");
		Listing.inOrder(Listing.method(listing, "iterate"), collect);
		// iterate returns an iterator over the collected sequence instead.
		Listing.inOrder(Listing.method(listing, "iterate"), "SequenceCollector.iterate ()Lnet/sf/saxon/om/SequenceIterator;", "ARETURN");
	}
}
