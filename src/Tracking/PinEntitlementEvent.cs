using System;
using SimpleJSON;

namespace Tracking
{
	internal class PinEntitlementEvent : PinEvent
	{
        /// <summary>
        /// Entitlement Status 
        /// </summary>
        public struct Status
        {
            /** Entitlement Grant.
             */
            public const string GRANT   = "grant";
            /** Entitlement Update.
             */
            public const string UPDATE  = "update";
            /** Entitlement Disable.
             */
			public const string DISABLE = "disable";
		}

        /// <summary>
        /// PinEntitlementEvent Constructor containing required Parameters.  All values are case sensitive. 
        /// </summary>
	    /// <param name="tag">DLC Tag returned from EntitleX.  Example: KAM_DLC_Perks_All.  This is only available inside the Game-app. It is important to note that the entitlement tag is case sensitive and must be sent exactly as it appears in the EntitleX response.  This tag is defined by the publisher and  can be reviewed in PIN by event_type and a tags category value for the particular PIN id.</param>
        /// <param name="grantDate">The date/time that the user earned this "item". Date/Time format: YYYY-MM-DD HH:mm:ss</param>
        /// <param name="status">Valid values are 'grant', 'update', and 'disable'.      Positive values for an entitlement within EntitleX are 'grant', and 'update' while the return value of a revoked e'ntitlement' is 'disable'.</param>
        /// <param name="useCount">Remaining number of times the entitlement can be used. Value for perpetual or non-consumable entitlements are 0.</param>
        /// <param name="type">Valid values are 'subscription', 'monetary', and 'time_limited'. 'subscription' – In the future this may be used for PRO, but is currently not used.       'monetary' – Indicates this entitlement is a PDLC.       'time_limited' – Indicates this entitlement has a third-party identifier with an expiration.</param>
        /// <param name="entitlementId">Entitlement ID as defined in EntitleX with which the event is associated. This is Internal PIN DB entitlement id and not the entitlement tag.</param>
        /// <param name="version">The current version number of the entitlement info.  This is Internal PIN entitlements version number.</param>
        /// <param name="dateCreated">Datetime when the entitlement was created. Date/Time format: YYYY-MM-DD HH:mm:ss</param>
        /// <param name="dateModified">Datetime when the entitlement was last modified.Date/Time format: YYYY-MM - DD HH:mm:ss</param>
        public PinEntitlementEvent(string tag, string grantDate, string status, long useCount, string type, long entitlementId, long version, string dateCreated, string dateModified) :base("entitlement")
        {
            // Required Parameters
            addRequiredParameterAsString("tag", tag);
			addRequiredParameterAsString("grant_date", grantDate);
            addRequiredParameterAsString("status", status);
            addParameterAsLong("use_count", useCount, true);
            addRequiredParameterAsString("type", type);
            addParameterAsLong("entitlement_id", entitlementId, true);
            addParameterAsLong("version", version, true);
            addRequiredParameterAsString("date_created",dateCreated);
            addRequiredParameterAsString("date_modified",dateModified);
        }

        // Optional Parameters.

        /// <summary>
        /// Defines External Entitlement Type supplied by the entitlement source.
        /// </summary>
        /// <param name="externalType">External entitlement type string supplied by Origin Entitle X</param>
        public void setExternalType(string externalType)
        {
            addParameterAsString("external_type", externalType);
        }

        /// <summary>
        /// Defines external entitlement id supplied by entitlement source.
        /// </summary>
        /// <param name="externalId"> external entitlement id ( i.e. OriginPermissions ID)</param>
        public void setExternalId(long externalId)
        {
            addParameterAsLong("external_id", externalId, true);
        }

        /// <summary>
        /// Indicates if the entitlement is managed by EntitleX or not.
        /// </summary>
        /// <remarks>
        /// <example>
        /// false – In the case of time-limited entitlements when they have expired AssetMan is done handling the entitlement and it is just sitting in the system as disabled.
        ///       – Trial/Demo states of an entitlement.
        /// </example>
        /// </remarks>
        ///<param name="managedLifecycle">Indicates if the entitlement is managed by EntitleX or not.</param>
        public void setManagedLifecycle(bool managedLifecycle)
        {
            addParameterAsBool("managed_lifecycle", managedLifecycle, true);
        }

        /// <summary>
        /// Indicates if the entitlement is expected to be used up or a perpetual entitlement.
        /// It is not used to indicate number of uses remaining.
        /// </summary>
        ///<param name="consumable">True if the entitlement is expected to be used up.
        /// </param>
        public void setConsumable(bool consumable)
        {
            addParameterAsBool("consumable", consumable, true);
        }

        /// <summary>
        /// Bit field denoting the OriginPermissions for the entitlement.
        /// This optional parameter represents an Origin (publisher) concept around paid entitlement entry types that are not represented in event_type, specifically Perks and Sabotages.
        /// </summary>
        ///<param name="originPermissions">Extra classification of entitlement.</param>
        public void setOriginPermissions(long originPermissions)
        {
            addParameterAsLong("origin_permissions", originPermissions, true);
        }

        /// <summary>
        /// hashed Device ID
        /// </summary>
        ///<param name="deviceId">Device ID that play is playing on. Hashed specially in PIN.
        /// </param>
        public void setDeviceId(string deviceId)
        {
            addParameterAsString("device_id", deviceId);
        }

        /// <summary>
        /// Product ID associated with this entitlement.
        /// </summary>
        public void setProductId(string productId)
        {
            addParameterAsString("product_id", productId);
        }

        /// <summary>
        /// Project ID associated with this entitlement. 
        /// </summary>
        ///<param name="projectId">Project ID to which entitlement within EntitleX is associated.
        /// </param>
        public void setProjectId(long projectId)
        {
            addParameterAsLong("project_id", projectId);
        }

        /// <summary>
        /// Date/Time format: YYYY-MM-DD HH:mm:ss
        /// </summary>
        ///<param name="terminationDate">Expiration date/time string. Leave it empty for non time limited entitlements.
        /// </param>
        public void setTerminationDate(string terminationDate)
        {
            addParameterAsString("termination_date", terminationDate);
        }

        /// <summary>
        ///  Disable reason code for the entitlement. Leave it empty for entitlement without disable action or no disable reason code.<remarks>
        ///<example>
        ///Disable reason code examples
        ///"USER_DISABLED"
        ///"TRIALEXPIRED"
        ///"EXPIRED"
        ///"ASSETINVALID"
        ///"SUBSCRIPTIONEXPIRED"
        ///"SUBSCRIPTIONUNPAID"
        ///"SUBSCRIPTIONCANCELED"
        ///"BADPROPERTY"
        ///"TIMEINVALID"
        ///"PROJECTUNPUBLISHED"
        ///</example>
        /// </remarks>
        /// </summary>
        ///<param name="reasonCode">Entitlement disable reason code.
        /// </param>
        public void setReasonCode(string reasonCode)
        {
            addParameterAsString("reason_code", reasonCode);
        }

        /// <summary>
        /// Persona ID stands for an in-game avatar, rather than “player account”. In-Game Manager (IGM) is often key to creating personas.
        /// </summary>
        ///<param name="persona">Entitlement persona
        /// </param>
        public void setPersona(long persona)
        {
            addParameterAsLong("persona", persona);
        }

        /// <summary>
        ///  This is mostly for knowing the entitlement source in later analytics since a lot of internal/test entitlement could be created in a dev environment. 
        //  The source is not exposed to client.
        //  <remarks>
        //  <example>
        //  ACTIVITY           // player engagement with game title
        //  ARENA_CORE;        // ArenaCore
        //  CUST_CARE;         // Customer support in-game entitlement assignment 
        //  GIVEALONG;         // GiveAlong
        //  IGM;               // In-game Manager
        //  OAUPDATE;          // Used for GDPR
        //  ORIGIN;            // Origin Store
        //  PDLC;              // SMF service for PDLC
        //  PROMOCODE;         // Origin Promo Code
        //  RETAIL;            // retail via GASP
        //  TEST;              // Commonly used for test account and test posting
        //  EDP;               // External entitlements created by the EDP Provisioning.Entitlement.update system service
        //  </example>
        //  </remarks>
        /// </summary>
        ///<param name="source">caller. i.e. IGM or API
        /// </param>
        public void setSource(string source)
        {
            addParameterAsString("source", source);
        }

        /// <summary>
        /// Group ID added to PIN Event parameters with EntitleX 2.0.
        /// </summary>
        ///<param name="groupId">Internal PIN GroupID assigned by EntitleX.
        /// </param>
        public void setGroupId(long groupId)
        {
            addParameterAsLong("group_id", groupId);
        }

        /// <summary>
        /// Group Name added to PIN Event parameters with EntitleX 2.0.
        /// </summary>
        ///<param name="groupName">Name of Group defined by Publisher within EntitleX.
        /// </param>
        public void setGroupName(string groupName)
        {
            addParameterAsString("group_name", groupName);
        }

        /// <summary>
        /// captures the specific external source where this entitlement originated. This maps to the “productCatalog” key in the entitlement.create metadata. mostly for debugging
        /// </summary>
        ///<param name="productCatalog">External source for this entitlement.
        /// </param>
        public void setProductCatalog(string productCatalog)
        {
            addParameterAsString("product_catalog", productCatalog);
        }

        /// <summary>
        /// Captures Who, what service/system created this entitlement. mostly for debugging.
        /// </summary>
        ///<param name="createdBy">who, what service/system created this entitlement.
        /// </param>
        public void setCreatedBy(string createdBy)
        {
            addParameterAsString("created_by", createdBy);
        }

        /// <summary>
        /// Captures Who (what service/system) modified this entitlement most  recently. Mostly for debugging.
        /// </summary>
        ///<param name="modifiedBy">who (what service/system) modified this entitlement most  recently.
        /// </param>
        public void setModifiedBy(string modifiedBy)
        {
            addParameterAsString("modified_by", modifiedBy);
        }

    }
}
