/*
 * Declares the configuration section that holds two lists, the accepted issuers and the accepted
 * audiences. Each list is a collection of add elements keyed by their stringoruri attribute.
 */
using System.Configuration;

namespace Multi_SegmentRESTLibrary
{
    /// <summary>
    /// The "stsconfiguration" section of the host's configuration file:
    /// &lt;stsconfiguration&gt;
    ///   &lt;validissuers&gt;&lt;add stringoruri="CN=..." /&gt;&lt;/validissuers&gt;
    ///   &lt;validaudiences&gt;&lt;add stringoruri="http://host:port/MultiSegmentRESTLibrary" /&gt;&lt;/validaudiences&gt;
    /// &lt;/stsconfiguration&gt;
    /// </summary>
    public class STSConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Binds the validissuers element. The indexer returns the collection the framework built
        /// from it, which is an empty collection when the element is absent.
        /// </summary>
        [ConfigurationProperty("validissuers")]
        public ClaimElementCollection ValidIssuers
        {
            get { return (ClaimElementCollection)this["validissuers"]; }
        }

        [ConfigurationProperty("validaudiences")]
        public ClaimElementCollection ValidAudiences
        {
            get { return (ClaimElementCollection)this["validaudiences"]; }
        }
    }

    /// <summary>One issuer or audience: an "add" element with the attribute stringoruri.</summary>
    public class ClaimElement : ConfigurationElement
    {
        /// <summary>
        /// IsKey makes this attribute the identity of the element. IsRequired makes an add element
        /// that lacks it a configuration error when the section loads.
        /// </summary>
        [ConfigurationProperty("stringoruri", IsRequired = true, IsKey = true)]
        public string StringOrUri
        {
            get { return (string)this["stringoruri"]; }
            set { this["stringoruri"] = value; }
        }
    }

    public class ClaimElementCollection : ConfigurationElementCollection
    {
        /// <summary>
        /// The framework calls this for each add element it reads, then fills the new element's
        /// attributes from the XML.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return new ClaimElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Uses the stringoruri text as the element's key, the value the collection matches on
            // for add, remove and lookup.
            return ((ClaimElement)element).StringOrUri;
        }
    }
}
