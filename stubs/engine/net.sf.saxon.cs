// Stand-in for the host engine's package net.sf.saxon: its configuration and controller.
using System.Collections.Generic;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.type;

namespace net.sf.saxon
{
	public class Configuration
	{
		private readonly TypeHierarchy typeHierarchy = new TypeHierarchy();
		private readonly ConversionRules conversionRules = new ConversionRules();
		private readonly Dictionary<Feature, object> properties = new Dictionary<Feature, object>();

		public virtual TypeHierarchy getTypeHierarchy() { return typeHierarchy; }
		public virtual ConversionRules getConversionRules() { return conversionRules; }

		/// <summary>The value set for a feature, or null.</summary>
		public virtual object getConfigurationProperty(Feature feature)
		{
			// Gives null for a feature never set, whereas Saxon's configuration returns the
			// feature's default value.
			return properties.TryGetValue(feature, out object value) ? value : null;
		}

		public virtual void setConfigurationProperty(Feature feature, object value) { properties[feature] = value; }

		public virtual Receiver getElementValidator(Receiver receiver, ParseOptions options, s9api.Location location) => throw Host.evaluates("getElementValidator");
		public virtual Receiver getDocumentValidator(Receiver receiver, string systemId, ParseOptions options, s9api.Location location) => throw Host.evaluates("getDocumentValidator");
		public virtual void prepareValidationReporting(XPathContext context, ParseOptions options) => throw Host.evaluates("prepareValidationReporting");
		public virtual SimpleType validateAttribute(StructuredQName name, java.lang.CharSequence value, int validation) => throw Host.evaluates("validateAttribute");
		public virtual Sequence makeClosure(Expression expression, int referenceCount, XPathContext context) => throw Host.evaluates("makeClosure");
	}

	public class Controller
	{
		private readonly Configuration configuration;

		public Controller(Configuration configuration) { this.configuration = configuration; }

		public virtual Configuration getConfiguration() { return configuration; }
		public virtual SequenceCollector allocateSequenceOutputter() { return new SequenceCollector(new PipelineConfiguration()); }
		/// <summary>
		/// Throws here, whereas Saxon's controller answers whether tracing is active.
		/// </summary>
		public virtual bool isTracing() => throw Host.evaluates("isTracing");
		public virtual TraceListener getTraceListener() => throw Host.evaluates("getTraceListener");
	}
}
