// Stand-in for the host engine's package net.sf.saxon.event: the push pipeline. Building
// elements and documents from events is the engine's work; the stand-in's outputters keep
// their system id, and a SequenceCollector collects appended items.
using System.Collections.Generic;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.type;

namespace net.sf.saxon.@event
{
	public interface Receiver
	{
		string getSystemId();
		void setSystemId(string systemId);
	}

	public class PipelineConfiguration
	{
		private HostLanguage hostLanguage;

		public virtual void setHostLanguage(HostLanguage language) { hostLanguage = language; }
	}

	/// <summary>Receives the events that build a result: elements, attributes, text and items.</summary>
	public abstract class Outputter : Receiver
	{
		private string systemId;

		public virtual string getSystemId() { return systemId; }
		public virtual void setSystemId(string systemId) { this.systemId = systemId; }
		public virtual bool usesTypeAnnotations() => throw Host.evaluates("usesTypeAnnotations");

		public virtual void startDocument(int properties) => throw Host.evaluates("startDocument");
		public virtual void endDocument() => throw Host.evaluates("endDocument");
		public virtual void startElement(NodeName name, SchemaType type, Location location, int properties) => throw Host.evaluates("startElement");
		public virtual void endElement() => throw Host.evaluates("endElement");
		public virtual void attribute(NodeName name, SimpleType type, java.lang.CharSequence value, Location location, int properties) => throw Host.evaluates("attribute");
		public virtual void @namespace(string prefix, string uri, int properties) => throw Host.evaluates("namespace");
		public virtual void namespaces(NamespaceBindingSet bindings, int properties) => throw Host.evaluates("namespaces");
		public virtual void characters(java.lang.CharSequence chars, Location location, int properties) => throw Host.evaluates("characters");
		public virtual void comment(java.lang.CharSequence content, Location location, int properties) => throw Host.evaluates("comment");
		public virtual void processingInstruction(string name, java.lang.CharSequence data, Location location, int properties) => throw Host.evaluates("processingInstruction");
		public virtual void append(Item item, Location location, int properties) => throw Host.evaluates("append");
	}

	/// <summary>Assembles element content for the receiver it wraps.</summary>
	public class ComplexContentOutputter : Outputter
	{
		private readonly Receiver next;

		public ComplexContentOutputter(Receiver next) { this.next = next; }
	}

	/// <summary>Turns events into the calls of a tree builder.</summary>
	public class TreeReceiver : Outputter
	{
		private readonly Receiver next;

		public TreeReceiver(Receiver next) { this.next = next; }
	}

	/// <summary>Collects the items appended to it.</summary>
	public class SequenceCollector : Outputter
	{
		private readonly PipelineConfiguration pipe;
		private readonly List<Item> items = new List<Item>();

		public SequenceCollector(PipelineConfiguration pipe) { this.pipe = pipe; }

		public virtual PipelineConfiguration getPipelineConfiguration() { return pipe; }
		public override void append(Item item, Location location, int properties) { items.Add(item); }
		public virtual void close() { }
		public virtual GroundedValue getSequence() { return iterate().materialize(); }
		public virtual SequenceIterator iterate() { return new tree.iter.ListIterator(items); }
		public virtual Item getFirstItem() { return items.Count == 0 ? null : items[0]; }
	}
}
