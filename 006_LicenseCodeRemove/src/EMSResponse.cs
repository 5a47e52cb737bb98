/*
 * Models the nested response of the entitlement service as plain property bags. EMSResponse is the
 * root: it carries status text and ids, plus an optional entitlement and groupActivation. An
 * entitlement lists lineItems, and each lineItem reaches products, suites, enforcement and
 * licensing attributes. An activation inside a groupActivation points back to a lineItem. Every
 * leaf value, including dates, quantities and yes/no flags, is kept as a string, so callers must
 * parse them. Only lineItem adds logic: two read-only properties that turn its raw fields into
 * display text.
 */
namespace Obnofen.SoftwareLicenseUtility
{
    /// <summary>
    /// Reference properties start as null, so entitlement and groupActivation stay null unless
    /// something assigns them; check them before descending.
    /// </summary>
    public class EMSResponse
    {
        public string stat {get;set;}
        public string sessionId {get;set;}
        public string lineItemId { get;set;}
        public string entId { get; set; }
        public string desc{get;set;}
        public string code{get;set;}
        public entitlement entitlement {get;set;}
        public groupActivation groupActivation {get;set;}
        public string rid { get; set; }
        public string permissionTicket { get; set; }
    }

    /// <summary>
    /// License strings appear at two levels: once for the whole group here, and once per activation
    /// in activations.
    /// </summary>
    public class groupActivation
    {
        public activation[] activations {get;set;}
        public string groupActivationId { get; set; }
        public string licenseString { get; set; }
        public lineItemLicensingAttribute[] lineItemLicensingAttributes {get;set;}
    }

    /// <summary>
    /// Like the rest, quantity and activationDate are strings; lineItem links the activation back
    /// to its line item.
    /// </summary>
    public class activation
    {
        public activationAttribute[] activationAttributes {get;set;}
        public string activationDate { get; set; }
        public string activationId { get; set; }
        public string activationState { get; set; }
        public string activationType { get; set; }
        public string aid { get; set; }
        public string groupActivationId { get; set; }
        public string licenseString { get; set; }
        public lineItem lineItem {get;set;}
        public string quantity { get; set; }
    }

    public class activationAttribute
    {
        public attribute attribute {get;set;}
        public itemFeatureLicenseModel itemFeatureLicenseModel {get;set;}
    }

    public class channelPartner
    {
        public string channelPartnerId { get; set; }
        public string channelPartnerName { get; set; }
    }

    public class contact
    {
        public string contactEmailId { get; set; }
        public string contactId { get; set; }
    }

    public class customer
    {
        public string customerId { get; set; }
        public string customerName { get; set; }
    }

    /// <summary>
    /// entitlement and lineItem refer to each other's types, so a lineItem can carry its parent
    /// entitlement and that entitlement its lineItems again; the types alone allow nesting of any
    /// depth.
    /// </summary>
    public class entitlement
    {
        public string activationAllowed { get; set; }
        public channelPartner channelPartner {get;set;}
        public contact contact {get;set;}
        public customer customer {get;set;}
        public string eid { get; set; }
        public string endDate { get; set; }
        public string entId { get; set; }
        public lineItem[] lineItems {get;set;}
        public string refId1 { get; set; }
        public string refId2 { get; set; }
        public string revokeAllowed { get; set; }
        public string startDate { get; set; }
        public string state { get; set; }
        public string status { get; set; }
        public string test { get; set; }
        public string userRegistration { get; set; }
    }

    public class lineItem
    {
        public string activationAllowed { get; set; }
        public string allowLogin { get; set; }
        public string allowOverride { get; set; }
        public string endDate { get; set; }
        public enforcement enforcement {get;set;}
        public entitlement entitlement {get;set;}
        public itemProduct itemProduct {get;set;}
        public string customBelongsToAID { get; set; }
        public itemSuite itemSuite {get;set;}
        public string licenseType { get; set; }
        public string lineItemId { get; set; }
        public lineItemLicensingAttribute[] lineItemLicensingAttributes {get;set;}
        public string lineItemName { get; set; }
        public string lineItemVersion { get; set; }
        /// <summary>
        /// Maps the raw licenseType code to a label: "1" gives Standalone, "2" gives Network, and
        /// any other value, including null or empty, gives Unknown. The match is exact, so " 1" or
        /// "01" also yield Unknown.
        /// </summary>
        public string customLicenseType { get { 
                switch (licenseType)
                {
                    case "1":
                        return "Standalone";
                    case "2":
                        return "Network";
                    default:
                        return "Unknown";       
                }
            } 
        }
        /// <summary>
        /// Builds a one-line label from name, version and the mapped type; for example, name
        /// "Base", version "3.1" and licenseType "2" give "Base 3.1 (Network)". A null name or
        /// version is concatenated as empty text, which leaves a leading or doubled space rather
        /// than throwing.
        /// </summary>
        public string customCombinedInfo 
        { 
            get
            {
                return lineItemName + " " + lineItemVersion + " (" +customLicenseType+ ")";
            }
        }
        public string productKey { get; set; }
        public string quantity { get; set; }
        public string quantityUnlimited { get; set; }
        public string remainingQuantity { get; set; }
        public string startDate { get; set; }
        public string state { get; set; }
        public string status { get; set; }
        public string type { get; set; }
    }

    public class lineItemLicensingAttribute
    {
        public associatedAttribute associatedAttribute {get;set;}
        public attribute attribute {get;set;}
    }

    public class attribute
    {
        public string attributeId { get; set; }
        public string attributeName { get; set; }
        public string attributeValue { get; set; }
        public string groupName { get; set; }
        public string readOnly { get; set; }
        public string subGroupName { get; set; }
    }

    /// <summary>
    /// Has the same six fields as attribute, plus the null marker below.
    /// </summary>
    public class associatedAttribute
    {
        public string attributeId { get; set; }
        public string attributeName { get; set; }
        public string attributeValue { get; set; }
        public string groupName { get; set; }
        public string readOnly { get; set; }
        public string subGroupName { get; set; }
        /// <summary>
        /// XmlSerializer reads and writes this property as an XML attribute named null on the
        /// element, not as a child element; the @ prefix only lets C# use the keyword as a name.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string @null { get; set; }
    }

    /// <summary>
    /// A suite groups several itemProducts under one suite descriptor, whereas lineItem.itemProduct
    /// holds a single one.
    /// </summary>
    public class itemSuite
    {
        public itemProduct[] itemProducts {get;set;}
        public suite suite {get;set;}
    }

    public class enforcement
    {
        public string enforcementId { get; set; }
        public string enforcementName { get; set; }
        public string enforcementVersion { get; set; }
    }

    public class itemProduct
    {
        public itemFeatureLicenseModel[] itemFeatureLicenseModels {get;set;}
        public product product {get;set;}
    }

    /// <summary>
    /// Ties one feature to one licenseModel within a product; both activationAttribute and
    /// itemProduct reuse this type.
    /// </summary>
    public class itemFeatureLicenseModel
    {
        public string entFtrLmId { get; set; }
        public feature feature {get;set;}
        public licenseModel licenseModel {get;set;}
        public product product {get;set;}
    }

    public class licenseModel
    {
        public string licenseModelId { get; set; }
        public string licenseModelName { get; set; }
    }

    public class feature
    {
        public string featureId { get; set; }
        public string featureName { get; set; }
        public string featureVersion { get; set; }
        public string refId1 { get; set; }
        public string refId2 { get; set; }
    }

    public class product
    {
        public string productId { get; set; }
        public string productName { get; set; }
        public string productVersion { get; set; }
        public string refId1 { get; set; }
        public string refId2 { get; set; }
    }

    public class suite
    {
        public string suiteId { get; set; }
        public string suiteName { get; set; }
        public string suiteVersion { get; set; }
        public string refId1 { get; set; }
        public string refId2 { get; set; }
    }


}
